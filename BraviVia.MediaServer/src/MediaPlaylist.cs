/*
 * Represents a playlist as a list of tracks, each holding track items, loaded from the database on
 * first use. Most list members first call __UpdateFromDB, which queries the playlist's track items
 * and rebuilds tracks from their TrackIndex values; edits then work on m_Items, and tracks taken
 * out wait in m_RemovedItems. Saving runs a transaction whose OnItemAdded, OnItemUpdated and
 * OnItemRemoving callbacks queue the inserts, updates and deletes of track items so the stored
 * rows match memory. Subclasses fix the track type each index may hold, and the static
 * OnDbItemRemoving deletes track items pointing at a removed media item.
 */
using System;
using System.Text;
using System.Collections;
using BraviVia.QUASL;

namespace BraviVia.MediaServer
{
  /// <summary>
  /// Summary description for MediaPlaylist.
  /// </summary>
  ///

  [Serializable]
  public class MediaPlaylist : MediaItem, IPMediaPlaylist, IPExecuteTransaction
  {
    //-----------------------------------------------------------------
    protected MediaPlaylist()
    {
      // Only subclasses construct playlists; their constructors call FinalConstruct, which sets
      // the concrete ItemType again along with the display name.
      ItemType = ItemTypes.Playlist;
    }

    //-----------------------------------------------------------------
    public static IPMediaPlaylist CreateForType(IPMediaContext context, ItemTypes itemType)
    {
      // Audio, video and image map to their playlist types; any other type returns null.
      ItemTypes playlistItemType;

      // convert to corresponding playlist item
      if (itemType == ItemTypes.Audio)
      {
        playlistItemType = ItemTypes.AudioPlaylist;
      }
      else if (itemType == ItemTypes.Video)
      {
        playlistItemType = ItemTypes.VideoPlaylist;
      }
      else if (itemType == ItemTypes.Image)
      {
        playlistItemType = ItemTypes.ImagePlaylist;
      }
      else
      {
        return null;
      }

      return (IPMediaPlaylist)context.CreateItem(playlistItemType);
    }

    //-----------------------------------------------------------------
    public static IPMediaPlaylist CreateFromQuery(IPMediaQuery query)
    {
      // An empty query gives null, as does a first item whose type has no playlist or track; only
      // the first item's type is read, every query item then goes into one track, and that track
      // is already in the playlist while it fills.
      if (query.Count == 0)
      {
        return null;
      }

      // try to get the type by the first item in the query
      IPMediaItem firstItem = (IPMediaItem)query[0];

      // try to create playlist and track for this type
      IPMediaPlaylist playlist = CreateForType(query.MediaContext, firstItem.ItemType);
      if (playlist == null)
      {
        return null;
      }
      IPMediaTrack track = MediaTrack.CreateForType(query.MediaContext, firstItem.ItemType);
      if (track == null)
      {
        return null;
      }

      // add our track
      playlist.Add(track);

      // fill the track with all query items
      for (int i = 0; i < query.Count; i++)
      {
        track.Add(query[i]);
      }

      // return the playlist
      return playlist;
    }

    //-----------------------------------------------------------------
    [DataField("Info")]
    public InfoFlags Info
    {
      get
      {
        return m_Info;
      }
      set
      {
        m_Info = value;
      }
    }


    //-----------------------------------------------------------------
    [DataField("ParentalControl")]
    public ParentalControls ParentalControl
    {
      get
      {
        return m_ParentalControl;
      }
      set
      {
        m_ParentalControl = value;
      }
    }
    
    //-----------------------------------------------------------------
    public IPMediaCollection RemovedItems
    {
      // Returns the live list, not a copy, so the save callbacks' Clear calls empty what callers
      // hold too.
      get
      {
        return m_RemovedItems;
      }
    }

