// Stand-in for SQL Server: a TDS 7.4 listener on 127.0.0.1 for Mono's SqlClient. Each database
// is a SQLite file in the data folder (through Mono.Data.Sqlite); what the project writes is
// stored there and every query is answered from it. One SQL login, from the settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
	public class SqlServer
	{
		private readonly TcpListener m_Listener;
		private readonly Dictionary<string, int> m_Generations = new Dictionary<string, int>();
		private Thread m_AcceptThread;

		public SqlServer(int port, string dataFolder, string user, string password)
		{
			DataFolder = Path.GetFullPath(dataFolder);
			User = user;
			Password = password;
			m_Listener = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
		}

		public string DataFolder { get; private set; }
		public string User { get; private set; }
		public string Password { get; private set; }

		/// <summary>The port listened on; the assigned one when 0 was asked for.</summary>
		public int Port
		{
			get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
		}

		public void Start()
		{
			Directory.CreateDirectory(DataFolder);
			if (!Exists("master"))
				File.WriteAllBytes(FileOf("master"), new byte[0]);
			m_Listener.Start();
			m_AcceptThread = new Thread(Accept);
			m_AcceptThread.IsBackground = true;
			m_AcceptThread.Start();
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = m_Listener.AcceptTcpClient();
				}
				catch (SocketException)
				{
					return;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				Thread session = new Thread(new TdsSession(this, client).Run);
				session.IsBackground = true;
				session.Start();
			}
		}

		internal string FileOf(string database)
		{
			return Path.Combine(DataFolder, database.ToLowerInvariant() + ".sqlite");
		}

		internal bool Exists(string database)
		{
			return File.Exists(FileOf(database));
		}

		/// <summary>
		/// Counts the creations and drops of a database, so sessions reopen a file that was
		/// dropped or made anew under them.
		/// </summary>
		internal int Generation(string database)
		{
			lock (m_Generations)
			{
				int generation;
				m_Generations.TryGetValue(database.ToLowerInvariant(), out generation);
				return generation;
			}
		}

		/// <summary>Makes the database's file; false when it exists.</summary>
		internal bool CreateDatabase(string database)
		{
			lock (m_Generations)
			{
				if (Exists(database))
					return false;
				File.WriteAllBytes(FileOf(database), new byte[0]);
				m_Generations[database.ToLowerInvariant()] = Generation(database) + 1;
				return true;
			}
		}

		/// <summary>Deletes the database's file; false when there is none.</summary>
		internal bool DropDatabase(string database)
		{
			lock (m_Generations)
			{
				if (!Exists(database) || database.Equals("master", StringComparison.OrdinalIgnoreCase))
					return false;
				File.Delete(FileOf(database));
				File.Delete(FileOf(database) + "-journal");
				m_Generations[database.ToLowerInvariant()] = Generation(database) + 1;
				return true;
			}
		}
	}
}
