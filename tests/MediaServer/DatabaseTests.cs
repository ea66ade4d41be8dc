using System;
using System.Data;
using System.Data.SqlClient;
using BraviVia.MediaServer;
using Xunit;

namespace BraviVia.Tests.MediaServer
{
	public class DatabaseTests
	{
		[Fact]
		public void ServerSideConstructorCreatesTheDatabaseAndDeleteDropsIt()
		{
			string name;
			MediaDbAdapter adapter = SqlServerFixture.NewDatabase(out name);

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
				cmd.CommandText = "ALTER TABLE SmartPlaylist DROP COLUMN SmartSorting";
				cmd.ExecuteNonQuery();
				db.UpdateDbVersion();
				cmd.CommandText = "SELECT COUNT(*) FROM SmartPlaylist WHERE SmartSorting = ''";
				Assert.Equal(24, cmd.ExecuteScalar());
			}
			Assert.Equal(Versions.Database, db.DatabaseInfo.GetVersion());
		}

		[Fact]
		public void AWrongLoginFails()
		{
			MediaServerException e = Assert.Throws<MediaServerException>(() => new MediaDbAdapter(null, SqlServerFixture.Server, SqlServerFixture.NewDatabaseName(), "User ID=bravivia;Password=wrong;"));
			Assert.Equal(MediaServerResult.Failed, e.Result);
			Assert.IsType<SqlException>(e.InnerException);
		}

		[Fact]
		public void QueryStringsDecodeNamesAndLimit()
		{
			MediaDbAdapter db = SqlServerFixture.Shared;
			Assert.Equal("SELECT TOP 5 * FROM AudioItem WHERE Title = 'x' AND $Nope = 1 AND ID IN (SELECT ID FROM VideoItem) ORDER BY Title ASC;",
				db.GetQueryString(ItemTypes.Audio, null, "$IPPropertiesTags.Title = 'x' AND $Nope = 1", "$ID IN (SELECT $ID FROM $Video)", "$Title ASC", 5));
			Assert.Equal("SELECT DISTINCT Artist  FROM AudioItem WHERE ((Info & 1) > 0);",
				db.GetQueryString(ItemTypes.Audio, "DISTINCT $Artist", DefinedQueryCondition.BrokenLinks, null, null, null, 0));
		}

		[Fact]
		public void EscapeHelpers()
		{
			Assert.Equal("it''s", MediaDbAdapter.EscapeString("it's"));
			Assert.Equal("a[_]b[[]c]''", MediaDbAdapter.EscapeQueryStringForLike("a_b[c]'"));
			Assert.Equal("a_b[c]'", MediaDbAdapter.UnEscapeQueryStringForLike("a[_]b[[]c]''"));
			Assert.Equal("it's", MediaDbAdapter.UnEscapeString("it''s"));
		}
	}
}
