using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Data;
using System.Xml.Serialization;

namespace BraviVia.MediaServer
{
    [Serializable]
	public class MediaTrack : MediaItem, IPMediaTrack
	{
		#region Static functions

		/// <summary>
		/// Maps a media type to its track type; any other type returns null instead of throwing.
		/// </summary>
		public static IPMediaTrack CreateForType(IPMediaContext context, ItemTypes itemType)
		{
			ItemTypes itemTypeTrack;

			if (itemType == ItemTypes.Audio)
				itemTypeTrack = ItemTypes.AudioTrack;
			else if (itemType == ItemTypes.Video)
				itemTypeTrack = ItemTypes.VideoTrack;
			else if (itemType == ItemTypes.Image)
				itemTypeTrack = ItemTypes.ImageTrack;
			else
				return null;

			IPMediaTrack item = (IPMediaTrack)context.CreateItem(itemTypeTrack);
			return item;
		}

		#endregion

		#region Member variables

		private int m_PlaylistID = 0;
		private ItemTypes m_PlaylistType = ItemTypes.Unknown;
		private int m_TrackIndex = 0;

		private MediaItemCollection m_Items = new MediaItemCollection();

		private MediaItemCollection m_RemovedItems = new MediaItemCollection();

		private Hashtable m_CachedItems = new Hashtable();

		private bool m_bUIPropertiesOnly = true;

		private ListSortDirection m_SortDirection = ListSortDirection.Ascending;
		private PropertyDescriptor m_SortProperty = null;

		#endregion

		/// <summary>
		/// The list's change event is hooked here so that every edit of the item list clears the
		/// lookup cache.
		/// </summary>
		protected MediaTrack()
		{
			ItemType = ItemTypes.Track;
			m_Items.Changed += new ChangedEvent(__OnItemsChanged);
		}

		#region Properties

		public int PlaylistID
		{
			get { return m_PlaylistID; }
			set { m_PlaylistID = value; }
		}

		public ItemTypes PlaylistType
		{
			get { return m_PlaylistType; }
			set { m_PlaylistType = value; }
		}

		public int TrackIndex
		{
			get { return m_TrackIndex; }
			set { m_TrackIndex = value; }
		}

		public IPMediaCollection TrackItems
		{
			get { return m_Items; }
		}

		public IPMediaCollection RemovedItems
		{
			get { return m_RemovedItems; }
		}

		#endregion

		#region IPMediaTrack implementation

