/*
 * Holds the format metadata of a video item that carries both an audio track and a video track,
 * implementing the audio and video property interfaces on one object. The audio properties keep
 * the a-prefixed names used by AudioItem but map to DataField names starting with A. The video
 * properties map to names starting with V, so the two sets never share a field name. Every setter
 * calls CheckValue, stores the value, and ORs ChangedFlags.FileFormat into ChangedFlags.
 */
using System;
using System.Data;
using System.Globalization;

namespace BraviVia.MediaServer
{
	#region VideoItem

	[Serializable]
	[DataTable("VideoItem")]
	public class VideoItem : BaseMedia3, IPPropertiesAudio, IPPropertiesVideo
	{
		
		/// <summary>
		/// Fields prefixed m_A back the audio properties and fields prefixed m_V back the video
		/// ones. The two groups never share storage, even for matching concepts such as duration,
		/// bit rate or codec.
		/// </summary>
		private int m_AAverageLevel = 0;
		private int m_ABitsPerSample = 0;
		private int m_ABitRate = 0;
		private int m_ABeatsPerMinute = 0;
		private int m_AChannels = 0;
		private int m_ACompressionType = 0;
		private int m_ACompressionSubtype = 0;
		private long m_ADuration = 0;
		/// <summary>
		/// Audio language defaults to the invariant culture's LCID, 127; the video group has no
		/// language field.
		/// </summary>
		private int m_ALanguage = CultureInfo.InvariantCulture.LCID;
		private int m_APeakLevel = 0;
		private Guid m_APreferredCodec = Guid.Empty;
		private int m_ASampleRate = 0;
		private int m_AStreamCount = 0;
		private int m_AStreamIndex = 0;
		private Guid m_AStreamSubtype = Guid.Empty;

		private double m_VAspectRatio = 0;
		private int m_VBitsPerPixel = 0;
		private int	m_VBitRate = 0;
		private int m_VCompressionType = 0;
		private int m_VCompressionSubtype = 0;
		/// <summary>
		/// Video display mode starts as DisplayModes.Standard; the remaining numeric fields start
		/// at zero.
		/// </summary>
		private DisplayModes m_VDisplayMode = DisplayModes.Standard;
		private long m_VDuration = 0;
		private double m_VFramerate = 0;
		private int m_VHeight = 0;
		private Guid m_VPreferredCodec = Guid.Empty;
		private int m_VStreamCount = 0;
		private int m_VStreamIndex = 0;
		private Guid m_VStreamSubtype = Guid.Empty;
		private int m_VWidth = 0;


		/// <summary>
		/// ItemType is set after the base constructor runs, so Video replaces any value the
		/// BaseMedia3 constructor left.
		/// </summary>
		public VideoItem() 
		{ 
			ItemType = ItemTypes.Video;  
		}

		public VideoItem(IPMediaContext context) : base(context)
		{
			ItemType = ItemTypes.Video;
		}


