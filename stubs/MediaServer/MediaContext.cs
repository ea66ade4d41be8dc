// Stand-in for the media server program: one media context. Items come from the project's
// ItemFactory, paths and properties from MediaItemHelper, the data from its MediaDbAdapter. Tags:
// ID3v1 of mp3 files, through TagLib#.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using BraviVia.MediaServer;

namespace MediaServerStandIn
{
	public class MediaContext : MarshalByRefObject, IPMediaContext, IPMediaTag, IPVersionControl
	{
		static readonly ItemTypes[] MediaTypes = { ItemTypes.Audio, ItemTypes.Video, ItemTypes.Image };

		private readonly MediaServer m_Server;
		private readonly string m_Name;
		private readonly string m_Owner;
		private readonly string m_MediaBasePath;
		private readonly string m_DbServer;
		private readonly Hashtable m_Directories = new Hashtable();
		private readonly Hashtable m_Patterns = new Hashtable();
		private MediaDbAdapter m_Adapter;
		private MediaDatabase m_Database;

		/// <summary>A new context: its database is made now.</summary>
		public MediaContext(MediaServer server, string name, string dbServer, string owner, string mediaBasePath)
		{
			m_Server = server;
			m_Name = name;
			m_DbServer = dbServer;
			DbName = Regex.Replace(name, @"[^A-Za-z0-9_]", "_");
			m_Owner = owner;
			m_MediaBasePath = mediaBasePath;
			Open();
		}

		/// <summary>A context read back from the settings file.</summary>
		public MediaContext(MediaServer server, XmlElement e)
		{
			m_Server = server;
			m_Name = e.GetAttribute("name");
			m_DbServer = e.GetAttribute("dbServer");
			DbName = e.GetAttribute("dbName");
			m_Owner = e.GetAttribute("owner");
			m_MediaBasePath = e.GetAttribute("mediaBasePath");
			foreach (XmlElement setting in e.ChildNodes)
			{
				ItemTypes type = (ItemTypes)Enum.Parse(typeof(ItemTypes), setting.GetAttribute("type"));
				(setting.Name == "directory" ? m_Directories : m_Patterns)[type] = setting.InnerText;
			}
			Open();
		}

		/// <summary>The SQL server of the database; the stand-in's own when none was named.</summary>
		internal string DbServer
		{
			get { return string.IsNullOrEmpty(m_DbServer) ? m_Server.SqlServer : m_DbServer; }
		}

		internal string DbName { get; private set; }

		/// <summary>Makes the database when it is missing and brings an older one up to date.</summary>
		private void Open()
		{
			m_Adapter = new MediaDbAdapter(this, DbServer, DbName, m_Server.SqlUserPass);
			if (m_Adapter.DatabaseInfo.GetVersion() < Versions.Database)
				m_Adapter.UpdateDbVersion();
			m_Database = new MediaDatabase(this, m_Adapter);
		}

		/// <summary>
		/// Closes the adapter's connection and empties SqlClient's pool of it, so that no session
		/// keeps the database in use when it is dropped.
		/// </summary>
		internal void Close()
		{
			m_Adapter.Disconnect();
			SqlConnection.ClearPool(new SqlConnection(m_Adapter.ConnectionString));
		}

		internal XmlElement ToXml(XmlDocument doc)
		{
			XmlElement e = doc.CreateElement("context");
			e.SetAttribute("name", m_Name);
			e.SetAttribute("dbServer", m_DbServer);
			e.SetAttribute("dbName", DbName);
			e.SetAttribute("owner", m_Owner);
			e.SetAttribute("mediaBasePath", m_MediaBasePath);
			foreach (ItemTypes type in MediaTypes)
			{
				AddSetting(e, "directory", type, m_Directories);
				AddSetting(e, "pattern", type, m_Patterns);
			}
			return e;
		}