    //-----------------------------------------------------------------
    public override void UpdateDB(bool bSyncFiles)
    {
      // Saves the playlist through a transaction, and its tracks are saved by the OnItem
      // callbacks. Errors are traced and passed on.
      if (MediaContext == null)
      {
        throw new MediaServerException(MediaServerResult.NotConnected);
      }

      // A read-only item list can't be saved.
      if (m_Items.IsReadOnly == true)
      {
        throw new MediaServerException(MediaServerResult.IsReadOnly);
      }

      // A stored playlist loads its tracks before saving, so none are lost and a later access
      // does not reload over the items in memory.
      __UpdateFromDB();

      try
      {
        IPMediaTransaction trans = (IPMediaTransaction)MediaContext.CreateItem(ItemTypes.Transaction);

        trans.AddMedia(this, TransactionFlags.AddOrUpdate);

        MediaContext.GetDatabase().ExecuteTransaction(trans, ExecuteTransactionFlags.Clear);
      }
      catch (Exception e)
      {
        PTrace.DERR(e.ToString());
        throw;
      }
    }

    //-----------------------------------------------------------------
    public override void UpdateFromDB()
    {
      // The base reload runs every time, but tracks load only once per instance: once
      // m_UpdatedFromDB is set, __UpdateFromDB returns at once.
      base.UpdateFromDB();
      __UpdateFromDB();
    }

    //-----------------------------------------------------------------
    public static void OnDbItemRemoving(IPMediaContext context, IPMediaItem item)
    {
      // Items without IPPropertiesTags are ignored.
      IPPropertiesTags ppt = item as IPPropertiesTags;
      if (ppt == null)
      {
        return;
      }

      // Removing track items can raise this handler again, and the static flag stops that
      // recursion. The flag is reset even if an exception is thrown.
      if (InsideOnDbItemRemoving == true)
      {
        return;
      }

      // The flag is static, so it is shared by all playlists and threads while a removal runs.
      InsideOnDbItemRemoving = true; // prevent recursion

      try
      {
        IPMediaQuery query = (IPMediaQuery)context.CreateItem(ItemTypes.MediaQuery);
        query.QueryItemType = ItemTypes.TrackItem;
        // The D format writes the type as its number: an item with ID 42 gives (MediaItemID = 42)
        // AND (MediaItemType = n), n being the enum's numeric value.
        query.Condition = String.Format("(MediaItemID = {0}) AND (MediaItemType = {1})", item.ID, item.ItemType.ToString("D"));
        query.Execute();

        // A removal transaction is built only when track items reference the item.
        if (query.Count > 0)
        {
          IPMediaTransaction trans = (IPMediaTransaction)context.CreateItem(ItemTypes.Transaction);
          trans.RemoveMediaCollection(query, TransactionFlags.Clear);
          context.GetDatabase().ExecuteTransaction(trans, ExecuteTransactionFlags.Clear);
        }
      }
      finally
      {
        InsideOnDbItemRemoving = false; // prevent recursion
      }
    }

    //-----------------------------------------------------------------
    public void OnItemAdding(IPMediaTransaction trans)
    {
    }

    //-----------------------------------------------------------------
    public void OnItemAdded(IPMediaTransaction trans)
    {
      // Runs after the playlist row is added, so its new ID is known and is stamped onto each
      // track and track item before the items are queued.
      for (int i = 0; i < m_Items.Count; ++i)
      {
        MediaTrack track = (MediaTrack)m_Items[i];
        track.PlaylistID = ID;

        for (int j = 0; j < track.TrackItems.Count; ++j)
        {
          MediaTrackItem trackItem = (MediaTrackItem)track.TrackItems[j];
          trackItem.PlaylistID = ID;
        }

        // Only track items are queued, not the track objects; loading rebuilds tracks from each
        // item's TrackIndex, so a track without items is not stored.
        trans.AddMediaCollection(track.TrackItems, TransactionFlags.Clear);
        track.RemovedItems.Clear();
      }

      m_RemovedItems.Clear();
      // Memory now matches what is being saved, so marking it loaded keeps a later access from
      // loading the stored items into tracks that already hold them.
      m_UpdatedFromDB = true;
    }

