using System;

namespace BraviVia.MediaServer
{
	#region Class BaseTag

	/// <summary>
	/// Base Class for Tag definitions
	/// </summary>
	[Serializable]
	public class BaseTag : MediaItem, IPPropertiesTag
	{
		#region Constructor
		
		/// <summary>
		/// Non-Bound Constructor
		/// </summary>
		public BaseTag()
		{
		}

		/// <summary>
		/// Bound Constructor
		/// </summary>
		/// <param name="context">Reference to a IPMediaContext object</param>
		public BaseTag(IPMediaContext context) : base(context) 
		{
		}

		#endregion

		#region KeywordID Property

		/// <summary>
		/// KeywordID, MediaItemID and MetadataID start at 0, which stands for no link to a keyword,
		/// media item or metadata set.
		/// </summary>
		private int m_KeywordID = 0;

		/// <summary>
		/// Returns the ID of the keyword associated with this tag.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("KeywordID")]
		public int KeywordID 
		{
			get { return m_KeywordID; }
			set 
			{
				// Tag setters set no change flags; only CheckValue runs before the value is
				// stored.
				this.CheckValue(value);
				m_KeywordID=value;
			}
		}

		#endregion
		
		#region MediaItemID Property

		private int m_MediaItemID = 0;

		/// <summary>
		/// Returns the ID of the media item associated with this tag.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("MediaItemID")]
		public int MediaItemID 
		{
			get { return m_MediaItemID; }
			set 
			{
				this.CheckValue(value);
				m_MediaItemID=value;
			}
		}

		#endregion

		#region MetadataID Property

		private int m_MetadataID = 0;

		/// <summary>
		/// Returns the ID of the metadata set associated with this tag.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("MetadataID")]
		public int MetadataID 
		{
			get { return m_MetadataID; }
			set 
			{
				this.CheckValue(value);
				m_MetadataID=value;
			}
		}

		#endregion

		#region InPoint Property

		/// <summary>
		/// -1 marks that no in point has been set, which keeps it apart from a tag that starts at
		/// tick 0.
		/// </summary>
		private long m_InPoint = -1L;

		/// <summary>
		/// Returns the start of this tag in media clock ticks, of -1.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("InPoint")]
		public long InPoint 
		{
			get { return m_InPoint; }
			set 
			{
				this.CheckValue(value);
				m_InPoint=value;
			}
		}

		#endregion

		#region OutPoint Property

		/// <summary>
		/// -1 marks that no out point has been set; InPoint and OutPoint are not checked against
		/// each other here.
		/// </summary>
		private long m_OutPoint = -1L;

		/// <summary>
		/// Returns the end of this tag in media clock ticks, of -1.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("OutPoint")]
		public long OutPoint 
		{
			get { return m_OutPoint; }
			set 
			{
				this.CheckValue(value);
				m_OutPoint=value;
			}
		}

		#endregion
	}

	#endregion

	#region Class AudioTag

	/// <summary>
	/// Contains information about tags on audio media items
	/// </summary>
	[Serializable]
	[DataTable("AudioTag")]
	public class AudioTag : BaseTag
	{
		#region Constructor

		/// <summary>
		/// Non-bound constructor
		/// </summary>
		public AudioTag()
		{
			// Sets the item type so that this tag maps to the AudioTag table.
			base.ItemType = BraviVia.MediaServer.ItemTypes.AudioTag;
		}

		/// <summary>
		/// Bound constructor
		/// </summary>
		/// <param name="context">Reference to a IPMediaContext object</param>
		public AudioTag(IPMediaContext context) : base(context) 
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.AudioTag;
		}

		#endregion
	}

	#endregion

	#region Class VideoTag

	/// <summary>
	/// Contains information about tags on video media items
	/// </summary>
	[Serializable]
	[DataTable("VideoTag")]
	public class VideoTag : BaseTag
	{
		#region Constructor

		/// <summary>
		/// Non-bound constructor
		/// </summary>
		public VideoTag()
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.VideoTag;
		}

		/// <summary>
		/// Bound constructor
		/// </summary>
		/// <param name="context">Reference to a IPMediaContext object</param>
		public VideoTag(IPMediaContext context) : base(context) 
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.VideoTag;
		}

		#endregion
	}

	#endregion

	#region Class ImageTag

	/// <summary>
	/// Contains information about tags on image media items
	/// </summary>
	[Serializable]
	[DataTable("ImageTag")]
	public class ImageTag : BaseTag
	{
		#region Constructor

		/// <summary>
		/// Non-bound constructor
		/// </summary>
		public ImageTag()
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.ImageTag;
		}

		/// <summary>
		/// Bound constructor
		/// </summary>
		/// <param name="context">Reference to a IPMediaContext object</param>
		public ImageTag(IPMediaContext context) : base(context) 
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.ImageTag;
		}

		#endregion
	}

	#endregion
}
