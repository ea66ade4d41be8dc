/*
 * Runs one client session against the media server from start to end. It connects the proxy and
 * takes the context returned for null, imports the folder with its subfolders, queries the audio
 * items under that folder, saves a playlist made from the query, exports a backup and disconnects.
 * The context is needed by the importer, the query and the backup, so it is fetched right after
 * Connect. Disconnect comes last, after the backup job has finished.
 */
using System;
using System.IO;
using System.Threading;
using BraviVia.MediaServer;

namespace MediaServerExample
{
	/// <summary>
	/// A client of the media server: connects, imports a folder, prints what a query finds, makes
	/// a playlist of it and exports a backup of the database.
	/// Usage: MediaServerExample.exe FOLDER [BACKUPFILE]
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: MediaServerExample.exe FOLDER [BACKUPFILE]");
				return 2;
			}
			// The full path is used both as the import root and as the prefix that the query below
			// matches.
			string folder = Path.GetFullPath(args[0]);
			string backup = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "mediaserver-backup.xml");

			IPMediaServerProxy proxy = MediaServerProxy.CreateProxy();
			proxy.Connect();
			IPMediaContext context = proxy.GetMediaContext(null);
			Console.WriteLine("Connected to context {0}", context.GetName());

			FolderImporter importer = new FolderImporter(context);
			importer.Path = folder;
			importer.IncludeSubdirectories = true;
			importer.Filter = ImporterHelper.DefaultExtensions;
			importer.FileRejected += delegate(IPMediaItem item) { Console.WriteLine("Rejected {0}: {1}", ((IPPropertiesBase)item).StoragePath, item.Result); return true; };
			importer.DatabaseChanged += delegate(uint added, uint updated, uint rejected) { Console.WriteLine("Imported: {0} added, {1} updated, {2} failed", added, updated, rejected); return true; };
			Console.WriteLine("{0} files to import", importer.GetFileCount());
			importer.Run();

			IPMediaQuery query = (IPMediaQuery)context.CreateItem(ItemTypes.MediaQuery);
			query.QueryItemType = ItemTypes.Audio;
			// The escaped folder followed by % makes a prefix match, so items from the subfolders
			// imported above are found too.
			query.Condition = "$StoragePath LIKE '" + query.EscapeQueryStringForLike(folder) + "%'";
			query.Sorting = "$Artist ASC, $Title ASC";
			query.Execute();
			Console.WriteLine("{0} audio items in the folder:", query.Count);
			for (int i = 0; i < query.Count; i++)
			{
				IPPropertiesTags tags = (IPPropertiesTags)query[i];
				Console.WriteLine("  {0} - {1} ({2})", tags.Artist, tags.Title, tags.Genre);
			}

			// CreateFromQuery can return null, and then no playlist is saved.
			IPMediaPlaylist playlist = MediaPlaylist.CreateFromQuery(query);
			if (playlist != null)
			{
				playlist.DisplayName = "Example playlist";
				playlist.UpdateDB(false);
				Console.WriteLine("Playlist {0} saved with {1} track(s)", playlist.ID, playlist.Count);
			}

			MediaDatabaseBackup backupJob = new MediaDatabaseBackup();
			backupJob.MediaContext = context;
			backupJob.Export(backup);
			// Export can return while the job is still running. Polling IsWorking every 100 ms
			// keeps the program from reporting the backup and disconnecting before the job ends.
			while (backupJob.IsWorking)
				Thread.Sleep(100);
			Console.WriteLine("Backup written to {0}", backup);

			proxy.Disconnect();
			return 0;
		}
	}
}
