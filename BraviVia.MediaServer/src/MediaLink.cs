/*
 * Stores a directed link between two media items as a data row holding each side's ID and item
 * type. The DataTable and DataField attributes map the class to the MediaLink table and each
 * property to its column.
 */
using System;

namespace BraviVia.MediaServer
{
	/// <summary>
  /// This object links a source media item to a destination media item.
	/// </summary>
  ///
  [Serializable]
  [DataTable("MediaLink")]
  public class MediaLink : MediaItem
  {
    //-----------------------------------------------------------------
    public MediaLink()
    {
      ItemType = ItemTypes.MediaLink;
    }

    //-----------------------------------------------------------------
    public MediaLink(IPMediaItem Src, IPMediaItem Dst, IPDbAdapter Adapter)
    {
      ItemType = ItemTypes.MediaLink;

      // Only the ID and type are copied, so the link doesn't follow later changes to either item.
      SrcID = Src.ID;
      SrcType = Src.ItemType;

      DstID = Dst.ID;
      DstType = Dst.ItemType;
    }

    //-----------------------------------------------------------------
    [DataField("SrcID")]
    public int SrcID
    {
      get
      {
        return m_SrcID;
      }
      set
      {
        m_SrcID = value;
      }
    }

    //-----------------------------------------------------------------
    [DataField("SrcType")]
    public ItemTypes SrcType
    {
      get
      {
        return m_SrcType;
      }
      set
      {
        m_SrcType = value;
      }
    }

    //-----------------------------------------------------------------
    [DataField("DstID")]
    public int DstID
    {
      get
      {
        return m_DstID;
      }
      set
      {
        m_DstID = value;
      }
    }

    //-----------------------------------------------------------------
    [DataField("DstType")]
    public ItemTypes DstType
    {
      get
      {
        return m_DstType;
      }
      set
      {
        m_DstType = value;
      }
    }

    //-----------------------------------------------------------------
    private int m_SrcID = 0;
    /// <summary>
    /// Until set, both ends hold ID 0 and type Unknown; the parameterless constructor leaves them
    /// so.
    /// </summary>
    private ItemTypes m_SrcType = ItemTypes.Unknown;
    private int m_DstID = 0;
    private ItemTypes m_DstType = ItemTypes.Unknown;
  }
}
