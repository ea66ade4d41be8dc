using System;
using System.ComponentModel;

namespace BraviVia.MediaServer
{
	#region Class BaseKeyword

	/// <summary>
	/// Base class for keyword definitions
	/// </summary>
	[Serializable]
	public class BaseKeyword : MediaItem, IPPropertiesKeyword
	{
		#region Constructor

		/// <summary>
		/// Non-bound constructor.
		/// </summary>
		public BaseKeyword()
		{
		}

		/// <summary>
		/// Bound constructor.
		/// </summary>
		public BaseKeyword(IPMediaContext context) : base(context) 
		{
		}

		#endregion

		#region Type Property

		/// <summary>
		/// BaseKeyword has no DataTable attribute, so only its Audio, Video and Image subclasses
		/// map to a table.
		/// </summary>
		private int m_Type = 0;

		/// <summary>
		/// Returns an application-specific value that can be used to categorize
		/// tags of the same type.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Type")]
		public int Type 
		{
			get { return m_Type; }
			set 
			{
				// Keyword setters, unlike the variation setters, set no ChangedFlags bit; only
				// CheckValue runs before the store.
				this.CheckValue(value);
				m_Type=value;
			}
		}

		#endregion

		#region Description Property

		/// <summary>
		/// The column is sized to 1024 by the DataField attribute; this class checks no length
		/// before storing.
		/// </summary>
		private string m_Description = string.Empty;

		/// <summary>
		/// Returns a description of the keyword.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Description",Size=1024)]
		public string Description 
		{
			get { return m_Description; }
			set 
			{
				this.CheckValue(value);
				m_Description=value;
			}
		}

		#endregion
	}

	#endregion

	#region Class AudioKeyword

	/// <summary>
	/// Represents a keyword for an audio media item.
	/// </summary>
	[Serializable]
	[DataTable("AudioKeyword")]
	public class AudioKeyword : BaseKeyword
	{
		#region Constructor

		/// <summary>
		/// Non-Bound constructor.
		/// </summary>
		public AudioKeyword()
		{
			// Each keyword subclass only sets its own item type; its fields all come from
			// BaseKeyword.
			base.ItemType = BraviVia.MediaServer.ItemTypes.AudioKeyword;
		}

		/// <summary>
		/// Bound Constructor.
		/// </summary>
		public AudioKeyword(IPMediaContext context) : base(context)
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.AudioKeyword;
		}

		#endregion
	}

	#endregion

	#region Class VideoKeyword

	/// <summary>
	/// Represents a keyword for a video media item
	/// </summary>
	[Serializable]
	[DataTable("VideoKeyword")]
	public class VideoKeyword : BaseKeyword
	{
		#region Constructor

		/// <summary>
		/// Non-bound Constructor
		/// </summary>
		public VideoKeyword()
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.VideoKeyword;
		}

		/// <summary>
		/// Bound Constructor
		/// </summary>
		public VideoKeyword(IPMediaContext context) : base(context) 
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.VideoKeyword;
		}

		#endregion
	}

	#endregion

	#region Class ImageKeyword

	/// <summary>
	/// Represents a keyword for an image media item
	/// </summary>
	[Serializable]
	[DataTable("ImageKeyword")]
	public class ImageKeyword : BaseKeyword
	{
		#region Constructor

		/// <summary>
		/// Non-bound Constructor
		/// </summary>
		public ImageKeyword()
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.ImageKeyword;
        }

		/// <summary>
		/// Bound Constructor
		/// </summary>
		public ImageKeyword(IPMediaContext context) : base(context) 
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.ImageKeyword;
		}

		#endregion
	}

	#endregion
}
