/*
 * Provides the pieces of a media-library importer and the media item classes it fills.
 * ImporterHelper holds regex extension filters and the folder and file checks. FolderImporter uses
 * those checks to walk a folder tree, build an item for each accepted file through its media
 * context, and write the items to the database in batches of 50 through one shared transaction,
 * raising events as it goes. The remaining types are a converter between tick counts and time
 * strings, an attribute carrying a read-only flag for properties, an ID-and-type handle that
 * reloads an item from the database, and three layered media classes whose properties carry
 * database field names and run a check in every setter.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using BraviVia.QUASL;

namespace BraviVia.MediaServer
{
	#region Declarations

	/// <summary>
	/// DAL mapping info.
	/// </summary>
	[Serializable]
	internal class DALMapping
	{
		/// <summary>
		/// Pairs a reflected property with the name of the database field it maps to; the
		/// constructor sets both fields.
		/// </summary>
		public System.Reflection.PropertyInfo Property;
		public string DbFieldName;

		public DALMapping(System.Reflection.PropertyInfo property, string dbFieldName)
		{
			Property = property;
			DbFieldName = dbFieldName;
		}
	}

	/// <summary>
	/// Property 2 Field mapping.
	/// </summary>
	internal class Property2FieldMap
	{
		/// <summary>
		/// Has the same shape as DALMapping but is not marked Serializable.
		/// </summary>
		public System.Reflection.PropertyInfo Property;
		public string DbFieldName;

		public Property2FieldMap(System.Reflection.PropertyInfo property, string dbFieldName)
		{
			Property = property;
			DbFieldName = dbFieldName;
		}
	}
	#endregion

	#region ImporterHelper

	/// <summary>
	/// ImporterHelper.
	/// </summary>
	/// <exclude/>
	public class ImporterHelper
	{
		/// <summary>
		/// Joins the three alternations with "|", so a name matches if it ends in any audio, video
		/// or image extension; each alternative is anchored with "$", so "song.mp3" matches but
		/// "song.mp3.txt" does not.
		/// </summary>
		public static string DefaultExtensions { get { return DefaultExtensionsAudio + @"|" + DefaultExtensionsVideo + @"|" + DefaultExtensionsImage; } }

		public static string DefaultExtensionsAudio { get { return @"(\.m4a)$|(\.mp3)$|(\.mpa)$|(\.wav)$|(\.wma)$"; } }
		public static string DefaultExtensionsVideo { get { return @"(\.mpg)$|(\.mpeg)$|(\.m2v)$|(\.m2p)$|(\.vob)$|(\.dat)$|(\.avi)$|(\.divx)$|(\.wmv)$"; } }
		public static string DefaultExtensionsImage { get { return @"(\.bmp)$|(\.gif)$|(\.jpg)$|(\.png)$"; } }

		/// <summary>
		/// Types other than Audio, Video, Image and AnyMedia fall through to string.Empty.
		/// </summary>
		public static string GetDefaultExtensions(ItemTypes type)
		{
			if(type == ItemTypes.Audio)
				return DefaultExtensionsAudio;
			else if(type == ItemTypes.Video)
				return DefaultExtensionsVideo;
			else if(type == ItemTypes.Image)
				return DefaultExtensionsImage;
			else if(type == ItemTypes.AnyMedia)
				return DefaultExtensions;
			return string.Empty;
		}

		/// <summary>
		/// IsValidFile rejects files with these two names by exact name, case-insensitively, even
		/// though ".jpg" passes the image filter.
		/// </summary>
		public static string AlbumArtFilename { get { return @"AlbumArt.jpg"; } }
		public static string AlbumArtFilenameWMP { get { return @"Folder.jpg"; } }

		/// <summary>
		/// Returns true only when the directory exists, is not marked System (roots excepted), and
		/// its full path does not match the excludes regex. Any exception, such as a malformed
		/// path, a null path or an invalid regex, gives false instead of propagating.
		/// </summary>
		public static bool IsValidPath(string pathname, string excludes)
		{
			FileAttributes attribs = FileAttributes.System;

			try
			{
				// check for existence + check for root/system
				DirectoryInfo di = new DirectoryInfo(pathname);
				// Parent is null only for a root directory, so roots skip the System-attribute
				// test and can still be scanned.
				if(!di.Exists || (di.Parent != null && (di.Attributes & attribs) != 0))
					return false;

				// check excludes
				if(excludes != null && Regex.IsMatch(pathname, excludes, RegexOptions.IgnoreCase))
					return false;
				return true;
			}

			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Checks, in order, the album-art names, then (unless quick) existence and Hidden/System
		/// attributes, then the filter regex, then the timeshift name pattern. Quick mode touches
		/// no disk and is what counting uses. A null filter accepts any extension, and any
		/// exception, including an invalid filter pattern, gives false.
		/// </summary>
		public static bool IsValidFile(string filename, string filter, bool quick)
		{
			try
			{
				// check for AlbumArt.jpg
				if(String.Compare(Path.GetFileName(filename), AlbumArtFilename, true) == 0)		// case-insensitive 
					return false;

				// check for Folder.jpg
				if(String.Compare(Path.GetFileName(filename), AlbumArtFilenameWMP, true) == 0)	// case-insensitive 
					return false;

				// Quick callers skip this block, so a hidden or missing file can pass a quick
				// check but fail the full check done at import time.
				if(!quick)
				{
					// Check for existence + check for hidden/system files
					FileAttributes attribs = FileAttributes.Hidden | FileAttributes.System;
					FileInfo fi = new FileInfo(filename);
					if(!fi.Exists || (fi.Attributes & attribs) != 0)
						return false;
				}
				
				// Check filter
				if(filter != null && !Regex.IsMatch(filename, filter, RegexOptions.IgnoreCase))
					return false;

				// Check PCTV Timeshift file
				if(IsPCTVTimeshiftFile(filename))
					return false;

				return true;
			}

			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The pattern is not anchored and is tested against the name without its extension,
		/// case-insensitively, so "TS1-9-6_10-55-44h.mpg" matches and so would any longer stem
		/// containing that shape.
		/// </summary>
		public static bool IsPCTVTimeshiftFile(string filename)
		{
			string pattern = @"TS[0-9]+-[0-9]+-[0-9]+_[0-9]+-[0-9]+-[0-9]+h";			// TS1-9-6_10-55-44h.mpg is the original name before we made the set a playlist
			string testname = Path.GetFileNameWithoutExtension(filename);
			return Regex.IsMatch(testname, pattern, RegexOptions.IgnoreCase);
		}
	}
	#endregion

	#region FolderImporter

	/// <summary>
	/// FolderImporter.
	/// </summary>
	/// <exclude/>
	[Serializable]
	public class FolderImporter : IPMediaContextClient
	{
		#region Declarations

		/// <summary>
		/// The bool returned by each of these handlers is not read by this class.
		/// </summary>
		public delegate bool PathFileEventHandler(string fullpath);
		public delegate bool PathFileEventHandler2(IPMediaItem item);
		public delegate bool DatabaseEventHandler(uint nAdded, uint nUpdated, uint nRejected);
		public delegate bool DatabaseEventHandler2(IPMediaCollection collection);

		/// <summary>
		/// m_Context must be set before Run or Run throws; m_Transaction exists only while Run is
		/// executing, and __Add2Database relies on it.
		/// </summary>
		IPMediaContext			m_Context;
		IPMediaTransaction		m_Transaction;

		string					m_Path;
		bool					m_Subtree;
		/// <summary>
		/// Defaults to every audio, video and image extension; setting null disables the extension
		/// check.
		/// </summary>
		string					m_Filter = ImporterHelper.DefaultExtensions;
		string					m_Excludes;
		/// <summary>
		/// Extra paths imported after the folder scan; entries must be strings, because Run copies
		/// them into a string[].
		/// </summary>
		ArrayList				m_Files = new ArrayList();

		/// <summary>
		/// Defaults to construction time, so Run starts at once unless a later time is set.
		/// </summary>
		DateTime				m_StartTime = DateTime.Now;
		/// <summary>
		/// Guid.Empty means the new transaction keeps its own ID.
		/// </summary>
		Guid					m_TransID = Guid.Empty;
		#endregion

		#region Properties

		public IPMediaContext MediaContext { get { return m_Context; } set { m_Context = value; } }
		public string Path { get { return m_Path; } set { m_Path = value; } }
		public bool IncludeSubdirectories { get { return m_Subtree; } set { m_Subtree = value; } }
		public string Filter { get { return m_Filter; } set { m_Filter = value; } }
		public string ExcludeSubdirectories { get { return m_Excludes; } set { m_Excludes = value; } }
		public ArrayList Files { get { return m_Files; } set { m_Files = value; } }
		public DateTime StartTime { get { return m_StartTime; } set { m_StartTime = value; } }
		public Guid TransactionID { get { return m_TransID; } set { m_TransID = value; } }

		#endregion

		#region Events

		public event PathFileEventHandler PathChanged;
		public event PathFileEventHandler2 FileDetected;
		public event PathFileEventHandler2 FileRejected;
		public event PathFileEventHandler Done;
		public event DatabaseEventHandler DatabaseChanged;
		public event DatabaseEventHandler2 DatabaseRejected;
		#endregion

		#region Constructors

		public FolderImporter()
			: this(null)
		{
		}

		public FolderImporter(IPMediaContext context)
		{
			m_Context = context;
		}
		#endregion

		#region Methods

		/// <summary>
		/// Tries to get the folder's file count (excludes other than mediafiles are NOT count).
		/// </summary>
		public uint GetFileCount()
		{
			using(new PWatch("GetFileCount @ " + Path))
			{
				// Counts quick-valid files under Path and adds the Files entries unchecked; e.g. 3
				// valid files in Path, 2 in one subfolder and 4 entries in Files give 9 when
				// subdirectories are included. A null Path fails IsValidPath and contributes 0.
				uint num = __GetFileCount(Path) + (uint)m_Files.Count;
				PTrace.D2(String.Format("GetFileCount @ {0} found {1} files", Path, num));
				return num;
			}
		}

		#endregion

		#region Run
		/// <summary>
		/// Throws NotConnected when there is no context or it returns no database. It then waits
		/// for StartTime, scans Path, imports Files, raises Done, and drops the transaction.
		/// </summary>
		public void Run()
		{
			IPMediaDatabase db;

			if(m_Context == null || (db = m_Context.GetDatabase()) == null)
				throw new MediaServerException(MediaServerResult.NotConnected);

			// wait until it's time to go
			while(StartTime > DateTime.Now)
				System.Threading.Thread.Sleep(0);

			// off we go, sir!
			PTrace.D1(String.Format("FolderImporter: start scanning {0} @ {1}", Path, DateTime.Now.ToString()));

			// One transaction object serves every batch of this run; __Add2Database resets it
			// before each use.
			m_Transaction = new MediaDatabaseTransaction();

			// Set the supplied transaction ID if any
			if(m_TransID != Guid.Empty)
				m_Transaction.TransactionID = m_TransID;

			if(Path != null)
				__Scan(Path);

			// Files are imported in their own __ImportFiles call, so they form batches separate
			// from the scanned folders.
			if(0 < Files.Count)
			{
				string[] files = new string[Files.Count];
				Files.CopyTo(files);
				__ImportFiles(files);
			}

			// lastly
			if(Done != null)
				Done(Path);

			// Cleared after Done so that no batch can run against a transaction from a finished
			// run.
			m_Transaction = null;
			GC.Collect();
		}

		/// <summary>
		/// Follows the same traversal as __Scan but with quick file checks, so the count can exceed
		/// what is imported, for example when files are hidden or rejected by the context. Errors
		/// inside subfolders are swallowed; an error listing the top folder's files propagates to
		/// the caller.
		/// </summary>
		uint __GetFileCount(string path)
		{
			// must be a valid folder
			if(!ImporterHelper.IsValidPath(path, ExcludeSubdirectories))
				return 0;

			// run thru files
			string[] files = Directory.GetFiles(path);
			uint num = 0;
			foreach(string filename in files)
			{
				// must be a valid file
				if(!ImporterHelper.IsValidFile(filename, Filter, true))
					continue;

				num++;
			}
		
			// traverse subfolders
			if(IncludeSubdirectories)
			{
				string[] folders = Directory.GetDirectories(path);
				for(int n = 0 ; n < folders.Length ; n ++)
				{
					try
					{
						num += __GetFileCount(folders[n]);
					}
				
					catch	// ignore exotics
					{
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Depth-first: a folder's own files are imported before its subfolders are visited.
		/// Because the path check comes first, an excluded or System folder stops the descent into
		/// its whole subtree.
		/// </summary>
		void __Scan(string path)
		{
			// must be a valid folder
			if(!ImporterHelper.IsValidPath(path, ExcludeSubdirectories))
			{
				PTrace.D2(String.Format("FolderImporter: skipping folder {0}", path));
				return;
			}

			// this is the new safe folder
			PTrace.D2(String.Format("FolderImporter: scanning folder {0}", path));

			// send events
			if(PathChanged != null)
				PathChanged(path);

			// run thru files
			string[] files = Directory.GetFiles(path);
			// Each folder's files are batched separately; the 50-item count restarts in every
			// call.
			__ImportFiles(files);
		
			// traverse subfolders
			if(m_Subtree)
			{
				string[] folders = Directory.GetDirectories(path);
				for(int n = 0 ; n < folders.Length ; n ++)
				{
					try
					{
						// A failure anywhere in a subtree, such as access denied while listing it,
						// abandons the rest of that subtree but not its siblings.
						__Scan(folders[n]);
					}
				
					catch	// ignore exotics
					{
					}
				}
			}
		}

		/// <summary>
		/// Each file gets the full check, then an item from the context. A MediaServerException
		/// from creation raises FileRejected and moves on; any other exception propagates. Accepted
		/// items are flushed in batches of 50, so 120 accepted files give batches of 50, 50 and 20.
		/// </summary>
		void __ImportFiles(string[] files)
		{
			// empty? exit
			if(files.Length == 0)
				return;

			// loop thru files
			IPMediaCollection coll = new MediaItemCollection(m_Context);
			IPMediaItem item = null;
			uint count = 0;

			foreach(string fullpath in files)
			{
				// must be a valid file
				if(!ImporterHelper.IsValidFile(fullpath, Filter, false))
				{
					PTrace.D2(String.Format("FolderImporter: skipping file {0}", fullpath));
					continue;
				}

				// create the item from file
				try
				{
					// Whether the file is readable media is decided here by the context; the
					// checks above only look at name, attributes and extension.
					item = m_Context.CreateMediaFromFile(fullpath);
				}

				catch(MediaServerException ex)
				{
					PTrace.D2(String.Format("FolderImporter: rejecting file {0}", fullpath));
					if(FileRejected != null)
					{
						// Rejected files are reported as an Audio-type placeholder carrying only
						// the path and the failure result, whatever the file's real type.
						IPMediaItem rejected = (IPMediaItem)ItemFactory.CreateItem(ItemTypes.Audio);
						((IPPropertiesBase)rejected).StoragePath = fullpath;
						rejected.Result = ex.Result;
						FileRejected(rejected);
					}
					continue;
				}

				// Failures while reading tags are ignored, so the item is still added with
				// whatever properties it already has.
				try
				{
					// tags, etc...
					m_Context.SetPropertiesFromPath(item);
				}

				catch
				{
				}
				
				// send events
				if(FileDetected != null)
					FileDetected(item);

				PTrace.D2(String.Format("FolderImporter: adding file {0}", fullpath));
				// FileDetected has already fired for this item, before it reaches the database.
				coll.Add(item);
				count ++;

				// flush if needed
				if(50 <= count)
				{
					// The same collection object is reused for the next batch, so it is cleared
					// right after each write.
					__Add2Database(coll);
					coll.Clear();
					count = 0;
				}
			}

			// flush
			if(0 < count)
				__Add2Database(coll);
		}

		/// <summary>
		/// Resets the shared transaction, queues the batch and executes it. A MediaServerException
		/// is caught and the items with a non-OK Result are reported through DatabaseRejected;
		/// DatabaseChanged is then raised with the transaction's added, updated and failed counters
		/// either way. Exceptions of other types propagate and skip both events.
		/// </summary>
		void __Add2Database(IPMediaCollection collection)
		{
			// Runs before each batch, since one transaction object is reused for every batch of a
			// run.
			m_Transaction.Reset();

			// add
			m_Transaction.AddMediaCollection(collection, TransactionFlags.Clear);

			// execute transaction
			try
			{
				m_Context.GetDatabase().ExecuteTransaction(m_Transaction, ExecuteTransactionFlags.Clear);
			}

			catch(MediaServerException)
			{
				// When the transaction throws, only the items whose Result is not OK are
				// reported as rejected. The others in the batch are treated as stored.
				MediaItemCollection big = new MediaItemCollection(m_Context);
				foreach(MediaItem item in collection)
					if(item.Result != BraviVia.MediaServer.MediaServerResult.OK)
						big.Add(item);

				// DatabaseRejected fires only when at least one item in the batch carries a non-OK
				// Result.
				if(0 < big.Count)
					if(DatabaseRejected != null)
						DatabaseRejected(big);
			}

			// send events
			if(DatabaseChanged != null)
				DatabaseChanged(m_Transaction.DbItemsAdded, m_Transaction.DbItemsUpdated, m_Transaction.DbItemsFailed);
		}
		#endregion
	}
	#endregion

	#region DurationConverter

	/// <summary>
	/// Converts a tick count held as a long to and from a TimeSpan string; e.g. 600000000 ticks
	/// become "00:01:00". The culture argument is ignored in both directions, and parsing always
	/// uses the invariant culture.
	/// </summary>
	public class DurationConverter : System.ComponentModel.TypeConverter
	{
		/// <summary>
		/// Only string is added as a source type; all others defer to the base converter.
		/// </summary>
		public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Type sourceType)
		{
			if(sourceType == typeof(System.String))
				return true;
			return base.CanConvertFrom (context, sourceType);
		}

		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if(value is string)
			{
				string text = value as string;
				// The inverse of ConvertTo: "00:01:00" gives 600000000 ticks.
				return TimeSpan.Parse(text, System.Globalization.CultureInfo.InvariantCulture).Ticks;
			}
			return base.ConvertFrom (context, culture, value);
		}

		public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Type destType)
		{
			if(destType == typeof(System.String))
				return true;
			return base.CanConvertTo (context, destType);
		}

		/// <summary>
		/// The value is cast to long, so it must be a boxed long when converting to string; a
		/// fractional second such as 15000000 ticks gives "00:00:01.5000000".
		/// </summary>
		public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, System.Type destinationType)
		{
			if(destinationType == typeof(System.String))
			{
				return TimeSpan.FromTicks((long)value).ToString();
			}
			return base.ConvertTo (context, culture, value, destinationType);
		}
	}
	#endregion

	#region GUIParamsAttribute
	/// <summary>
	/// Applies to properties only; the parameterless form leaves ReadOnly false, and
	/// GUIParams(true) sets it true, as on FileSize and StoragePath.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class GUIParamsAttribute : Attribute
	{
		private bool m_ReadOnly;
		
		public GUIParamsAttribute()
		{
			m_ReadOnly = false;
		}

		public GUIParamsAttribute(bool readOnly)
		{
			m_ReadOnly = readOnly;
		}
		public bool ReadOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
	}
	#endregion

	#region MediaItemIdentifier
	/// <summary>
	/// A serializable pair of item ID and item type; the defaults are 0 and Unknown, and these stay
	/// when the constructor is given a null item.
	/// </summary>
	[Serializable]
	public class MediaItemIdentifier
	{
		private int m_ID = 0;
		private ItemTypes m_Type = ItemTypes.Unknown;

		public MediaItemIdentifier() {}
		public MediaItemIdentifier(int ID, ItemTypes ItemType)
		{
			this.m_ID = ID;
			this.m_Type = ItemType;
		}
		public MediaItemIdentifier(IPMediaItem Item)
		{
			if(Item != null)
			{
				this.m_ID = Item.ID;
				this.m_Type = Item.ItemType;
			}
		}
		public int ID { get { return m_ID; } set { m_ID = value; } }
		public ItemTypes ItemType { get { return m_Type; } set { m_Type = value; } }
		/// <summary>
		/// Returns null when Context is null or the factory yields no item of the stored type.
		/// Otherwise it sets the ID and context, hands over the context's adapter when the item is
		/// a database adapter client, and calls UpdateFromDB last, after all of these are in place.
		/// </summary>
		public IPMediaItem CreateMediaItem(IPMediaContext Context)
		{
			IPMediaItem item = null;
			if(Context != null)
			{
				item = (IPMediaItem)ItemFactory.CreateItem(this.ItemType);
				if(item != null)
				{
					item.ID = this.ID;
					item.MediaContext = Context;
					if(item is IPDbAdapterClient)
						((IPDbAdapterClient)item).DbAdapter = Context.DbAdapter;
					item.UpdateFromDB();
				}
			}
			return item;
		}
	}
	#endregion

	#region BaseMedia
	/// <summary>
	/// Holds the file and storage properties of a media item. Each property has a backing field
	/// with an empty or Unknown default, and each setter runs CheckValue before storing. The
	/// DataField attributes give the database field name, with Size=256 on the string fields.
	/// </summary>
	[Serializable]
	public class BaseMedia : MediaItem, IPPropertiesBase
	{
		#region Declarations
		/// <summary>
		/// Until set, numeric fields are 0, Guids are Guid.Empty, strings are empty, and the enum
		/// fields are Unknown or Clear.
		/// </summary>
		private long m_FileSize = 0;
		private Guid m_FileType = Guid.Empty;
		private Guid m_FileSubtype = Guid.Empty;
		private FormatProfiles m_FormatProfile = FormatProfiles.Unknown;
		private string m_Hash = String.Empty;
		private string m_StoragePath = String.Empty;
		private StorageTypes m_StorageType = StorageTypes.Unknown;
		private string m_StorageSubtype = String.Empty;
		private InfoFlags m_InfoFlags = InfoFlags.Clear;
		private ProfileFlags m_ProfileFlags = ProfileFlags.Clear;
		private ProfileFlags m_ProfileFlagsAll = ProfileFlags.Clear;
		#endregion
		#region Constructors
		public BaseMedia() : base()
		{}
		
		public BaseMedia(IPMediaContext context) : base(context)
		{}
		#endregion
		#region Properties

		[DataField("FileSize")]
		[GUIParams(true)]
		public long FileSize
		{
			get { return m_FileSize; }
			// The field is assigned after CheckValue returns, so a value that makes the check
			// throw leaves the old value in place.
			set { CheckValue(value); m_FileSize = value; } 
		}
		[GUIParams(true)]
		[DataField("FileType")]
		public Guid FileType
		{
			get { return m_FileType; }
			set { CheckValue(value); m_FileType = value; } 
		}
		[GUIParams(true)]
		[DataField("FileSubtype")]
		public Guid FileSubtype
		{
			get { return m_FileSubtype; }
			set { CheckValue(value); m_FileSubtype = value; } 
		}
		[DataField("FormatProfile")]
		public FormatProfiles FormatProfile
		{
			get { return m_FormatProfile; }
			set { CheckValue(value); m_FormatProfile = value; } 
		}
		[DataField("Hash", Size=256)]
		public string Hash
		{
			get { return m_Hash; }
			set { CheckValue(value); m_Hash = value; } 
		}
		[DataField("Info")]
		public InfoFlags Info
		{
			get { return m_InfoFlags; }
			set { CheckValue(value); m_InfoFlags = value; } 
		}
		[DataField("ProfileFlags")]
		public ProfileFlags ProfileFlags
		{
			get { return m_ProfileFlags; }
			set { CheckValue(value); m_ProfileFlags = value; } 
		}
		[DataField("ProfileFlagsAll")]
		public ProfileFlags ProfileFlagsAll
		{
			get { return m_ProfileFlagsAll; }
			set { CheckValue(value); m_ProfileFlagsAll = value; } 
		}
		[DataField("StoragePath", Size=256)]
		[GUIParams(true)]
		public string StoragePath
		{
			get { return m_StoragePath; }
			set { CheckValue(value); m_StoragePath = value; } 
		}
		[DataField("StorageType")]
		public StorageTypes StorageType
		{
			get { return m_StorageType; }
			set { CheckValue(value); m_StorageType = value; } 
		}
		[DataField("StorageSubtype", Size=256)]
		public string StorageSubtype
		{
			get { return m_StorageSubtype; }
			set { CheckValue(value); m_StorageSubtype = value; } 
		}
		#endregion
	}
	#endregion
	#region BaseMedia2
	[Serializable]
	public class BaseMedia2 : BaseMedia, IPPropertiesPrivate
	{
		#region Declarations
		/// <summary>
		/// Adds database timestamps, the adding transaction's ID, play statistics and source data
		/// on top of BaseMedia; the dates start as DateConstants.UnknownDate.
		/// </summary>
		private DateTime m_DBCreationDate = DateConstants.UnknownDate;
		private DateTime m_DBLastModifiedDate = DateConstants.UnknownDate;
		private DateTime m_DBLastSyncedDate = DateConstants.UnknownDate;
		private Guid m_AddTransactionID = Guid.Empty;
		private int m_PlayCount = 0;
		private DateTime m_PlayDate = DateConstants.UnknownDate;
		private string m_SourceID = String.Empty;
		private string m_CreationDateFormat = String.Empty;
		#endregion
		#region Constructors
		public BaseMedia2() : base()
		{}
		
		public BaseMedia2(IPMediaContext context) : base(context)
		{}
		#endregion
		#region Properties
		[GUIParams(true)]
		[DataField("DBCreationDate")]
		public DateTime DBCreationDate
		{
			get { return m_DBCreationDate; }
			// The database date setters go through CheckDate rather than CheckValue before
			// storing.
			set { CheckDate(value); m_DBCreationDate = value; } 
		}
		[DataField("DBLastModifiedDate")]
		public DateTime DBLastModifiedDate
		{
			get { return m_DBLastModifiedDate; }
			set { CheckDate(value); m_DBLastModifiedDate = value; } 
		}
		[DataField("DBLastSyncedDate")]
		public DateTime DBLastSyncedDate
		{
			get { return m_DBLastSyncedDate; }
			set { CheckDate(value); m_DBLastSyncedDate = value; } 
		}
		[DataField("AddTransactionID")]
		public Guid AddTransactionID
		{
			get { return m_AddTransactionID; }
			set { CheckValue(value); m_AddTransactionID = value; } 
		}
		[GUIParams]
		[DataField("PlayCount")]
		public int PlayCount
		{
			get { return m_PlayCount; }
			set { CheckValue(value); m_PlayCount = value; } 
		}
		[DataField("PlayDate")]
		[GUIParams]
		public DateTime PlayDate
		{
			get { return m_PlayDate; }
			set { CheckValue((object)value); m_PlayDate = value; } 
		}
		[DataField("SourceID", Size=256)]
		public string SourceID
		{
			get { return m_SourceID; }
			set { CheckValue(value); m_SourceID = value; } 
		}
		[DataField("CreationDateFormat", Size=256)]
		public string CreationDateFormat
		{
			get { return m_CreationDateFormat; }
			set { CheckValue(value); m_CreationDateFormat = value; } 
		}

		#endregion
	}
	#endregion
	#region BaseMedia3
	/// <summary>
	/// Adds tag-style properties on top of BaseMedia2; the strings start empty, the indexes and
	/// counts start at 0, and CreationDate starts as DateConstants.UnknownDate.
	/// </summary>
	[Serializable]
	public class BaseMedia3 : BaseMedia2, IPPropertiesTags
	{
		#region Declarations
		private string m_Artist = String.Empty;
		private string m_AlbumArtist = String.Empty;
		private string m_Composer = String.Empty;
		private string m_Album = String.Empty;
		private string m_Genre = String.Empty;
		private string m_Title = String.Empty;
		private string m_Comment = String.Empty;
		private string m_Description = String.Empty;
		private string m_Website = String.Empty;
		private string m_Grouping = String.Empty;
		/// <summary>
		/// The container and sub-container fields form index/count pairs, each part defaulting to
		/// 0.
		/// </summary>
		private int m_ContainerIndex = 0;
		private int m_ContainerCount = 0;
		private int m_SubContainerIndex = 0;
		private int m_SubContainerCount = 0;
		private DateTime m_CreationDate = DateConstants.UnknownDate;
		private string m_SourceType = String.Empty;
		private string m_SourceSubtype = String.Empty;
		/// <summary>
		/// Starts as DVD_General rather than an unknown value, and MediaRating starts as None.
		/// </summary>
		private ParentalControls m_ParentalControl = ParentalControls.DVD_General;
		private MediaRatings m_MediaRating = MediaRatings.None;
		#endregion
		#region Constructors
		public BaseMedia3() : base()
		{}
		
		public BaseMedia3(IPMediaContext context) : base(context)
		{}
		#endregion
		#region Properties
		[GUIParams]
		[DataField("Artist", Size=256)]
		public string Artist
		{
			get { return m_Artist; }
			set { CheckValue(value); m_Artist = value; } 
		}
		[GUIParams]
		[DataField("AlbumArtist", Size=256)]
		public string AlbumArtist
		{
			get { return m_AlbumArtist; }
			set { CheckValue(value); m_AlbumArtist = value; } 
		}
		[DataField("Composer", Size=256)]
		[GUIParams]
		public string Composer
		{
			get { return m_Composer; }
			set { CheckValue(value); m_Composer = value; } 
		}
		[GUIParams]
		[DataField("Album", Size=256)]
		public string Album
		{
			get { return m_Album; }
			set { CheckValue(value); m_Album = value; } 
		}
		[DataField("Genre", Size=256)]
		[GUIParams]
		public string Genre
		{
			get { return m_Genre; }
			set { CheckValue(value); m_Genre = value; } 
		}
		[GUIParams]
		[DataField("Title", Size=256)]
		public string Title
		{
			get { return m_Title; }
			set { CheckValue(value); m_Title = value; } 
		}
		[GUIParams]
		[DataField("Comment", Size=256)]
		public string Comment
		{
			get { return m_Comment; }
			set { CheckValue(value); m_Comment = value; } 
		}
		[DataField("Description", Size=256)]
		[GUIParams]
		public string Description
		{
			get { return m_Description; }
			set { CheckValue(value); m_Description = value; } 
		}
		/// <summary>
		/// Website, SourceType and SourceSubtype carry no GUIParams attribute, unlike the other tag
		/// strings.
		/// </summary>
		[DataField("Website", Size=256)]
		public string Website
		{
			get { return m_Website; }
			set { CheckValue(value); m_Website = value; } 
		}
		[GUIParams]
		[DataField("Grouping", Size=256)]
		public string Grouping
		{
			get { return m_Grouping; }
			set { CheckValue(value); m_Grouping = value; } 
		}
		[DataField("ContainerIndex")]
		[GUIParams]
		public int ContainerIndex
		{
			get { return m_ContainerIndex; }
			set { CheckValue(value); m_ContainerIndex = value; } 
		}
		[DataField("ContainerCount")]
		[GUIParams]
		public int ContainerCount
		{
			get { return m_ContainerCount; }
			set { CheckValue(value); m_ContainerCount = value; } 
		}
		[GUIParams]
		[DataField("SubContainerIndex")]
		public int SubContainerIndex
		{
			get { return m_SubContainerIndex; }
			set { CheckValue(value); m_SubContainerIndex = value; } 
		}
		[GUIParams]
		[DataField("SubContainerCount")]
		public int SubContainerCount
		{
			get { return m_SubContainerCount; }
			set { CheckValue(value); m_SubContainerCount = value; } 
		}
		[DataField("CreationDate")]
		[GUIParams]
		public DateTime CreationDate
		{
			get { return m_CreationDate; }
			// CreationDate is the one date in this class and is validated with CheckDate, as the
			// database dates in BaseMedia2 are.
			set { CheckDate(value); m_CreationDate = value; } 
		}
		[DataField("SourceType", Size=256)]
		public string SourceType
		{
			get { return m_SourceType; }
			set { CheckValue(value); m_SourceType = value; } 
		}
		[DataField("SourceSubtype", Size=256)]
		public string SourceSubtype
		{
			get { return m_SourceSubtype; }
			set { CheckValue(value); m_SourceSubtype = value; } 
		}
		[DataField("ParentalControl")]
		[GUIParams]
		public ParentalControls ParentalControl
		{
			get { return m_ParentalControl; }
			set { CheckValue(value); m_ParentalControl = value; } 
		}
		[GUIParams]
		[DataField("MediaRating")]
		public MediaRatings MediaRating
		{
			// MediaRating follows the same check-then-store pattern as every other setter in these
			// classes.
			get { return m_MediaRating; }
			set { CheckValue(value); m_MediaRating = value; } 
		}
		#endregion
	}
	#endregion
}
