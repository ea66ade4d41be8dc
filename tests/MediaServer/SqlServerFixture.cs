using System;
using System.IO;
using BraviVia.MediaServer;

namespace BraviVia.Tests.MediaServer
{
	/// <summary>
	/// One SQL Server stand-in for the test run, started in-process on a free port with a temp
	/// data folder; each test makes its own database through MediaDbAdapter.
	/// </summary>
	public static class SqlServerFixture
	{
		public const string UserPass = "User ID=bravivia;Password=bravivia;";
		static SqlServerStandIn.SqlServer s_Server;

		public static string Server
		{
			get
			{
				lock (typeof(SqlServerFixture))
				{
					if (s_Server == null)
					{
						s_Server = new SqlServerStandIn.SqlServer(0, Path.Combine(Path.GetTempPath(), "braviviasql_" + Guid.NewGuid().ToString("N")), "bravivia", "bravivia");
						s_Server.Start();
					}
					return "127.0.0.1," + s_Server.Port;
				}
			}
		}

		static MediaDbAdapter s_Shared;
		static string s_SharedName;

		/// <summary>A database shared by the tests that each store items of their own.</summary>
		public static MediaDbAdapter Shared
		{
			get
			{
				lock (typeof(SqlServerFixture))
				{
					if (s_Shared == null)
						s_Shared = NewDatabase(out s_SharedName);
					return s_Shared;
				}
			}
		}

		public static string SharedName
		{
			get { MediaDbAdapter db = Shared; return s_SharedName; }
		}

		/// <summary>An audio item stored in the shared database.</summary>
		public static AudioItem StoreAudio(string title, string artist, string genre, int playCount, long fileSize, long duration)
		{
			AudioItem item = (AudioItem)ItemFactory.CreateItem(ItemTypes.Audio);
			item.DbAdapter = Shared;
			item.Title = title;
			item.Artist = artist;
			item.Genre = genre;
			item.PlayCount = playCount;
			item.FileSize = fileSize;
			item.aDuration = duration;
			item.StoragePath = "/media/" + genre + "/" + title + ".mp3";
			Shared.Add(item);
			return item;
		}

		public static string NewDatabaseName()
		{
			return "test_" + Guid.NewGuid().ToString("N");
		}

		/// <summary>A new database made by the adapter's server-side constructor.</summary>
		public static MediaDbAdapter NewDatabase(out string name)
		{
			name = NewDatabaseName();
			return new MediaDbAdapter(null, Server, name, UserPass);
		}

		public static string ConnectionString(string database)
		{
			return string.Format("server={0};database={1};Connect Timeout=10;{2}", Server, database, UserPass);
		}
	}
}
