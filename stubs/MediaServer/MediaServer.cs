// Stand-in for the media server program: the published IPMediaServer. Its contexts are kept in
// contexts.xml in the data folder; the default one is made at the first start.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Xml;
using BraviVia.MediaServer;
using Belikov.GenuineChannels.GenuineTcp;

namespace MediaServerStandIn
{
	public class MediaServer : MarshalByRefObject, IPMediaServer, IPVersionControl
	{
		private readonly string m_DataFolder;
		private readonly string m_SqlServer;
		private readonly string m_SqlUserPass;
		private readonly ArrayList m_Contexts = new ArrayList();

		public MediaServer(string dataFolder, string sqlServer, string sqlUserPass)
		{
			m_DataFolder = dataFolder;
			m_SqlServer = sqlServer;
			m_SqlUserPass = sqlUserPass;
			Directory.CreateDirectory(dataFolder);
			if (File.Exists(SettingsFile))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(SettingsFile);
				foreach (XmlElement e in doc.DocumentElement.ChildNodes)
					m_Contexts.Add(new MediaContext(this, e));
			}
			else
				AddMediaContext(ContextNames.DefaultContext, null, Environment.UserName, Path.Combine(dataFolder, "media"));
		}

		internal string SqlServer { get { return m_SqlServer; } }
		internal string SqlUserPass { get { return m_SqlUserPass; } }

		private string SettingsFile
		{
			get { return Path.Combine(m_DataFolder, "contexts.xml"); }
		}

		/// <summary>Registers the gtcp channel on the port and publishes this server.</summary>
		public void Publish(int port)
		{
			Hashtable properties = new Hashtable();
			properties["port"] = port;
			ChannelServices.RegisterChannel(new GenuineTcpChannel(properties, null, null), false);
			RemotingServices.Marshal(this, "MediaServer.binary");
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public string[] GetMediaContextNames()
		{
			lock (m_Contexts)
			{
				string[] names = new string[m_Contexts.Count];
				for (int i = 0; i < names.Length; i++)
					names[i] = ((MediaContext)m_Contexts[i]).GetName();
				return names;
			}
		}

		/// <summary>A null name gives the first context.</summary>
		public IPMediaContext GetMediaContext(string contextName)
		{
			lock (m_Contexts)
			{
				foreach (MediaContext context in m_Contexts)
				{
					if (contextName == null || context.GetName() == contextName)
						return context;
				}
			}
			throw new MediaServerException(MediaServerResult.ParameterError, "No media context " + contextName);
		}

		/// <summary>
		/// Makes the context and its database; dbServerOrPath names the SQL server, this stand-in's
		/// own when it is empty.
		/// </summary>
		public void AddMediaContext(string contextName, string dbServerOrPath, string owner, string mediaBasePath)
		{
			lock (m_Contexts)
			{
				foreach (MediaContext context in m_Contexts)
				{
					if (context.GetName() == contextName)
						throw new MediaServerException(MediaServerResult.ParameterError, "Media context exists: " + contextName);
				}
				m_Contexts.Add(new MediaContext(this, contextName, dbServerOrPath, owner, mediaBasePath));
				Save();
			}
		}

		public void DeleteMediaContext(string contextName, bool bRemoveDatabase)
		{
			lock (m_Contexts)
			{
				MediaContext context = (MediaContext)GetMediaContext(contextName);
				m_Contexts.Remove(context);
				Save();
				if (bRemoveDatabase)
				{
					context.Close();
					MediaDbAdapter.Delete(context.DbServer, context.DbName, m_SqlUserPass);
				}
			}
		}

		public Version CurrentVersion
		{
			get { return Versions.Connection; }
		}

		public bool IsValidVersion(Version version)
		{
			return version == CurrentVersion;
		}

		internal void Save()
		{
			lock (m_Contexts)
			{
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateElement("contexts"));
				foreach (MediaContext context in m_Contexts)
					doc.DocumentElement.AppendChild(context.ToXml(doc));
				doc.Save(SettingsFile);
			}
		}
	}
}
