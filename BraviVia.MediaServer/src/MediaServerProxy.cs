/*
 * Client-side proxy that reaches a remote media server over a GenuineTcp remoting channel and
 * offers it through the same IPMediaServer interface. A Connect overload must run first: it sets
 * up the channel or loads a remoting config, obtains the remote object in InternalConnect, checks
 * its connection version and subscribes to global channel events. Media contexts are fetched on
 * demand, version-checked, wrapped in MediaContextProxy objects and cached by name. On a channel
 * reconnect the server reference is re-obtained and cached contexts are re-fetched; Disconnect or
 * Dispose unregisters the channel and empties the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

using BraviVia.MediaServer;
using BraviVia.QUASL;
using Belikov.GenuineChannels;
using Belikov.GenuineChannels.DotNetRemotingLayer;
using Belikov.GenuineChannels.GenuineTcp;


namespace BraviVia.MediaServer
{
	/// <summary>
	/// Does the MediaServer RemotingClient proxy stuff
	/// </summary>
	///
	public class MediaServerProxy : IPMediaServerProxy, IPMediaServer, IDisposable
	{
		/// <summary>
		/// Set after the first Dispose so Disconnect runs at most once through Dispose.
		/// </summary>
		private bool m_Disposed = false;
		/// <summary>
		/// Maps context name to MediaContextProxy; used under lock(this) in GetMediaContext,
		/// DeleteMediaContext and OnServerRestart.
		/// </summary>
		private Hashtable m_ContextTable = new Hashtable();
		/// <summary>
		/// Non-null means connected; InternalConnect resets it to null on any failure.
		/// </summary>
		private IPMediaServer m_MediaServer = null;
		/// <summary>
		/// Copied into each MediaContextProxy when it is created, so changing it leaves cached
		/// proxies as they are.
		/// </summary>
		private AccessModes m_AccessMode = AccessModes.Automatic;
		private bool m_IsLocal = true;
		/// <summary>
		/// Kept so OnServerRestart can re-obtain the server object at the same address.
		/// </summary>
		private Uri m_UsedUri = null;

		private GenuineTcpChannel m_Channel = null;


		private MediaServerProxy()
		{
		}

		~MediaServerProxy()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if(!m_Disposed)
			{
				Disconnect();
			}

			m_Disposed = true;
		}

		public Uri[] GetKnownServers()
		{
			throw new MediaServerException(MediaServerResult.NotSupported);
		}


		public void Connect()
		{
			Connect("127.0.0.1", 26000);
		}

		public void Connect(string Address, int Port)
		{
			if(IsConnected) return;

			try
			{
				if(m_Channel == null)
				{
					IDictionary properties = new Hashtable();
					properties["port"] = 0;      // Zero specifies an endpoint that listens on ephemeral port (assigned automatically by OS).

					m_Channel = new GenuineTcpChannel(properties, null, null);
					ChannelServices.RegisterChannel(m_Channel);
				}

				Uri uri = new Uri(string.Format("gtcp://{0}:{1}/MediaServer.binary", Address, Port));
				InternalConnect(uri);

				GenuineGlobalEventProvider.GenuineChannelsGlobalEvent += new GenuineChannelsGlobalEventHandler(GenuineChannelsEventHandler);
			}
			catch(System.Exception ex)
			{
				PTrace.DERR("Connect failed:\n" + ex.ToString());

				// A MediaServerException is rethrown as is; any other exception becomes a
				// MediaServerException with result Failed and the original message.
				if(ex is MediaServerException)
					throw ex;
				else
					throw new MediaServerException(MediaServerResult.Failed, ex.Message);
			}
		}

		public void Connect(string ConfigFile)
		{
			if(IsConnected) return;

			// A null or nonexistent file returns without connecting and without an exception,
			// leaving IsConnected false.
			if((ConfigFile != null) && File.Exists(ConfigFile))
			{
				try
				{
					RemotingConfiguration.Configure(ConfigFile);

					WellKnownClientTypeEntry[] remoteArray = RemotingConfiguration.GetRegisteredWellKnownClientTypes();
					// Connects to the URL of the first registered well-known client type whose
					// type is IPMediaServer.
					for(int i = 0; i < remoteArray.Length; i++)
					{
						if(typeof(IPMediaServer) == remoteArray[i].ObjectType)
						{
							Uri uri = new Uri(remoteArray[i].ObjectUrl);
							InternalConnect(uri);

							GenuineGlobalEventProvider.GenuineChannelsGlobalEvent += new GenuineChannelsGlobalEventHandler(GenuineChannelsEventHandler);
							return;
						}
					}

					throw new MediaServerException(MediaServerResult.Failed, "IPMediaServer not registered!");
				}
				catch(System.Exception ex)
				{
					PTrace.DERR("Connect failed:\n" + ex.ToString());

					if(ex is MediaServerException)
						throw ex;
					else
						throw new MediaServerException(MediaServerResult.Failed, ex.Message);
				}
			}
		}


		public void Disconnect()
		{
			// Any exception while unregistering is swallowed, so the handler removal and cache
			// reset below still run.
			try
			{
				if(m_Channel != null)
				{
					ChannelServices.UnregisterChannel(m_Channel);
					m_Channel = null;
				}
			}
			catch
			{
			}

			GenuineGlobalEventProvider.GenuineChannelsGlobalEvent -= new GenuineChannelsGlobalEventHandler(GenuineChannelsEventHandler);

			m_ContextTable.Clear();
			m_MediaServer = null;
		}


		public AccessModes AccessMode
		{
			get { return m_AccessMode; }
			set { m_AccessMode = value; }
		}

		public System.Version DatabaseVersion
		{
			get { throw new MediaServerException(MediaServerResult.NotSupported); }
			set	{ throw new MediaServerException(MediaServerResult.NotSupported); }
		}

		public bool IsConnected
		{
			get	{ return (m_MediaServer != null); }
		}
		
		public bool IsLocal
		{
			get	{ return m_IsLocal; }
		}

		
		public string[] GetMediaContextNames()
		{
			if(!IsConnected)
				throw new MediaServerException(MediaServerResult.NotConnected);

			return m_MediaServer.GetMediaContextNames();
		}

		public IPMediaContext GetMediaContext(string name)
		{
			if(!IsConnected)
				throw new MediaServerException(MediaServerResult.NotConnected);

			lock(this)
			{
				// A null name selects the first name the server reports, and that resolved name
				// becomes the cache key.
				if(name == null)
				{
					string[] names = m_MediaServer.GetMediaContextNames();
					name = names[0].ToString();
				}

				if(m_ContextTable.Contains(name) == true)
				{
					return (IPMediaContext)(m_ContextTable[name]);
				}
				else
				{
					IPMediaContext context = m_MediaServer.GetMediaContext(name);
					System.Version dbVersion = Versions.Database;
					
					// The context must implement IPVersionControl and accept Versions.Database;
					// otherwise InvalidVersion is thrown and nothing is cached.
					IPVersionControl vcontrol = context as IPVersionControl;
					if(vcontrol == null || !vcontrol.IsValidVersion(dbVersion))
					{
						string message = string.Format("Database does not match requested version {0}.", dbVersion.ToString());
						throw new MediaServerException(MediaServerResult.InvalidVersion, message);
					}

					MediaContextProxy proxy = new MediaContextProxy(context, AccessMode);

					m_ContextTable.Add(name, proxy);
					return proxy;
				}

			} // lock
		}

		public void AddMediaContext(string contextName, string dbServerOrPath, string owner, string mediaBasePath)
		{
			if(!IsConnected)
				throw new MediaServerException(MediaServerResult.NotConnected);

			m_MediaServer.AddMediaContext(contextName, dbServerOrPath, owner, mediaBasePath);
		}

		public void DeleteMediaContext(string contextName, bool bRemoveDatabase)
		{
			if(!IsConnected)
				throw new MediaServerException(MediaServerResult.NotConnected);

			// The cache entry is removed only after the remote delete returns; if it throws, the
			// proxy stays cached.
			m_MediaServer.DeleteMediaContext(contextName, bRemoveDatabase);
			lock(this)
				m_ContextTable.Remove(contextName);
		}


		private void InternalConnect(Uri uri)
		{
			try
			{
				m_UsedUri = uri;

				// Activator.GetObject builds a proxy without contacting the server; the remote
				// calls that follow are what reveal an unreachable server.
				object remote = Activator.GetObject(typeof(IPMediaServer), uri.AbsoluteUri);
				m_MediaServer = (IPMediaServer)remote;

				System.Version serverVersion = Versions.Connection;

				IPVersionControl vcontrol = m_MediaServer as IPVersionControl;
				if(vcontrol == null || !vcontrol.IsValidVersion(serverVersion))
				{
					string message = string.Format("Server does not match requested version {0}.", serverVersion.ToString());
					throw new MediaServerException(MediaServerResult.InvalidVersion, message);
				}

				// Remote call whose result is discarded; any exception it raises fails the
				// connect.
				m_MediaServer.GetMediaContext(null);

				// check if MediaServer is running on the local machine
				IPHostEntry entry1 = Dns.Resolve("localhost");
				IPHostEntry entry2 = Dns.Resolve(uri.Host);

				// Local when the host name resolved for localhost equals the one resolved for the
				// URI host.
				m_IsLocal = entry1.HostName == entry2.HostName;
			}
			catch(System.Exception ex)
			{
				m_MediaServer = null;

				PTrace.DERR("InternalConnect failed:\n" + ex.ToString());

				if(ex is MediaServerException)
					throw ex;
				else
					throw new MediaServerException(MediaServerResult.Failed, ex.Message);
			}
		}

		private void GenuineChannelsEventHandler(object sender, GenuineEventArgs e)
		{
			PTrace.D2("GenuineChannelsEvent " + e.EventType);
            Console.WriteLine("GenuineChannelsEvent " + e.EventType);
            // A failed or broken connection only raises MediaServerShutdownEvent; the server
            // reference and cache stay as they are, so IsConnected remains true.
            if (e.EventType == GenuineEventType.ConnectToServerFailed ||
                e.EventType == GenuineEventType.ConnectionBroken)
            {
				if(MediaServerShutdownEvent != null)
					MediaServerShutdownEvent();
			}
			
			// The server reference and context proxies are rebuilt before
			// MediaServerRestartedEvent fires, so handlers see the new proxies.
			if(e.EventType == GenuineEventType.ServerReconnected)
			{
				OnServerRestart();

				if(MediaServerRestartedEvent != null)
					MediaServerRestartedEvent();
			}
		}

		private void OnServerRestart()
		{
			lock(this)
			{
				m_MediaServer = (IPMediaServer)Activator.GetObject(typeof(IPMediaServer), m_UsedUri.AbsoluteUri);

				// Keys are copied first so the loop walks a snapshot while m_ContextTable is
				// refilled.
				Hashtable tempContextTable = new Hashtable(m_ContextTable);
				ICollection contexts = tempContextTable.Keys;

				m_ContextTable.Clear();

				foreach(object key in contexts)
				{
					try
					{
						// Re-fetched by name without the version check GetMediaContext applies; a
						// null result or an exception drops that name from the cache.
						IPMediaContext context = m_MediaServer.GetMediaContext((string)key);

						if(context != null)
						{
							MediaContextProxy proxy = new MediaContextProxy(context, AccessMode);

							if(proxy != null)
								m_ContextTable.Add(key, proxy);
						}
					}
					catch(Exception ex)
					{
						PTrace.DERR(ex.ToString());
					}
				}
			}
		}


		public event BraviVia.MediaServer.MediaServerShutdown MediaServerShutdownEvent;
		public event BraviVia.MediaServer.MediaServerRestarted MediaServerRestartedEvent;


		/// <summary>
		/// Returns an instance of the MediaServerProxy class.
		/// </summary>
		public static IPMediaServerProxy CreateProxy()
		{
			// Lazily creates one shared instance; every later call returns it, even after it was
			// disposed.
			if(s_theProxy == null)
			{
				s_theProxy = new MediaServerProxy();
			}

			return s_theProxy;
		}


		static IPMediaServerProxy s_theProxy = null;
	}


}
