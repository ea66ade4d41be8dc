/*
 * Integration tests that drive a running media server through its client proxy and contexts. They
 * cover connections and contexts, transactions, folder import, playlists, links, change notices,
 * backup import, path patterns, PINs, tags, video registration and server restarts. Every test
 * gets the shared fixture `f` for its proxy, default context, data folder and new files. Several
 * tests store items in the same default context, so queries that count results filter by folder or
 * ID. Three helpers, `Store`, `Execute` and `Load`, wrap the create, transact and read-back steps,
 * and `Query` builds and runs a query.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Threading;
using BraviVia.MediaServer;
using DORLELIOConnect;
using Xunit;

namespace BraviVia.Tests.MediaServer
{
	/// <summary>
	/// xUnit runs the tests of one collection one after another, so they can share the server
	/// fixture and stop or restart it without overlapping.
	/// </summary>
	[Collection("MediaServer")]
	public class ClientTests
	{
		/// <summary>
		/// Shared fixture for the collection. Its proxy, context and server state persist from one
		/// test to the next.
		/// </summary>
		readonly MediaServerFixture f;

		public ClientTests(MediaServerFixture fixture)
		{
			f = fixture;
		}

		/// <summary>
		/// Creates an item from a new file named `name`, adds it to the database in its own
		/// transaction and returns it with the ID the database gave it.
		/// </summary>
		IPMediaItem Store(IPMediaContext ctx, string name, long duration)
		{
			IPMediaItem item = ctx.CreateMediaFromFile(f.NewFile(name));
			// A duration of 0 means "leave unset", so the server's own value stays in place.
			if (duration != 0)
				item.SetProperty("?Duration", duration);
			Execute(ctx, item, MediaDatabaseAction.Add, TransactionFlags.Clear);
			return item;
		}

		/// <summary>
		/// Wraps one item in a new transaction of the context and runs it at once. Add and Update
		/// choose their calls; any other action removes the item. The transaction is returned so
		/// callers can read its counters afterwards.
		/// </summary>
		static IPMediaTransaction Execute(IPMediaContext ctx, IPMediaItem item, MediaDatabaseAction action, TransactionFlags flags)
		{
			IPMediaTransaction t = (IPMediaTransaction)ctx.CreateItem(ItemTypes.Transaction);
			if (action == MediaDatabaseAction.Add) t.AddMedia(item, flags);
			else if (action == MediaDatabaseAction.Update) t.UpdateMedia(item, flags);
			else t.RemoveMedia(item, flags);
			ctx.GetDatabase().ExecuteTransaction(t, ExecuteTransactionFlags.Clear);
			return t;
		}

		/// <summary>
		/// Reads an item back from the database. The ID has to be assigned before UpdateFromDB,
		/// since that call reloads the item by the ID it already holds.
		/// </summary>
		static T Load<T>(IPMediaContext ctx, ItemTypes type, int id) where T : IPMediaItem
		{
			T item = (T)ctx.CreateItem(type);
			item.ID = id;
			item.UpdateFromDB();
			return item;
		}

		/// <summary>
		/// The fixture's proxy is the same object the creator hands out. A null context name
		/// resolves to the default context.
		/// </summary>
		[Fact]
		public void ConnectsAndManagesContexts()
		{
			IPMediaServerProxy proxy = f.Proxy;
			Assert.Same(proxy, new MediaServerProxyCreator().CreateProxy());
			Assert.True(proxy.IsConnected);
			Assert.True(proxy.IsLocal);
			Assert.Contains(ContextNames.DefaultContext, proxy.GetMediaContextNames());
			Assert.Same(proxy.GetMediaContext(null), proxy.GetMediaContext(ContextNames.DefaultContext));

			// The new context keeps its media under the given folder, one subfolder per type;
			// "Video" is checked for video.
			proxy.AddMediaContext("Second", null, "tester", Path.Combine(f.DataFolder, "second"));
			IPMediaContext second = proxy.GetMediaContext("Second");
			Assert.Equal("Second", second.GetName());
			Assert.Equal(Path.Combine(f.DataFolder, "second", "Video"), second.GetMediaDirectory(ItemTypes.Video));
			proxy.DeleteMediaContext("Second", true);
			Assert.DoesNotContain("Second", proxy.GetMediaContextNames());
			// Asking for a deleted context throws with ParameterError instead of returning null.
			MediaServerException e = Assert.Throws<MediaServerException>(() => proxy.GetMediaContext("Second"));
			Assert.Equal(MediaServerResult.ParameterError, e.Result);

			// the name added again is a new context with a working database
			proxy.AddMediaContext("Second", null, "tester", Path.Combine(f.DataFolder, "again"));
			second = proxy.GetMediaContext("Second");
			Assert.Equal(Path.Combine(f.DataFolder, "again", "Video"), second.GetMediaDirectory(ItemTypes.Video));
			// A nonzero ID shows that the re-created context's database accepted an add.
			Assert.NotEqual(0, Store(second, "again.mp3", 0).ID);
			proxy.DeleteMediaContext("Second", true);
		}

		[Fact]
		public void ItemsAreAddedUpdatedAndRemovedThroughTransactions()
		{
			IPMediaContext ctx = f.Context;
			// A path with no file fails with Failed, and an existing file of an unrecognised type
			// fails with UnknownFileType.
			Assert.Equal(MediaServerResult.Failed, Assert.Throws<MediaServerException>(() => ctx.CreateMediaFromFile(f.DataFolder + "/none.mp3")).Result);
			Assert.Equal(MediaServerResult.UnknownFileType, Assert.Throws<MediaServerException>(() => ctx.CreateMediaFromFile(f.NewFile("a.txt"))).Result);

			IPMediaItem item = ctx.CreateMediaFromFile(f.NewFile("song.mp3"));
			Assert.Equal(ItemTypes.Audio, item.ItemType);
			Assert.Equal("song", item.DisplayName);
			// The test expects files from NewFile to be 200 bytes long.
			Assert.Equal(200L, ((IPPropertiesBase)item).FileSize);
			IPMediaTransaction t = Execute(ctx, item, MediaDatabaseAction.Add, TransactionFlags.AddOrUpdate);
			Assert.Equal(1u, t.DbItemsAdded);
			Assert.True(ctx.GetDatabase().Contains(item), "contains");

			// The same path again with AddOrUpdate updates the stored item.
			IPMediaItem again = ctx.CreateMediaFromFile(((IPPropertiesBase)item).StoragePath);
			((IPPropertiesTags)again).Genre = "Jazz";
			// Adding with AddOrUpdate, where an item with the same storage path already exists,
			// counts as 1 update and 0 adds. It also gives the new object the stored item's ID.
			t = Execute(ctx, again, MediaDatabaseAction.Add, TransactionFlags.AddOrUpdate);
			Assert.Equal(0u, t.DbItemsAdded);
			Assert.Equal(1u, t.DbItemsUpdated);
			Assert.Equal(item.ID, again.ID);

			AudioItem read = Load<AudioItem>(ctx, ItemTypes.Audio, item.ID);
			Assert.Equal("Jazz", read.Genre);
			// The creation date must fall within the last five minutes. The message shows the
			// actual date if it does not.
			Assert.True(read.DBCreationDate > DateTime.Now.AddMinutes(-5), "created " + read.DBCreationDate);
			// SetProperty takes the value as a string by property name. The loaded copy returns it
			// as the integer 3.
			Assert.True(read.SetProperty("PlayCount", "3"), "set");
			Assert.True(read.SetNextEnum("MediaRating"), "next");
			// UpdateDB writes the changed play count and rating, which the fresh load below then
			// reads back.
			read.UpdateDB(false);
			AudioItem copy = (AudioItem)ctx.CreateItem(ItemTypes.Audio);
			copy.CopyFrom(Load<AudioItem>(ctx, ItemTypes.Audio, item.ID));
			Assert.Equal(3, copy.GetProperty("PlayCount"));
			Assert.Equal(read.MediaRating, copy.MediaRating);
			Assert.True(copy.SetPrevEnum("MediaRating"));
			// One step forward with SetNextEnum and one back with SetPrevEnum lands the rating on
			// None.
			Assert.Equal(MediaRatings.None, copy.MediaRating);

			// An identifier of ID and type alone is enough to rebuild the full item from the
			// context.
			MediaItemIdentifier id = new MediaItemIdentifier(item.ID, ItemTypes.Audio);
			Assert.Equal("Jazz", ((IPPropertiesTags)id.CreateMediaItem(ctx)).Genre);

			// An item that fails does not stop the others, and the transaction reports it.
			IPMediaItem good = ctx.CreateMediaFromFile(f.NewFile("good.mp3"));
			// This item comes from the factory, not from the context, and its ID 99999 has no
			// stored row, so the update inside the transaction fails.
			IPMediaItem orphan = (IPMediaItem)ItemFactory.CreateItem(ItemTypes.Audio);
			orphan.ID = 99999;
			t = (IPMediaTransaction)ctx.CreateItem(ItemTypes.Transaction);
			t.UpdateMedia(orphan, TransactionFlags.Clear);
			t.AddMedia(good, TransactionFlags.Clear);
			// A transaction where some items fail throws with PartiallyFailed, but the items that
			// succeeded are still committed.
			Assert.Equal(MediaServerResult.PartiallyFailed, Assert.Throws<MediaServerException>(() => ctx.GetDatabase().ExecuteTransaction(t, ExecuteTransactionFlags.Clear)).Result);
			// The counters and each item's own Result are still filled in after the throw: one
			// add, one failure, Failed on the orphan and OK on the good file.
			Assert.Equal(new object[] { 1u, 1u, MediaServerResult.Failed, MediaServerResult.OK }, new object[] { t.DbItemsAdded, t.DbItemsFailed, orphan.Result, good.Result });

			// Removing through `read` also removes `item` and `again`, since all three share one
			// ID. Neither a lookup by item nor one by storage path finds anything afterwards.
			t = Execute(ctx, read, MediaDatabaseAction.Remove, TransactionFlags.Clear);
			Assert.Equal(1u, t.DbItemsRemoved);
			Assert.False(ctx.GetDatabase().Contains(item));
			Assert.False(ctx.GetDatabase().ContainsStorage(again, false));
		}

		[Fact]
		public void FolderImporterImportsInBatchesAndRejectsUnknownFiles()
		{
			string dir = Path.GetDirectoryName(f.NewFile("my_music/folder.jpg"));
			// 55 small tracks fill the folder, so the importer has to write more than one batch.
			for (int i = 0; i < 55; i++)
				File.WriteAllBytes(Path.Combine(dir, "track" + i + ".mp3"), new byte[10]);
			// The .xyz file is the one an unknown-type rejection is expected for. sub/clip.avi is
			// a video found only through IncludeSubdirectories. skip/other.mp3 is expected to be
			// left out by the exclude pattern.
			File.WriteAllText(Path.Combine(dir, "notes.xyz"), "x");
			Directory.CreateDirectory(Path.Combine(dir, "sub"));
			File.WriteAllBytes(Path.Combine(dir, "sub", "clip.avi"), new byte[10]);
			Directory.CreateDirectory(Path.Combine(dir, "skip"));
			File.WriteAllBytes(Path.Combine(dir, "skip", "other.mp3"), new byte[10]);

			FolderImporter importer = new FolderImporter(f.Context);
			importer.Path = dir;
			importer.IncludeSubdirectories = true;
			// Regular expression: any folder whose path ends in "skip" is passed over.
			importer.ExcludeSubdirectories = "skip$";
			importer.Filter = null;
			importer.StartTime = DateTime.Now;
			ArrayList batches = new ArrayList();
			ArrayList rejected = new ArrayList();
			int detected = 0;
			// Each handler returns true, and the import runs on.
			importer.FileDetected += delegate(IPMediaItem item) { detected++; return true; };
			importer.FileRejected += delegate(IPMediaItem item) { rejected.Add(item.Result); return true; };
			// Only the added count of each batch is recorded. Its order and values are checked
			// below.
			importer.DatabaseChanged += delegate(uint added, uint updated, uint failed) { batches.Add(added); return true; };
			bool done = false;
			importer.Done += delegate(string path) { done = true; return true; };

			// 57 = 56 files detected as media + 1 rejected. skip/other.mp3 is not counted at all.
			Assert.Equal(57u, importer.GetFileCount());
			importer.Run();
			Assert.True(done);
			Assert.Equal(56, detected);
			Assert.Equal(new object[] { MediaServerResult.UnknownFileType }, rejected.ToArray());
			// The added counts 50, 5 and 1 sum to the 56 detected files, spread over three
			// batches.
			Assert.Equal(new object[] { 50u, 5u, 1u }, batches.ToArray());
			// The LIKE pattern takes every path under dir, subfolders included. Escaping keeps any
			// wildcard characters in the folder path from acting as wildcards. The audio type
			// excludes clip.avi, which leaves 55.
			string inFolder = "$StoragePath LIKE '" + MediaDbAdapter.EscapeQueryStringForLike(dir) + "/%'";
			Assert.Equal(55, Query(f.Context, ItemTypes.Audio, inFolder, null).Count);

			// a second import stores nothing again: each file is rejected as a duplicate
			int duplicates = 0;
			// Handler added before the second run only. It counts the items in each rejected batch
			// whose Result is DuplicateMedia.
			importer.DatabaseRejected += delegate(IPMediaCollection items)
			{
				foreach (IPMediaItem item in items)
					if (item.Result == MediaServerResult.DuplicateMedia) duplicates++;
				return true;
			};
			importer.Run();
			// All 56 files, the video included, come back as duplicates, and the audio count stays
			// at 55.
			Assert.Equal(56, duplicates);
			Assert.Equal(55, Query(f.Context, ItemTypes.Audio, inFolder, null).Count);
		}

		[Fact]
		public void PlaylistsKeepTracksWithShiftedTimes()
		{
			IPMediaContext ctx = f.Context;
			// Durations are given in ticks. Starts divides by this unit, so starts are compared in
			// whole seconds.
			long s = TimeSpan.TicksPerSecond;
			IPMediaItem a = Store(ctx, "a.mp3", 10 * s), b = Store(ctx, "b.mp3", 20 * s), c = Store(ctx, "c.mp3", 30 * s);

			IPMediaPlaylist playlist = MediaPlaylist.CreateForType(ctx, ItemTypes.Audio);
			IPMediaTrack track = MediaTrack.CreateForType(ctx, ItemTypes.Audio);
			playlist.Add(track);
			track.Add(a);
			track.Add(b);
			track.Insert(1, c);
			// After adding a, b and inserting c at 1, the order is a(10), c(30), b(20). Starts are
			// 0, 10 and 10+30 = 40.
			Assert.Equal(new long[] { 0, 10, 40 }, Starts(track, s));
			track.RemoveAt(0);
			// With a removed, c(30), b(20) start at 0 and 30.
			Assert.Equal(new long[] { 0, 30 }, Starts(track, s));
			track.MoveMedia(new int[] { 1 }, 0);
			// Moving index 1 to 0 gives b(20), c(30), starting at 0 and 20.
			Assert.Equal(new long[] { 0, 20 }, Starts(track, s));
			track.SetMediaDuration(0, 5 * s);
			// b shortened to 5 s moves c's start to 5. Each start follows the durations of the
			// items before it.
			Assert.Equal(new long[] { 0, 5 }, Starts(track, s));
			Assert.Equal("b", track.GetMediaItemLite(0).DisplayName);
			// An audio track refuses a video item with an exception.
			Assert.Throws<MediaServerException>(() => track.Add(ctx.CreateItem(ItemTypes.Video)));
			track.ShuffleMedia();
			Assert.Equal(2, track.Count);
			// With two items, one move swaps them. If b is still not first, a second swap puts it
			// there, so the order is b, c whatever the shuffle did.
			track.MoveMedia(new int[] { 1 }, 0);
			if (((IPMediaItem)track[0]).ID != b.ID)
				track.MoveMedia(new int[] { 1 }, 0);

			playlist.DisplayName = "Saved playlist";
			playlist.UpdateDB(false);
			Assert.NotEqual(0, playlist.ID);

			// Reading back by ID shows that the playlist, its track and the item order were all
			// stored.
			IPMediaPlaylist loaded = Load<IPMediaPlaylist>(ctx, ItemTypes.AudioPlaylist, playlist.ID);
			Assert.Equal("Saved playlist", loaded.DisplayName);
			IPMediaTrack loadedTrack = (IPMediaTrack)loaded[0];
			Assert.Equal(new[] { b.ID, c.ID }, new[] { ((IPMediaItem)loadedTrack[0]).ID, ((IPMediaItem)loadedTrack[1]).ID });
			// The loaded track keeps b's shortened 5 s duration, so its starts match 0 and 5.
			Assert.Equal(Starts(track, s), Starts(loadedTrack, s));

			// changed and saved again, the stored playlist is updated in place
			int id = playlist.ID;
			// b is removed and a appended, giving c, a. The second save must keep the same
			// playlist ID.
			track.RemoveAt(0);
			track.Add(a);
			playlist.UpdateDB(false);
			Assert.Equal(id, playlist.ID);
			loadedTrack = (IPMediaTrack)Load<IPMediaPlaylist>(ctx, ItemTypes.AudioPlaylist, id)[0];
			Assert.Equal(new[] { c.ID, a.ID }, new[] { ((IPMediaItem)loadedTrack[0]).ID, ((IPMediaItem)loadedTrack[1]).ID });

			// Removing a media item removes its track items too.
			Execute(ctx, c, MediaDatabaseAction.Remove, TransactionFlags.Clear);
			// Only a remains of c, a.
			Assert.Equal(1, ((IPMediaTrack)Load<IPMediaPlaylist>(ctx, ItemTypes.AudioPlaylist, playlist.ID)[0]).Count);

			// a playlist from a query, renamed and saved before its tracks were read, keeps them
			IPMediaPlaylist queried = (IPMediaPlaylist)Query(ctx, ItemTypes.AudioPlaylist, "$ID = " + id, null)[0];
			queried.DisplayName = "Renamed";
			queried.UpdateDB(false);
			Assert.Equal(1, ((IPMediaTrack)queried[0]).Count);

			// an image playlist whose audio track item was stored before its image track item
			IPMediaItem p1 = Store(ctx, "p1.jpg", 0), p2 = Store(ctx, "p2.jpg", 0);
			IPMediaPlaylist show = MediaPlaylist.CreateForType(ctx, ItemTypes.Image);
			IPMediaTrack pictures = MediaTrack.CreateForType(ctx, ItemTypes.Image), music = MediaTrack.CreateForType(ctx, ItemTypes.Audio);
			show.Add(pictures);
			show.Add(music);
			pictures.Add(p1);
			music.Add(a);
			show.UpdateDB(false);
			pictures.Add(p2);
			pictures.RemoveAt(0);
			show.UpdateDB(false);
			IPMediaPlaylist shown = Load<IPMediaPlaylist>(ctx, ItemTypes.ImagePlaylist, show.ID);
			Assert.Equal(new[] { p2.ID, a.ID }, new[] { ((IPMediaItem)((IPMediaTrack)shown[0])[0]).ID, ((IPMediaItem)((IPMediaTrack)shown[1])[0]).ID });
		}

		/// <summary>
		/// Returns each item's start on the track, divided by `unit`. Integer division drops any
		/// fraction of a unit.
		/// </summary>
		static long[] Starts(IPMediaTrack track, long unit)
		{
			long[] starts = new long[track.Count];
			for (int i = 0; i < starts.Length; i++)
			{
				long start, end, mediaStart, mediaEnd;
				track.GetMediaTimes(i, out start, out end, out mediaStart, out mediaEnd);
				starts[i] = start / unit;
			}
			return starts;
		}

		[Fact]
		public void ItemsAreLinked()
		{
			IPMediaContext ctx = f.Context;
			IPMediaDatabase db = ctx.GetDatabase();
			IPMediaItem song = Store(ctx, "linked.mp3", 0);
			IPMediaItem keyword = (IPMediaItem)ctx.CreateItem(ItemTypes.AudioKeyword);
			keyword.DisplayName = "Live";
			Execute(ctx, keyword, MediaDatabaseAction.Add, TransactionFlags.Clear);
			Assert.NotEqual(0, keyword.ID);

			db.AddLink(song, keyword);
			Assert.True(db.ExistsLink(song, keyword));
			// The song is the parent of the keyword. A parent-to-child check finds the keyword
			// type and not Video, and a child-to-parent check from the keyword finds a parent of
			// any media type.
			Assert.True(db.IsLinked(song, ItemTypes.AudioKeyword, LinkDirections.ParentToChild));
			Assert.False(db.IsLinked(song, ItemTypes.Video, LinkDirections.ParentToChild));
			Assert.True(db.IsLinked(keyword, ItemTypes.AnyMedia, LinkDirections.ChildToParent));
			IPMediaCollection linked = db.GetLinkedItems(song, ItemTypes.AnyMedia, LinkDirections.ParentToChild);
			Assert.Equal("Live", ((IPMediaItem)linked[0]).DisplayName);
			IPMediaCollection parents = db.GetLinkedItems(keyword, ItemTypes.AnyMedia, LinkDirections.ChildToParent);
			Assert.Equal(song.ID, ((IPMediaItem)parents[0]).ID);
			// The linked parent comes back with both the song's ID and its item type.
			Assert.Equal(song.ItemType, ((IPMediaItem)parents[0]).ItemType);

			// Each of these item types must round-trip its display name through an add and a
			// reload by ID.
			foreach (ItemTypes type in new ItemTypes[] { ItemTypes.AudioTag, ItemTypes.AudioMetadata, ItemTypes.AudioVariation })
			{
				IPMediaItem part = (IPMediaItem)ctx.CreateItem(type);
				part.DisplayName = type.ToString();
				Execute(ctx, part, MediaDatabaseAction.Add, TransactionFlags.Clear);
				Assert.Equal(type.ToString(), Load<IPMediaItem>(ctx, type, part.ID).DisplayName);
			}

			db.RemoveLink(song, keyword);
			Assert.False(db.ExistsLink(song, keyword));
			// With no links left, GetLinkedItems returns null rather than an empty collection.
			Assert.Null(db.GetLinkedItems(song, ItemTypes.AnyMedia, LinkDirections.ParentToChild));
		}

		/// <summary>
		/// Records every change notice the database sends. MarshalByRefObject lets the server call
		/// it through a remoting reference.
		/// </summary>
		class Sink : MarshalByRefObject, IPMediaDatabaseSink
		{
			public readonly ArrayList Items = new ArrayList();
			/// <summary>
			/// The lock guards the list if HasChanged calls overlap.
			/// </summary>
			public void HasChanged(IList items) { lock (Items) Items.AddRange(items); }
		}

		/// <summary>
		/// A sink that throws on each call and counts how often it was called.
		/// </summary>
		class GoneSink : MarshalByRefObject, IPMediaDatabaseSink
		{
			public int Calls;
			public void HasChanged(IList items) { Calls++; throw new InvalidOperationException("gone"); }
		}

		[Fact]
		public void ChangeNoticesReachSinksItemsAndQueries()
		{
			IPMediaContext ctx = f.Context;
			IPMediaDatabase db = ctx.GetDatabase();
			GoneSink gone = new GoneSink();
			// The throwing sink is advised first, so it is called before the working sink.
			db.Advise(gone);
			Sink sink = new Sink();
			db.Advise(sink);
			IPMediaItem song = Store(ctx, "notice.mp3", 0);
			// The notice for the add has to be in the sink as soon as Store returns.
			IPMediaDatabaseSinkItem notice = (IPMediaDatabaseSinkItem)sink.Items[0];
			Assert.Equal(song.ID, notice.ItemID);
			Assert.Equal(MediaDatabaseAction.Add, notice.Action);

			AudioItem item = Load<AudioItem>(ctx, ItemTypes.Audio, song.ID);
			int itemChanges = 0;
			item.Changed += delegate(IList rows) { itemChanges++; };
			IPMediaQuery query = (IPMediaQuery)ctx.CreateItem(ItemTypes.MediaQuery);
			query.QueryItemType = ItemTypes.Audio;
			query.Condition = "$ID = " + song.ID;
			query.Execute();
			IList changedRows = null;
			// The query is handed rows it has already read. The check below shows they arrive as
			// row indexes.
			query.Changed += delegate(IList rows) { changedRows = rows; };

			item.PlayCount = 7;
			item.UpdateDB(false);
			Assert.Equal(MediaDatabaseAction.Update, ((IPMediaDatabaseSinkItem)sink.Items[1]).Action);
			Assert.True(itemChanges > 0);
			// The item's own Changed event fires, and the query reports row 0, its only row, as
			// changed.
			Assert.Equal(new object[] { 0 }, new ArrayList(changedRows).ToArray());

			// Notices for the store after Unadvise must not reach the sink, which keeps its two
			// notices: add and update.
			db.Unadvise(sink);
			Store(ctx, "unseen.mp3", 0);
			Assert.Equal(2, sink.Items.Count);
			// The throwing sink is called once, for the first change only. The later changes do
			// not reach it again.
			Assert.Equal(1, gone.Calls);
		}

		/// <summary>
		/// Works in its own contexts, which the finally block deletes, so backups of the shared
		/// default context are not involved.
		/// </summary>
		[Fact]
		public void BackupImportRemapsTrackItemsAndLinks()
		{
			// Two songs, a keyword linked to the second, and a playlist with the order second,
			// first make up the exported content.
			f.Proxy.AddMediaContext("Backup", null, "tester", Path.Combine(f.DataFolder, "backup"));
			try
			{
				IPMediaContext ctx = f.Proxy.GetMediaContext("Backup");
				IPMediaItem first = Store(ctx, "first.mp3", 0), second = Store(ctx, "second.mp3", 0);
				IPMediaItem keyword = (IPMediaItem)ctx.CreateItem(ItemTypes.AudioKeyword);
				keyword.DisplayName = "Favourite";
				Execute(ctx, keyword, MediaDatabaseAction.Add, TransactionFlags.Clear);
				ctx.GetDatabase().AddLink(second, keyword);
				IPMediaPlaylist playlist = MediaPlaylist.CreateForType(ctx, ItemTypes.Audio);
				IPMediaTrack track = MediaTrack.CreateForType(ctx, ItemTypes.Audio);
				playlist.Add(track);
				track.Add(second);
				track.Add(first);
				playlist.UpdateDB(false);

				string file = Path.Combine(f.DataFolder, "backup.xml");
				MediaDatabaseBackup backup = new MediaDatabaseBackup();
				backup.MediaContext = ctx;
				// Export and Import run in the background. Polling IsWorking every 50 ms waits for
				// each to finish before the results are read.
				backup.Export(file);
				while (backup.IsWorking) Thread.Sleep(50);

				// restored into the same database, the stored songs are kept and the new playlist
				// refers to them
				backup.Import(file);
				while (backup.IsWorking) Thread.Sleep(50);
				// The newest playlist (highest ID) is the restored one. Its track still points at
				// the existing songs, in order second, first.
				IPMediaTrack restored = (IPMediaTrack)Load<IPMediaPlaylist>(ctx, ItemTypes.AudioPlaylist, ((IPMediaItem)Query(ctx, ItemTypes.AudioPlaylist, null, "$ID DESC")[0]).ID)[0];
				Assert.Equal(new[] { second.ID, first.ID }, new[] { ((IPMediaItem)restored[0]).ID, ((IPMediaItem)restored[1]).ID });

				// the songs are lost and come back from the backup under new IDs
				int secondID = second.ID;
				string secondPath = ((IPPropertiesBase)second).StoragePath, firstPath = ((IPPropertiesBase)first).StoragePath;
				Execute(ctx, first, MediaDatabaseAction.Remove, TransactionFlags.Clear);
				Execute(ctx, second, MediaDatabaseAction.Remove, TransactionFlags.Clear);
				// With the songs deleted, the import stores them again from the backup.
				backup.Import(file);
				while (backup.IsWorking) Thread.Sleep(50);

				IPMediaQuery songs = Query(ctx, ItemTypes.Audio, "$StoragePath = '" + secondPath + "'", "$ID DESC");
				Assert.Equal(1, songs.Count);
				int newSong = ((IPMediaItem)songs[0]).ID;
				Assert.NotEqual(secondID, newSong);
				IPMediaQuery playlists = Query(ctx, ItemTypes.AudioPlaylist, null, "$ID DESC");
				IPMediaPlaylist imported = Load<IPMediaPlaylist>(ctx, ItemTypes.AudioPlaylist, ((IPMediaItem)playlists[0]).ID);
				Assert.NotEqual(playlist.ID, imported.ID);
				Assert.Equal(newSong, ((IPMediaItem)((IPMediaTrack)imported[0])[0]).ID);
				IPMediaQuery links = Query(ctx, ItemTypes.MediaLink, null, "$ID DESC");
				// The links query is sorted newest first. The newest link goes from the
				// re-imported song to a keyword other than the original, so the keyword was
				// imported again too.
				Assert.Equal(3, links.Count);
				Assert.Equal(newSong, ((MediaLink)links[0]).SrcID);
				Assert.NotEqual(keyword.ID, ((MediaLink)links[0]).DstID);

				// into a database whose own song holds the first new ID, each reference changes once
				f.Proxy.AddMediaContext("Backup2", null, "tester", Path.Combine(f.DataFolder, "backup2"));
				IPMediaContext other = f.Proxy.GetMediaContext("Backup2");
				Store(other, "own.mp3", 0);
				backup.MediaContext = other;
				backup.Import(file);
				while (backup.IsWorking) Thread.Sleep(50);
				// The second track item (index 1) is "first". It must match the ID that the other
				// context gave the file at firstPath.
				IPMediaTrack otherTrack = (IPMediaTrack)Load<IPMediaPlaylist>(other, ItemTypes.AudioPlaylist, ((IPMediaItem)Query(other, ItemTypes.AudioPlaylist, null, "$ID DESC")[0]).ID)[0];
				Assert.Equal(((IPMediaItem)Query(other, ItemTypes.Audio, "$StoragePath = '" + firstPath + "'", null)[0]).ID, ((IPMediaItem)otherTrack[1]).ID);
			}
			finally
			{
				f.Proxy.DeleteMediaContext("Backup", true);
				// Backup2 is only deleted if the test got far enough to create it.
				if (Array.IndexOf(f.Proxy.GetMediaContextNames(), "Backup2") >= 0)
					f.Proxy.DeleteMediaContext("Backup2", true);
			}
		}

		/// <summary>
		/// Builds and runs a query of one item type. A null condition or sorting is passed through
		/// as it is, and the tests use null for "all rows" and "no order".
		/// </summary>
		static IPMediaQuery Query(IPMediaContext ctx, ItemTypes type, string condition, string sorting)
		{
			IPMediaQuery query = (IPMediaQuery)ctx.CreateItem(ItemTypes.MediaQuery);
			query.QueryItemType = type;
			query.Condition = condition;
			query.Sorting = sorting;
			query.Execute();
			return query;
		}

		/// <summary>
		/// Appends an ID3v1 tag: 128 bytes, starting with "TAG", then 30-byte fields for title at
		/// 3, artist at 33 and album at 63, and the genre byte at 127. Texts longer than 30 ASCII
		/// bytes would run into the next field.
		/// </summary>
		static void WriteId3v1(string path, string title, string artist, string album, byte genre)
		{
			byte[] tag = new byte[128];
			Encoding.ASCII.GetBytes("TAG").CopyTo(tag, 0);
			Encoding.ASCII.GetBytes(title).CopyTo(tag, 3);
			Encoding.ASCII.GetBytes(artist).CopyTo(tag, 33);
			Encoding.ASCII.GetBytes(album).CopyTo(tag, 63);
			tag[127] = genre;
			using (FileStream s = File.Open(path, FileMode.Append))
				s.Write(tag, 0, tag.Length);
		}

		/// <summary>
		/// The audio pattern is set here. Video still returns a pattern of its own, so each type
		/// keeps a separate pattern.
		/// </summary>
		[Fact]
		public void ContextPatternsMapPathsAndProperties()
		{
			IPMediaContext ctx = f.Context;
			string dir = Path.Combine(f.DataFolder, "music");
			ctx.SetMediaDirectory(ItemTypes.Audio, dir);
			ctx.SetMediaFilename(ItemTypes.Audio, "<Artist>/<Album>/<Title>");
			Assert.Equal("<Artist>/<Album>/<Title>", ctx.GetMediaFilename(ItemTypes.Audio));
			Assert.Equal("<Genre>/<Grouping>/<Title>", ctx.GetMediaFilename(ItemTypes.Video));

			AudioItem item = (AudioItem)ctx.CreateItem(ItemTypes.Audio);
			item.StorageType = StorageTypes.File;
			item.Artist = "Abba";
			item.Album = "Gold";
			item.Title = "SOS";
			ctx.SetPathFromProperties(item, ".mp3");
			// Each placeholder is filled from the item's property, joined with "/" under the audio
			// directory, and the extension is appended.
			Assert.Equal(dir + "/Abba/Gold/SOS.mp3", item.StoragePath);

			AudioItem back = (AudioItem)ctx.CreateItem(ItemTypes.Audio);
			back.StorageType = StorageTypes.File;
			back.StoragePath = dir + "/Queen/Jazz/Mustapha.mp3";
			// The reverse mapping parses a path with the same pattern back into artist, album and
			// title.
			ctx.SetPropertiesFromPath(back);
			Assert.Equal(new[] { "Queen", "Jazz", "Mustapha" }, new[] { back.Artist, back.Album, back.Title });
		}

		[Fact]
		public void PinsAndTags()
		{
			IPMediaContext ctx = f.Context;
			// An unset PIN reads as "0000". Setting the teenage PIN leaves the adult PIN
			// unchanged.
			Assert.Equal("0000", ctx.GetAccessPIN(ParentalControls.DVD_Teenage));
			ctx.SetAccessPIN(ParentalControls.DVD_Teenage, "1234");
			Assert.Equal("1234", ctx.GetAccessPIN(ParentalControls.DVD_Teenage));
			Assert.Equal("0000", ctx.GetAccessPIN(ParentalControls.DVD_Adult));

			string file = f.NewFile("tagged.mp3");
			WriteId3v1(file, "SOS", "ABBA", "Waterloo", 13);
			IPPropertiesTags item = (IPPropertiesTags)ctx.CreateMediaFromFile(file);
			// The test expects genre byte 13 to be read as "Pop".
			Assert.Equal(new[] { "SOS", "ABBA", "Waterloo", "Pop" }, new[] { item.Title, item.Artist, item.Album, item.Genre });

			item.Title = "Mamma Mia";
			item.Genre = "Rock";
			((IPMediaTag)ctx).WriteToFile((IPMediaItem)item, 0);
			IPPropertiesTags reread = (IPPropertiesTags)ctx.CreateMediaFromFile(file);
			Assert.Equal(new[] { "Mamma Mia", "Rock" }, new[] { reread.Title, reread.Genre });
			// The file's bytes are read as text so the old title can be searched for, both as
			// single bytes and with a zero byte between its letters.
			string bytes = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(file));
			Assert.DoesNotContain("SOS", bytes);
			Assert.DoesNotContain("S\0O\0S", bytes);
		}

		[Fact]
		public void DorlelioConnectRegistersVideoFiles()
		{
			// The connect component registers video files, and a registered file shows up in the
			// default context's database with the given genre.
			string file = f.NewFile("movie.avi");
			IPMSConnect connect = new CPMSConnect();
			Assert.False(connect.IsVideoFileRegistered(file));
			Assert.True(connect.RegisterVideoFile(file, "Drama"));
			Assert.True(connect.IsVideoFileRegistered(file));
			IPMediaQuery videos = Query(f.Context, ItemTypes.Video, "$StoragePath = '" + file + "'", null);
			Assert.Equal("Drama", ((IPPropertiesTags)videos[0]).Genre);

			// A path with no file on disk is neither registered nor reported as registered.
			Assert.False(connect.RegisterVideoFile(file + ".missing"));
			Assert.False(connect.IsVideoFileRegistered(file + ".missing"));
		}

		[Fact]
		public void ConnectsWithARemotingConfigFile()
		{
			IPMediaServerProxy proxy = f.Proxy;
			string config = Path.Combine(f.DataFolder, "client.config");
			// The config defines a client channel on port 0 and the server's well-known URL.
			File.WriteAllText(config,
				"<configuration><system.runtime.remoting><application>" +
				"<channels><channel type=\"Belikov.GenuineChannels.GenuineTcp.GenuineTcpChannel, GenuineChannels\" port=\"0\" /></channels>" +
				"<client><wellknown type=\"BraviVia.MediaServer.IPMediaServer, BraviVia.MediaServer\" url=\"gtcp://127.0.0.1:26000/MediaServer.binary\" /></client>" +
				"</application></system.runtime.remoting></configuration>");
			// The proxy is disconnected first, so Connect(config) has to set up a new connection
			// from the file.
			proxy.Disconnect();
			Assert.False(proxy.IsConnected);
			bool shutdown = false, stopped = false;
			MediaServerShutdown onShutdown = delegate { shutdown = true; };
			try
			{
				proxy.Connect(config);
				Assert.True(proxy.IsConnected);
				Assert.Contains(ContextNames.DefaultContext, proxy.GetMediaContextNames());

				// the shutdown of the server is reported on this connection too
				proxy.MediaServerShutdownEvent += onShutdown;
				// The server is stopped with the handler attached. The next call must throw, and
				// the shutdown event must have fired.
				f.Stop();
				stopped = true;
				Assert.ThrowsAny<Exception>(() => proxy.GetMediaContextNames());
				Assert.True(shutdown);
			}
			finally
			{
				// Cleanup: detach the handler, restart the server if it was stopped, drop the
				// channel named "gtcp", and reconnect the proxy with its defaults for the later
				// tests.
				proxy.MediaServerShutdownEvent -= onShutdown;
				if (stopped) f.Start();
				proxy.Disconnect();
				ChannelServices.UnregisterChannel(ChannelServices.GetChannel("gtcp"));
				proxy.Connect();
			}
		}

		[Fact]
		public void ShutdownAndRestartAreReportedAndContextsFetchedAgain()
		{
			IPMediaServerProxy proxy = f.Proxy;
			IPMediaContext before = proxy.GetMediaContext(ContextNames.DefaultContext);
			// Three kinds of items never saved: an audio item, a smart playlist query and a
			// playlist. Each is saved while the server is down.
			IPMediaItem[] unsaved = { (IPMediaItem)before.CreateItem(ItemTypes.Audio), (IPMediaItem)before.CreateItem(ItemTypes.SmartPlaylistQuery), MediaPlaylist.CreateForType(before, ItemTypes.Audio) };
			bool shutdown = false, restarted = false;
			MediaServerShutdown onShutdown = delegate { shutdown = true; };
			MediaServerRestarted onRestart = delegate { restarted = true; };
			proxy.MediaServerShutdownEvent += onShutdown;
			proxy.MediaServerRestartedEvent += onRestart;
			try
			{
				f.Stop();
				Assert.ThrowsAny<Exception>(() => proxy.GetMediaContextNames());
				Assert.True(shutdown);
				// a save while the server is down is not taken for done
				ArrayList saved = new ArrayList();
				// A save that returns without throwing is recorded. The test expects none of them
				// to succeed while the server is down.
				foreach (IPMediaItem item in unsaved)
				{
					try { item.UpdateDB(false); saved.Add(item.ItemType); }
					catch (Exception) { }
				}

				f.Start();
				// Up to 20 tries, sleeping 250 ms after each failed call, until the restarted
				// event has been seen.
				for (int i = 0; i < 20 && !restarted; i++)
				{
					try { proxy.GetMediaContextNames(); }
					catch (Exception) { Thread.Sleep(250); }
				}
				Assert.True(restarted);
				Assert.Empty(saved);
				IPMediaContext after = proxy.GetMediaContext(ContextNames.DefaultContext);
				// After a restart the proxy hands out a new context object, not the one from
				// before the shutdown. Its name and default PIN are the same.
				Assert.NotSame(before, after);
				Assert.Equal(ContextNames.DefaultContext, after.GetName());
				Assert.Equal("0000", after.GetAccessPIN(ParentalControls.DVD_General));
			}
			finally
			{
				proxy.MediaServerShutdownEvent -= onShutdown;
				proxy.MediaServerRestartedEvent -= onRestart;
			}
		}
	}
}
