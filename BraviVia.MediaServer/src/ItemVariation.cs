using System;

namespace BraviVia.MediaServer
{
	#region Class VideoVariation

	/// <summary>
	/// Represents a variation of a video media item
	/// </summary>
	[Serializable]
	[DataTable("VideoVariation")]
	public class VideoVariation : BaseVariation, IPPropertiesAudio, IPPropertiesVideo
	{
		#region Constructor

		/// <summary>
		/// Non-bound constructor
		/// </summary>
		public VideoVariation()
		{
			// Both constructors stamp the item type after the base constructor runs, so a base
			// default is overwritten and the record maps to the VideoVariation table.
			base.ItemType = BraviVia.MediaServer.ItemTypes.VideoVariation;
		}

		/// <summary>
		/// Bound-constructor
		/// </summary>
		public VideoVariation(IPMediaContext context) : base(context) 
		{
			// The bound constructor hands the context to the base first; the item type is then set
			// the same way as in the non-bound constructor.
			base.ItemType = BraviVia.MediaServer.ItemTypes.VideoVariation;
		}

		#endregion

		#region aAverageLevel Property

		/// <summary>
		/// Stored as an int even though the summary speaks of a 1.0 to 0.0 level; any scaling
		/// between the two is not done in this class.
		/// </summary>
		private int m_AAverageLevel = 0;

