// Stand-in for Belikov.GenuineChannels.GenuineTcp.GenuineTcpChannel (a remoting channel library
// that no registry serves): a "gtcp" channel carried by Mono's own TCP remoting channel, bound to
// and naming 127.0.0.1 only. It also serves tcp:// URLs, which the ObjRefs of its objects carry,
// so calls back to a client work. A call that fails while its server takes no connections raises
// ConnectToServerFailed or ConnectionBroken; the first call that gets through after that raises
// ServerReconnected.
using System;
using System.Collections;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using Belikov.GenuineChannels.DotNetRemotingLayer;

namespace Belikov.GenuineChannels.GenuineTcp
{
	public class GenuineTcpChannel : IChannelSender, IChannelReceiver
	{
		private const string Scheme = "gtcp://";
		private readonly TcpChannel m_Inner;

		/// <summary>
		/// properties: "port" (0 listens on an ephemeral port) and "name"; null sink providers
		/// stand for the binary formatter with full deserialization, as remoting callbacks need.
		/// </summary>
		public GenuineTcpChannel(IDictionary properties, IClientChannelSinkProvider clientSinkProvider, IServerChannelSinkProvider serverSinkProvider)
		{
			Hashtable inner = new Hashtable();
			inner["name"] = "gtcp-inner-" + Guid.NewGuid().ToString("N");
			inner["port"] = properties != null && properties["port"] != null ? properties["port"] : 0;
			inner["bindTo"] = "127.0.0.1";
			inner["machineName"] = "127.0.0.1";
			if (serverSinkProvider == null)
			{
				BinaryServerFormatterSinkProvider binary = new BinaryServerFormatterSinkProvider();
				binary.TypeFilterLevel = TypeFilterLevel.Full;
				serverSinkProvider = binary;
			}
			m_Inner = new TcpChannel(inner, clientSinkProvider, serverSinkProvider);
		}

		public string ChannelName
		{
			get { return "gtcp"; }
		}

		public int ChannelPriority
		{
			get { return m_Inner.ChannelPriority; }
		}

		public object ChannelData
		{
			get { return m_Inner.ChannelData; }
		}

		public string Parse(string url, out string objectURI)
		{
			return m_Inner.Parse(ToTcp(url), out objectURI);
		}

		public string[] GetUrlsForUri(string objectURI)
		{
			return m_Inner.GetUrlsForUri(objectURI);
		}

		public void StartListening(object data)
		{
			m_Inner.StartListening(data);
		}

		public void StopListening(object data)
		{
			m_Inner.StopListening(data);
		}

		public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
		{
			objectURI = null;
			string tcpUrl = url != null ? ToTcp(url) : null;
			if (tcpUrl != null && !tcpUrl.StartsWith("tcp://", StringComparison.OrdinalIgnoreCase))
				return null;
			IMessageSink sink = m_Inner.CreateMessageSink(tcpUrl, remoteChannelData, out objectURI);
			IChannelDataStore store = remoteChannelData as IChannelDataStore;
			if (url == null && store != null && store.ChannelUris.Length > 0)
				url = store.ChannelUris[0];
			return sink == null ? null : new WatchingSink(sink, url);
		}

		private static string ToTcp(string url)
		{
			if (url.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
				return "tcp://" + url.Substring(Scheme.Length);
			return url;
		}

		/// <summary>
		/// Passes each call on and reports the state of the connection to its server.
		/// </summary>
		private sealed class WatchingSink : IMessageSink
		{
			// true: the last call got through; false: it failed; absent: no call yet.
			private static readonly Hashtable s_State = new Hashtable();
			private readonly IMessageSink m_Next;
			private readonly string m_Server;

			public WatchingSink(IMessageSink next, string url)
			{
				m_Next = next;
				Uri uri;
				m_Server = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Authority : "" + url;
			}

			public IMessageSink NextSink
			{
				get { return m_Next; }
			}

			/// <summary>The inner TCP channel's server knows the object by its tcp:// address.</summary>
			private static IMessage ToTcpMessage(IMessage msg)
			{
				string uri = msg.Properties["__Uri"] as string;
				if (uri != null)
					msg.Properties["__Uri"] = ToTcp(uri);
				return msg;
			}

			public IMessage SyncProcessMessage(IMessage msg)
			{
				ToTcpMessage(msg);
				IMessage ret;
				try
				{
					ret = m_Next.SyncProcessMessage(msg);
				}
				catch (Exception)
				{
					Report(Reachable());
					throw;
				}
				IMethodReturnMessage methodReturn = ret as IMethodReturnMessage;
				Report(methodReturn == null || methodReturn.Exception == null || Reachable());
				return ret;
			}

			public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
			{
				return m_Next.AsyncProcessMessage(ToTcpMessage(msg), replySink);
			}

			/// <summary>
			/// After a failed call: whether the server still takes connections, which tells a
			/// broken connection from an error of the call itself.
			/// </summary>
			private bool Reachable()
			{
				try
				{
					Uri uri = new Uri("tcp://" + m_Server);
					using (TcpClient probe = new TcpClient())
						probe.Connect(uri.Host, uri.Port);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}

			private void Report(bool ok)
			{
				object before;
				lock (s_State)
				{
					before = s_State[m_Server];
					s_State[m_Server] = ok;
				}
				if (ok && before != null && !(bool)before)
					GenuineGlobalEventProvider.Fire(this, new GenuineEventArgs(GenuineEventType.ServerReconnected, m_Server));
				else if (!ok && before == null)
					GenuineGlobalEventProvider.Fire(this, new GenuineEventArgs(GenuineEventType.ConnectToServerFailed, m_Server));
				else if (!ok && (bool)before)
					GenuineGlobalEventProvider.Fire(this, new GenuineEventArgs(GenuineEventType.ConnectionBroken, m_Server));
			}
		}
	}
}
