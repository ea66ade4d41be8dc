/*
 * Collects a batch of media item changes as queued entries, each pairing an item with an add,
 * update or remove action and the caller's flags, under a per-instance transaction ID. The
 * collection methods expand into one entry per element. Entries keep their queued order and are
 * read back through Count, the indexer and Enumerator. The four counters are plain settable
 * properties that this class only stores, and the remoting lease keeps the instance reachable
 * between calls.
 */
using System;
using System.Collections;

namespace BraviVia.MediaServer
{
	[Serializable()]
	public class MediaDatabaseTransaction : MarshalByRefObject, IPMediaContextClient, IPMediaTransaction
	{
		public MediaDatabaseTransaction()
		{
		}

		public override object InitializeLifetimeService()
		{
			System.Runtime.Remoting.Lifetime.ILease lease = 
				(System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();

			// Only a fresh lease can be configured: it lives five minutes at first, each call
			// extends it to at least two minutes, and sponsors get ten seconds to answer.
			if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
			{
				lease.InitialLeaseTime = TimeSpan.FromMinutes(5);
				lease.SponsorshipTimeout = TimeSpan.FromSeconds(10);
				lease.RenewOnCallTime = TimeSpan.FromMinutes(2);
			}

			return lease;
		}

		private IPMediaContext m_Context;
		public IPMediaContext MediaContext
		{
			get { return m_Context; }
			set { m_Context = value; }
		}

		/// <summary>
		/// Generated per instance and replaceable through the setter; AddMedia stamps it onto added
		/// items, so set it before queuing adds.
		/// </summary>
		private Guid m_TransactionID = Guid.NewGuid();
		public Guid TransactionID
		{
			get { return m_TransactionID; }
			set { m_TransactionID = value; }
		}
		[Serializable()]
		public struct TransactionItem
		{
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
			public IPMediaItem Item;

			public MediaDatabaseAction Action;
			
			public TransactionFlags Flags;

			public TransactionItem(IPMediaItem item, MediaDatabaseAction action, TransactionFlags flags)
			{
				Item = item;
				Action = action;
				Flags = flags;
			}
		}

		/// <summary>
		/// Drops only the queued entries; the counters and the transaction ID are kept.
		/// </summary>
		public void Reset()
		{
			m_Items.Clear();
		}

		ArrayList m_Items = new ArrayList();

		public void AddMedia(IPMediaItem Item, TransactionFlags Flags)
		{
			TransactionItem tA = new TransactionItem(Item,
				MediaDatabaseAction.Add, Flags);

			// Items that expose IPPropertiesPrivate record which transaction added them; other
			// items are queued without the stamp.
			if (tA.Item is IPPropertiesPrivate)
			{
				((IPPropertiesPrivate) tA.Item).AddTransactionID = this.TransactionID;
			}

			m_Items.Add(tA);
		}

		public void UpdateMedia(IPMediaItem Item, TransactionFlags Flags)
		{
			TransactionItem tA = new TransactionItem(Item,
				MediaDatabaseAction.Update, Flags);

			m_Items.Add(tA);
		}

		public void RemoveMedia(IPMediaItem Item, TransactionFlags Flags)
		{
			TransactionItem tA = new TransactionItem(Item,
				MediaDatabaseAction.Remove, Flags);

			m_Items.Add(tA);

		}
		public void AddMediaCollection(IPMediaCollection Collection,
			TransactionFlags Flags)
		{
			// Each element is cast to MediaItem, so a collection holding other IPMediaItem types
			// throws during the loop.
			foreach (MediaItem mA in Collection)
			{
				AddMedia(mA, Flags);
			}
		}

		public void UpdateMediaCollection(IPMediaCollection Collection,
			TransactionFlags Flags)
		{
			foreach (MediaItem mA in Collection)
			{
				UpdateMedia(mA, Flags);
			}
		}

		public void RemoveMediaCollection(IPMediaCollection Collection,
			TransactionFlags Flags)
		{
			foreach (MediaItem mA in Collection)
			{
				RemoveMedia(mA, Flags);
			}
		}

		private uint m_DbItemsAdded = 0;
		private uint m_DbItemsUpdated = 0;
		private uint m_DbItemsRemoved = 0;
		private uint m_DbItemsFailed = 0;

		public uint DbItemsAdded
		{
			get { return m_DbItemsAdded; }
			set { m_DbItemsAdded = value; }
		}

		public uint DbItemsUpdated
		{
			get { return m_DbItemsUpdated; }
			set { m_DbItemsUpdated = value; }
		}

		public uint DbItemsRemoved
		{
			get { return m_DbItemsRemoved; }
			set { m_DbItemsRemoved = value; }
		}

		public uint DbItemsFailed
		{
			get { return m_DbItemsFailed; }
			set { m_DbItemsFailed = value; }
		}

		public int Count
		{
			get { return m_Items.Count; }
		}

		public TransactionItem this[int index]
		{
			// Returns a copy of the struct, so changing its fields does not change the queued
			// entry.
			get { return (TransactionItem) m_Items[index]; }
		}

		public IEnumerator Enumerator
		{
			get { return m_Items.GetEnumerator(); }
		}
	}
}