		public bool UIPropertiesOnly
		{
			get { return m_bUIPropertiesOnly; }
			set 
			{
				m_bUIPropertiesOnly = value;
				// Reset tells bound views to rebuild their columns, since GetItemProperties
				// depends on this flag.
				OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		public override void UpdateDB(bool bSyncFiles)
		{
			throw new MediaServerException(MediaServerResult.NotSupported);
		}

		public bool Contains(int ID, ItemTypes itemType)
		{
			// Media this track type does not accept can never be in it, so the search is skipped.
			if(!IsValidMedia (itemType)) return false;
			return IndexOf(ID, itemType).Length > 0;
		}

		public int[] IndexOf(int ID, ItemTypes itemType)
		{
			ArrayList list = new ArrayList();
			if(IsValidMedia (itemType))
			{
				for(int i=0; i<m_Items.Count; i++)
				{
					MediaTrackItem item = (MediaTrackItem)m_Items[i];
					if(item.MediaItemID == ID && item.MediaItemType == itemType)
						list.Add(i);
				}
			}
			// Returns every position, since the same media can be in a track more than once.
			return (int[])list.ToArray(typeof(int)); 
		}

		#endregion

		#region IList implementation

		public bool IsReadOnly { get { return m_Items.IsReadOnly; } }

		public object this[int index]
		{
			get
			{
				if(index < 0 || index >= Count) throw new MediaServerException(MediaServerResult.ParameterError);

				// Locks this so two readers cannot both miss the cache and both Add the same key,
				// which would throw on the second Add.
				lock(this)
				{
					MediaTrackItem item = (MediaTrackItem)m_Items[index];
					// Cache key packs the item type into the high 32 bits and the ID into the low
					// 32 bits, e.g. type 3 and ID 5 give 0x0000000300000005, so the same ID under
					// two types gets two entries.
					ulong key = ((ulong)item.MediaItemType) << 32 | (uint)item.MediaItemID;
					if(m_CachedItems.Contains(key)) return m_CachedItems[key];

					IPMediaItem retItem = (IPMediaItem)MediaContext.CreateItem(item.MediaItemType);
					retItem.ID = item.MediaItemID;
					retItem.UpdateFromDB();

					m_CachedItems.Add(key, retItem);
					return retItem;
				}
			}
			set 
			{
				if(!(value is IPMediaItem)) throw new MediaServerException(MediaServerResult.ParameterError);

				IPMediaItem item = (IPMediaItem)value;
				ulong key = ((ulong)item.ItemType) << 32 | (uint)item.ID;
				// Only replaces an item that is already cached; the track's own entries are left
				// unchanged, so an uncached value is dropped.
				if(m_CachedItems.Contains(key)) m_CachedItems[key] = item;
			}
		}

		public void RemoveAt(int index)
		{
			if(index < 0 || index >= Count) throw new MediaServerException(MediaServerResult.ParameterError);

			MediaTrackItem item = (MediaTrackItem)m_Items[index];
			long timediff = item.MediaTimeEnd - item.MediaTimeStart;
			// Kept in RemovedItems, so whoever saves the track can also remove the deleted rows.
			m_RemovedItems.Add(item);
			m_Items.RemoveAt(index);
			// Pulls every later item back by the removed item's media length so the timeline stays
			// without gaps; e.g. removing a 5 s item moves a later item that starts at 12 s to 7
			// s.
			for(int i=index; i<Count; i++)
			{
				item = (MediaTrackItem)m_Items[i];
				item.TrackTimeStart -= timediff;
				item.TrackTimeEnd -= timediff;
			}
		}

		public void Insert(int index, object value)
		{
			// An index equal to Count appends, so only 0..Count-1 needs the range check below.
			if(index == Count)
			{
				Add(value);
				return;
			}

			if(index < 0 || index >= Count) throw new MediaServerException(MediaServerResult.ParameterError);
			if(!IsValidMedia(((IPMediaItem)value).ItemType)) throw new MediaServerException(MediaServerResult.ParameterError);

			MediaTrackItem item = (MediaTrackItem)m_Items[index];
			// The new item takes the start time of the item it displaces; that item and the ones
			// after it are then pushed later by the new duration.
			long starttime = item.TrackTimeStart;

			MediaItem mediaitem = (MediaItem)value;
			long duration = GetDuration(mediaitem);
			// Media with no known length gets a fixed default of 30000000 time units, so every
			// item still takes up room on the timeline.
			if(duration == 0) duration = 30000000;

			// update the track item start times and end times
			for(int i=index; i<Count; i++)
			{
				item = (MediaTrackItem)m_Items[i];
				item.TrackTimeStart += duration;
				item.TrackTimeEnd += duration;
			}

			// create a track item using the IPMediaItem given
			item = new MediaTrackItem(mediaitem);
			item.DbAdapter = DbAdapter;
			item.PlaylistID = PlaylistID;
			item.PlaylistType = PlaylistType;
			item.TrackIndex = TrackIndex;
			item.TrackTimeStart = starttime;
			item.TrackTimeEnd = item.TrackTimeStart + duration;
			item.MediaTimeStart = 0;
			item.MediaTimeEnd = item.MediaTimeStart + duration;
			m_Items.Insert(index, item);
		}

		public void Remove(object value)
		{
			// implementing the Remove(by value) would be slow
			// since each value would require recalculation of all the
			// track times after it... call RemoveAt instead
			throw new MediaServerException(MediaServerResult.NotSupported);
		}

		public bool Contains(object value)
		{
			if(!IsValidMedia(((IPMediaItem)value).ItemType)) throw new MediaServerException(MediaServerResult.ParameterError);
			MediaItem item = (MediaItem)value;
			return Contains(item.ID, ((IPMediaItem)value).ItemType);
		}

		public void Clear()
		{
			for(int i=0; i<m_Items.Count; i++)
			{
				// Every item goes to RemovedItems before the list is emptied, so Clear can be
				// saved the same way as RemoveAt.
				m_RemovedItems.Add(m_Items[i]);				
			}
			m_Items.Clear();
		}

		public int IndexOf(object value)
		{
			throw new MediaServerException(MediaServerResult.NotSupported);
		}

		public int Add(object value)
		{
			if(!IsValidMedia(((IPMediaItem)value).ItemType)) throw new MediaServerException(MediaServerResult.ParameterError);

			// get the track ending time by using the last track item in the list
			long starttime = 0;
			// An empty track starts at 0; otherwise the new item starts where the last item ends.
			if(Count > 0)
			{
				MediaTrackItem item = (MediaTrackItem)m_Items[Count-1];
				starttime = item.TrackTimeEnd;
			}

			MediaItem mediaitem = (MediaItem)value;
			long duration = GetDuration(mediaitem);
			// Same default length as in Insert, so appended and inserted items get the same
			// fallback length.
			if(duration == 0) duration = 30000000;

			// create a track item using the IPMediaItem given
			MediaTrackItem newItem = new MediaTrackItem(mediaitem);
			newItem.DbAdapter = DbAdapter;
			newItem.PlaylistID = PlaylistID;
			newItem.PlaylistType = PlaylistType;
			newItem.TrackIndex = TrackIndex;
			newItem.TrackTimeStart = starttime;
			newItem.TrackTimeEnd = newItem.TrackTimeStart + duration;
			newItem.MediaTimeStart = 0;
			newItem.MediaTimeEnd = newItem.MediaTimeStart + duration;
			m_Items.Add(newItem);

			// add to the end and return new index
			return Count-1;
		}

		public bool IsFixedSize { get { return m_Items.IsFixedSize; } }

		#endregion

		#region ICollection implementation

		public bool IsSynchronized { get { return m_Items.IsSynchronized; } }

		public int Count { get { return m_Items.Count; } }

		public void CopyTo(Array array, int index)
		{
			m_Items.CopyTo(array, index);
		}

		public object SyncRoot { get { return m_Items.SyncRoot; } }

		#endregion

		#region IEnumerable implementation

		public IEnumerator GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		#endregion

		#region IBindingList implementation

		[Browsable(false)]
		public bool AllowNew { get { return false; } }

		[Browsable(false)]
		public bool AllowRemove { get { return true; } }

		[Browsable(false)]
		public bool AllowEdit { get { return true; } }

		[Browsable(false)]
		public bool SupportsSearching { get { return false; } }

		[Browsable(false)]
		public bool SupportsSorting { get { return false; } }

		[Browsable(false)]
		public bool SupportsChangeNotification { get { return true; } }

		#endregion

		#region IBindingList implementation

		private ListChangedEventHandler m_ListChangedEvent = null;
		public event ListChangedEventHandler ListChanged
		{
			// The add and remove accessors are synchronized because the handler field is a
			// delegate built by +=, and two threads doing this at once could lose a subscriber.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_ListChangedEvent += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_ListChangedEvent -= value;
			}
		}

		protected virtual void OnListChanged(ListChangedEventArgs ev)
		{
			if(m_ListChangedEvent != null)
			{
				m_ListChangedEvent(this, ev);
			}
		}

		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			// NOTE: only apply if different from current sort
			if(m_SortProperty != property || m_SortDirection != direction)
			{
				// simply set the properties
				m_SortProperty = property;
				m_SortDirection = direction;
			}
		}