		[DataField("AAverageLevel")]
		public int aAverageLevel
		{
			get { return m_AAverageLevel; }
			set
			{
				// CheckValue comes first, so a throw from it leaves both the field and
				// ChangedFlags unchanged.
				CheckValue(value);

				m_AAverageLevel = value;
				// Audio and video setters raise the same FileFormat flag, so ChangedFlags cannot
				// tell which track changed. The flag is also set when the value does not change.
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		[DataField("ABitsPerSample")]
		[GUIParams(true)]
		public int aBitsPerSample
		{
			get { return m_ABitsPerSample; }
			set
			{
				CheckValue(value);

				m_ABitsPerSample = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		[DataField("ABitRate")]
		[GUIParams(true)]
		public int aBitRate
		{
			get { return m_ABitRate; }
			set
			{
				CheckValue(value);

				m_ABitRate = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}

		[DataField("ABeatsPerMinute")]
		public int aBeatsPerMinute
		{ 
			get { return m_ABeatsPerMinute; }
			set 
			{ 
				CheckValue(value);

				m_ABeatsPerMinute = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}

		[DataField("AChannels")]
		[GUIParams(true)]
		public int aChannels
		{ 
			get { return m_AChannels; }
			set 
			{ 
				CheckValue(value);

				m_AChannels = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("ACompressionType")]
		public int aCompressionType
		{ 
			get { return m_ACompressionType; }
			set 
			{ 
				CheckValue(value);

				m_ACompressionType = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("ACompressionSubtype")]
		public int aCompressionSubtype
		{ 
			get { return m_ACompressionSubtype; }
			set 
			{ 
				CheckValue(value);

				m_ACompressionSubtype = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		/// <summary>
		/// aDuration and vDuration are separate fields, so setting one leaves the other as it was.
		/// Neither has the DurationConverter that AudioItem's Duration carries.
		/// </summary>
		[DataField("ADuration")]
		[GUIParams(true)]
		public long aDuration
		{ 
			get { return m_ADuration; }
			set 
			{ 
				CheckValue(value);

				m_ADuration = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("ALanguage")]
		public int aLanguage
		{ 
			get { return m_ALanguage; }
			set 
			{ 
				CheckValue(value);

				m_ALanguage = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("APeakLevel")]
		public int aPeakLevel
		{ 
			get { return m_APeakLevel; }
			set 
			{ 
				CheckValue(value);

				m_APeakLevel = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("APreferredCodec")]
		public Guid aPreferredCodec
		{ 
			get { return m_APreferredCodec; }
			set 
			{ 
				CheckValue(value);

				m_APreferredCodec = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("ASampleRate")]
		[GUIParams(true)]
		public int aSampleRate
		{ 
			get { return m_ASampleRate; }
			set 
			{ 
				CheckValue(value);

				m_ASampleRate = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("AStreamCount")]
		public int aStreamCount
		{ 
			get { return m_AStreamCount; }
			set 
			{ 
				CheckValue(value);

				m_AStreamCount = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("AStreamIndex")]
		public int aStreamIndex
		{ 
			get { return m_AStreamIndex; }
			set 
			{ 
				CheckValue(value);

				m_AStreamIndex = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("AStreamSubtype")]
		[GUIParams(true)]
		public Guid aStreamSubtype
		{ 
			get { return m_AStreamSubtype; }
			set 
			{ 
				CheckValue(value);

				m_AStreamSubtype = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}

		/// <summary>
		/// Aspect ratio is stored apart from vWidth and vHeight and is not recomputed when they
		/// change. For example, setting width 1920 and height 1080 leaves a fresh item's ratio at 0
		/// unless it is also set to about 1.78.
		/// </summary>
		[DataField("VAspectRatio")]
		public double vAspectRatio
		{ 
			get { return m_VAspectRatio; }
			set 
			{ 
				CheckValue(value);

				m_VAspectRatio = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VBitsPerPixel")]
		[GUIParams(true)]
		public int vBitsPerPixel
		{ 
			get { return m_VBitsPerPixel; }
			set 
			{ 
				CheckValue(value);

				m_VBitsPerPixel = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VBitRate")]
		[GUIParams(true)]
		public int vBitRate
		{ 
			get { return m_VBitRate; }
			set 
			{ 
				CheckValue(value);

				m_VBitRate = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VCompressionType")]
		public int vCompressionType
		{ 
			get { return m_VCompressionType; }
			set 
			{ 
				CheckValue(value);

				m_VCompressionType = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VCompressionSubtype")]
		public int vCompressionSubtype
		{ 
			get { return m_VCompressionSubtype; }
			set 
			{ 
				CheckValue(value);

				m_VCompressionSubtype = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VDisplayMode")]
		public DisplayModes vDisplayMode
		{ 
			get { return m_VDisplayMode; }
			set 
			{ 
				CheckValue(value);

				m_VDisplayMode = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VDuration")]
		[GUIParams(true)]
		public long vDuration
		{ 
			get { return m_VDuration; }
			set 
			{ 
				CheckValue(value);

				m_VDuration = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		/// <summary>
		/// The property is named vFrameRate and its DataField VFrameRate, while the backing field
		/// is m_VFramerate with a lower-case r.
		/// </summary>
		[DataField("VFrameRate")]
		[GUIParams(true)]
		public double vFrameRate
		{ 
			get { return m_VFramerate; }
			set 
			{ 
				CheckValue(value);

				m_VFramerate = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VHeight")]
		[GUIParams(true)]
		public int vHeight
		{ 
			get { return m_VHeight; }
			set 
			{ 
				CheckValue(value);

				m_VHeight = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VPreferredCodec")]
		public Guid vPreferredCodec
		{ 
			get { return m_VPreferredCodec; }
			set 
			{ 
				CheckValue(value);

				m_VPreferredCodec = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		/// <summary>
		/// vStreamCount and vStreamIndex are stored independently of each other and of the audio
		/// stream count and index; nothing here checks that an index falls below its count.
		/// </summary>
		[DataField("VStreamCount")]
		public int vStreamCount
		{ 
			get { return m_VStreamCount; }
			set 
			{ 
				CheckValue(value);

				m_VStreamCount = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VStreamIndex")]
		public int vStreamIndex
		{ 
			get { return m_VStreamIndex; }
			set 
			{ 
				CheckValue(value);

				m_VStreamIndex = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("VStreamSubtype")]
		[GUIParams(true)]
		public Guid vStreamSubtype
		{ 
			get { return m_VStreamSubtype; }
			set 
			{ 
				CheckValue(value);

				m_VStreamSubtype = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		/// <summary>
		/// GUIParams(true) marks the audio bits per sample, bit rate, channels, duration, sample
		/// rate and stream subtype, and the video bits per pixel, bit rate, duration, frame rate,
		/// height, stream subtype and width; the other properties carry none.
		/// </summary>
		[DataField("VWidth")]
		[GUIParams(true)]
		public int vWidth
		{ 
			get { return m_VWidth; }
			set 
			{ 
				CheckValue(value);

				m_VWidth = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
	}
	#endregion
}
