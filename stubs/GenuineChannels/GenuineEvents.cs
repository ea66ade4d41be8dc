// Stand-in for part of Belikov.GenuineChannels (a remoting channel library that no registry
// serves): the global connection events that MediaServerProxy listens to.
using System;

namespace Belikov.GenuineChannels
{
	/// <summary>What happened to a connection to a gtcp server.</summary>
	public enum GenuineEventType
	{
		ConnectToServerFailed,
		ConnectionBroken,
		ServerReconnected,
	}

	public class GenuineEventArgs : EventArgs
	{
		private GenuineEventType m_EventType;
		private string m_Url;

		public GenuineEventArgs(GenuineEventType eventType, string url)
		{
			m_EventType = eventType;
			m_Url = url;
		}

		public GenuineEventType EventType
		{
			get { return m_EventType; }
		}

		/// <summary>The address of the server the event is about.</summary>
		public string Url
		{
			get { return m_Url; }
		}
	}
}

namespace Belikov.GenuineChannels.DotNetRemotingLayer
{
	public delegate void GenuineChannelsGlobalEventHandler(object sender, GenuineEventArgs e);

	/// <summary>Raises the connection events of every gtcp channel in the process.</summary>
	public class GenuineGlobalEventProvider
	{
		public static event GenuineChannelsGlobalEventHandler GenuineChannelsGlobalEvent;

		internal static void Fire(object sender, GenuineEventArgs e)
		{
			GenuineChannelsGlobalEventHandler handler = GenuineChannelsGlobalEvent;
			if (handler != null)
				handler(sender, e);
		}
	}
}
