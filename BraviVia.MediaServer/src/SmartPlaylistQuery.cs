/*
 * Stores a smart playlist as a query whose Info, ParentalControl and LimitType are mapped to data
 * fields beside the base query's own. When LimitType is Items, Execute is the base query
 * unchanged. For a byte or time unit, it runs the base query with no limit in SmartSorting order,
 * restores Limit and Sorting, then cuts the result once the running total of FileSize or
 * "?Duration" passes Limit converted to bytes or time units. UpdateDB needs a MediaContext and
 * saves the query through a one-item transaction.
 */
using System;
using BraviVia.QUASL;

namespace BraviVia.MediaServer
{
	[DataTable("SmartPlaylist"), Serializable]
	public class SmartPlaylistQuery : MediaDatabaseQuery, IPSmartPlaylistQuery
	{
		#region New Static Data
		private const long c_1KB = 1024;
		private const long c_1MB = c_1KB * c_1KB;
		private const long c_1GB = c_1MB * c_1KB;
		/// <summary>
		/// One second in TimeConstants.Units, so a minute is 60 and an hour 3600 of them; a limit
		/// of 2 hours becomes 2*3600*c_1S.
		/// </summary>
		private const long c_1S = (long)TimeConstants.Units;
		private const long c_1M = c_1S * 60;
		private const long c_1H = c_1M * 60;
		#endregion
		#region Members
		/// <summary>
		/// Defaults: no info flags, DVD_General, and a limit counted in items.
		/// </summary>
		private InfoFlags m_Info = InfoFlags.Clear;
		private ParentalControls m_ParentalControl = ParentalControls.DVD_General;
		private QueryLimitTypes m_LimitType = QueryLimitTypes.Items;
		#endregion
		#region C'tor/D'tor

		public SmartPlaylistQuery() : base()
		{
			ItemType = ItemTypes.SmartPlaylistQuery;
		}

		public SmartPlaylistQuery(IPMediaContext context, ItemTypes queryItemType)
			: base(context, queryItemType)
		{
			ItemType = ItemTypes.SmartPlaylistQuery;
		}
		#endregion

		[DataField("Info")]
		public InfoFlags Info
		{
			set
			{
				m_Info = value;
			}
			get
			{
				return m_Info;
			}
		}

		[DataField("ParentalControl")]
		public ParentalControls ParentalControl
		{
			set
			{
				m_ParentalControl = value;
			}
			get
			{
				return m_ParentalControl;
			}
		}

		[DataField("LimitType")]
		public QueryLimitTypes LimitType
		{
			set
			{
				m_LimitType = value;
			}
			get
			{
				return m_LimitType;
			}
		}

		#region IPMediaItem methods
		/// <summary>
		/// Saves this query through a one-item AddOrUpdate transaction. Failures are traced and
		/// passed on to the caller.
		/// </summary>
		public override void UpdateDB(bool bSyncFiles)
		{
			if(MediaContext == null)
			{
				throw new MediaServerException(MediaServerResult.NotConnected);
			}
			try
			{
				// The context creates the transaction item; CreateItem returns object, hence the
				// cast.
				IPMediaTransaction t = (IPMediaTransaction)MediaContext.CreateItem(ItemTypes.Transaction);
				t.AddMedia(this, TransactionFlags.AddOrUpdate);
				MediaContext.GetDatabase().ExecuteTransaction(t, ExecuteTransactionFlags.Clear);
			}
			catch(Exception e)
			{
				PTrace.DERR(e.ToString());
				throw;
			}
		}
		#endregion
		#region Overrides

		override public void Execute()
		{
			if(LimitType == QueryLimitTypes.Items)
			{
				base.Execute();
				return;
			}

			// Limit and Sorting are saved and swapped so base.Execute returns every matching row
			// in SmartSorting order; trimming by size or time needs the full ordered list, and the
			// saved values are put back so the properties still read as the caller set them.
			int limit = Limit;
			string sorting = Sorting;
			Limit = 0;
			Sorting = SmartSorting;
			base.Execute();
			Limit = limit;
			Sorting = sorting;

			// Limit counts units here rather than items; e.g. MegaBytes with Limit 700 gives
			// 700*1048576 = 734003200 bytes. Any LimitType not listed leaves the full result
			// untrimmed.
			switch(LimitType)
			{
				case QueryLimitTypes.GigaBytes:
					__PostExecute((long)Limit*c_1GB, "FileSize");
					break;
				case QueryLimitTypes.MegaBytes:
					__PostExecute((long)Limit*c_1MB, "FileSize");
					break;
				case QueryLimitTypes.KiloBytes:
					__PostExecute((long)Limit*c_1KB, "FileSize");
					break;
				case QueryLimitTypes.Bytes:
					__PostExecute((long)Limit, "FileSize");
					break;
				case QueryLimitTypes.Hours:
					__PostExecute((long)Limit*c_1H, "?Duration");
					break;
				case QueryLimitTypes.Minutes:
					__PostExecute((long)Limit*c_1M, "?Duration");
					break;
				case QueryLimitTypes.Seconds:
					__PostExecute((long)Limit*c_1S, "?Duration");
					break;
			}
		}
		#endregion
		#region Helpers
		
		/// <summary>
		/// Walks items in result order, adding each one's property value; when the total first
		/// exceeds limit at index i, m_Count becomes i, so that item and all after it are dropped.
		/// A total that only equals limit keeps everything. Example: limit 100 and sizes 40, 50, 30
		/// give totals 40, 90, 120, so m_Count is 2.
		/// </summary>
		private void __PostExecute(long limit, string propertyName)
		{
			long size = 0;
			int i=0;
			for(; i<Count; ++i)
			{
				IPMediaItem item = this[i] as IPMediaItem;
				// The unboxing cast needs the property to come back as a boxed long, and each
				// entry must be an IPMediaItem.
				size += (long) item.GetProperty(propertyName);
				if(size > limit)
				{
					m_Count = i;
					break;
				}
			}
		}
		#endregion
	}
}
