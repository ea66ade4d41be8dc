using System;

namespace BraviVia.MediaServer
{
	#region Class BaseMetadata

	/// <summary>
	/// Base Class for Metadata definitions
	/// </summary>
	[Serializable]
	public class BaseMetadata : MediaItem, IPPropertiesMetadata
	{
		#region Constructor
		
		/// <summary>
		/// Non-Bound Constructor
		/// </summary>
		public BaseMetadata()
		{
		}

		/// <summary>
		/// Bound Constructor
		/// </summary>
		/// <param name="context">Reference to a IPMediaContext object</param>
		public BaseMetadata(IPMediaContext context) : base(context) 
		{
		}

		#endregion

		#region MediaItemID Property

		/// <summary>
		/// This is a separate field from BaseTag.MediaItemID; both map to a column named
		/// MediaItemID in their own tables.
		/// </summary>
		private int m_MediaItemID = 0;

		/// <summary>
		/// Returns the ID of the media item associated with this metadata set.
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

		#region Data1 Property

		/// <summary>
		/// The four Data fields are each sized to 64 by the DataField attribute; their meaning is
		/// left to the caller.
		/// </summary>
		private string m_Data1 = string.Empty;

		/// <summary>
		/// Returns the Data1 field from this metadata item.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Data1",Size=64)]
		public string Data1 
		{
			get { return m_Data1; }
			set 
			{
				this.CheckValue(value);
				m_Data1=value;
			}
		}
		
		#endregion

		#region Data2 Property

		private string m_Data2 = string.Empty;

		/// <summary>
		/// Returns the Data2 field from this metadata item.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Data2",Size=64)]
		public string Data2 
		{
			get { return m_Data2; }
			set 
			{
				this.CheckValue(value);
				m_Data2=value;
			}
		}
		#endregion

		#region Data3 Property

		private string m_Data3 = string.Empty;

		/// <summary>
		/// Returns the Data3 field from this metadata item.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Data3",Size=64)]
		public string Data3 
		{
			get { return m_Data3; }
			set 
			{
				this.CheckValue(value);
				m_Data3=value;
			}
		}

		#endregion

		#region Data4 Property

		private string m_Data4 = string.Empty;

		/// <summary>
		/// Returns the Data4 field from this metadata item.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Data4",Size=64)]
		public string Data4 
		{
			get { return m_Data4; }
			set 
			{
				this.CheckValue(value);
				m_Data4=value;
			}
		}

		#endregion
	}

	#endregion

	#region Class AudioMetadata

	/// <summary>
	/// Contains information about metadata on audio media items
	/// </summary>
	[Serializable]
	[DataTable("AudioMetadata")]
	public class AudioMetadata : BaseMetadata
	{
		#region Constructor

		/// <summary>
		/// Non-bound constructor
		/// </summary>
		public AudioMetadata()
		{
			// Sets the item type so that this metadata set maps to the AudioMetadata table.
			base.ItemType = BraviVia.MediaServer.ItemTypes.AudioMetadata;
		}

		/// <summary>
		/// Bound constructor
		/// </summary>
		/// <param name="context">Reference to a IPMediaContext object</param>
		public AudioMetadata(IPMediaContext context) : base(context) 
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.AudioMetadata;
        }

		#endregion
	}

	#endregion

	#region Class VideoMetadata

	/// <summary>
	/// Contains information about metadata on video media items
	/// </summary>
	[Serializable]
	[DataTable("VideoMetadata")]
	public class VideoMetadata : BaseMetadata
	{
		#region Constructor

		/// <summary>
		/// Non-bound constructor
		/// </summary>
		public VideoMetadata()
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.VideoMetadata;
		}

		/// <summary>
		/// Bound constructor
		/// </summary>
		/// <param name="context">Reference to a IPMediaContext object</param>
		public VideoMetadata(IPMediaContext context) : base(context) 
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.VideoMetadata;
		}

		#endregion
	}

	#endregion

	#region Class ImageMetadata

	/// <summary>
	/// Contains information about metadata on image media items
	/// </summary>
	[Serializable]
	[DataTable("ImageMetadata")]
	public class ImageMetadata : BaseMetadata
	{
		#region Constructor

		/// <summary>
		/// Non-bound constructor
		/// </summary>
		public ImageMetadata()
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.ImageMetadata;
		}

		/// <summary>
		/// Bound constructor
		/// </summary>
		/// <param name="context">Reference to a IPMediaContext object</param>
		public ImageMetadata(IPMediaContext context) : base(context)
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.ImageMetadata;
		}

		#endregion
	}

	#endregion
}
