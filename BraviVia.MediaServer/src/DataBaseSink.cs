/*
 * Carries change notices for media database items: each record holds the item's ID and type, the
 * action that happened to it and the transaction it belongs to, and cannot change after
 * construction. The link variant adds the parent and child ends of a relation and reports its own
 * type as MediaLink. MediaDatabaseQuery.HasChanged reads such records through the sink-item
 * interface.
 */
using System;

namespace BraviVia.MediaServer
{
    [Serializable()]
	public class DatabaseSinkItem : IPMediaDatabaseSinkItem
	{
		private int				m_ItemID;
		private ItemTypes		m_ItemType;
		private MediaDatabaseAction	m_Action;
		private Guid			m_TransID;

		public DatabaseSinkItem(int itemID, ItemTypes itemType,
			MediaDatabaseAction action, Guid transID)
		{
			m_ItemID = itemID;
			m_ItemType = itemType;
			m_Action = action;
			m_TransID = transID;
		}

		public int ItemID
		{
			get { return m_ItemID; }
		}

		public ItemTypes ItemType
		{
			get { return m_ItemType; }
		}

		public MediaDatabaseAction Action
		{
			get { return m_Action; }
		}

		public Guid TransID
		{
			get { return m_TransID; }
		}
	}

	[Serializable()]
	public class DatabaseSinkLinkItem : DatabaseSinkItem, IPMediaDatabaseSinkLinkItem
	{
		private int			m_ParentID;
		private ItemTypes	m_ParentItemType;

		private int			m_ChildID;
		private ItemTypes	m_ChildItemType;

		public DatabaseSinkLinkItem(int itemID, MediaDatabaseAction action,
			int parentID, ItemTypes parentItemType,
			int childID, ItemTypes childItemType) :
			base(itemID, ItemTypes.MediaLink, action, Guid.Empty)
		{
			m_ParentID = parentID;
			m_ParentItemType = parentItemType;

			m_ChildID = childID;
			m_ChildItemType = childItemType;
		}

		public int ParentID
		{
			get { return m_ParentID; }
		}

		public ItemTypes ParentItemType
		{
			get { return m_ParentItemType; }
		}

		public int ChildID
		{
			get { return m_ChildID; }
		}

		public ItemTypes ChildItemType
		{
			get { return m_ChildItemType; }
		}
	}
}
