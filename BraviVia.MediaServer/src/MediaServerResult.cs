namespace BraviVia.MediaServer
{
	/// <summary>
	/// Enumaration for MediaServerCOM.dll return values
	/// </summary>
	public enum MediaServerResult
	{
		/// <summary>
		/// OK is the only non-negative value. Every error code has the high bit set, so the result
		/// is a negative int.
		/// </summary>
		OK							= 0,				//(0x00000000, MS_RESS( 0), OK)

		/// <summary>
		/// unchecked is needed because 0x81110001 exceeds int.MaxValue and only fits an int as a
		/// negative value.
		/// </summary>
		Failed						= unchecked((int)0x81110001),	//(0x81110001, MS_RESE( 1), Failed)
		PartiallyFailed				= unchecked((int)0x81110002),	//(0x81110002, MS_RESE( 2), Partially failed)
		NotConnected				= unchecked((int)0x81110003),	//(0x81110003, MS_RESE( 3), Not connected)
		NotSupported				= unchecked((int)0x81110004),	//(0x81110004, MS_RESE( 4), Not supported)
		NotApplicable				= unchecked((int)0x81110005),	//(0x81110005, MS_RESE( 5), Not applicable)
		ParameterError				= unchecked((int)0x81110006),	//(0x81110006, MS_RESE( 6), Incorrect parameter)
		InvalidVersion				= unchecked((int)0x81110007),	//(0x81110007, MS_RESE( 7), Invalid version)
		AccessDenied				= unchecked((int)0x81110008),	//(0x81110008, MS_RESE( 8), Access denied)
		AccessTimeout				= unchecked((int)0x81110009),	//(0x81110009, MS_RESE( 9), Access timeout)
		IsReadOnly					= unchecked((int)0x8111000A),	//(0x8111000A, MS_RESE(10), Database is read only)

		/// <summary>
		/// The low 16 bits carry the MS_RESE number, for example 0x000B = 11. New codes must keep
		/// the 0x8111 prefix and the next number.
		/// </summary>
		DuplicateMedia				= unchecked((int)0x8111000B),	//(0x8111000B, MS_RESE(11), Duplicate media detected)
		SimilarMedia				= unchecked((int)0x8111000C),	//(0x8111000C, MS_RESE(12), Similar media file detected)
		UnknownFileType				= unchecked((int)0x8111000D),	//(0x8111000D, MS_RESE(13), Unable to determine a supported media file type for the specified file(s))

		InvalidMediaType			= unchecked((int)0x8111000E),	//(0x8111000E, MS_RESE(14), Invalid media type)
		UnsupportedAudioFormat		= unchecked((int)0x8111000F),	//(0x8111000F, MS_RESE(15), Unsupported audio format)
		UnsupportedVideoFormat		= unchecked((int)0x81110010),	//(0x81110010, MS_RESE(16), Unsupported video format)

		MissingComponents			= unchecked((int)0x81110011),	//(0x81110011, MS_RESE(17), Required system component is missing)

		MediaTypeIgnored			= unchecked((int)0x81110012),	//(0x81110012, MS_RESE(18), Media file type is not supported by the MediaServer and was ignored)
		SomeDataIgnored				= unchecked((int)0x81110013),	//(0x81110013, MS_RESE(19), Some data ignored)

		DBVersionUpdateFailed		= unchecked((int)0x81110014),	//(0x81110014, MS_RESE(20), Media database version wasn't updated)
		DBCreateFailed				= unchecked((int)0x81110015),	//(0x81110015, MS_RESE(21), Failed initialize media database)

		/// <summary>
		/// This is the highest code. Add any new code after it so that existing values stay the
		/// same.
		/// </summary>
		UnsupportedSize				= unchecked((int)0x81110016),	//(0x81110016, MS_RESE(22), Unsupported size of media or shared component detected)
	}
}