		[Browsable(false)]
		public PropertyDescriptor SortProperty { get { return m_SortProperty; } }

		[Browsable(false)]
		public bool IsSorted { get { return m_SortProperty != null; } }

		[Browsable(false)]
		public ListSortDirection SortDirection { get { return m_SortDirection; } }

		public void RemoveSort()
		{
			m_SortProperty = null;
		}

		public int Find(PropertyDescriptor property, object key)
		{
			// NOTE: we don't support searching
			return 0;
		}

		public object AddNew()
		{
			// NOTE: we don't support it
			return null;
		}

		public void AddIndex(PropertyDescriptor property)
		{
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
		}

		#endregion

		#region ITypedList implementation

		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			switch(ItemType)
			{
				case ItemTypes.AudioTrack: return ItemTypes.Audio.ToString();
				case ItemTypes.VideoTrack: return ItemTypes.Video.ToString();
				case ItemTypes.ImageTrack: return ItemTypes.Image.ToString();
				default: return null;
			}
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			switch(ItemType)
			{
				case ItemTypes.AudioTrack: return ItemFactory.GetItemProperties(ItemTypes.Audio, UIPropertiesOnly);
				case ItemTypes.VideoTrack: return ItemFactory.GetItemProperties(ItemTypes.Video, UIPropertiesOnly);
				case ItemTypes.ImageTrack: return ItemFactory.GetItemProperties(ItemTypes.Image, UIPropertiesOnly);
				default: return null;
			}
		}