    //-----------------------------------------------------------------
    public void OnItemUpdating(IPMediaTransaction trans)
    {
    }

    //-----------------------------------------------------------------
    public void OnItemUpdated(IPMediaTransaction trans)
    {
      for (int i = 0; i < m_Items.Count; ++i)
      {
        MediaTrack track = (MediaTrack)m_Items[i];

        for (int j = 0; j < track.TrackItems.Count; ++j)
        {
          MediaTrackItem trackItem = (MediaTrackItem)track.TrackItems[j];
          // Unchanged items are skipped; a changed item with ID 0 has no row yet and is added, any
          // other is updated.
          if (trackItem.ChangedFlags != ChangedFlags.Clear)
          {
            if (trackItem.ID == 0)
            {
              // new item
              trans.AddMedia(trackItem, TransactionFlags.Clear);
            }
            else
            {
              // update item
              trans.UpdateMedia(trackItem, TransactionFlags.Clear);
            }
          }
        }

        // Items dropped from a track still in the playlist are deleted, and the track's removal
        // list is emptied.
        trans.RemoveMediaCollection(track.RemovedItems, TransactionFlags.Clear);
        track.RemovedItems.Clear();
      }

      // Tracks taken out of the playlist lose both their remaining items and the items they had
      // dropped earlier.
      for (int i = 0; i < m_RemovedItems.Count; ++i)
      {
        MediaTrack track = (MediaTrack)m_RemovedItems[i];

        trans.RemoveMediaCollection(track.TrackItems, TransactionFlags.Clear);
        trans.RemoveMediaCollection(track.RemovedItems, TransactionFlags.Clear);
        track.RemovedItems.Clear();
      }

      m_RemovedItems.Clear();
    }

    //-----------------------------------------------------------------
    public void OnItemRemoving(IPMediaTransaction trans)
    {
      // Deleting the playlist deletes the items of current and removed tracks, including items
      // already dropped from a track.
      for (int i = 0; i < m_Items.Count; ++i)
      {
        MediaTrack track = (MediaTrack)m_Items[i];
        trans.RemoveMediaCollection(track.TrackItems, TransactionFlags.Clear);
        trans.RemoveMediaCollection(track.RemovedItems, TransactionFlags.Clear);
        track.RemovedItems.Clear();
      }
      for (int i = 0; i < m_RemovedItems.Count; ++i)
      {
        MediaTrack track = (MediaTrack)m_RemovedItems[i];
        trans.RemoveMediaCollection(track.TrackItems, TransactionFlags.Clear);
        trans.RemoveMediaCollection(track.RemovedItems, TransactionFlags.Clear);
        track.RemovedItems.Clear();
      }
      m_RemovedItems.Clear();
    }

    //-----------------------------------------------------------------
    public void OnItemRemoved(IPMediaTransaction trans)
    {
    }

    // Implementation of System.Collections.Ilist

    //-----------------------------------------------------------------
    public bool Contains(int ID, ItemTypes ItemType)
    {
      // Lookup by ID and type is not supported; both overloads throw NotSupported.
      throw new MediaServerException(MediaServerResult.NotSupported);
    }

    //-----------------------------------------------------------------
    public int[] IndexOf(int ID, ItemTypes ItemType)
    {
      throw new MediaServerException(MediaServerResult.NotSupported);
    }

    //-----------------------------------------------------------------
    public bool IsReadOnly
    {
      get
      {
        return m_Items.IsReadOnly;
      }
    }

    //-----------------------------------------------------------------
    public object this[int index]
    {
      get
      {
        // Reading loads the tracks first; setting an index throws, so tracks change only through
        // Add, Insert and the removal methods.
        if (!m_UpdatedFromDB)
        {
          __UpdateFromDB();
        }
        return m_Items[index];
      }

      set
      {
        throw new MediaServerException(MediaServerResult.NotSupported);
      }
    }

    //-----------------------------------------------------------------
    public void RemoveAt(int index)
    {
      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB();
      }
      // The removed track waits in m_RemovedItems until the next save deletes its items.
      __RemoveAt(index);
    }

