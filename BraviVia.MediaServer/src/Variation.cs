/*
 * Defines a base for variations and an audio variation that carries the same fifteen audio
 * properties as AudioItem. BaseVariation derives from BaseMedia rather than BaseMedia3, adds no
 * members, and has no DataTable attribute of its own. AudioVariation adds the fields and sets
 * ItemType to AudioVariation in both constructors. Each of its setters calls CheckValue, stores
 * the value, and ORs ChangedFlags.FileFormat into ChangedFlags.
 */
using System;
using System.Data;
using System.Globalization;

namespace BraviVia.MediaServer
{
	#region BaseVariation

	[Serializable]
	public class BaseVariation : BaseMedia
	{
        
		/// <summary>
		/// Neither constructor sets ItemType, so a BaseVariation keeps whatever the base
		/// constructor leaves, and subclasses assign their own type.
		/// </summary>
		public BaseVariation()
		{
		}

		public BaseVariation(IPMediaContext context) : base(context)
		{}
	}
	#endregion

	#region AudioVariation

	/// <summary>
	/// Its fields and properties match AudioItem one for one, but no property here carries
	/// GUIParams and Duration has no TypeConverter. A change to one class is not mirrored in the
	/// other.
	/// </summary>
	[Serializable]
	[DataTable("AudioVariation")]
	public class AudioVariation : BaseVariation, IPPropertiesAudio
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
		/// Language defaults to the invariant culture's LCID, 127; the other numeric fields start
		/// at zero and both Guid fields at Guid.Empty.
		/// </summary>
		private int m_Language = CultureInfo.InvariantCulture.LCID;
		private int m_PeakLevel = 0;
		private Guid m_PreferredCodec = Guid.Empty;
		private int m_SampleRate = 0;
		private int m_StreamCount = 0;
		private int m_StreamIndex = 0;
		private Guid m_StreamSubtype = Guid.Empty;

		public AudioVariation() 
		{ 
			ItemType = ItemTypes.AudioVariation;  
		}

		public AudioVariation(IPMediaContext context) : base(context)
		{
			ItemType = ItemTypes.AudioVariation;
		}
		
		[DataField("AverageLevel")]
		public int aAverageLevel
		{
			get { return m_AverageLevel; }
			set
			{
				// If CheckValue throws, the store and the flag update below are skipped, leaving
				// the old value in place.
				CheckValue(value);

				m_AverageLevel = value;
				// The flag is added on every set, even when the value is unchanged, and existing
				// bits in ChangedFlags stay set.
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		[DataField("BitsPerSample")]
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
		[DataField("Duration")]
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
		/// <summary>
		/// StreamIndex and StreamCount are stored independently; nothing here keeps the index
		/// within the count.
		/// </summary>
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
