/*
 * Tests media server helpers that need no database. These are filename patterns that map item
 * properties to storage paths and back, property descriptors and their translations, the event
 * wrapper classes, importer file checks and item identifiers. Items come from ItemFactory through
 * Song, which makes a file-stored audio item with the given path.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using BraviVia.MediaServer;
using Xunit;

namespace BraviVia.Tests.MediaServer
{
	public class HelperTests
	{
		/// <summary>
		/// The path's extension matters: SetPathFromProperties carries it over to the path it
		/// builds.
		/// </summary>
		static AudioItem Song(string path)
		{
			AudioItem item = (AudioItem)ItemFactory.CreateItem(ItemTypes.Audio);
			item.StorageType = StorageTypes.File;
			item.StoragePath = path;
			return item;
		}

		[Fact]
		public void PatternsMapPropertiesToPathsAndBack()
		{
			AudioItem item = Song("/old/x.mp3");
			item.Artist = "AC/DC";
			item.Title = "Thunder";
			// The slash in "AC/DC" would split a folder, so it is written as a space. The item's
			// ".mp3" is appended to the expanded pattern.
			MediaItemHelper.SetPathFromProperties("/media/<Artist>/<Artist> - <Title>", item);
			Assert.Equal("/media/AC DC/AC DC - Thunder.mp3", item.StoragePath);
			// The dot in "Mr. Blue" stays part of the name and is not taken as an extension.
			item.Title = "Mr. Blue";
			MediaItemHelper.SetPathFromProperties("/media/<Title>", item);
			Assert.Equal("/media/Mr. Blue.mp3", item.StoragePath);

			AudioItem read = Song("/media/Abba/Gold/07 - Waterloo.mp3");
			// Reading goes the other way. Each <Name> is matched against its part of the path and
			// parsed into the property's type, so "07" becomes the int 7.
			MediaItemHelper.SetPropertiesFromPath("/media/<Artist>/<Album>/<SubContainerIndex> - <Title>", read);
			Assert.Equal("Abba", read.Artist);
			Assert.Equal("Gold", read.Album);
			Assert.Equal(7, read.SubContainerIndex);
			Assert.Equal("Waterloo", read.Title);

			AudioItem windows = Song(@"\music\ABBA - Waterloo.mp3");
			// The audio default pattern at index 7 also matches a backslash-separated path, taking
			// Artist and Title from the file name.
			MediaItemHelper.SetPropertiesFromPath(MediaItemHelper.DefaultFilenamePatterns(ItemTypes.Audio)[7], windows);
			Assert.Equal("ABBA", windows.Artist);
			Assert.Equal("Waterloo", windows.Title);

			// A pattern whose fixed folder part differs from the path makes SetPropertiesFromPath
			// throw.
			Assert.Throws<MediaServerException>(() => MediaItemHelper.SetPropertiesFromPath("/other/<Artist>/<Title>", read));
			// Each name appears once, in order of first use, even though Artist occurs twice in
			// the pattern.
			Assert.Equal(new[] { "Artist", "Title" }, MediaItemHelper.GetPropertyNamesFromPatttern("<Artist> - <Title> (<Artist>)"));
			// Translating with false and then back with true yields the pattern it started with.
			Assert.Equal("<Artist> - <Title>", MediaItemHelper.TranslateFilenamePattern(MediaItemHelper.TranslateFilenamePattern("<Artist> - <Title>", ItemTypes.Audio, false), ItemTypes.Audio, true));
			Assert.Null(MediaItemHelper.DefaultFilenamePatterns(ItemTypes.Playlist));
		}

		[Fact]
		public void ItemPropertiesAreDescribedTranslatedAndTyped()
		{
			// The list built with true holds fewer properties than the one built with false, as
			// the last assertion checks. Title is writable while aBitRate is read-only.
			PropertyDescriptorCollection props = ItemFactory.GetItemProperties(ItemTypes.Audio, true);
			Assert.Equal("Title", props["Title"].DisplayName);
			Assert.False(props["Title"].IsReadOnly);
			Assert.True(props["aBitRate"].IsReadOnly);
			Assert.True(ItemFactory.GetItemProperties(ItemTypes.Audio, false).Count > props.Count);

			MediaItemCollection collection = (MediaItemCollection)ItemFactory.CreateItem(ItemTypes.MediaCollection);
			// A media collection binds like a list, and once it holds an audio item its ITypedList
			// properties match the audio descriptors built with true.
			Assert.IsAssignableFrom<IBindingList>(collection);
			collection.Add(Song("/a.mp3"));
			Assert.Equal(props.Count, ((ITypedList)collection).GetItemProperties(null).Count);

			// theTranslator is a shared instance, so this LCID stays set for later tests that use
			// it.
			Translator.theTranslator.LCID = new System.Globalization.CultureInfo("en-US").LCID;
			Assert.Equal("PG-13", Translator.theTranslator.EnumTranslate(typeof(ParentalControls), ParentalControls.DVD_Teenage));
			Assert.Equal("Not Rated", Translator.theTranslator.EnumTranslate(typeof(ParentalControls), ParentalControls.DVD_Unrated));
			Assert.Equal("Artist", Translator.theTranslator.Translate("IPPropertiesTags.Artist", ItemTypes.Audio));
			Assert.Equal(6, Translator.theTranslator.EnumGetNames(typeof(ParentalControls)).Length);
			// A new audio playlist gets a generated display name that begins with its translated
			// type.
			Assert.StartsWith("Audio Playlist (", ((IPMediaItem)ItemFactory.CreateItem(ItemTypes.AudioPlaylist)).DisplayName);

			// Durations are TimeSpan ticks: 600000000 ticks of 100 ns is 60 seconds, shown as
			// "00:01:00", and ConvertFrom turns the text back into the same tick count.
			DurationConverter duration = new DurationConverter();
			Assert.Equal("00:01:00", duration.ConvertTo(600000000L, typeof(string)));
			Assert.Equal(600000000L, duration.ConvertFrom("00:01:00"));
		}

		/// <summary>
		/// Raises each of its two events once from Run, with no null check, so both wrappers must
		/// have subscribed before Run is called.
		/// </summary>
		class Source : IPWorkflow, IPSettingsChanged
		{
			public event WorkflowStateChangedEH WorkflowStateChanged;
			public event SettingsChangedEH SettingsChanged;
			public void Run() { WorkflowStateChanged(WorkflowStates.Running); SettingsChanged(this); }
			public void Stop() { }
			public void Pause() { }
			public WorkflowStates WorkflowState { get { return WorkflowStates.Running; } }
		}

		[Fact]
		public void EventWrappersRelayWorkflowAndSettingsEvents()
		{
			Source source = new Source();
			ArrayList seen = new ArrayList();
			// Each wrapper subscribes in its constructor, so the objects relay events even though
			// nothing keeps a reference to them. The recorded order follows the order in which Run
			// raises the events.
			new WorkflowStateChangedEventWrapper(source, delegate(WorkflowStates s) { seen.Add(s); });
			new SettingsChangedEventWrapper(source, delegate(object sender) { seen.Add(sender); });
			source.Run();
			Assert.Equal(new object[] { WorkflowStates.Running, source }, seen.ToArray());
		}

		[Fact]
		public void ImporterChecksAndIdentifiers()
		{
			// The extension check ignores case and uses only the last extension, so ".mp3.txt"
			// fails. With the last argument false, a file that is not on disk fails.
			Assert.True(ImporterHelper.IsValidFile("/x/Song.MP3", ImporterHelper.DefaultExtensions, true));
			Assert.False(ImporterHelper.IsValidFile("/x/song.mp3.txt", ImporterHelper.DefaultExtensions, true));
			Assert.False(ImporterHelper.IsValidFile("/x/folder.jpg", ImporterHelper.DefaultExtensionsImage, true));
			Assert.False(ImporterHelper.IsValidFile("/x/TS1-9-6_10-55-44h.mpg", ImporterHelper.DefaultExtensionsVideo, true));
			Assert.False(ImporterHelper.IsValidFile("/x/missing.mp3", ImporterHelper.DefaultExtensionsAudio, false));
			Assert.Equal(string.Empty, ImporterHelper.GetDefaultExtensions(ItemTypes.Playlist));

			using (TestFolder dir = new TestFolder())
			{
				Directory.CreateDirectory(dir.File("skip"));
				// The second argument is a regular expression. The folder itself passes, its
				// subfolder ending in "skip" is excluded, and a path that does not exist fails
				// even with no pattern.
				Assert.True(ImporterHelper.IsValidPath(dir.Path, "skip$"));
				Assert.False(ImporterHelper.IsValidPath(dir.File("skip"), "skip$"));
				Assert.False(ImporterHelper.IsValidPath(dir.File("none"), null));
			}

			AudioItem song = Song("/a.mp3");
			song.ID = 12;
			// The identifier keeps the item's ID and item type. Given a null adapter,
			// CreateMediaItem yields null.
			MediaItemIdentifier id = new MediaItemIdentifier(song);
			Assert.Equal(12, id.ID);
			Assert.Equal(ItemTypes.Audio, id.ItemType);
			Assert.Null(id.CreateMediaItem(null));
		}
	}
}
