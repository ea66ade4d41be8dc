/*
 * Holds the format metadata of an audio item in fifteen backing fields, each exposed through a
 * property. Each setter passes the new value to CheckValue, stores it, and then ORs
 * ChangedFlags.FileFormat into ChangedFlags. The DataTable and DataField attributes tag the class
 * and each property with a name. RadioItem derives from this class and reuses every property.
 */
using System;
using System.Data;
using System.Globalization;
using System.ComponentModel;

namespace BraviVia.MediaServer
{
	#region AudioItem

	[Serializable]
	[DataTable("AudioItem")]
	public class AudioItem : BaseMedia3, IPPropertiesAudio
	{
		
		private int m_AverageLevel = 0;
		private int m_BitsPerSample = 0;
		private int	m_BitRate = 0;
		private int m_BeatsPerMinute = 0;
		private int m_Channels = 0;
		private int m_CompressionType = 0;
		private int m_CompressionSubtype = 0;
		private long m_Duration = 0;
		/// <summary>
		/// The language defaults to the invariant culture's LCID, 127, rather than to zero like the
		/// other numeric fields.
		/// </summary>
		private int m_Language = CultureInfo.InvariantCulture.LCID;
		private int m_PeakLevel = 0;
		private Guid m_PreferredCodec = Guid.Empty;
		private int m_SampleRate = 0;
		private int m_StreamCount = 0;
		private int m_StreamIndex = 0;
		private Guid m_StreamSubtype = Guid.Empty;


		/// <summary>
		/// Both constructors set ItemType after the base constructor has run, so the Audio value
		/// set here overrides anything the base assigned. A subclass constructor runs later still
		/// and can replace it.
		/// </summary>
		public AudioItem() 
		{ 
			ItemType = ItemTypes.Audio;  
		}

		public AudioItem(IPMediaContext context) : base(context)
		{
			ItemType = ItemTypes.Audio;
		}

		[DataField("AverageLevel")]
		public int aAverageLevel
		{
			get { return m_AverageLevel; }
			set
			{
				// CheckValue runs before the store, so if it throws, neither the field nor
				// ChangedFlags changes.
				CheckValue(value);

				m_AverageLevel = value;
				// The flag is ORed in on every set, even when the new value equals the old one,
				// and other bits already in ChangedFlags are kept; nothing in this class clears
				// it.
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}

		/// <summary>
		/// Only BitsPerSample, BitRate, Channels, Duration, SampleRate and StreamSubtype carry
		/// GUIParams(true); the other properties here have no GUIParams attribute.
		/// </summary>
		[DataField("BitsPerSample")]
		[GUIParams(true)]
		public int aBitsPerSample
		{
			get { return m_BitsPerSample; }
			set
			{
				CheckValue(value);

				m_BitsPerSample = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}

		[DataField("BitRate")]
		[GUIParams(true)]
		public int aBitRate
		{
			get { return m_BitRate; }
			set
			{
				CheckValue(value);

				m_BitRate = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}

		[DataField("BeatsPerMinute")]
		public int aBeatsPerMinute
		{ 
			get { return m_BeatsPerMinute; }
			set 
			{ 
				CheckValue(value);

				m_BeatsPerMinute = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}

		[DataField("Channels")]
		[GUIParams(true)]
		public int aChannels
		{ 
			get { return m_Channels; }
			set 
			{ 
				CheckValue(value);

				m_Channels = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("CompressionType")]
		public int aCompressionType
		{ 
			get { return m_CompressionType; }
			set 
			{ 
				CheckValue(value);

				m_CompressionType = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("CompressionSubtype")]
		public int aCompressionSubtype
		{ 
			get { return m_CompressionSubtype; }
			set 
			{ 
				CheckValue(value);

				m_CompressionSubtype = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		/// <summary>
		/// DurationConverter is attached through the ComponentModel TypeConverter attribute, so
		/// TypeDescriptor-based tools convert this long through it. It is the only property in this
		/// class with a converter.
		/// </summary>
		[DataField("Duration")]
		[TypeConverter(typeof(DurationConverter))]
		[GUIParams(true)]
		public long aDuration
		{ 
			get { return m_Duration; }
			set 
			{ 
				CheckValue(value);

				m_Duration = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("Language")]
		public int aLanguage
		{ 
			get { return m_Language; }
			set 
			{ 
				CheckValue(value);

				m_Language = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("PeakLevel")]
		public int aPeakLevel
		{ 
			get { return m_PeakLevel; }
			set 
			{ 
				CheckValue(value);

				m_PeakLevel = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("PreferredCodec")]
		public Guid aPreferredCodec
		{ 
			get { return m_PreferredCodec; }
			set 
			{ 
				CheckValue(value);

				m_PreferredCodec = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("SampleRate")]
		[GUIParams(true)]
		public int aSampleRate
		{ 
			get { return m_SampleRate; }
			set 
			{ 
				CheckValue(value);

				m_SampleRate = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("StreamCount")]
		public int aStreamCount
		{ 
			get { return m_StreamCount; }
			set 
			{ 
				CheckValue(value);

				m_StreamCount = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("StreamIndex")]
		public int aStreamIndex
		{ 
			get { return m_StreamIndex; }
			set 
			{ 
				CheckValue(value);

				m_StreamIndex = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
		[DataField("StreamSubtype")]
		[GUIParams(true)]
		public Guid aStreamSubtype
		{ 
			get { return m_StreamSubtype; }
			set 
			{ 
				CheckValue(value);

				m_StreamSubtype = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
	}
	#endregion
}
