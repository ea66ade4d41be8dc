namespace BraviVia.MediaServer
{
	/// <summary>
	/// Summary description for MediaServerProxyCreator.
	/// </summary>
	public class MediaServerProxyCreator : IPMediaServerProxyCreator 
	{
    /// <summary>
    /// Implementation of the create proxy method.
    /// It just uses the media server proxy class.
    /// </summary>
    /// <returns></returns>
    public IPMediaServerProxy CreateProxy() 
    {
      // Proxy creation is left entirely to MediaServerProxy.
      IPMediaServerProxy result = MediaServerProxy.CreateProxy();
      return result;
    }
    
	}
}
