/*
 * Tests the SQL Server side of the media database: creating and dropping a database, schema
 * upgrade, a failed login, query-string building and the SQL escaping helpers. Tests that create a
 * database make their own through SqlServerFixture.NewDatabase. The schema and query-string tests
 * use the fixture's shared database. Beside the adapter, they open raw SqlConnections to check
 * what was actually written.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using BraviVia.MediaServer;
using BraviVia.Tests.QUASL;
using Xunit;

namespace BraviVia.Tests.MediaServer
{
	public class DatabaseTests
	{
		[Fact]
		public void ServerSideConstructorCreatesTheDatabaseAndDeleteDropsIt()
		{
			string name;
			MediaDbAdapter adapter;
			// The recorder is attached before the adapter is built so that the trace lines written
			// while connecting are captured. The second assertion checks that the credential part
			// of the connection string never reaches the trace.
			using (TraceRecorder rec = new TraceRecorder())
			{
				adapter = SqlServerFixture.NewDatabase(out name);
				Assert.Contains(rec.Lines, l => l.Contains("Connect to " + name));
				Assert.DoesNotContain(rec.Lines, l => l.Contains("Password="));
			}

			// A new database carries the current schema version and is seeded with predefined
			// rows, which are counted directly through SQL below.
			Assert.Equal(Versions.Database, adapter.DatabaseInfo.GetVersion());
			MediaDatabaseQuery smart = (MediaDatabaseQuery)ItemFactory.CreateItem(ItemTypes.SmartPlaylistQuery);
			Assert.NotNull(smart);
			using (SqlConnection conn = new SqlConnection(SqlServerFixture.ConnectionString(name)))
			{
				conn.Open();
				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandText = "SELECT COUNT(*) FROM SmartPlaylist";
				Assert.Equal(24, cmd.ExecuteScalar());
				cmd.CommandText = "SELECT COUNT(*) FROM Access WHERE PIN = '0000'";
				Assert.Equal(8, cmd.ExecuteScalar());
			}

			// the predefined least played playlist takes the 40 least played of 41 songs
			for (int i = 0; i <= 40; i++)
			{
				// Play counts run from 100 for i = 0 to 140 for i = 40. The least played list
				// leaves out the song with 140, so after resorting by $PlayCount DESC its first
				// item has 139.
				AudioItem song = (AudioItem)ItemFactory.CreateItem(ItemTypes.Audio);
				song.PlayCount = 100 + i;
				song.StoragePath = "/least/" + i + ".mp3";
				adapter.Add(song);
			}
			MediaDatabaseQuery predefined = (MediaDatabaseQuery)ItemFactory.CreateItem(ItemTypes.MediaQuery);
			predefined.DbAdapter = adapter;
			predefined.QueryItemType = ItemTypes.SmartPlaylistQuery;
			// The predefined smart playlists are looked up as rows of SmartPlaylistQuery type.
			// ToString("D") writes the Audio enum as its number so that it compares with the
			// stored QueryItemType column.
			predefined.Condition = "DisplayName = 'SmartPlaylistQuery.LeastPlayed' AND QueryItemType = " + ItemTypes.Audio.ToString("D");
			predefined.Execute();
			SmartPlaylistQuery least = (SmartPlaylistQuery)predefined[0];
			// The loaded playlist needs the adapter before Execute. Its Sorting changes the order
			// of the result, but the count of 40 shows it does not change which songs the list
			// picks.
			least.DbAdapter = adapter;
			least.Sorting = "$PlayCount DESC";
			least.Execute();
			Assert.Equal(40, least.Count);
			Assert.Equal(139, ((AudioItem)least[0]).PlayCount);

			// Delete returns true only when it drops an existing database, so the second call
			// finds none and returns false.
			Assert.True(MediaDbAdapter.Delete(SqlServerFixture.Server, name, SqlServerFixture.UserPass));
			Assert.False(MediaDbAdapter.Delete(SqlServerFixture.Server, name, SqlServerFixture.UserPass));
		}

		[Fact]
		public void UpdateDbVersionAddsAMissingColumn()
		{
			MediaDbAdapter db = SqlServerFixture.Shared;
			using (SqlConnection conn = new SqlConnection(SqlServerFixture.ConnectionString(SqlServerFixture.SharedName)))
			{
				conn.Open();
				SqlCommand cmd = conn.CreateCommand();
				// Dropping the column behind the adapter's back leaves an older schema.
				// UpdateDbVersion must add the column back with an empty string in every one of
				// the 24 seeded rows.
				cmd.CommandText = "ALTER TABLE SmartPlaylist DROP COLUMN SmartSorting";
				cmd.ExecuteNonQuery();
				db.UpdateDbVersion();
				cmd.CommandText = "SELECT COUNT(*) FROM SmartPlaylist WHERE SmartSorting = ''";
				Assert.Equal(24, cmd.ExecuteScalar());

				// a string foreign key has no column and asks for no ALTER
				DALCreator.UpdateSchemeFromAssembly(conn, Versions.Database, typeof(OwnedRow).Assembly);
				DALCreator.UpdateSchemeFromAssembly(conn, Versions.Database, typeof(OwnedRow).Assembly);
			}
			Assert.Equal(Versions.Database, db.DatabaseInfo.GetVersion());
		}

		/// <summary>
		/// UpdateSchemeFromAssembly finds this table mapping through the test assembly. Its
		/// string-typed foreign key is the case exercised above.
		/// </summary>
		[DataTable("OwnedRow")]
		public class OwnedRow
		{
			[KeyField("ID")] public int ID { get; set; }
			[ForeignKeyField("Owner")] public string Owner { get; set; }
			[DataField("Name")] public string Name { get; set; }
		}

		[Fact]
		public void AWrongLoginFails()
		{
			// The adapter wraps the SqlException from the failed login in a MediaServerException
			// with Result Failed.
			MediaServerException e = Assert.Throws<MediaServerException>(() => new MediaDbAdapter(null, SqlServerFixture.Server, SqlServerFixture.NewDatabaseName(), "User ID=bravivia;Password=wrong;"));
			Assert.Equal(MediaServerResult.Failed, e.Result);
			Assert.IsType<SqlException>(e.InnerException);
		}

		[Fact]
		public void QueryStringsDecodeNamesAndLimit()
		{
			MediaDbAdapter db = SqlServerFixture.Shared;
			// GetQueryString turns $ tokens into names: $IPPropertiesTags.Title becomes Title, $ID
			// becomes ID and $Video becomes the VideoItem table. An unknown $Nope is left as
			// written. The extended condition is joined with AND, and a limit of 5 becomes TOP 5.
			Assert.Equal("SELECT TOP 5 * FROM AudioItem WHERE Title = 'x' AND $Nope = 1 AND ID IN (SELECT ID FROM VideoItem) ORDER BY Title ASC;",
				db.GetQueryString(ItemTypes.Audio, null, "$IPPropertiesTags.Title = 'x' AND $Nope = 1", "$ID IN (SELECT $ID FROM $Video)", "$Title ASC", 5));
			// A predefined condition expands to a flag test on the Info column. A limit of 0 adds
			// no TOP, and a null sorting adds no ORDER BY.
			Assert.Equal("SELECT DISTINCT Artist  FROM AudioItem WHERE ((Info & 1) > 0);",
				db.GetQueryString(ItemTypes.Audio, "DISTINCT $Artist", DefinedQueryCondition.BrokenLinks, null, null, null, 0));

			// the query builder writes a null as empty and numbers in the invariant culture
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German culture formats 1.5 as "1,5", so this shows the builder ignores the thread
			// culture. The finally block restores the culture for later tests.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				DALQueryBuilder insert = new DALQueryBuilder("T");
				// A builder given a condition writes an UPDATE and one without writes an INSERT,
				// each with column names in brackets.
				DALQueryBuilder update = new DALQueryBuilder("T", "ID = 1");
				foreach (DALQueryBuilder builder in new[] { insert, update })
				{
					builder.Add("a", null);
					builder.Add("b", 1.5m);
				}
				Assert.Equal("INSERT INTO T ([a], [b]) VALUES ('', 1.5)", insert.ToString());
				Assert.Equal("UPDATE T SET [a] = '', [b] = 1.5 WHERE ID = 1", update.ToString());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void EscapeHelpers()
		{
			// Quotes are doubled for SQL literals. For LIKE, the wildcard _ and the bracket [ are
			// wrapped in brackets while ] stays as it is. The UnEscape methods reverse each
			// mapping.
			Assert.Equal("it''s", MediaDbAdapter.EscapeString("it's"));
			Assert.Equal("a[_]b[[]c]''", MediaDbAdapter.EscapeQueryStringForLike("a_b[c]'"));
			Assert.Equal("a_b[c]'", MediaDbAdapter.UnEscapeQueryStringForLike("a[_]b[[]c]''"));
			Assert.Equal("it's", MediaDbAdapter.UnEscapeString("it''s"));
		}
	}
}
