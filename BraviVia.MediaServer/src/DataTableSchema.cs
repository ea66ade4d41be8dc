/*
 * Shared constants: the connection and database schema versions, and fixed strings for storage
 * subtypes, source types, usage types and subtypes, the keyword path separator, sort orders and
 * the default context name.
 */
using System;
using System.Security.Principal;

namespace BraviVia.MediaServer {
public sealed class Versions {
	public static Version Connection = new Version(2,0,0,0);
	/// <summary>
	/// The stub MediaContext's Open compares the stored database version with this one and calls
	/// UpdateDbVersion when the stored one is lower.
	/// </summary>
	public static Version Database = new Version(2,3,0,0);
} 

public sealed class StorageSubtypes {
	public static readonly string WM_DRM = "WMDRM-ND";
} 

public sealed class DateConstants {
    /// <summary>
    /// Zero ticks equals DateTime.MinValue.
    /// </summary>
    public static readonly DateTime UnknownDate = new DateTime(0); 
} 

public sealed class SourceTypes {
	public static readonly string AudioCD = "AudioCD"; 
	public static readonly string Radio   = "Radio"; 
	public static readonly string TV      = "TV";
} 

/// <summary>
/// Per the note below, this single global name is shared by every application that uses it.
/// </summary>
public sealed class ContextNames {
    // NOTE: Global context does NOT work when multiple MediaServer applications are running concurrently
    //       Globabl media context only works for a single application context 
	public static readonly string DefaultContext = "BraviVia_GlobalContext"; 
}

public sealed class UsageTypes {
	public static readonly string AlbumArt = "AlbumArt"; 
	public static readonly string Lyrics   = "Lyrics";
	public static readonly string Thumbnail = "Thumbnail";
	public static readonly string Trivia   = "Trivia";
	public static readonly string Website  = "Website";
}

public sealed class UsageSubtypes {
	public static readonly string AlbumArtFront = "AlbumArtFront"; 
	public static readonly string AlbumArtBack  = "AlbumArtBack";
	public static readonly string AlbumArtDisc  = "AlbumArtDisc";
	public static readonly string AlbumArtBooklet = "AlbumArtBooklet";

	public static readonly string WebsiteArtist = "WebsiteArtist";
	public static readonly string WebsiteFans   = "WebsiteFans";
	public static readonly string WebsiteShop   = "WebsiteShop";
}

public sealed class KeywordConstants {
	public static readonly string PathSeparator = "~";
} 

public sealed class QuerySorting {
	public static readonly string Ascending  = "ASC"; 
	public static readonly string Descending = "DESC"; 
	public static readonly string Random     = "RAND"; 
}

} // namespace BraviVia.MediaServer