		private static void AddSetting(XmlElement e, string name, ItemTypes type, Hashtable values)
		{
			if (values[type] == null)
				return;
			XmlElement setting = e.OwnerDocument.CreateElement(name);
			setting.SetAttribute("type", type.ToString());
			setting.InnerText = (string)values[type];
			e.AppendChild(setting);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region IPMediaContext

		public string GetName()
		{
			return m_Name;
		}

		public IPMediaDatabase GetDatabase()
		{
			return m_Database;
		}

		/// <summary>The stand-in offers no services.</summary>
		public object GetService(Guid serviceType)
		{
			return null;
		}

		public ItemTypes[] GetSupportedMediaItemTypes()
		{
			return ItemFactory.SupportedItemTypes;
		}

		public object CreateItem(ItemTypes itemType)
		{
			object item = ItemFactory.CreateItem(itemType);
			if (item is IPMediaItem)
				((IPMediaItem)item).MediaContext = this;
			if (item is IPDbAdapterClient)
				((IPDbAdapterClient)item).DbAdapter = m_Adapter;
			return item;
		}

		/// <summary>
		/// An Audio, Video or Image item for the file, by ImporterHelper's extension lists, with its
		/// storage, size and names, and the tags of an mp3 file.
		/// </summary>
		public IPMediaItem CreateMediaFromFile(string Filename)
		{
			if (Filename == null || !File.Exists(Filename))
				throw new MediaServerException(MediaServerResult.Failed, "No such file: " + Filename);
			ItemTypes type = ItemTypes.Unknown;
			foreach (ItemTypes t in MediaTypes)
			{
				if (Regex.IsMatch(Filename, ImporterHelper.GetDefaultExtensions(t), RegexOptions.IgnoreCase))
					type = t;
			}
			if (type == ItemTypes.Unknown)
				throw new MediaServerException(MediaServerResult.UnknownFileType, Filename);

			IPMediaItem item = (IPMediaItem)CreateItem(type);
			IPPropertiesBase storage = (IPPropertiesBase)item;
			storage.StoragePath = Path.GetFullPath(Filename);
			storage.StorageType = StorageTypes.File;
			storage.FileSize = new FileInfo(Filename).Length;
			item.DisplayName = Path.GetFileNameWithoutExtension(Filename);
			((IPPropertiesTags)item).Title = item.DisplayName;
			if (Path.GetExtension(Filename).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
				ReadFromFile(item, 0);
			return item;
		}

		public string GetMediaDirectory(ItemTypes itemType)
		{
			string dir = (string)m_Directories[itemType];
			return dir != null ? dir : Path.Combine(m_MediaBasePath, itemType.ToString());
		}

		public void SetMediaDirectory(ItemTypes itemType, string path)
		{
			m_Directories[itemType] = path;
			m_Server.Save();
		}

		/// <summary>
		/// The file name pattern, below the media directory; the default is the first of
		/// MediaItemHelper's, with this system's path separator.
		/// </summary>
		public string GetMediaFilename(ItemTypes itemType)
		{
			string pattern = (string)m_Patterns[itemType];
			if (pattern == null && MediaItemHelper.DefaultFilenamePatterns(itemType) != null)
				pattern = MediaItemHelper.DefaultFilenamePatterns(itemType)[0].Replace('\\', Path.DirectorySeparatorChar);
			return pattern;
		}

		public void SetMediaFilename(ItemTypes itemType, string pattern)
		{
			m_Patterns[itemType] = pattern;
			m_Server.Save();
		}

		public void SetPathFromProperties(IPMediaItem item, string extension)
		{
			MediaItemHelper.SetPathFromProperties(FullPattern(item.ItemType) + extension, item);
		}

		public void SetPropertiesFromPath(IPMediaItem item)
		{
			MediaItemHelper.SetPropertiesFromPath(FullPattern(item.ItemType), item);
		}

		private string FullPattern(ItemTypes itemType)
		{
			return Path.Combine(GetMediaDirectory(itemType), GetMediaFilename(itemType));
		}

		public string GetAccessPIN(ParentalControls level)
		{
			lock (m_Adapter)
			{
				return (string)m_Adapter.ExecQuery_Scalar("SELECT PIN FROM Access WHERE [Level] = @level;", new DALParameter("@level", DbType.Int32, (int)level));
			}
		}

		public void SetAccessPIN(ParentalControls level, string pin)
		{
			lock (m_Adapter)
			{
				int id = Convert.ToInt32(m_Adapter.ExecQuery_Scalar("SELECT ID FROM Access WHERE [Level] = @level;", new DALParameter("@level", DbType.Int32, (int)level)));
				AccessPIN access = new AccessPIN(level, pin);
				access.ID = id;
				m_Adapter.UpdateObject(access);
			}
		}

		public IPDbAdapter DbAdapter
		{
			get { return m_Adapter; }
		}

		#endregion

		#region IPMediaTag: ID3v1 tags of mp3 files

		public void ReadFromFile(IPMediaItem Item, uint Flags)
		{
			using (TagLib.File file = OpenMp3(Item))
			{
				TagLib.Tag tag = file.GetTag(TagLib.TagTypes.Id3v1, false);
				if (tag == null)
					return;
				IPPropertiesTags tags = (IPPropertiesTags)Item;
				if (!string.IsNullOrEmpty(tag.Title)) tags.Title = tag.Title;
				if (!string.IsNullOrEmpty(tag.FirstPerformer)) tags.Artist = tag.FirstPerformer;
				if (!string.IsNullOrEmpty(tag.Album)) tags.Album = tag.Album;
				if (!string.IsNullOrEmpty(tag.FirstGenre)) tags.Genre = tag.FirstGenre;
			}
		}

		public void WriteToFile(IPMediaItem Item, uint Flags)
		{
			using (TagLib.File file = OpenMp3(Item))
			{
				// every tag of the file, the ID3v2 tag that TagLib keeps beside the ID3v1 one included
				TagLib.Tag tag = file.Tag;
				IPPropertiesTags tags = (IPPropertiesTags)Item;
				tag.Title = tags.Title;
				tag.Performers = new string[] { tags.Artist };
				tag.Album = tags.Album;
				tag.Genres = new string[] { tags.Genre };
				file.Save();
			}
		}

		public void ReadFromMultipleFiles(IPMediaCollection Collection, uint Flags)
		{
			foreach (IPMediaItem item in Collection)
				ReadFromFile(item, Flags);
		}

		public void WriteToMultipleFiles(IPMediaCollection Collection, uint Flags)
		{
			foreach (IPMediaItem item in Collection)
				WriteToFile(item, Flags);
		}

		private static TagLib.File OpenMp3(IPMediaItem item)
		{
			string path = ((IPPropertiesBase)item).StoragePath;
			if (!Path.GetExtension(path).Equals(".mp3", StringComparison.OrdinalIgnoreCase))
				throw new MediaServerException(MediaServerResult.NotSupported, "Tags are read from mp3 files only");
			return TagLib.File.Create(path, "audio/mpeg", TagLib.ReadStyle.None);
		}

		#endregion

		#region IPVersionControl

		public Version CurrentVersion
		{
			get { return m_Adapter.DatabaseInfo.GetVersion(); }
		}

		public bool IsValidVersion(Version version)
		{
			return version == CurrentVersion;
		}

		#endregion
	}
}
