/*
 * Tests storing, reading and querying audio items in the database shared by the tests. Each test
 * tags its items with a fresh genre from NewGenre and filters on it. This keeps rows left by other
 * tests from changing the counts and orders checked here.
 */
using System;
using System.Collections;
using System.ComponentModel;
using BraviVia.MediaServer;
using Xunit;

namespace BraviVia.Tests.MediaServer
{
	public class ItemAndQueryTests
	{
		static string NewGenre()
		{
			// Twelve hex characters of a new GUID give a genre no other test will use.
			return "g" + Guid.NewGuid().ToString("N").Substring(0, 12);
		}

		[Fact]
		public void ItemsAreStoredUpdatedReadAndRemoved()
		{
			MediaDbAdapter db = SqlServerFixture.Shared;
			AudioItem item = SqlServerFixture.StoreAudio("It's mine", "Artist", NewGenre(), 1, 100, 10);
			Assert.NotEqual(0, item.ID);
			Assert.True(db.Contains(item));

			item.Title = "Changed";
			// A date with whole seconds must survive the round trip exactly, while the never-set
			// PlayDate reads back as DateConstants.UnknownDate.
			item.CreationDate = new DateTime(2020, 5, 17, 10, 30, 0);
			db.UpdateToDb(item);

			AudioItem read = (AudioItem)ItemFactory.CreateItem(ItemTypes.Audio);
			read.ID = item.ID;
			db.UpdateFromDb(read);
			Assert.Equal("Changed", read.Title);
			Assert.Equal(item.StoragePath, read.StoragePath);
			Assert.Equal(new DateTime(2020, 5, 17, 10, 30, 0), read.CreationDate);
			Assert.Equal(DateConstants.UnknownDate, read.PlayDate);

			AudioItem sameFile = (AudioItem)ItemFactory.CreateItem(ItemTypes.Audio);
			// Storage paths are matched without regard to case, and on a match the stored ID is
			// copied into the probe item.
			sameFile.StoragePath = item.StoragePath.ToUpperInvariant();
			Assert.True(db.ContainsStorage(sameFile, true));
			Assert.Equal(item.ID, sameFile.ID);

			// Remove resets the item's ID to 0, and afterwards neither lookup finds the row.
			db.Remove(item);
			Assert.Equal(0, item.ID);
			Assert.False(db.Contains(read));
			Assert.False(db.ContainsStorage(sameFile, false));
		}

		[Fact]
		public void QueriesSelectSortLimitAndAggregate()
		{
			string genre = NewGenre();
			// Titles, artists and play counts give each sort below a different order. Sizes 400,
			// 500 and 300 and durations of 10, 30 and 20 seconds feed the smart playlist limits.
			SqlServerFixture.StoreAudio("A", "Zed", genre, 5, 400, 10 * TimeSpan.TicksPerSecond);
			SqlServerFixture.StoreAudio("C", "Abe", genre, 2, 500, 30 * TimeSpan.TicksPerSecond);
			SqlServerFixture.StoreAudio("B", "Abe", genre, 0, 300, 20 * TimeSpan.TicksPerSecond);

			MediaDatabaseQuery query = (MediaDatabaseQuery)ItemFactory.CreateItem(ItemTypes.MediaQuery);
			query.DbAdapter = SqlServerFixture.Shared;
			query.QueryItemType = ItemTypes.Audio;
			query.Condition = "$Genre = '" + genre + "'";
			query.Sorting = "$Title DESC";
			query.Execute();
			Assert.Equal(3, query.Count);
			Assert.Equal("C", ((AudioItem)query[0]).Title);
			// IndexOf returns every position of that ID in the result, here only position 1.
			Assert.Equal(new[] { 1 }, query.IndexOf(((AudioItem)query[1]).ID, ItemTypes.Audio));
			// After each PageSize change, items are still addressed by their position in the whole
			// result: index 2 is A and index 1 is B.
			query.PageSize = 2;
			Assert.Equal("A", ((AudioItem)query[2]).Title);
			query.PageSize = 1;
			Assert.Equal("B", ((AudioItem)query[1]).Title);
			Assert.False(((IBindingList)query).AllowRemove);

			query.ExtendedCondition = "$PlayCount > 0";
			// The extended condition drops B with play count 0, and Limit 1 keeps only C, first by
			// Title DESC.
			query.Limit = 1;
			query.Execute();
			Assert.Equal(1, query.Count);
			Assert.Equal("C", ((AudioItem)query[0]).Title);

			// bound sorting adds the album, disc, track and title keys for media items
			query.ExtendedCondition = null;
			query.Limit = 0;
			query.Sorting = null;
			// Sorting by Artist descending puts Zed's song A first. The two Abe songs then follow
			// by the added keys, which order B before C by title.
			query.ApplySort(ItemFactory.GetItemProperties(ItemTypes.Audio, true)["Artist"], ListSortDirection.Descending);
			Assert.Equal(new[] { "A", "B", "C" }, new[] { ((AudioItem)query[0]).Title, ((AudioItem)query[1]).Title, ((AudioItem)query[2]).Title });

			MediaItemPropertyQuery values = (MediaItemPropertyQuery)ItemFactory.CreateItem(ItemTypes.MediaPropertyQuery);
			values.DbAdapter = SqlServerFixture.Shared;
			values.QueryItemType = ItemTypes.Audio;
			values.PropertyName = "$Artist";
			values.Condition = "$Genre = '" + genre + "'";
			values.Execute();
			Assert.Equal(new object[] { "Abe", "Zed" }, new object[] { values[0], values[1] });
			// After only a PropertyName change, Min, Max and Sum aggregate that column over the
			// condition: play counts 5, 2 and 0 give 0, 5 and 7.
			values.PropertyName = "$PlayCount";
			Assert.Equal(0, values.Min());
			Assert.Equal(5, values.Max());
			Assert.Equal(7, values.Sum());

			SmartPlaylistQuery smart = (SmartPlaylistQuery)ItemFactory.CreateItem(ItemTypes.SmartPlaylistQuery);
			smart.DbAdapter = SqlServerFixture.Shared;
			smart.QueryItemType = ItemTypes.Audio;
			smart.Condition = "$Genre = '" + genre + "'";
			smart.SmartSorting = "$Title ASC";
			// In title order the songs are A (400 bytes, 10 s), B (300, 20 s) and C (500, 30 s). A
			// 1000-byte limit stops after A and B because adding C would reach 1200. The 35-second
			// limit also keeps two, since C would make 60 seconds.
			smart.LimitType = QueryLimitTypes.Bytes;
			smart.Limit = 1000;
			smart.Execute();
			Assert.Equal(2, smart.Count);
			smart.LimitType = QueryLimitTypes.Seconds;
			smart.Limit = 35;
			smart.Execute();
			Assert.Equal(2, smart.Count);
			smart.LimitType = QueryLimitTypes.Items;
			smart.Limit = 1;
			// With an item limit of 1 the sort decides the pick, and the highest play count, 5, is
			// song A.
			smart.SmartSorting = "$PlayCount DESC";
			smart.Execute();
			Assert.Equal("A", ((AudioItem)smart[0]).Title);
		}
	}
}
