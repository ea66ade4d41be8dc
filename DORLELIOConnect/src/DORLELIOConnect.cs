/*
 * Registers video files with a media server's database and checks whether a file is already there,
 * through an interface and class with fixed GUIDs for COM-style use. Both public operations first
 * connect lazily through a media server proxy and cache the media context in a field. Registration
 * then builds a media item from the file, optionally sets its genre and commits it in a database
 * transaction. A failure at any step is returned as false instead of being thrown.
 */
using System;
using System.Runtime.InteropServices;
using BraviVia.MediaServer;

namespace DORLELIOConnect
{
  [Guid("8D8F9669-5477-4284-B81E-194EFE190887")]
  public interface IPMSConnect
  {
    bool RegisterVideoFile(string filepath);

    bool RegisterVideoFile(string filepath, string genre);
    
    bool IsVideoFileRegistered(string filepath);
  }
  
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("A6B28D26-C939-4e3f-9A22-3727C1BD4400")]
  public class CPMSConnect : IPMSConnect
  {
    /// <summary>
    /// Set only after a successful connection, so a failed attempt leaves it null and the next call
    /// tries again.
    /// </summary>
    private IPMediaContext _media_context = null;

    public CPMSConnect()
    {}
    
    public bool RegisterVideoFile(string filepath)
    {
      return RegisterVideoFile(filepath, null);
    }

    public bool RegisterVideoFile(string filepath, string genre)
    {
      if (!InitMediaContext())
      {
        return false;
      }

      // Import file
      if (ImportFile(filepath, genre) == null)
      {
        return false;
      }
      return true;
    }

    public bool IsVideoFileRegistered(string filepath)
    {
      if (!InitMediaContext())
      {
        return false;
      }

      try
      {
        IPMediaItem item = _media_context.CreateMediaFromFile(filepath);
        // A null item or any exception is reported as not registered.
        return item != null && _media_context.GetDatabase().ContainsStorage(item, false);
      }
      catch
      {
        return false;
      }
    }
		
		private bool InitMediaContext()
		{
			// Once set, the context is reused and no second proxy is created.
			if (_media_context != null)
			{
				return true;
			}
			
			try
			{
				IPMediaServerProxy proxy = MediaServerProxy.CreateProxy();
				if (proxy == null)
				{
					return false;
				}

				proxy.Connect();
				
				if (proxy.IsConnected)
				{
					_media_context = proxy.GetMediaContext(null);
					return true;
				}
			}
			catch
			{
				return false;			
			}
			// Reached when Connect returns without error but the proxy still reports that it is
			// not connected.
			return false;
		}
		
		private IPMediaItem ImportFile(string source_file)
		{
		  return ImportFile(source_file, null);
		}
		
		private IPMediaItem ImportFile(string source_file, string genre)
		{
      if (_media_context == null)
      {
        return null;
      }
      
  		IPMediaItem new_item = null;
      try
      {
      	IPMediaTransaction transaction =
          (IPMediaTransaction) _media_context.CreateItem(ItemTypes.Transaction);
      	new_item = _media_context.CreateMediaFromFile(source_file);
        if (new_item != null)
        {
					IPPropertiesTags properties = new_item as IPPropertiesTags;
					if (properties != null)
					{
						// A null genre leaves the item's genre as read from the file.
						if (genre != null)
						{				
						  properties.Genre = genre;
						}
					}			      

          // Add a reference to the item to the transaction to be executed
      		transaction.AddMedia(new_item, TransactionFlags.AddOrUpdate);

          //Execute actual transaction
      		_media_context.GetDatabase().ExecuteTransaction(transaction, ExecuteTransactionFlags.Clear);
      	}
      }	
      catch
      {
	      // Any exception, including one from executing the transaction, yields null even if the
	      // item was built, so the caller reports failure.
	      return null;
      }
      
    	// Null when no item came from the file, and in that case no transaction was executed.
    	return new_item;
		}
  }
}
