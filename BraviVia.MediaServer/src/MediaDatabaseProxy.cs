/*
 * Wraps a database so it can be reached through remoting. Most IPMediaDatabase calls pass straight
 * to m_DB, while change notifications are passed on to the client sinks registered here. The proxy
 * is advised on the wrapped database only while at least one client sink is registered.
 * GetLinkedItems is answered here by querying MediaLink rows through the context and loading each
 * linked item.
 */
using System;
using System.Collections;

namespace BraviVia.MediaServer
{	
	#region MediaDatabase

	[Serializable]	
	public class MediaDatabaseProxy : MarshalByRefObject, IPMediaDatabase, IPMediaDatabaseSink
	{
		public MediaDatabaseProxy(IPMediaContext context, IPMediaDatabase db) 
		{
			m_Context = context;
			m_DB = db;
		}

		#region Overrides

		/// <summary>
		/// A null lease keeps the proxy alive for as long as it stays connected instead of expiring
		/// after a lease period.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#endregion

		#region IPMediaDatabase

		public void HasChanged(IList Items)
		{
			// Sinks are called while the lock is held, so a sink that calls Advise or Unadvise
			// from another thread blocks until every sink has been notified. A sink that fails,
			// such as a client that went away, is dropped and the others are still notified.
			lock (m_ClientSinks)
			{
				// Iterates over a snapshot because the Unadvise in the catch removes sinks from
				// m_ClientSinks during the loop.
				foreach (IPMediaDatabaseSink sink in m_ClientSinks.ToArray())
				{
					try
					{
						sink.HasChanged(Items);
					}
					catch (Exception)
					{
						// Unadvise takes the same lock again on this thread, which Monitor allows;
						// dropping the last sink also unadvises the proxy from m_DB.
						Unadvise(sink);
					}
				}
			}
		}

		public bool Contains(IPMediaItem Item)
		{
			return m_DB.Contains(Item);
		}

		public bool ContainsStorage(IPMediaItem Item, bool updateItemID)
		{
			return m_DB.ContainsStorage(Item, updateItemID);
		}

		public void Advise(IPMediaDatabaseSink Sink)
		{
			if (Sink == null)
			{
				return;
			}

			lock (m_ClientSinks)
			{
				// Duplicates are ignored, so a single Unadvise fully removes a sink.
				if (m_ClientSinks.Contains(Sink))
				{
					return;
				}

				// The first client makes the proxy subscribe to m_DB, so the wrapped database sees
				// a single sink however many clients there are.
				if (m_ClientSinks.Count == 0)
				{
					m_DB.Advise(this);
				}

				m_ClientSinks.Add(Sink);
			}
		}

		public void Unadvise(IPMediaDatabaseSink Sink)
		{
			if (Sink == null)
			{
				return;
			}

			lock (m_ClientSinks)
			{
				if (!m_ClientSinks.Contains(Sink))
				{
					return;
				}

				m_ClientSinks.Remove(Sink);

				// After the last client leaves, the proxy stops receiving changes from m_DB.
				if (m_ClientSinks.Count == 0)
				{
					m_DB.Unadvise(this);
				}
			}
		}

		public void ExecuteTransaction(IPMediaTransaction Transaction, ExecuteTransactionFlags Flags)
		{
			m_DB.ExecuteTransaction(Transaction, Flags);
		}
		
		public void AddLink(IPMediaItem Parent, IPMediaItem Child)
		{
			m_DB.AddLink(Parent, Child);
		}

		public void RemoveLink(IPMediaItem Parent, IPMediaItem Child)
		{
			m_DB.RemoveLink(Parent, Child);
		}

		public bool ExistsLink(IPMediaItem Parent, IPMediaItem Child)
		{
			return m_DB.ExistsLink(Parent, Child);
		}
		
		public bool IsLinked(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection)
		{
			return m_DB.IsLinked(Item, LinkItemType, LinkDirection);
		}

		/// <summary>
		/// Returns null for an unknown direction or no matches. Each result is the other end of a
		/// link: its destination for ParentToChild, its source for ChildToParent.
		/// </summary>
		public IPMediaCollection GetLinkedItems(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection)
		{
			IPMediaQuery query = (IPMediaQuery)m_Context.CreateItem(ItemTypes.MediaQuery);
			query.QueryItemType = ItemTypes.MediaLink;

			if (LinkDirection == LinkDirections.ParentToChild)
			{
				// AnyMedia leaves out the type filter on the other end; for an item with ID 7
				// whose type value is 1 the condition is "(SrcID = 7) AND (SrcType = 1)".
				if (LinkItemType == ItemTypes.AnyMedia)
				{
					query.Condition = string.Format("(SrcID = {0}) AND (SrcType = {1})",
						Item.ID,
						((int)Item.ItemType).ToString("D"));
				}
				else
				{
					query.Condition = string.Format("(SrcID = {0}) AND (SrcType = {1}) AND (DstType = {2})",
						Item.ID,
						((int)Item.ItemType).ToString("D"),
						((int)LinkItemType).ToString("D"));
				}
			} 
			else if (LinkDirection == LinkDirections.ChildToParent)
			{
				if (LinkItemType == ItemTypes.AnyMedia)
				{
					query.Condition = string.Format("(DstID = {0}) AND (DstType = {1})",
						Item.ID,
						((int)Item.ItemType).ToString("D"));
				}
				else
				{
					query.Condition = string.Format("(DstID = {0}) AND (DstType = {1}) AND (SrcType = {2})",
						Item.ID,
						((int)Item.ItemType).ToString("D"),
						((int)LinkItemType).ToString("D"));
				}
			}
			else
			{
				return null;
			}

			query.Clear();
			query.Execute();
		
			if (query.Count <= 0)
			{
				return null;
			}

			IPMediaCollection result = (IPMediaCollection)m_Context.CreateItem(ItemTypes.MediaCollection);

			for (int i = 0; i < query.Count; i++)
			{
				MediaLink link = (MediaLink)query[i];
				// Each result is a new item of the linked type with only its ID set, then loaded
				// by UpdateFromDB, so every link costs one database read.
				IPMediaItem child = (IPMediaItem)m_Context.CreateItem(LinkDirection == LinkDirections.ChildToParent ? link.SrcType : link.DstType);
				child.ID = LinkDirection == LinkDirections.ChildToParent ? link.SrcID : link.DstID;
				child.UpdateFromDB();

				result.Add(child);
			}

			query.Clear();

			return result;
		}

		public IPMediaCollection GetLinkedItems(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection, string Condition)
		{
			// This overload always throws NotSupported.
			throw new MediaServerException(MediaServerResult.NotSupported);
		}
		#endregion

///////////////////////////////////////////////////////////
// attribs
///////////////////////////////////////////////////////////
		#region Privates

		private IPMediaContext m_Context;
		private IPMediaDatabase m_DB;
		/// <summary>
		/// Guarded by locking on the list itself in Advise, Unadvise and HasChanged.
		/// </summary>
		private ArrayList m_ClientSinks = new ArrayList();

		#endregion
	}
	#endregion
}