    //-----------------------------------------------------------------
    public void Insert(int index, object value)
    {
      // Validity depends on the target index through GetTrackItemType and is checked before
      // loading: an ImagePlaylist takes an image track at 0, an audio track at 1 and nothing
      // elsewhere.
      if (this.__IsValidTrack(index, value) == false)
      {
        throw new MediaServerException(MediaServerResult.InvalidMediaType);
      }

      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB();
      }
      __Insert(index, value);
    }

    //-----------------------------------------------------------------
    public void Remove(object value)
    {
      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB();
      }
      // A value not in the list is ignored.
      int index = this.IndexOf(value);
      if (index >= 0)
      {
        __RemoveAt(index);
      }
    }

    //-----------------------------------------------------------------
    public bool Contains(object value)
    {
      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB();
      }
      return m_Items.Contains(value);
    }

    //-----------------------------------------------------------------
    public void Clear()
    {
      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB();
      }
      __Clear();
    }

    //-----------------------------------------------------------------
    public int IndexOf(object value)
    {
      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB();
      }
      return m_Items.IndexOf(value);
    }

    //-----------------------------------------------------------------
    public int Add(object value)
    {
      // Reading Count loads the tracks, so the checked index is the position after loading: a
      // stored audio playlist already holds a track at 0, so a second audio track is checked at
      // index 1, maps to Unknown and is rejected, while a new playlist with ID 0 loads nothing and
      // checks index 0.
      if (this.__IsValidTrack(this.Count, value) == false)
      {
        throw new MediaServerException(MediaServerResult.InvalidMediaType);
      }

      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB();
      }
      return __Add(value);
    }

    //-----------------------------------------------------------------
    public bool IsFixedSize
    {
      get
      {
        return m_Items.IsFixedSize;
      }
    }

    //-----------------------------------------------------------------
    public bool IsSynchronized
    {
      get
      {
        return m_Items.IsSynchronized;
      }
    }

    //-----------------------------------------------------------------
    public int Count
    {
      get
      {
        // For a playlist with ID 0 the load returns without setting the flag, so each call checks
        // again and the count reflects only tracks added in memory.
        if (!m_UpdatedFromDB) 
        {
          __UpdateFromDB();
        }

        return m_Items.Count;
      }
    }

    //-----------------------------------------------------------------
    public void CopyTo(System.Array array, int index)
    {
      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB(); 
      }

      m_Items.CopyTo(array, index);
    }

    //-----------------------------------------------------------------
    public object SyncRoot
    {
      get
      {
        return m_Items.SyncRoot;
      }
    }

    //-----------------------------------------------------------------
    public System.Collections.IEnumerator GetEnumerator()
    {
      if (!m_UpdatedFromDB)
      {
        __UpdateFromDB();
      }
      return m_Items.GetEnumerator();
    }

    //-----------------------------------------------------------------
    protected void FinalConstruct(ItemTypes itemType)
    {
      // The display name uses the translated <ItemType>.DisplayName string, or the enum name when
      // GetString returns null, followed by the local current date and time in parentheses.
      string sDisplayName = itemType.ToString() + ".DisplayName";
      string sType = Translator.theTranslator.GetString(sDisplayName);

      if (sType == null)
      {
        sType = itemType.ToString();
      }
      ItemType = itemType;

      DisplayName = String.Format("{0} ({1})", sType, DateTime.Now.ToString());
    }

    //-----------------------------------------------------------------
    protected virtual ItemTypes GetTrackItemType(int index)
    {
      // The base playlist accepts a Track at every index; subclasses narrow this per index.
      return ItemTypes.Track;
    }

    //-----------------------------------------------------------------
    private static bool InsideOnDbItemRemoving = false;

    //-----------------------------------------------------------------
    private InfoFlags m_Info = InfoFlags.Clear;
    private ParentalControls m_ParentalControl = ParentalControls.DVD_General;
    /// <summary>
    /// Set once tracks are loaded or after the first save; the list members check it to load
    /// lazily.
    /// </summary>
    private bool m_UpdatedFromDB = false;
    /// <summary>
    /// Current tracks in order, each TrackIndex equal to its position.
    /// </summary>
    private MediaItemCollection m_Items = new MediaItemCollection();
    /// <summary>
    /// Tracks taken out since the last save, kept so the save can delete their items.
    /// </summary>
    private MediaItemCollection m_RemovedItems = new MediaItemCollection();

    //-----------------------------------------------------------------
    public void __RemoveAt(int index)
    {
      // These double-underscore members skip loading and type checks, so callers must have done
      // both.
      MediaTrack track = (MediaTrack)m_Items[index];
      track.Clear(); // marked as deleted and contained items added
      m_RemovedItems.Add(track);

      m_Items.RemoveAt(index);

      // renumber the remaining items
      for (int i = index; i < m_Items.Count; i++)
      {
        // Later tracks shift down: removing index 1 of four tracks renumbers the old 2 and 3 to 1
        // and 2.
        track = (MediaTrack)m_Items[i];
        track.TrackIndex = i;
      }
    }

    //-----------------------------------------------------------------
    public void __Insert(int index, object value)
    {
      MediaTrack track = (MediaTrack)value;
      // The track takes this playlist's ID and type; for an unsaved playlist the ID is 0 until
      // OnItemAdded stamps the real one.
      track.PlaylistID = ID;
      track.PlaylistType = ItemType;
      track.TrackIndex = index;
      m_Items.Insert(index, track);

      // renumber the other items
      for (int i = index + 1; i < m_Items.Count; i++)
      {
        // Inserting X at 0 into A, B gives X at 0, A at 1, B at 2.
        track = (MediaTrack)m_Items[i];
        track.TrackIndex = i;
      }
    }

    //-----------------------------------------------------------------
    public int __Add(object value)
    {
      MediaTrack track = (MediaTrack)value;
      track.PlaylistID = ID;
      track.PlaylistType = ItemType;
      track.TrackIndex = Count; // count == last index + 1
      return m_Items.Add(track);
    }

    //-----------------------------------------------------------------
    public void __Clear()
    {
      // Every track goes to m_RemovedItems so the next save deletes its items.
      for (int i = 0; i < m_Items.Count; ++i)
      {
        MediaTrack track = (MediaTrack)m_Items[i];
        track.Clear(); // marked as deleted and contained items added
        m_RemovedItems.Add(track);
      }
      m_Items.Clear();
    }

    //-----------------------------------------------------------------
    private bool __IsValidTrack(int index, Object value)
    {
      // Anything that isn't an IPMediaTrack is refused, and a track must match the exact type for
      // its index.
      IPMediaTrack track = value as IPMediaTrack;

      if (track == null)
      {
        return false;
      }

      ItemTypes trackItemType = this.GetTrackItemType(index);

      return (track.ItemType == trackItemType);
    }

    //-----------------------------------------------------------------
    private void __UpdateFromDB()
    {
      // NOTE: Called for each public method that may need loaded data.

      if (m_UpdatedFromDB == true)
      {
        return;
      }

      // This avoids continuous load attempts if playlist does not exist.
      if (ID == 0)
      {
        return;
      }

      if (MediaContext == null)
      {
        throw new MediaServerException(MediaServerResult.NotConnected);
      }

      // The flag is set before querying because __Add below reads Count, which calls back into
      // this method; the early flag makes that call return at once.
      m_UpdatedFromDB = true;

      IPMediaQuery query = (IPMediaQuery)MediaContext.CreateItem(ItemTypes.MediaQuery);
      query.QueryItemType = ItemTypes.TrackItem;
      // For playlist ID 7 the condition is (PlaylistID = 7) AND (PlaylistType = n), n being the
      // numeric item type.
      query.Condition = String.Format("(PlaylistID = {0}) AND (PlaylistType = {1})", ID, ItemType.ToString("D"));
      // Items come track by track, sorted by start time inside each track. Tracks are found by
      // each item's TrackIndex.
      query.Sorting = "TrackIndex ASC, TrackTimeStart ASC";

      query.Execute();

      for (int i = 0; i < query.Count; ++i)
      {
        MediaTrackItem trackItem = (MediaTrackItem)query[i];
        MediaTrack track = null;
        // Items arrive in TrackIndex order, so tracks appear in ascending order: items with
        // TrackIndex 0, 0, 1 create track 0, reuse it, then create track 1.
        if (trackItem.TrackIndex < m_Items.Count)
        {
          track = (MediaTrack)m_Items[trackItem.TrackIndex];
        }
        // make sure there's a track since we only create 
        // track items for tracks that allready exists,
        // even if the track was empty (when saved) and 
        // doesn't have any track items
        if (track == null)
        {
          // The new track's type comes from the item's media type; a type with no track kind stops
          // the load with InvalidMediaType.
          track = (MediaTrack)MediaTrack.CreateForType(MediaContext, trackItem.MediaItemType);
          if (track == null)
          {
            throw new MediaServerException(MediaServerResult.InvalidMediaType);
          }
          track.MediaContext = MediaContext;
          track.PlaylistID = ID;
          track.PlaylistType = ItemType;
          track.TrackIndex = i;
          __Insert(trackItem.TrackIndex, track);
        }
        track.TrackItems.Add(trackItem);
      }

      // add at least one audio track
      // NOTE: current playlist implementation needes at least one item
      if (m_Items.Count == 0)
      {
        // The default track has the type allowed at index 0, such as an AudioTrack for an
        // AudioPlaylist; it is added only for a stored playlist that had no items.
        ItemTypes trackItemType = GetTrackItemType(0);
        IPMediaTrack track = (IPMediaTrack)MediaContext.CreateItem(trackItemType);
        __Add(track);
      }
    }
  }

  //-----------------------------------------------------------------
  [Serializable]
  [DataTable("AudioPlaylist")]
  public class AudioPlaylist : MediaPlaylist
  {
    //-----------------------------------------------------------------
    public AudioPlaylist()
    {
      // Sets the concrete type and a display name built from the translated label and the current
      // time.
      FinalConstruct(ItemTypes.AudioPlaylist);
    }

    //-----------------------------------------------------------------
    protected override ItemTypes GetTrackItemType(int index)
    {
      // Audio playlists have one track slot, an AudioTrack at index 0; any other index maps to
      // Unknown and fails validation.
      if (index == 0)
      {
        return ItemTypes.AudioTrack;
      }

      return ItemTypes.Unknown;
    }
  }

  //-----------------------------------------------------------------
  [Serializable]
  [DataTable("VideoPlaylist")]
  public class VideoPlaylist : MediaPlaylist
  {
    //-----------------------------------------------------------------
    public VideoPlaylist()
    {
      FinalConstruct(ItemTypes.VideoPlaylist);
    }

    //-----------------------------------------------------------------
    protected override ItemTypes GetTrackItemType(int index)
    {
      // Video playlists likewise allow only a VideoTrack at index 0.
      if (index == 0)
      {
        return ItemTypes.VideoTrack;
      }

      return ItemTypes.Unknown;
    }
  }

  //-----------------------------------------------------------------
  [Serializable]
  [DataTable("ImagePlaylist")]
  public class ImagePlaylist : MediaPlaylist
  {
    //-----------------------------------------------------------------
    public ImagePlaylist()
    {
      FinalConstruct(ItemTypes.ImagePlaylist);
    }

    //-----------------------------------------------------------------
    protected override ItemTypes GetTrackItemType(int index)
    {
      // Index 0 holds the image track and index 1 an audio track; any other index is refused.
      if (index == 0)
      {
        return ItemTypes.ImageTrack;
      }
      else if (1 == index)
      {
        // optional padding audio tack
        return ItemTypes.AudioTrack;
      }
      else
      {
        return ItemTypes.Unknown;
      }
    }
  }
}