		#endregion
		
		public void MoveMedia(int[] IndexFrom, int IndexTo)
		{
			// if we are empty then exit
			if(m_Items.Count == 0) return;

			// index must be within the end of 1 and not more then 1 passed the end.
			if(IndexTo < 0 || IndexTo > Count) 
				throw new MediaServerException(MediaServerResult.ParameterError);

			// set up the temp place to store the indexes and data they point to.
			ArrayList items = new ArrayList(IndexFrom.Length);

			// for each index passed
			foreach(int index in IndexFrom)
			{
				// if the index is out of range
				if(index < 0 || index >= Count) 
					throw new MediaServerException(MediaServerResult.ParameterError);

				// move the place to 
				if(index < IndexTo) 
					IndexTo--;

				items.Add(m_Items[index]);
			}

			// remove the items
			foreach(object item in items)
			{
				// Removes by value, which assumes each item object appears only once in the list;
				// the same index passed twice is collected twice.
				m_Items.Remove(item);
			}

			// inster the items into the place asked for.
			// should insert at IndexTo++ instead of IndexTo 
		    // the indexes will be one less than it should have if we dont increment it.
			foreach(object item in items)
			{
				// Post-increment keeps the moved items together in the order given by IndexFrom,
				// starting at the adjusted target.
				m_Items.Insert(IndexTo++, item);
			}

			// update all the timestamps
			__UpdateTimestamps();
		}

		public void ShuffleMedia()
		{
			if(m_Items.Count == 0) return;

			int begin = 0; // beginning index of the subset to shuffle
			int end = m_Items.Count; // ending index of the subset to shuffle

			int i = begin;
			Random rnd = new Random();
			ulong bound = 2;
			while (++i != end)
			{
				ulong ceil = 0x00007fff;
				ulong n = (ulong)(rnd.Next() & 0x00007fff); // use 15 bits for Next()
				// Widens n 15 bits at a time until its range covers bound, so n % bound can reach
				// every index once the list is longer than 0x7fff items; ceil is capped so the
				// shift stops at ulong.MaxValue.
				while (ceil < bound && ceil != ulong.MaxValue)
				{
					n = (n << 15) | (ulong)(rnd.Next() & 0x00007fff); // shift 15 bits for another Next()
					ceil = (ceil << 15) | 0x00007fff; // expand our bound the same amount
				}

				// exchange items
				MediaItem item = (MediaItem)m_Items[i];
				// Swaps item i with a random index in [0, i] (n % bound, bound = i + 1), an
				// inside-out Fisher-Yates pass; the item order changes but each item keeps its own
				// media extents.
				m_Items[i] = m_Items[begin + (int)(n % bound)];
				m_Items[begin + (int)(n % bound)] = item;
				++bound;
			}

			// update all the timestamps
			__UpdateTimestamps();
		}

		public void GetMediaTimes(int index, out long TimeStart, out long TimeEnd, out long MediaTimeStart, out long MediaTimeEnd)
		{
			if(index < 0 || index >= Count) throw new MediaServerException(MediaServerResult.ParameterError);

			MediaTrackItem item = (MediaTrackItem)m_Items[index];
			TimeStart = item.TrackTimeStart;
			TimeEnd = item.TrackTimeEnd;
			MediaTimeStart = item.MediaTimeStart;
			MediaTimeEnd = item.MediaTimeEnd;
		}