		/// <summary><para>
		/// Returns the audio average sample level as a floating point value, from 1.0 to 0.0.
		/// </para>
		/// This is the average absolute value of the audio samples in the file.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("AAverageLevel")]
		public int aAverageLevel 
		{
			get { return m_AAverageLevel; }
			set 
			{
				// Every setter calls CheckValue before it stores anything, so if CheckValue
				// throws, the field and the change flags stay as they were.
				this.CheckValue(value);
				m_AAverageLevel=value;
				// Every audio and video setter ORs in the FileFormat flag, so a value set to what
				// it already holds still marks the format as changed.
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aBitsPerSample Property

		private int m_ABitsPerSample = 0;

		/// <summary><para>
		/// Returns the number of audio bits per sample for linear PCM formats.  
		/// </para><para>
		/// This value is 0 for other than linear PCM audio formats.
		/// </para>
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("ABitsPerSample")]
		public int aBitsPerSample 
		{
			get { return m_ABitsPerSample; }
			set 
			{
				this.CheckValue(value);
				m_ABitsPerSample=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aBitRate Property

		/// <summary>
		/// Per the summary the unit is kbit/s, so 128 means 128 kbit/s, not 128 bit/s.
		/// </summary>
		private int m_ABitRate = 0;

		/// <summary><para>
		/// Returns the bit rate of the audio stream of the associated audio variation, or 
		/// 0 if the audio type is unknown.
		/// </para>
		/// NOTE: The value for files id kbits/second.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("ABitRate")]
		public int aBitRate 
		{
			get { return m_ABitRate; }
			set 
			{
				this.CheckValue(value);
				m_ABitRate=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aBeatsPerMinute Property

		/// <summary>
		/// Fixed point times 1000, so 85.5 bpm is kept as 85500 and 0 means unknown.
		/// </summary>
		private int m_ABeatsPerMinute = 0;

		/// <summary><para>
		/// Returns the approximate beats per minute value for the associated audio variation,
		/// or 0 if not known.
		/// </para>
		/// NOTE: This is a floating point value times 1000.  For example, 86 beats per minute is returned
		/// as 86000.  85.5 beats per minute is returned as 85500.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("ABeatsPerMinute")]
		public int aBeatsPerMinute 
		{
			get { return m_ABeatsPerMinute; }
			set 
			{
				this.CheckValue(value);
				m_ABeatsPerMinute=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aChannels Property

		private int m_AChannels = 0;

		/// <summary>
		/// Returns the number of channels of audio.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("AChannels")]
		public int aChannels 
		{
			get { return m_AChannels; }
			set 
			{
				this.CheckValue(value);
				m_AChannels=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aCompressionType Property

		/// <summary>
		/// Holds a four-character code packed into an int, so byte order decides how the characters
		/// read back.
		/// </summary>
		private int m_ACompressionType = 0;

		/// <summary><para>
		/// Returns an integer representing the audio compression type of the audio stream found in the
		/// associated variation. This value is generally equivalent to the first four bytes of the 
		/// GUID returned by aStreamSubtype.
		/// </para><para>
		/// Interpreting this ulong value requires separating it into four characters, and comparing it
		/// to known codec/compressors (with accommodations for the machine's "endianization"). Standard
		/// PC-based, microsoft compression types are described in the ImmCodec.cs file.
		/// </para>
		/// NOTE: Only four ASCII chars - possibly including unprintable values - are stored in the first part of the
		/// specified integer.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("ACompressionType")]
		public int aCompressionType 
		{
			get { return m_ACompressionType; }
			set 
			{
				this.CheckValue(value);
				m_ACompressionType=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aCompressionSubtype Property

		private int m_ACompressionSubtype = 0;

		/// <summary><para>
		/// Returns the subtype of the audio codec.  Unfortunately, this value has very little value
		/// for distinguishing most audio codecs.
		/// </para><para>
		/// An interpretation of this ulong is suggested with the use of the CODEC_ constants defined
		/// in the ImmCodec.cs file.  
		/// </para><para>
		/// Only 4 ASCII chars - possibly including unprintable values - are stored in the first part of the
		/// specified integer.
		/// </para>
		/// NOTE: Only 4 ASCII chars - possibly including unprintable values - are stored in the first part of the
		/// specified integer.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("ACompressionSubtype")]
		public int aCompressionSubtype 
		{
			get { return m_ACompressionSubtype; }
			set 
			{
				this.CheckValue(value);
				m_ACompressionSubtype=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aDuration Property

		/// <summary>
		/// Held in media clock ticks; dividing by 10,000 gives milliseconds, so 30,000,000 ticks is
		/// 3,000 ms.
		/// </summary>
		private long m_ADuration = 0L;

		/// <summary><para>
		/// Returns the duration, in media clock ticks, of the audio contained in the associated 
		/// variation.  Returns 0 if no audio is contained in the variation.
		/// </para>
		/// NOTE: The resulting duration may not accurately reflect the actual length of
		/// the audio, as it only shows the length of the audio stream.  In some cases, a recording
		/// system may "pad" the audio stream so that it matches the length of the video stream.
		/// The value returned is also "Time" from a stopwatch, not an actual value from a clock.  To convert
		/// the value to MS (millsecond) - suitable values for an MS-based time format - divide the value by 10,000.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("ADuration")]
		public long aDuration 
		{
			get { return m_ADuration; }
			set 
			{
				this.CheckValue(value);
				m_ADuration=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aLanguage Property

		/// <summary>
		/// The default is the invariant culture's LCID rather than 0, so a new variation starts
		/// with that language value until one is set.
		/// </summary>
		private int m_ALanguage = System.Globalization.CultureInfo.InvariantCulture.LCID;

		/// <summary><para>
		/// Returns the language of the associated audio variation.  
		/// </para><para>
		/// For example, if the Japanese
		/// language is used, a value of 0x411 (1041) will be returned.
		/// 0 means no language was specified. 
		/// </para>
		/// NOTE: The value returned is an LCID value equivalent to the language ID portion of the LCID representation (thus LCIDS with varying sorting, 
		/// DBCS, etc, are not represented in this value, other then the low word of the LCID).
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("ALanguage")]
		public int aLanguage 
		{
			get { return m_ALanguage; }
			set 
			{
				this.CheckValue(value);
				m_ALanguage=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aPeakLevel Property

		private int m_APeakLevel = 0;

		/// <summary><para>
		/// Returns the peak sample level of the audio in the associated variation (floating 
		/// point value 1.0 -0.0).
		/// </para>
		/// This value is the maximum sample level of a audio sample in the media item.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("APeakLevel")]
		public int aPeakLevel 
		{
			get { return m_APeakLevel; }
			set 
			{
				this.CheckValue(value);
				m_APeakLevel=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aPreferredCodec Property

		/// <summary>
		/// Guid.Empty is what marks that no preferred codec has been recorded.
		/// </summary>
		private System.Guid m_APreferredCodec = System.Guid.Empty;

		/// <summary><para>
		/// Returns the GUID of the preferred codec for the associated audio variation.
		/// </para><para>
		/// This is the optimal codec for this format - typically the codec that was used
		/// when the variation was created, or the codec that is specified as the preferred
		/// codec in the media server compression rules.
		/// If no codec information has been specified, this GUID will be zero. 
		/// </para>
		/// NOTE: We typically return the preferred video codec along with the audio as we 
		/// might want to reproduce an audio/video file in WAV-formatted files (no video) in the future.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("APreferredCodec")]
		public System.Guid aPreferredCodec 
		{
			get { return m_APreferredCodec; }
			set 
			{
				this.CheckValue(value);
				m_APreferredCodec=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aSampleRate Property

		private int m_ASampleRate = 0;

		/// <summary><para>
		/// Returns the audio samples per second of the audio in the variation, or 
		/// 0 if no audio exists.  
		/// </para>
		/// NOTE: This value is in Hertz.  The value returned from a high-quality 
		/// CD is typically 44100 (44.1 KHz).
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("ASampleRate")]
		public int aSampleRate 
		{
			get { return m_ASampleRate; }
			set 
			{
				this.CheckValue(value);
				m_ASampleRate=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aStreamCount Property

		/// <summary>
		/// aStreamCount and aStreamIndex are stored apart and are not checked against each other
		/// here.
		/// </summary>
		private int m_AStreamCount = 0;

		/// <summary>
		/// Returns the count of audio streams in the variation.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("AStreamCount")]
		public int aStreamCount 
		{
			get { return m_AStreamCount; }
			set 
			{
				this.CheckValue(value);
				m_AStreamCount=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aStreamIndex Property

		/// <summary>
		/// Starts at 0, which is the index of the first stream in the usual case.
		/// </summary>
		private int m_AStreamIndex = 0;

		/// <summary><para>
		/// Returns the zero-based index (range 1 to AStreamCount) of the first audio stream in the variation.
		/// </para><para>
		/// Typically, this value is 0. The StreamCount property should also be referenced to
		/// determine the number of audio streams available in the associated audio variation.
		/// </para>
		/// NOTE: All supported codecs support up to 4 audio streams. 
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("AStreamIndex")]
		public int aStreamIndex 
		{
			get { return m_AStreamIndex; }
			set 
			{
				this.CheckValue(value);
				m_AStreamIndex=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region aStreamSubtype Property

		/// <summary>
		/// May stay Guid.Empty when the stream type could not be read, so readers must handle the
		/// empty GUID.
		/// </summary>
		private System.Guid m_AStreamSubtype = System.Guid.Empty;

		/// <summary><para>
		/// Returns the unique GUID representing the subtype of the audio component of
		/// the associated variation.
		/// </para>
		/// NOTE: The returned GUID can be GUID.Empty if the media item represents a progressive download file.
		/// In this case, the type of audio stream cannot be determined.  The BitRate has been known to help evaluate
		/// sample file formats.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("AStreamSubtype")]
		public System.Guid aStreamSubtype 
		{
			get { return m_AStreamSubtype; }
			set 
			{
				this.CheckValue(value);
				m_AStreamSubtype=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion


		#region vAspectRatio Property

		/// <summary>
		/// Width over height, so 1920x1080 gives 1.777...; 0 means no video.
		/// </summary>
		private double m_VAspectRatio = 0;

		/// <summary><para>
		/// Returns the video aspect ratio of the associated variation, as a floating point value 
		/// representing the ratio width to height, or 0 if no video exists.  
		/// </para>
		/// NOTE: For 4:3 NTSC, this value will return 1.33333334.  For a wider format, 16:9 NTSC or PAL, this
		/// value will return 1.7777778.  For fixed ratio, progogrssive download file with a fixed size of 320x240, 
		/// this value will return 1.33333334.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VAspectRatio")]
		public double vAspectRatio 
		{
			get { return m_VAspectRatio; }
			set 
			{
				this.CheckValue(value);
				m_VAspectRatio=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vBitsPerPixel Property

		private int m_VBitsPerPixel = 0;

		/// <summary>
		/// Returns the video BPP (bits per pixel) of the associated media item, or 0 if no vidoe exists.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VBitsPerPixel")]
		public int vBitsPerPixel 
		{
			get { return m_VBitsPerPixel; }
			set 
			{
				this.CheckValue(value);
				m_VBitsPerPixel=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vBitRate Property

		private int m_VBitRate = 0;

		/// <summary><para>
		/// Returns the bit rate of the video stream of the associated variation, or 0 if
		/// the video type is unknown.  
		/// </para>
		/// NOTE: The value for files id kbits/second.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VBitRate")]
		public int vBitRate 
		{
			get { return m_VBitRate; }
			set 
			{
				this.CheckValue(value);
				m_VBitRate=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vCompressionType Property

		private int m_VCompressionType = 0;

		/// <summary>
		/// Returns an integer representing the video compression type of the video stream found in the
		/// associated variation. This value is generally equivalent to the first four bytes of the 
		/// GUID returned by vStreamSubtype. 
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VCompressionType")]
		public int vCompressionType 
		{
			get { return m_VCompressionType; }
			set 
			{
				this.CheckValue(value);
				m_VCompressionType=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vCompressionSubtype Property

		private int m_VCompressionSubtype = 0;

		/// <summary><para>
		/// Returns the subtype of the video codec.  
		/// </para><para>
		/// An interpretation of this value is suggested with the use of the CODEC_ constants defined
		/// in the ImmCodec.cs file.
		/// </para>
		/// NOTE: Only four ASCII chars - possibly including unprintable values - are stored in the first part of the
		/// specified integer.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VCompressionSubtype")]
		public int vCompressionSubtype 
		{
			get { return m_VCompressionSubtype; }
			set 
			{
				this.CheckValue(value);
				m_VCompressionSubtype=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vDisplayMode Property

		private DisplayModes m_VDisplayMode = DisplayModes.Standard;

		/// <summary>
		/// Returns the suggest display mode for the media item.
		/// </summary>
		/// <exception cref="MediaServerException">
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VDisplayMode")]
		public DisplayModes vDisplayMode 
		{
			get { return m_VDisplayMode; }
			set 
			{
				this.CheckValue(value);
				m_VDisplayMode=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vDuration Property

		/// <summary>
		/// Same tick scale as aDuration, so both durations can be compared directly.
		/// </summary>
		private long m_VDuration = 0L;

		/// <summary><para>
		/// Returns the duration, in media clock ticks, of the video in the associated variation,
		/// or 0 if no video is stored in the variation.
		/// </para>
		/// NOTE: The value returned is "Time" from a stopwatch, not an actual value from a clock.
		/// To convert the value to MS (millsecond) - suitable values for a MS-based time format - divide the
		/// value by 10,000.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VDuration")]
		public long vDuration 
		{
			get { return m_VDuration; }
			set 
			{
				this.CheckValue(value);
				m_VDuration=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vFrameRate Property

		/// <summary>
		/// Although the summary speaks of a times-1000 value, this field is a double, so 29.97 and
		/// 29970 can both be stored; the value's scale has to stay consistent wherever it is read
		/// and written.
		/// </summary>
		private double m_VFramerate = 0;

		/// <summary><para>
		/// Returns the frame rate of the video in the associated variation (in fields per second),
		/// or 0 if no video exists. 
		/// </para>
		/// NOTE: The value is a floating point value multiplied by 1000 (to represent video)
		/// data practically.  For example, 29.97 frames per second is typically shown as 29970.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VFrameRate")]
		public double vFrameRate 
		{
			// The getter reads m_VFramerate, whose lower-case r differs from the property name.
			get { return m_VFramerate; }
			set 
			{
				this.CheckValue(value);
				m_VFramerate=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vHeight Property

		private int m_VHeight = 0;

		/// <summary>
		/// Returns the height of the video in pixels, or 0 if no video exists.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VHeight")]
		public int vHeight 
		{
			get { return m_VHeight; }
			set 
			{
				this.CheckValue(value);
				m_VHeight=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vPreferredCodec Property

		private System.Guid m_VPreferredCodec = System.Guid.Empty;

		/// <summary><para>
		/// Returns the GUID of the preferred codec for the associated video variation.
		/// </para><para>
		/// This is the optimal codec for this format - typically the codec that was used
		/// when the variation was created, or the codec that is specified as the preferred
		/// codec in the media server compression rules.
		/// If no codec information has been specified, this GUID will be zero.
		/// </para>
		/// NOTE: This value will be something like the ANIMATED_WMV GUID.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VPreferredCodec")]
		public System.Guid vPreferredCodec 
		{
			get { return m_VPreferredCodec; }
			set 
			{
				this.CheckValue(value);
				m_VPreferredCodec=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vStreamCount Property

		private int m_VStreamCount = 0;

		/// <summary>
		/// Returns the number of video streams in the variation.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VStreamCount")]
		public int vStreamCount 
		{
			get { return m_VStreamCount; }
			set 
			{
				this.CheckValue(value);
				m_VStreamCount=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vStreamIndex Property

		/// <summary>
		/// The same rule as for audio applies: 0 is the first stream, and the value is not
		/// range-checked against vStreamCount here.
		/// </summary>
		private int m_VStreamIndex = 0;

		/// <summary><para>
		/// Returns the zero-based index (range 1 to VStreamCount) of the first video stream 
		/// in the variation.
		/// </para><para>
		/// Typically, this value is 0. The StreamCount property should also be referenced to
		/// determine the number of video streams available in the associated video variation.
		/// </para>
		/// NOTE: All supported codecs support up to four video streams. 
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VStreamIndex")]
		public int vStreamIndex 
		{
			get { return m_VStreamIndex; }
			set 
			{
				this.CheckValue(value);
				m_VStreamIndex=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vStreamSubtype Property

		private System.Guid m_VStreamSubtype = System.Guid.Empty;

		/// <summary><para>
		/// Returns the unique GUID representing the subtype of the video component of
		/// the associated variation.
		/// </para>
		/// NOTE: The returned GUID can be GUID.Empty if the media item represents a progressive download file.
		/// In this case, the type of video stream cannot be determined.  The BitRate has been known to help evaluate
		/// sample file formats.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VStreamSubtype")]
		public System.Guid vStreamSubtype 
		{
			get { return m_VStreamSubtype; }
			set 
			{
				this.CheckValue(value);
				m_VStreamSubtype=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region vWidth Property

		private int m_VWidth = 0;

		/// <summary>
		/// Returns the width of the video in the associated variation in pixels, 
		/// or 0 if no video exists.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("VWidth")]
		public int vWidth 
		{
			get { return m_VWidth; }
			set 
			{
				this.CheckValue(value);
				m_VWidth=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion
	}

	#endregion

	#region Class ImageVariation

	/// <summary>
	/// Represents a variation for an image-based media item
	/// </summary>
	[Serializable]
	[DataTable("ImageVariation")]
	public class ImageVariation : BaseVariation, IPPropertiesImage
	{
		#region Constructor

		/// <summary>
		/// Non-bound Constructor
		/// </summary>
		public ImageVariation()
		{
			// Sets the item type so that this record maps to the ImageVariation table rather than
			// to a video one.
			base.ItemType = BraviVia.MediaServer.ItemTypes.ImageVariation;
		}

		/// <summary>
		/// Bound-Constructor.
		/// </summary>
		public ImageVariation(IPMediaContext context) : base(context)
		{
			base.ItemType = BraviVia.MediaServer.ItemTypes.ImageVariation;
		}

		#endregion

		#region iAspectRatio Property

		/// <summary>
		/// The image field names have no A or V prefix, so the column names are AspectRatio, Width
		/// and so on, as the DataField attributes give them.
		/// </summary>
		private double m_AspectRatio = 0;

		/// <summary><para>
		/// Returns the image aspect ratio. 
		/// </para>
		/// Not supported.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("AspectRatio")]
		public double iAspectRatio 
		{
			get { return m_AspectRatio; }
			set 
			{
				this.CheckValue(value);
				m_AspectRatio=value;
				// Image setters raise the same FileFormat flag as the video setters, so a format
				// change is tracked the same way for both kinds of variation.
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region iBitsPerPixel Property

		private int m_BitsPerPixel = 0;

		/// <summary>
		/// Returns the image color depth.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("BitsPerPixel")]
		public int iBitsPerPixel 
		{
			get { return m_BitsPerPixel; }
			set 
			{
				this.CheckValue(value);
				m_BitsPerPixel=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region iCompressionType Property

		private int m_CompressionType = 0;

		/// <summary>
		/// Returns the image compression classification (bitmap, JPEG, PNG, etc).
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("CompressionType")]
		public int iCompressionType 
		{
			get { return m_CompressionType; }
			set 
			{
				this.CheckValue(value);
				m_CompressionType=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region iCompressionSubtype Property

		private int m_CompressionSubtype = 0;

		/// <summary>
		/// Returns the image compression subtype.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("CompressionSubtype")]
		public int iCompressionSubtype 
		{
			get { return m_CompressionSubtype; }
			set 
			{
				this.CheckValue(value);
				m_CompressionSubtype=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region iDisplayMode Property

		private DisplayModes m_DisplayMode = DisplayModes.Standard;

		/// <summary>
		/// Returns the suggest display mode for the media item.
		/// </summary>
		/// <exception cref="MediaServerException">
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("DisplayMode")]
		public DisplayModes iDisplayMode 
		{
			get { return m_DisplayMode; }
			set 
			{
				this.CheckValue(value);
				m_DisplayMode=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region iHeight Property

		private int m_Height = 0;

		/// <summary>
		/// Returns the height of the image in pixels.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Height")]
		public int iHeight 
		{
			get { return m_Height; }
			set 
			{
				this.CheckValue(value);
				m_Height=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region iRotation Property

		private double m_Rotation = 0;

		/// <summary><para>
		/// Returns the image rotation.
		/// </para>
		/// Not supported.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Rotation")]
		public double iRotation 
		{
			get { return m_Rotation; }
			set 
			{
				this.CheckValue(value);
				m_Rotation=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion

		#region iWidth Property

		private int m_Width = 0;

		/// <summary>
		/// Returns the width of the image in pixels.
		/// </summary>
		/// <exception cref="MediaServerException">See ErrorCode property for cause.
		/// <br>MediaServerResult.NotConnected - context is not bound to the database.</br>
		/// <br>MediaServerResult.DatabaseFailure - database access error occurred.</br>
		/// <br>MediaServerResult.Unknown - an unknown error occurred.</br>
		/// </exception> 
		[DataField("Width")]
		public int iWidth 
		{
			get { return m_Width; }
			set 
			{
				this.CheckValue(value);
				m_Width=value;
				ChangedFlags |= BraviVia.MediaServer.ChangedFlags.FileFormat;
			}
		}

		#endregion
	}

	#endregion
}
