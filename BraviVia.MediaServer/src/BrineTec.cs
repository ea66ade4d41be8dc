/*
 * Declares the shared contract of the media server: enums for access modes, format profiles,
 * display modes and predefined query conditions, and interfaces, most with fixed COM GUIDs. The
 * interfaces tie together a server proxy, named media contexts, a database with its adapter,
 * items, collections, queries, transactions and property groups. A client reaches a context
 * through IPMediaServer.GetMediaContext, gets the database or adapter from it, and creates items,
 * transactions included, through CreateItem. Items carry their context through
 * IPMediaContextClient, collections are both items and ILists, and queries are collections with an
 * Execute method. Change notices reach sinks passed to Advise as an IList handed to
 * IPMediaDatabaseSink.HasChanged.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using BraviVia.QUASL;
using BraviVia.Translation;

namespace BraviVia.MediaServer
{
	#region MediaServer Enumerations

	/// <summary>
	/// Handler type for IPMediaItem.Changed; the changed rows arrive as an untyped IList.
	/// </summary>
	public delegate void ChangedEvent(IList Rows);
	
	/// <summary>
	/// Bit flags held in a 64-bit long and hidden from COM by ComVisible(false); Clear is the empty
	/// set, FileFormat is the lowest bit and Undefined is the bit worth 2^62, just below the sign
	/// bit.
	/// </summary>
	[Flags, ComVisible(false)]
	public enum ChangedFlags : long
	{
		Clear	=		0x0000000000000000,
		FileFormat =	0x0000000000000001,
		Undefined=0x4000000000000000,
	}

	/// <summary>
	/// No explicit values, so members number from 0 in declaration order: Automatic is 0 and
	/// Remote_Full is 3, and inserting a member shifts every later number.
	/// </summary>
	public enum AccessModes : int
	{
		Automatic,
		Local_Only,
		Remote_OptimizedQuery,
		Remote_Full
	}

	/// <summary>
	/// Values are explicit, so each name keeps its number if members are reordered; Unknown is 0,
	/// the default of an unset field.
	/// </summary>
	public enum FormatProfiles : int
	{
		Unknown = 0,
		VCD = 1,
		SVCD = 2,
		DVDLongPlay = 3,
		DVD = 4,
		MP3 = 5,
		JPEG = 6,
	}

	public enum DisplayModes : int
	{
		Standard = 0,
		Letterbox = 1,
		Widescreen = 2,
	}

	/// <summary>
	/// Marked as flags, but only the empty value Clear exists; SmartPlaylistQuery.UpdateDB passes
	/// Clear to ExecuteTransaction.
	/// </summary>
	[Flags]
	public enum ExecuteTransactionFlags : int
	{ 
		Clear = 0,
	}
	
	/// <summary>
	/// Named conditions start at 256 and Unknown is 0, so no value from 1 to 255 is a named member;
	/// IPMediaQuery.SetDefinedCondition and IPDbAdapter.GetQueryString take these values.
	/// </summary>
	public enum DefinedQueryCondition : int
	{
		Unknown = 0,
		All = 256,
		LastImported = 257,
		Newest = 258,
		TopRated = 259,
		BrokenLinks = 260,
	}

	#endregion

	#region MediaAgent Interfaces
	/// <summary>
	/// The Guid attribute fixes the COM interface ID, so clients that bind by ID depend on it
	/// staying unchanged; the other interfaces follow the same pattern with their own IDs.
	/// </summary>
	[
		Guid("62B9CD14-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaDatabase
	{
		bool Contains(IPMediaItem Item);
		/// <summary>
		/// IPDbAdapter declares the same Contains and ContainsStorage pair with identical
		/// parameters, so the database and the adapter answer these checks through matching
		/// signatures.
		/// </summary>
		bool ContainsStorage(IPMediaItem Item, bool updateItemID); 
		/// <summary>
		/// Advise and Unadvise take the IPMediaDatabaseSink whose HasChanged(IList) carries change
		/// entries; IPMediaDatabaseSinkItem and IPMediaDatabaseSinkLinkItem are the entry shapes
		/// declared here, for single items and for parent-child links.
		/// </summary>
		void Advise(IPMediaDatabaseSink Sink);
		void Unadvise(IPMediaDatabaseSink Sink);

		/// <summary>
		/// Takes a transaction created through IPMediaContext.CreateItem(ItemTypes.Transaction), as
		/// SmartPlaylistQuery.UpdateDB does; Clear is the only flag value declared.
		/// </summary>
		void ExecuteTransaction(IPMediaTransaction Transaction, ExecuteTransactionFlags Flags);

		void AddLink(IPMediaItem Parent, IPMediaItem Child);
		void RemoveLink(IPMediaItem Parent, IPMediaItem Child);
		bool ExistsLink(IPMediaItem Parent, IPMediaItem Child);
		/// <summary>
		/// Links are directed parent-to-child pairs; IsLinked and GetLinkedItems filter by the
		/// linked item's type and a LinkDirections value, and the second GetLinkedItems overload
		/// adds a condition string.
		/// </summary>
		bool IsLinked(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection);
		IPMediaCollection GetLinkedItems(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection);
		IPMediaCollection GetLinkedItems(IPMediaItem Item, ItemTypes LinkItemType, LinkDirections LinkDirection, string Condition);
	}

	/// <summary>
	/// Lets a component be handed the adapter through a settable property, while
	/// IPMediaContext.DbAdapter only exposes a getter.
	/// </summary>
	[
		Guid("62B9CD18-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPDbAdapterClient
	{
		IPDbAdapter DbAdapter
		{
			set;
			get;
		}
	}

	[
		Guid("62B9CD17-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPDbAdapter
	{
		DatabaseInfo DatabaseInfo
		{
			get;
		}
		void UpdateDbVersion();

		void Add(IPMediaItem Item);
		void Remove(IPMediaItem Item);
		void UpdateToDb(IPMediaItem Item);
		void UpdateFromDb(IPMediaItem Item);
		bool Contains(IPMediaItem Item);
		bool ContainsStorage(IPMediaItem Item, bool updateItemID);

		DataTable DoQuery(ItemTypes QueryItemType, string Query);
		/// <summary>
		/// Paged fetch: startIndex and count select a window, and both the DataTable and the IList
		/// are passed by ref, so the implementation may replace either instance rather than only
		/// fill it.
		/// </summary>
		void GetItems(ItemTypes QueryItemType, int startIndex, int count, ref DataTable Table, ref IList List); 
		/// <summary>
		/// Takes only the IList by ref and no table, unlike GetItems.
		/// </summary>
		void DoPropertyQuery(ItemTypes QueryItemType, string Query, int startIndex, int count, ref IList List); 
		/// <summary>
		/// The single value comes back through an out parameter typed object, so callers cast or
		/// convert it themselves.
		/// </summary>
		void DoScalarQuery(string Query, out object Result);
		/// <summary>
		/// Two overloads build a query string: one from a DefinedQueryCondition plus its parameter
		/// array, the other from a free condition string; both also take an extended condition, a
		/// sorting string and a limit.
		/// </summary>
		string GetQueryString(ItemTypes QueryItemType, string Select, DefinedQueryCondition DefCondition, object[] Params, string ExtendedCondition, string Sorting, int limit);
		string GetQueryString(ItemTypes QueryItemType, string Select, string Condition, string ExtendedCondition, string Sorting, int limit);

		string ConnectionString
		{
			get;
		}
		/// <summary>
		/// InsertString and UpdateString take any object and return a string, like IPDbAccess and
		/// ICompiledAdapter at the end of this file.
		/// </summary>
		string InsertString(object obj);
		string UpdateString(object obj);
	}

	[
		Guid("62B9CD03-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPComMediaContext
	{
		/// <summary>
		/// Returns IPMediaDatabase, the same type as IPMediaContext.GetDatabase.
		/// </summary>
		IPMediaDatabase GetDatabaseProxy();
	}

	[
		Guid("62B9CD13-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPExecuteTransaction
	{
		/// <summary>
		/// Paired hooks, one before and one after each add, update and remove, all receiving the
		/// transaction itself.
		/// </summary>
		void OnItemAdding(IPMediaTransaction trans);
		void OnItemAdded(IPMediaTransaction trans);
		void OnItemUpdating(IPMediaTransaction trans);
		void OnItemUpdated(IPMediaTransaction trans);
		void OnItemRemoving(IPMediaTransaction trans);
		void OnItemRemoved(IPMediaTransaction trans);
	}

	/// <summary>
	/// Both an item, so it has an ID, type and context, and an IList of members.
	/// </summary>
	[
		Guid("62B9CD0C-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaCollection : IPMediaItem, IList
	{
		bool Contains(int ID, ItemTypes ItemType);
		/// <summary>
		/// Returns an array because the same ID and type can sit at more than one position, unlike
		/// IList.IndexOf, which returns a single index.
		/// </summary>
		int[] IndexOf(int ID, ItemTypes ItemType);
	}

	[
		Guid("62B9CD02-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaContext
	{
		string GetName();
		IPMediaDatabase GetDatabase();
		/// <summary>
		/// Services are looked up by a Guid key and returned as object, so callers cast.
		/// </summary>
		object GetService(Guid serviceType);
		ItemTypes[] GetSupportedMediaItemTypes();
		/// <summary>
		/// Returns object; SmartPlaylistQuery casts the result for ItemTypes.Transaction to
		/// IPMediaTransaction.
		/// </summary>
		object CreateItem(ItemTypes itemType);
		IPMediaItem CreateMediaFromFile(string Filename);
		/// <summary>
		/// Media directory and filename pattern are each kept per ItemTypes value, with a getter
		/// and setter for each.
		/// </summary>
		string GetMediaDirectory(ItemTypes itemType);
		void SetMediaDirectory(ItemTypes itemType, string path);
		string GetMediaFilename(ItemTypes itemType);
		void SetMediaFilename(ItemTypes itemType, string pattern);
		void SetPathFromProperties(IPMediaItem item, string extension);
		void SetPropertiesFromPath(IPMediaItem item);
		/// <summary>
		/// Access PINs are strings kept per ParentalControls level.
		/// </summary>
		string GetAccessPIN(ParentalControls level);
		void SetAccessPIN(ParentalControls level, string pin);
		IPDbAdapter DbAdapter
		{
			get;
		}
	}

	/// <summary>
	/// Gives an object a settable context; IPMediaItem inherits it, which is how SmartPlaylistQuery
	/// reaches GetDatabase and CreateItem.
	/// </summary>
	[
		Guid("62B9CD0A-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaContextClient
	{
		IPMediaContext MediaContext
		{
			get;
			set;
		}
	}

	[
		Guid("62B9CD16-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaDatabaseSink
	{
		void HasChanged(IList Items);
	}

	[
		Guid("62B9CD15-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaDatabaseSinkItem
	{
		int ItemID
		{
			get;
		}
		ItemTypes ItemType
		{
			get;
		}
		MediaDatabaseAction Action
		{
			get;
		}
		Guid TransID
		{
			get;
		}
	}

	[
		Guid("28779B56-0B21-4681-948C-2B3EAD6DE8D5")
	]
	public interface IPMediaDatabaseSinkLinkItem
	{
		int ParentID
		{
			get;
		}
		ItemTypes ParentItemType
		{
			get;
		}
		int ChildID
		{
			get;
		}
		ItemTypes ChildItemType
		{
			get;
		}
	}

	[
		Guid("62B9CD0B-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaItem : IPMediaContextClient
	{
		int ID
		{
			get;
			set;
		}
		ItemTypes ItemType
		{
			get;
		}
		string DisplayName
		{
			get;
			set;
		}
		MediaServerResult Result
		{
			get;
			set;
		}
		object GetProperty(string name);
		/// <summary>
		/// GetProperty returns object, so callers cast it, as SmartPlaylistQuery does with (long);
		/// SetProperty reports through a bool.
		/// </summary>
		bool SetProperty(string name, object val);
		bool SetPrevEnum(string name);
		bool SetNextEnum(string name);
		event ChangedEvent Changed;
		/// <summary>
		/// Takes a file-sync flag; SmartPlaylistQuery's override does not read it and always writes
		/// through a transaction.
		/// </summary>
		void UpdateDB(bool bSyncFiles);
		void UpdateFromDB();
		void CopyFrom(IPMediaItem other);
	}

	/// <summary>
	/// A collection with its own Info flags and parental level, the same pair IPSmartPlaylistQuery
	/// declares.
	/// </summary>
	[
		Guid("62B9CD0D-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaPlaylist : IPMediaCollection
	{
		InfoFlags Info
		{
			get;
			set;
		}
		ParentalControls ParentalControl
		{
			get;
			set;
		}
	}

	/// <summary>
	/// A query over one named property, adding a sort direction and Min, Max and Sum calls that
	/// each return object.
	/// </summary>
	[
		Guid("62B9CD10-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaPropertyQuery : IPMediaQuery
	{
		string PropertyName
		{
			get;
			set;
		}
		bool SortAscending
		{
			get;
			set;
		}
		object Min();
		object Max();
		object Sum();
	}

	[
		Guid("62B9CD0F-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaQuery : IPMediaCollection
	{
		ItemTypes QueryItemType
		{
			get;
			set;
		}
		/// <summary>
		/// The condition is either this free string or a DefinedQueryCondition set with parameters
		/// through SetDefinedCondition; ExtendedCondition, Sorting and Limit match the arguments of
		/// IPDbAdapter.GetQueryString.
		/// </summary>
		string Condition
		{
			get;
			set;
		}
		void SetDefinedCondition(DefinedQueryCondition condition, object[] param);
		DefinedQueryCondition DefinedCondition
		{
			get;
		}
		object[] DefinedConditionParams
		{
			get;
		}
		string ExtendedCondition
		{
			get;
			set;
		}
		string Sorting
		{
			get;
			set;
		}
		int Limit
		{
			get;
			set;
		}
		void Execute();
		/// <summary>
		/// Two escaping helpers for text placed in a condition, one of them for LIKE patterns.
		/// </summary>
		string EscapeQueryString(string Text);
		string EscapeQueryStringForLike(string Text);
		int PageSize
		{
			get;
			set;
		}
	}

	[
		Guid("62B9CD00-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaServer
	{
		string[] GetMediaContextNames();
		IPMediaContext GetMediaContext(string contextName);
		void AddMediaContext(string contextName, string dbServerOrPath, string owner, string mediaBasePath);
		void DeleteMediaContext(string contextName, bool bRemoveDatabase);
	}

	/// <summary>
	/// Adds connection control, two server events and Dispose to IPMediaServer; Connect has
	/// overloads with no arguments, with address and port, and with a config file path.
	/// </summary>
	[
		Guid("62B9CD01-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaServerProxy : IPMediaServer, IDisposable
	{
		event MediaServerShutdown MediaServerShutdownEvent;
		event MediaServerRestarted MediaServerRestartedEvent;
		Uri[] GetKnownServers();
		void Connect();
		void Connect(string Address, int Port);
		void Connect(string ConfigFile);
		void Disconnect();
		/// <summary>
		/// Takes an AccessModes value, Automatic through Remote_Full.
		/// </summary>
		AccessModes AccessMode
		{
			get;
			set;
		}
		Version DatabaseVersion
		{
			get;
			set;
		}
		bool IsConnected
		{
			get;
		}
		bool IsLocal
		{
			get;
		}
	}

	/// <summary>
	/// Factory for proxies, declared without a COM GUID, unlike most interfaces here.
	/// </summary>
	public interface IPMediaServerProxyCreator
	{
		IPMediaServerProxy CreateProxy();
	}

	[
		Guid("62B9CD19-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaTag
	{
		/// <summary>
		/// Flags are plain uint values; the multiple-file variants take a whole collection instead
		/// of one item.
		/// </summary>
		void ReadFromFile(IPMediaItem Item, uint Flags);
		void WriteToFile(IPMediaItem Item, uint Flags);
		void ReadFromMultipleFiles(IPMediaCollection Collection, uint Flags);
		void WriteToMultipleFiles(IPMediaCollection Collection, uint Flags);
	}

	[
		Guid("62B9CD0E-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaTrack : IPMediaCollection
	{
		/// <summary>
		/// Takes several source indexes and one target index.
		/// </summary>
		void MoveMedia(int[] IndexFrom, int IndexTo);
		void ShuffleMedia();
		/// <summary>
		/// Returns four long times through out parameters for the entry at index: a start and end,
		/// and a media start and end.
		/// </summary>
		void GetMediaTimes(int index, out long TimeStart, out long TimeEnd, out long MediaTimeStart, out long MediaTimeEnd);
		void SetMediaDuration(int index, long Duration);
		IPMediaItem GetMediaItemLite(int index);
		bool IsValidMedia(ItemTypes ItemType);
	}

	/// <summary>
	/// Collects add, update and remove requests, each with TransactionFlags, and is passed to
	/// IPMediaDatabase.ExecuteTransaction; the uint counters report added, updated, removed and
	/// failed database items.
	/// </summary>
	[
		Guid("62B9CD12-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPMediaTransaction
	{
		Guid TransactionID
		{
			get;
			set;
		}
		void Reset();
		void AddMedia(IPMediaItem Item, TransactionFlags Flags);
		void UpdateMedia(IPMediaItem Item, TransactionFlags Flags);
		void RemoveMedia(IPMediaItem Item, TransactionFlags Flags);
		void AddMediaCollection(IPMediaCollection Collection, TransactionFlags Flags);
		void UpdateMediaCollection(IPMediaCollection Collection, TransactionFlags Flags);
		void RemoveMediaCollection(IPMediaCollection Collection, TransactionFlags Flags);
		int Count
		{
			get;
		}
		uint DbItemsAdded
		{
			get;
		}
		uint DbItemsUpdated
		{
			get;
		}
		uint DbItemsRemoved
		{
			get;
		}
		uint DbItemsFailed
		{
			get;
		}
	}

	/// <summary>
	/// Adds Info, ParentalControl, a QueryLimitTypes unit and a SmartSorting string;
	/// SmartPlaylistQuery.Execute sorts by SmartSorting whenever the limit unit is not Items.
	/// </summary>
	[
		Guid("62B9CD11-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPSmartPlaylistQuery : IPMediaQuery
	{
		InfoFlags Info
		{
			get;
			set;
		}
		ParentalControls ParentalControl
		{
			get;
			set;
		}
		QueryLimitTypes LimitType
		{
			get;
			set;
		}
		string SmartSorting
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Run, Stop and Pause, with a read-only state and a WorkflowStateChangedEH event.
	/// </summary>
	[
		Guid("62B9CD1A-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPWorkflow
	{
		void Run();
		void Stop();
		void Pause();
		WorkflowStates WorkflowState
		{
			get;
		}
		event WorkflowStateChangedEH WorkflowStateChanged;
	}

	[
		Guid("62B9CD1B-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPSettingsChanged
	{
		event SettingsChangedEH SettingsChanged;
	}

	public interface IPScDbConverterEvents
	{
		void OnConvert(string displayName);
	}

	[
		Guid("4807E8FA-52AC-4a41-913E-038D8EEF0041")
	]
	public interface IPVersionControl
	{
		bool IsValidVersion(Version version);
		Version CurrentVersion
		{
			get;
		}
	}
	#endregion

	#region Property Interfaces
	[
		Guid("A2A154AA-C1E0-4e81-9C3D-3227EEDD7803")
	]
	public interface IPPropertiesInfo
	{
		string UsageType
		{
			get;
			set;
		}
		string UsageSubtype
		{
			get;
			set;
		}
		int ContainerIndex
		{
			get;
			set;
		}
		int ContainerCount
		{
			get;
			set;
		}
		string Description
		{
			get;
			set;
		}
		DateTime Date
		{
			get;
			set;
		}
		ParentalControls ParentalControl
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Each property group below declares one set of typed get/set properties; the audio, image and
	/// video groups prefix their members with a, i and v, so names like aBitRate and vBitRate stay
	/// distinct.
	/// </summary>
	[
		Guid("62B9CD04-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPPropertiesBase
	{
		long FileSize
		{
			get;
			set;
		}
		/// <summary>
		/// File type and subtype are Guids, while StorageType is an enum and StorageSubtype a
		/// string.
		/// </summary>
		Guid FileType
		{
			get;
			set;
		}
		Guid FileSubtype
		{
			get;
			set;
		}
		FormatProfiles FormatProfile
		{
			get;
			set;
		}
		string Hash
		{
			get;
			set;
		}
		InfoFlags Info
		{
			get;
			set;
		}
		ProfileFlags ProfileFlags
		{
			get;
			set;
		}
		ProfileFlags ProfileFlagsAll
		{
			get;
			set;
		}
		string StoragePath
		{
			get;
			set;
		}
		StorageTypes StorageType
		{
			get;
			set;
		}
		string StorageSubtype
		{
			get;
			set;
		}
	}

	[
		Guid("62B9CD07-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPPropertiesAudio
	{
		int aAverageLevel
		{
			get;
			set;
		}
		int aBitsPerSample
		{
			get;
			set;
		}
		int aBitRate
		{
			get;
			set;
		}
		int aBeatsPerMinute
		{
			get;
			set;
		}
		int aChannels
		{
			get;
			set;
		}
		int aCompressionType
		{
			get;
			set;
		}
		int aCompressionSubtype
		{
			get;
			set;
		}
		long aDuration
		{
			get;
			set;
		}
		int aLanguage
		{
			get;
			set;
		}
		int aPeakLevel
		{
			get;
			set;
		}
		Guid aPreferredCodec
		{
			get;
			set;
		}
		int aSampleRate
		{
			get;
			set;
		}
		int aStreamCount
		{
			get;
			set;
		}
		int aStreamIndex
		{
			get;
			set;
		}
		Guid aStreamSubtype
		{
			get;
			set;
		}
	}

	[
		Guid("62B9CD05-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPPropertiesTags
	{
		string Artist
		{
			get;
			set;
		}
		string AlbumArtist
		{
			get;
			set;
		}
		string Composer
		{
			get;
			set;
		}
		string Album
		{
			get;
			set;
		}
		string Genre
		{
			get;
			set;
		}
		string Title
		{
			get;
			set;
		}
		string Comment
		{
			get;
			set;
		}
		string Description
		{
			get;
			set;
		}
		string Website
		{
			get;
			set;
		}
		string Grouping
		{
			get;
			set;
		}
		int ContainerIndex
		{
			get;
			set;
		}
		int ContainerCount
		{
			get;
			set;
		}
		int SubContainerIndex
		{
			get;
			set;
		}
		int SubContainerCount
		{
			get;
			set;
		}
		DateTime CreationDate
		{
			get;
			set;
		}
		string SourceType
		{
			get;
			set;
		}
		string SourceSubtype
		{
			get;
			set;
		}
		ParentalControls ParentalControl
		{
			get;
			set;
		}
		MediaRatings MediaRating
		{
			get;
			set;
		}
	}

	[
		Guid("62B9CD09-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPPropertiesImage
	{
		double iAspectRatio
		{
			get;
			set;
		}
		int iBitsPerPixel
		{
			get;
			set;
		}
		int iCompressionType
		{
			get;
			set;
		}
		int iCompressionSubtype
		{
			get;
			set;
		}
		DisplayModes iDisplayMode
		{
			get;
			set;
		}
		int iHeight
		{
			get;
			set;
		}
		double iRotation
		{
			get;
			set;
		}
		int iWidth
		{
			get;
			set;
		}
	}

	[
		Guid("62B9CD08-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPPropertiesVideo
	{
		double vAspectRatio
		{
			get;
			set;
		}
		int vBitsPerPixel
		{
			get;
			set;
		}
		int vBitRate
		{
			get;
			set;
		}
		int vCompressionType
		{
			get;
			set;
		}
		int vCompressionSubtype
		{
			get;
			set;
		}
		DisplayModes vDisplayMode
		{
			get;
			set;
		}
		long vDuration
		{
			get;
			set;
		}
		double vFrameRate
		{
			get;
			set;
		}
		int vHeight
		{
			get;
			set;
		}
		Guid vPreferredCodec
		{
			get;
			set;
		}
		int vStreamCount
		{
			get;
			set;
		}
		int vStreamIndex
		{
			get;
			set;
		}
		Guid vStreamSubtype
		{
			get;
			set;
		}
		int vWidth
		{
			get;
			set;
		}
	}

	[
		Guid("62B9CD06-C448-496B-9A54-2B9BDB51A8FC")
	]
	public interface IPPropertiesPrivate
	{
		DateTime DBCreationDate
		{
			get;
			set;
		}
		DateTime DBLastModifiedDate
		{
			get;
			set;
		}
		DateTime DBLastSyncedDate
		{
			get;
			set;
		}
		Guid AddTransactionID
		{
			get;
			set;
		}
		int PlayCount
		{
			get;
			set;
		}
		DateTime PlayDate
		{
			get;
			set;
		}
		string SourceID
		{
			get;
			set;
		}
		string CreationDateFormat
		{
			get;
			set;
		}
	}

	[
		Guid("4B2BA383-2F7B-4081-A0D0-1A9DDA0E71B9")
	]
	public interface IPPropertiesTag
	{
		int KeywordID
		{
			get;
			set;
		}
		int MediaItemID
		{
			get;
			set;
		}
		int MetadataID
		{
			get;
			set;
		}
		/// <summary>
		/// InPoint and OutPoint are long positions held next to the item, keyword and metadata IDs.
		/// </summary>
		long InPoint
		{
			get;
			set;
		}
		long OutPoint
		{
			get;
			set;
		}
	}

	[
		Guid("0BC0BA57-6006-495a-8B50-38C2E66A2926")
	]
	public interface IPPropertiesKeyword
	{
		int Type
		{
			get;
			set;
		}
		string Description
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Four string slots plus a MediaItemID.
	/// </summary>
	[
		Guid("308B7A1E-5B86-4f12-B1CF-26F244665F3A")
	]
	public interface IPPropertiesMetadata
	{
		int MediaItemID
		{
			get;
			set;
		}
		string Data1
		{
			get;
			set;
		}
		string Data2
		{
			get;
			set;
		}
		string Data3
		{
			get;
			set;
		}
		string Data4
		{
			get;
			set;
		}
	}
	#endregion

	#region Custom Serialization Interfaces
	/// <summary>
	/// Both serialization interfaces yield strings: ICompiledAdapter from an object passed in,
	/// IPDbAccess through read-only properties.
	/// </summary>
	public interface ICompiledAdapter
	{
		string UpdateObject(object obj);
	}
	public interface IPDbAccess
	{
		string InsertString { get; }
		string UpdateString { get; }
	}
	#endregion
}
