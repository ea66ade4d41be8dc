// Stand-in for the media server program: the media database of a context. Transactions, links
// and change notices, on the project's MediaDbAdapter.
using System;
using System.Collections;
using System.Data;
using BraviVia.MediaServer;

namespace MediaServerStandIn
{
	public class MediaDatabase : MarshalByRefObject, IPMediaDatabase
	{
		private readonly MediaContext m_Context;
		private readonly MediaDbAdapter m_Adapter;
		private readonly ArrayList m_Sinks = new ArrayList();

		public MediaDatabase(MediaContext context, MediaDbAdapter adapter)
		{
			m_Context = context;
			m_Adapter = adapter;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public bool Contains(IPMediaItem Item)
		{
			return m_Adapter.Contains(Item);
		}

		public bool ContainsStorage(IPMediaItem Item, bool updateItemID)
		{
			return m_Adapter.ContainsStorage(Item, updateItemID);
		}

		public void Advise(IPMediaDatabaseSink Sink)
		{
			lock (m_Sinks)
			{
				if (!m_Sinks.Contains(Sink))
					m_Sinks.Add(Sink);
			}
		}

		public void Unadvise(IPMediaDatabaseSink Sink)
		{
			lock (m_Sinks)
				m_Sinks.Remove(Sink);
		}

		/// <summary>
		/// Runs the items in order, those queued while it runs included, each between the
		/// IPExecuteTransaction calls of an item that has them; sets each item's Result and the
		/// counts, tells the sinks, and throws PartiallyFailed when an item failed. AddOrUpdate
		/// updates a stored item (by its ID or its storage path); a plain Add of a stored storage
		/// path fails with DuplicateMedia.
		/// </summary>
		public void ExecuteTransaction(IPMediaTransaction Transaction, ExecuteTransactionFlags Flags)
		{
			MediaDatabaseTransaction trans = (MediaDatabaseTransaction)Transaction;
			ArrayList notices = new ArrayList();
			uint added = 0, updated = 0, removed = 0, failed = 0;
			for (int i = 0; i < trans.Count; i++)
			{
				MediaDatabaseTransaction.TransactionItem entry = trans[i];
				IPMediaItem item = entry.Item;
				IPExecuteTransaction hooks = item as IPExecuteTransaction;
				try
				{
					MediaDatabaseAction action = entry.Action;
					bool addOrUpdate = (entry.Flags & TransactionFlags.AddOrUpdate) != 0;
					if (action == MediaDatabaseAction.Add && addOrUpdate && (m_Adapter.Contains(item) || m_Adapter.ContainsStorage(item, true)))
						action = MediaDatabaseAction.Update;
					else if (action == MediaDatabaseAction.Update && addOrUpdate && item.ID == 0)
						action = MediaDatabaseAction.Add;
					else if (action == MediaDatabaseAction.Add && !addOrUpdate && m_Adapter.ContainsStorage(item, false))
						throw new MediaServerException(MediaServerResult.DuplicateMedia, ((IPPropertiesBase)item).StoragePath);

					if (action == MediaDatabaseAction.Add)
					{
						if (hooks != null) hooks.OnItemAdding(trans);
						Stamp(item, true);
						m_Adapter.Add(item);
						if (hooks != null) hooks.OnItemAdded(trans);
						added++;
					}
					else if (action == MediaDatabaseAction.Update)
					{
						if (hooks != null) hooks.OnItemUpdating(trans);
						Stamp(item, false);
						m_Adapter.UpdateToDb(item);
						if (hooks != null) hooks.OnItemUpdated(trans);
						updated++;
					}
					else
					{
						if (hooks != null) hooks.OnItemRemoving(trans);
						MediaPlaylist.OnDbItemRemoving(m_Context, item);
						notices.Add(new DatabaseSinkItem(item.ID, item.ItemType, action, trans.TransactionID));
						m_Adapter.Remove(item);
						if (hooks != null) hooks.OnItemRemoved(trans);
						removed++;
					}
					if (action != MediaDatabaseAction.Remove)
						notices.Add(new DatabaseSinkItem(item.ID, item.ItemType, action, trans.TransactionID));
					item.Result = MediaServerResult.OK;
				}
				catch (Exception e)
				{
					item.Result = e is MediaServerException ? ((MediaServerException)e).Result : MediaServerResult.Failed;
					failed++;
				}
			}
			trans.DbItemsAdded = added;
			trans.DbItemsUpdated = updated;
			trans.DbItemsRemoved = removed;
			trans.DbItemsFailed = failed;
			Notify(notices);
			if (failed > 0)
				throw new MediaServerException(MediaServerResult.PartiallyFailed, string.Format("{0} of {1} items failed", failed, trans.Count));
		}

		/// <summary>
		/// Sets the modification date, and the creation date of a new item; an update of an item
		/// that does not know its creation date keeps the stored one.
		/// </summary>
		private void Stamp(IPMediaItem item, bool created)
		{
			IPPropertiesPrivate dates = item as IPPropertiesPrivate;
			if (dates == null)
				return;
			DateTime now = DateTime.Now;
			if (created)
				dates.DBCreationDate = now;
			else if (dates.DBCreationDate == DateConstants.UnknownDate)
			{
				lock (m_Adapter)
					dates.DBCreationDate = (DateTime)m_Adapter.ExecQuery_Scalar(string.Format("SELECT DBCreationDate FROM {0} WHERE ID = @id;", m_Adapter.TableNameForMediaItemType(item.ItemType)), new DALParameter("@id", DbType.Int32, item.ID));
			}
			dates.DBLastModifiedDate = now;
		}

		/// <summary>Hands the notices to each advised sink; one that can't be reached is dropped.</summary>
		private void Notify(IList notices)
		{
			if (notices.Count == 0)
				return;
			object[] sinks;
			lock (m_Sinks)
				sinks = m_Sinks.ToArray();
			foreach (IPMediaDatabaseSink sink in sinks)
			{
				try
				{
					sink.HasChanged(notices);
				}
				catch (Exception)
				{
					Unadvise(sink);
				}
			}
		}

		public void AddLink(IPMediaItem Parent, IPMediaItem Child)
		{
			MediaLink link = new MediaLink(Parent, Child, m_Adapter);
			m_Adapter.Add(link);
			Notify(new object[] { new DatabaseSinkLinkItem(link.ID, MediaDatabaseAction.Add, Parent.ID, Parent.ItemType, Child.ID, Child.ItemType) });
		}

		public void RemoveLink(IPMediaItem Parent, IPMediaItem Child)
		{
			object id = LinkID(Parent, Child);
			if (id == null)
				return;
			lock (m_Adapter)
				m_Adapter.ExecQuery_NonQuery("DELETE FROM MediaLink WHERE ID = @id;", new DALParameter("@id", DbType.Int32, id));
			Notify(new object[] { new DatabaseSinkLinkItem((int)id, MediaDatabaseAction.Remove, Parent.ID, Parent.ItemType, Child.ID, Child.ItemType) });
		}

		public bool ExistsLink(IPMediaItem Parent, IPMediaItem Child)
		{
			return LinkID(Parent, Child) != null;
		}

		private object LinkID(IPMediaItem Parent, IPMediaItem Child)
		{
			lock (m_Adapter)
			{
				return m_Adapter.ExecQuery_Scalar("SELECT ID FROM MediaLink WHERE SrcID = @src AND SrcType = @srcType AND DstID = @dst AND DstType = @dstType;",
					new DALParameter("@src", DbType.Int32, Parent.ID), new DALParameter("@srcType", DbType.Int32, (int)Parent.ItemType),
					new DALParameter("@dst", DbType.Int32, Child.ID), new DALParameter("@dstType", DbType.Int32, (int)Child.ItemType));
			}
		}

		/// <summary>Whether the item has a link in the direction, to an item of the type (any for AnyMedia).</summary>
		public bool IsLinked(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection)
		{
			bool parent = LinkDirection == LinkDirections.ParentToChild;
			string sql = string.Format("SELECT ID FROM MediaLink WHERE {0}ID = @id AND {0}Type = @type", parent ? "Src" : "Dst");
			if (LinkItemType != ItemTypes.AnyMedia)
				sql += string.Format(" AND {0}Type = @other", parent ? "Dst" : "Src");
			lock (m_Adapter)
			{
				return m_Adapter.ExecQuery_Scalar(sql + ";", new DALParameter("@id", DbType.Int32, Item.ID),
					new DALParameter("@type", DbType.Int32, (int)Item.ItemType), new DALParameter("@other", DbType.Int32, (int)LinkItemType)) != null;
			}
		}

		/// <summary>Clients read linked items through their MediaDatabaseProxy, from the database itself.</summary>
		public IPMediaCollection GetLinkedItems(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection)
		{
			throw new MediaServerException(MediaServerResult.NotSupported);
		}

		public IPMediaCollection GetLinkedItems(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection, string Condition)
		{
			throw new MediaServerException(MediaServerResult.NotSupported);
		}
	}
}
