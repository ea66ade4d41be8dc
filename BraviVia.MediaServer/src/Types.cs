using System;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// A media server item type.
	/// </summary>
	public enum ItemTypes : int
	{
		/// <summary>
		/// Each hundred block groups one family of item types: base media, variations, keywords,
		/// playlists, queries, links, tags and metadata.
		/// </summary>
		Video					= 100, //(MS_ELEMENT_TYPE_VIDEO),
		Image					= 101, //(MS_ELEMENT_TYPE_IMAGE),
		Audio					= 102, //(MS_ELEMENT_TYPE_AUDIO),
		Info					= 103, //(MS_ELEMENT_TYPE_INFO),
		Radio					= 104, //(MS_ELEMENT_TYPE_RADIO),

		AudioVariation			= 200, //(MS_ELEMENT_TYPE_AUDIO_VARIATION),
		VideoVariation			= 201, //(MS_ELEMENT_TYPE_VIDEO_VARIATION),
		ImageVariation			= 202, //(MS_ELEMENT_TYPE_IMAGE_VARIATION),

		AudioKeyword			= 300, //(MS_ELEMENT_TYPE_AUDIO_KEYWORD),
		VideoKeyword			= 301, //(MS_ELEMENT_TYPE_VIDEO_KEYWORD),
		ImageKeyword			= 302, //(MS_ELEMENT_TYPE_IMAGE_KEYWORD),

		Playlist				= 400, //(MS_ELEMENT_TYPE_PLAYLIST),
		AudioPlaylist			= 401, //(MS_ELEMENT_TYPE_AUDIO_PLAYLIST),
		VideoPlaylist			= 402, //(MS_ELEMENT_TYPE_VIDEO_PLAYLIST),
		ImagePlaylist			= 403, //(MS_ELEMENT_TYPE_IMAGE_PLAYLIST),

		MediaQuery				= 500, //(MS_ELEMENT_TYPE_MEDIA_QUERY),
		MediaPropertyQuery		= 501, //(MS_ELEMENT_TYPE_MEDIA_PROPERTY_QUERY),
		SmartPlaylistQuery		= 502, //(MS_ELEMENT_TYPE_SMARTPLAYLIST_QUERY),

		MediaLink				= 600, //(MS_ELEMENT_TYPE_MEDIA_LINK),
		Transaction				= 601, //(MS_ELEMENT_TYPE_TRANSACTION),
		AnyMedia				= 602, //(MS_ELEMENT_TYPE_ANY_MEDIA),
		MediaCollection			= 603, //(MS_ELEMENT_TYPE_MEDIA_COLLECTION),

		AudioTag				= 700, //(MS_ELEMENT_TYPE_AUDIO_TAG),
		VideoTag				= 701, //(MS_ELEMENT_TYPE_VIDEO_TAG),
		ImageTag				= 702, //(MS_ELEMENT_TYPE_IMAGE_TAG),

		AudioMetadata			= 800, //(MS_ELEMENT_TYPE_AUDIO_METADATA),
		VideoMetadata			= 801, //(MS_ELEMENT_TYPE_VIDEO_METADATA),
		ImageMetadata			= 802, //(MS_ELEMENT_TYPE_IMAGE_METADATA),

		/// <summary>
		/// Everything from 10000 up is MS_ELEMENT_TYPE_MAX + 1 + an element ID, so these values lie
		/// outside the stored element-type range.
		/// </summary>
		Unknown					= 10000, //(MS_ELEMENT_TYPE_MAX + 1),
		
		Track					= 10100, //(MS_ELEMENT_TYPE_MAX + MS_ELEMENT_ID_SERVERTRACK),
		TrackItem				= 10101, //(MS_ELEMENT_TYPE_MAX + MS_ELEMENT_ID_TRACKITEM),
		AudioTrack				= 10102, //(MS_ELEMENT_TYPE_MAX + MS_ELEMENT_ID_AUDIOTRACK),
		VideoTrack				= 10103, //(MS_ELEMENT_TYPE_MAX + MS_ELEMENT_ID_VIDEOTRACK),
		ImageTrack				= 10104, //(MS_ELEMENT_TYPE_MAX + MS_ELEMENT_ID_IMAGETRACK),

		ThumbnailItem			= 10200, //(MS_ELEMENT_TYPE_MAX + MS_ELEMENT_ID_THUMB),
		ThumbnailPreset			= 10201, //(MS_ELEMENT_TYPE_MAX + MS_ELEMENT_ID_THMBNL_PRESET),
		
		/// <summary>
		/// TempDir has the same value as ThumbnailItem, so the two compare equal, and Enum.ToString
		/// or a switch cannot tell them apart.
		/// </summary>
		TempDir					= 10200,
	}

	/// <summary>
	/// Types of storage locations.
	/// </summary>
	public enum StorageTypes
	{
		/// <summary>
		/// Zero means the storage type was not set.
		/// </summary>
		Unknown					= 0,
		File					= 1,
		OfflineFile				= 2,
		URL						= 3,
		UPnP					= 4,
	}	

	/// <summary>
	/// Link directions.
	/// </summary>
	public enum LinkDirections
	{
		ParentToChild			= 0,
		ChildToParent			= 1,
	}

	/// <summary>
	/// Query limit types.
	/// </summary>
	public enum QueryLimitTypes
	{
		/// <summary>
		/// Items counts entries. The other members set the unit for a size limit or a duration
		/// limit.
		/// </summary>
		Items					= 0,//(MSQueryLimitParam::MSQLP_LIMIT_ITEMS),
		Bytes					= 1,//(MSQueryLimitParam::MSQLP_LIMIT_BYTES),
		KiloBytes				= 2,//(MSQueryLimitParam::MSQLP_LIMIT_KILOBYTES),
		MegaBytes				= 3,//(MSQueryLimitParam::MSQLP_LIMIT_MEGABYTES),
		GigaBytes				= 4,//(MSQueryLimitParam::MSQLP_LIMIT_GIGABYTES),
		Seconds					= 5,//(MSQueryLimitParam::MSQLP_LIMIT_SECONDS),
		Minutes					= 6,//(MSQueryLimitParam::MSQLP_LIMIT_MINUTES),
		Hours					= 7,//(MSQueryLimitParam::MSQLP_LIMIT_HOURS),
	}

	/// <summary>
	/// Media rating types.
	/// </summary>
	public enum MediaRatings
	{
		/// <summary>
		/// None means no rating. Ratings 1 to 5 increase in order, so comparing the numbers ranks
		/// them.
		/// </summary>
		None					= 0,
		Lowest					= 1,
		Low						= 2,
		Medium					= 3,
		High					= 4,
		Highest					= 5,
	}

	/// <summary>
	/// Parental control types.
	/// </summary>
	public enum ParentalControls
	{
		Unknown					= 0,
		/// <summary>
		/// The DVD levels 1 to 8 form the common scale. The MPAA and FSK members reuse those
		/// numbers, so each rating can be compared directly with a DVD level.
		/// </summary>
		DVD_General 			= 1,
		DVD_Most 				= 2,
		DVD_MatureYoung 		= 3,
		DVD_Teenage 			= 4,
		DVD_MatureTeenage 		= 5,
		DVD_Mature 				= 6,
		DVD_Adult 				= 7,
		DVD_Unrated 			= 8,
		/// <summary>
		/// These are aliases. MPAA_G equals DVD_General, and Enum.ToString may return either name
		/// for the same value.
		/// </summary>
		MPAA_G 					= 1,
		MPAA_PG 				= 3,
		MPAA_PG13 				= 4,
		MPAA_R 					= 6,
		MPAA_NC17 				= 7,
		MPAA_NR 				= 8,
		FSK_0 					= 1,
		FSK_6					= 3,
		FSK_12					= 4,
		FSK_16					= 6,
		FSK_18					= 7,
	}

	/// <summary>
	/// A prent control usage.
	/// </summary>
	public enum ParentalControlsUsage
	{
		/// <summary>
		/// This selects which rating system is used to name a ParentalControls value, because
		/// several systems share the same numbers.
		/// </summary>
		DVD			= 0,
		MPAA		= 1,
		FSK			= 2,
	}

	/// <summary>
	/// Keyword types.
	/// </summary>
	public enum KeywordTypes
	{
		AutoGenerated			= 1,
		UserDefined				= 2,
		PreDefined				= 3,
	}

	/// <summary>
	/// Media database actions.
	/// </summary>
	public enum MediaDatabaseAction 
	{
		Unknown					= 0,
		Add						= 1,	
		Update					= 2,	
		Remove					= 3,	
		UpdateForStorageChanged	= 4,

	}

	/// <summary>
	/// Transactions.
	/// </summary>
	[Flags]
	public enum TransactionFlags
	{
		/// <summary>
		/// Each member is a single bit, so the flags can be combined. For example, AddOrUpdate |
		/// RemoveFiles = 9.
		/// </summary>
		Clear					= 0,

		AddOrUpdate				= 1,
		UpdateFiles				= 2,
		RemoveVariations		= 4,
		RemoveFiles				= 8,
	}

	/// <summary>
	/// Media item creations modes.
	/// </summary>
	public enum MediaItemCreationModes
	{
		FullInitialCreation				= 0,
		CreationWhenAccessed			= 1,
	}

	/// <summary>
	/// Position info data flags.
	/// </summary>
	[Flags]
	public enum InfoFlags
	{
		Clear							= 0,

		StorageBroken					= 1,
		StorageInProgress				= 2,
		StorageHasChanged				= 4,
		/// <summary>
		/// Bits 0x0008 and 0x0010 are not used here. A new flag must take a power of two that is
		/// not yet in use.
		/// </summary>
		ReadOnly						= 0x0020,
		Disabled						= 0x0040,
		Encrpyted						= 0x0080,
		TranslateDisplayName			= 0x0100, //MS_MEDIA_INFO_TRANSL_DISPLAY_NAME
		StorageIsTemporary				= 0x0200,
		StorageNeedsTranscoding			= 0x1000,
		StorageHasTranscodedLinks		= 0x2000,
		StorageCanNotBeTranscoded		= 0x4000,
		
		/// <summary>
		/// 65536 is 0x10000 and 131072 is 0x20000. These sit above the storage flags, so they can
		/// be combined with them.
		/// </summary>
		WMDRM_SecurityLevelLow			= 65536,
		WMDRM_LicenceNotAquired			= 131072,
		
	}
}