		public void SetMediaDuration(int index, long Duration)
		{
			if(index < 0 || index >= Count) throw new MediaServerException(MediaServerResult.ParameterError);

			MediaTrackItem item = (MediaTrackItem)m_Items[index];
			// The change is relative to the current track length, so later items move by diff
			// only; e.g. changing a length from 10 to 15 shifts every later item 5 later.
			long diff = Duration - (item.TrackTimeEnd - item.TrackTimeStart);
			item.TrackTimeEnd = item.TrackTimeStart + Duration;
			// Media end is set from the media start, so a trimmed start point is kept.
			item.MediaTimeEnd = item.MediaTimeStart + Duration;
			for(int i=index+1; i<Count; i++)
			{
				item = (MediaTrackItem)m_Items[i];
				item.TrackTimeStart += diff;
				item.TrackTimeEnd += diff;
			}
		}

		public IPMediaItem GetMediaItemLite(int index)
		{
			if(index < 0 || index >= Count) throw new MediaServerException(MediaServerResult.ParameterError);

			MediaTrackItem item = (MediaTrackItem)m_Items[index];
			// Only sets ID and DisplayName from the track row, without UpdateFromDB, and the
			// result is not cached.
			IPMediaItem mediaitem = (IPMediaItem)MediaContext.CreateItem(item.MediaItemType);
			mediaitem.ID = item.MediaItemID;
			mediaitem.DisplayName = item.DisplayName;
			return mediaitem;
		}

		#region MediaTrack subclass-specific methods

		/// <summary>
		/// Determines if the media type passed is valid for the particular track
		/// Default is true, signifying we'll accept any media into "generic"
		/// IMediaCollection object.
		/// </summary>
		/// <param name="type">Type of item being added to track</param>
		/// <returns>Whether or not that item will be accepted into the track</returns>
		public virtual bool IsValidMedia(ItemTypes type) { return true; }


		/// <summary>
		/// Return the duration of the item. This value is used to set the duration
		/// when items are added to the track. Default is 0, signifiying we don't
		/// need or can't find duration. Empty duration items are then given a
		/// default duration.
		/// </summary>
		/// <param name="item">The item to get the duration for</param>
		/// <returns>Duration of the item</returns>
		protected virtual long GetDuration(MediaItem item)
		{
			return 0;
		}

		#endregion

		#region Private Implementation

		// update all timestamps once data has moved around. Note that this neglects
		// blanks, because we're moving media around, it won't keep the blanks in the 
		// same position.
		private void __UpdateTimestamps()
		{
			MediaTrackItem item;

			// note that the track never starts past 0
			long TrackStartTime = 0;

			// iterate all the tracks
			for (int i = 0; i < m_Items.Count; ++i)
			{
				// grab the track item
				item = (MediaTrackItem)m_Items[i];

				// grab the track item "extents"
				long MediaTimeStart = item.MediaTimeStart;
				long MediaTimeEnd = item.MediaTimeEnd;

				// Because the media is moving around, it ends up being backwards.
				// like, 10 sec to 0 sec.. so we'll compensate here and recalculate the
				// start until the media has ended, which is actually when the previous
				// media ends which is set in TrackStartTime.
				long TrackEndTime = TrackStartTime + (MediaTimeEnd - MediaTimeStart);

				// set the extents
				item.TrackTimeStart = TrackStartTime;
				item.TrackTimeEnd = TrackEndTime;

				// have the next item start where this one ends.
				TrackStartTime = TrackEndTime;
			}
		}

		private void __OnItemsChanged(System.Collections.IList rows)
		{
			// Any change to the item list clears the whole cache, because cached objects are found
			// by type and ID, not by position, and entries for removed media would otherwise stay
			// alive.
			m_CachedItems.Clear();
		}

