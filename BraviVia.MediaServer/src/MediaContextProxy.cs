using System;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using Microsoft.Win32;
using BraviVia.QUASL;

namespace BraviVia.MediaServer {
// The MediaContextProxy class is a proxy class for the MediaServer. It passes through requests
// to the actual MediaServer via DotNet.
[Serializable]
public class MediaContextProxy : MarshalByRefObject, IPMediaContext, IPComMediaContext, IPMediaTag {

	// Constructors
	public MediaContextProxy(IPMediaContext context, AccessModes mode) {
		m_Context = context;
		m_AccessMode = mode;
		m_DbAdapter = new MediaDbAdapter(m_Context.DbAdapter.ConnectionString);
	}

	// Never passes, let it live in other domains
	public override object InitializeLifetimeService() {
		return null;
	}

	// IPMediaContext implementation

	// Returns the name of this media context
	public string GetName() {
		return m_Context.GetName();
	}

	// Returns the media database for this media context
	public IPMediaDatabase GetDatabase() {
		if (m_MediaDatabaseProxy == null)
			m_MediaDatabaseProxy = new MediaDatabaseProxy(this, m_Context.GetDatabase());
		return m_MediaDatabaseProxy;
	}

	// Dynamically gets a service implemented by this media context
	public object GetService(Guid serviceType) {
		return m_Context.GetService(serviceType);
	}

	// Return array of supported internal media types
	public ItemTypes[] GetSupportedMediaItemTypes() {
		return m_Context.GetSupportedMediaItemTypes();
	}

	// Factory method to create an item of the given type.
	public object CreateItem( ItemTypes itemType ) {
		object item = BraviVia.MediaServer.ItemFactory.CreateItem( itemType );

		// Initialize media context
		if( item is IPMediaItem ) 
			((IPMediaItem)item).MediaContext = this; 

		// Initlialize item with the correct database
		if( item is IPDbAdapterClient )
			((IPDbAdapterClient)item).DbAdapter = m_DbAdapter; 


		return item;
	}

	// Create a media item from an existing on-disk media file
    // Caution: This routine actually loads the media file and might take a while
    // to complete the request -> run it from a separate thread to avoid blocking
	public IPMediaItem CreateMediaFromFile(string Filename) {
		return m_Context.CreateMediaFromFile(Filename);
	}

	// Get default paths and filename patterns
	public String GetMediaDirectory(ItemTypes itemType) {
		return m_Context.GetMediaDirectory(itemType);
	}

	public void SetMediaDirectory(ItemTypes itemType, String path) {
		m_Context.SetMediaDirectory(itemType, path);
	}

	public String GetMediaFilename(ItemTypes itemType) {
		return m_Context.GetMediaFilename(itemType);
	}

	public void SetMediaFilename(ItemTypes itemType, String pattern) {
		m_Context.SetMediaFilename(itemType, pattern);
	}

    // Might throw PatternNotMatchingException if there's a serious formatting error
    // in the user-defined filename pattern. This exception is only thrown at the
    // very end of the filename generation i.e. will only appear when a file
    // is actually going to be written to disk
   	public void SetPathFromProperties(IPMediaItem item, String extension) {
		m_Context.SetPathFromProperties(item, extension);
	}

	// Get corresponding properties from path string. The path string must match the current filename
	// pattern exactly otherwise filename pattern not matching error is thrown.
	public void SetPropertiesFromPath(IPMediaItem item) {
		m_Context.SetPropertiesFromPath(item);
	}

	// Get/Set PINs (must be separate entity outside database to avoid security leaks)
	public String GetAccessPIN(ParentalControls level) {
		return m_Context.GetAccessPIN(level);
	}

	public void SetAccessPIN(ParentalControls level, String pin) {
		m_Context.SetAccessPIN(level, pin);
	}
	// End IPMediaContext implementation

	// The local IPDbAdapter instance for this context object
	public IPDbAdapter DbAdapter {
		get {
			return m_DbAdapter;
		}
	}

	// Proxy method for context's IPMediaDatabase.GetDatabase()
	public IPMediaDatabase GetDatabaseProxy() {
		if (m_MediaDatabaseProxy == null)
			m_MediaDatabaseProxy = new MediaDatabaseProxy(m_Context, m_Context.GetDatabase());
		return m_MediaDatabaseProxy;
	}

	// IPMediaTag implementation
	public void ReadFromFile(IPMediaItem Item, uint Flags) {
		IPMediaTag.ReadFromFile(Item, Flags);
	}

	public void WriteToFile(IPMediaItem Item, uint Flags) {
		IPMediaTag.WriteToFile(Item, Flags);
	}

	public void ReadFromMultipleFiles(IPMediaCollection Collection, uint Flags) {
		IPMediaTag.ReadFromMultipleFiles(Collection, Flags);
	}

	public void WriteToMultipleFiles(IPMediaCollection Collection, uint Flags) {
		IPMediaTag.WriteToMultipleFiles(Collection, Flags);
	}
	// End IPMediaTag implementation

	// Private Properties
	private IPMediaTag IPMediaTag {
		get {
			IPMediaTag mediaTag = m_Context as IPMediaTag;
			if (mediaTag == null)
				throw new MediaServerException(MediaServerResult.NotSupported);
			return mediaTag;
		}
	}

	// Private Members
	private IPMediaContext      m_Context = null;
	private IPDbAdapter		    m_DbAdapter = null;
	private	IPMediaDatabase     m_MediaDatabaseProxy = null;
	private	AccessModes			m_AccessMode = AccessModes.Automatic;

} // End of class MediaContextProxy

} // BraviVia.MediaServer