		#endregion
	}

	[Serializable]
	public class AudioTrack : MediaTrack
	{
		public AudioTrack()
		{
			ItemType = ItemTypes.AudioTrack;
		}

		#region Audio Track subclass-specific methods

		public override bool IsValidMedia(ItemTypes type)
		{
			return type == ItemTypes.Audio;
		}

		protected override long GetDuration(MediaItem item)
		{
			return ((IPPropertiesAudio)item).aDuration;
		}

		#endregion
	}

	[Serializable]
	public class VideoTrack : MediaTrack
	{
		public VideoTrack()
		{
			ItemType = ItemTypes.VideoTrack;
		}

		#region Video Track subclass-specific methods

		public override bool IsValidMedia(ItemTypes type)
		{
			return type == ItemTypes.Video;
		}

		protected override long GetDuration(MediaItem item)
		{
			return ((IPPropertiesVideo)item).vDuration;
		}

		#endregion
	}

	[Serializable]
	public class ImageTrack : MediaTrack
	{
		public ImageTrack()
		{
			ItemType = ItemTypes.ImageTrack;
		}

		#region Image Track subclass-specific methods

		public override bool IsValidMedia(ItemTypes type)
		{
			return type == ItemTypes.Image;
		}

		protected override long GetDuration(MediaItem item)
		{
			return 0;
		}

		#endregion
	}

    [Serializable]
	[DataTable("PlaylistItem")]
	public class MediaTrackItem : MediaItem
	{
		private int m_PlaylistID = 0;
		private ItemTypes m_PlaylistType = ItemTypes.Unknown;
		/// <summary>
		/// -1 for the index and the time fields is the starting value until the track sets them.
		/// </summary>
		private int m_TrackIndex = -1;

		private long m_TrackTimeStart = -1;
		private long m_TrackTimeEnd = -1;
		private long m_MediaTimeStart = -1;
		private long m_MediaTimeEnd = -1;
		private int m_MediaItemID = 0;
		private ItemTypes m_MediaItemType = ItemTypes.Unknown;

		#region Constructor methods

		public MediaTrackItem()
		{
			ItemType = ItemTypes.TrackItem;
		}

		public MediaTrackItem(IPMediaItem item)
		{
			ItemType = ItemTypes.TrackItem;
			DisplayName = item.DisplayName;
			MediaItemID = item.ID;
			MediaItemType = item.ItemType;
		}

		#endregion

		#region Interface implementation

		[DataField("PlaylistID")]
		public int PlaylistID
		{
			get { return m_PlaylistID; }
			// Each setter marks the row changed only when the value really changes, so assigning
			// the same time again leaves the row unchanged.
			set {
				if(m_PlaylistID != value)
				{
					Invalidate();
					m_PlaylistID = value;
				}
			}
		}

		[DataField("PlaylistType")]
		public ItemTypes PlaylistType
		{
			get { return m_PlaylistType; }
			set {
				if(m_PlaylistType != value)
				{
					Invalidate();
					m_PlaylistType = value;
				}
			}
		}

		[DataField("TrackIndex")]
		public int TrackIndex
		{
			get { return m_TrackIndex; }
			set {
				if(m_TrackIndex != value)
				{
					Invalidate();
					m_TrackIndex = value;
				}
			}
		}

		[DataField("TrackTimeStart")]
		public long TrackTimeStart
		{
			get { return m_TrackTimeStart; }
			set {
				if(m_TrackTimeStart != value){
					Invalidate();
					m_TrackTimeStart = value;
				}
			}
		}

		[DataField("TrackTimeEnd")]
		public long TrackTimeEnd
		{
			get { return m_TrackTimeEnd; }
			set {
				if(m_TrackTimeEnd != value)
				{
					Invalidate();
					m_TrackTimeEnd = value;
				}
			}
		}

		[DataField("MediaTimeStart")]
		public long MediaTimeStart
		{
			get { return m_MediaTimeStart; }
			set {
				if(m_MediaTimeStart != value)
				{
					Invalidate();
					m_MediaTimeStart = value;
				}
			}
		}

		[DataField("MediaTimeEnd")]
		public long MediaTimeEnd
		{
			get { return m_MediaTimeEnd; }
			set {
				if(m_MediaTimeEnd != value)
				{
					Invalidate();
					m_MediaTimeEnd = value;
				}
			}
		}

		[DataField("MediaItemID")]
		public int MediaItemID
		{
			get { return m_MediaItemID; }
			set {
				if(m_MediaItemID != value)
				{
					Invalidate();
					m_MediaItemID = value;
				}
			}
		}

		[DataField("MediaItemType")]
		public ItemTypes MediaItemType
		{
			get { return m_MediaItemType; }
			set {
				if(m_MediaItemType != value)
				{
					Invalidate();
					m_MediaItemType = value;
				}
			}
		}

		#endregion

		void Invalidate()
		{
			ChangedFlags |= ChangedFlags.Undefined;
		}
	}
}
