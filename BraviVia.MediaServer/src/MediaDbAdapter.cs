/*
 * Connects to a SQL Server media database and stores, loads and queries media items in it,
 * creating and seeding the database when it is missing. Query text is built from templates whose
 * $-prefixed names DecodeQuery rewrites into real table and column names. It looks these up in
 * maps that Init fills by reflecting over DataTable and field attributes in this assembly. UPDATE
 * statements come from small adapter classes whose C# source is generated and compiled in memory
 * at the start of Init, so Init must run before UpdateString or NewUpdateObject. Item reads and
 * writes lock the instance around the shared connection.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Data.SqlClient;

using System.Text;
using System.Globalization;
using System.Reflection;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Microsoft.Win32;

using BraviVia.PDBEngine;
using BraviVia.QUASL;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// Serializable adapter on top of the base SQL engine; the instance itself is the lock object
	/// for the item operations below.
	/// </summary>
	[Serializable]
	public class MediaDbAdapter : DALSqlEngine, IPDbAdapter, IPMediaContextClient
	{
		/// <summary>
		/// Context handed in by the second constructor or through MediaContext; nothing else in
		/// this class reads it.
		/// </summary>
		IPMediaContext		m_MediaContext;
		/// <summary>
		/// Interfaces whose properties Init walks to build the qualified Class.Interface.Property
		/// names in m_MappedNames.
		/// </summary>
		Type[]				m_ITypes;

		/// <summary>
		/// Takes a ready connection string and only builds the maps and compiled adapters; it never
		/// checks or creates the database.
		/// </summary>
		public MediaDbAdapter (string connectionString) : base(connectionString)
		{
			Init();
		}
		
		/// <summary>
		/// Example: dbPath "srv", dbName "Media", empty dbUserPass gives
		/// "server=srv;database=Media;Persist Security Info=False;Integrated Security=SSPI;Connect
		/// Timeout=10;". A non-empty dbUserPass is appended as-is after the timeout, so it must
		/// already be well-formed key=value pairs.
		/// </summary>
		static string GetConnectionString(string dbPath, string dbName, string dbUserPass)
		{
			StringBuilder  sb = new StringBuilder();
			
			sb.AppendFormat("server={0};database={1};", dbPath, dbName);
			if (dbUserPass == null || dbUserPass.Length == 0)
				sb.Append("Persist Security Info=False;Integrated Security=SSPI;");
			sb.Append("Connect Timeout=10;");
			sb.Append(dbUserPass);
			
			return sb.ToString();
		}

		/// <summary>
		/// Wraps the name in brackets and doubles every closing bracket so the name cannot end the
		/// identifier early; "a]b" becomes "[a]]b]" and null becomes "[]".
		/// </summary>
		static string QuoteIdentifier(string name)
		{
			return "[" + (name == null ? "" : name.Replace("]", "]]")) + "]";
		}
		
		/// <summary>
		/// Connects with retries. When the database is missing it creates it, applies the schema
		/// and seeds default records, then runs Init on every path that does not throw.
		/// </summary>
		public MediaDbAdapter(IPMediaContext context, string dbPath, string dbName, string dbUserPass) : base (null)
		{
			MediaContext = context;
			ConnectionString = GetConnectionString(dbPath, dbName, dbUserPass);
			
			bool createFlagChecked = false;
			// Allows at most 16 attempts (retry 15 down to 0); a successful connection leaves the
			// loop at once through the break.
			for (int retry=15; retry>=0; retry--)
			{
				try
				{
					BraviVia.QUASL.PTrace.D2("Connect to " + dbName + " on " + dbPath);
					// Reading the property is the connection attempt here; a SqlException from it
					// drives the switch below.
					IDbConnection conn = Connection;
					
					// that's ok
					break;
				}
				catch (SqlException e)
				{
					BraviVia.QUASL.PTrace.DERR("Connect failed : " + e.Number + "\n" + e.ToString());
					switch (e.Number)
					{
						// SQL Server does not exist or access denied
						case 17:
							// Server-unreachable errors wait one second per attempt and only throw
							// on the final attempt, when retry is 0.
							if (retry == 0)
							{
								throw new MediaServerException(MediaServerResult.Failed, String.Format("SQL Server {0} does not exist or access denied", dbPath));
							}
							System.Threading.Thread.Sleep(1000);
							break;
						
						// Cannot open database requested in LOGIN
						case 2:
						case 4060:
							// The break below only leaves the switch; retry-- then turns -1 into
							// -2, so the loop condition fails and no further attempt is made.
							createFlagChecked = true;
							retry = -1;
							break;
						
						// User / Password Error
						case 14:
						case 18456:
							// Credential errors throw at once, since retrying with the same login
							// cannot succeed.
							throw new MediaServerException(MediaServerResult.Failed, "SQL Server User / Password Error", e);
						
						default:
							// Unknown errors follow the same one-second retry as error 17 and give
							// up on the last attempt.
							if (retry == 0)
								throw new MediaServerException(MediaServerResult.Failed, "SQL Server Unknown Error", e);
							System.Threading.Thread.Sleep(1000);
							break;
					}
				}
			}
			
			// Set only by error 2 or 4060. Order matters: create the database, apply the schema,
			// then write the playlist queries, the DatabaseInfo and one PIN record per DVD
			// parental level.
			if (createFlagChecked)
			{
				Create(dbPath, dbName, dbUserPass);
				// Fetched after Create so the schema update runs against the newly created
				// database.
				IDbConnection conn = Connection;
				
				DALCreator.UpdateSchemeFromAssembly(conn, Versions.Database, this.GetType().Assembly);
				
				__AddPredefinedSmartPlaylistQueries();

				UpdateObject(new DatabaseInfo());
				UpdateObject(new AccessPIN(ParentalControls.DVD_General, "0000"));
				UpdateObject(new AccessPIN(ParentalControls.DVD_Most, "0000"));
				UpdateObject(new AccessPIN(ParentalControls.DVD_MatureYoung, "0000"));
				UpdateObject(new AccessPIN(ParentalControls.DVD_Teenage, "0000"));
				UpdateObject(new AccessPIN(ParentalControls.DVD_MatureTeenage, "0000"));
				UpdateObject(new AccessPIN(ParentalControls.DVD_Mature, "0000"));
				UpdateObject(new AccessPIN(ParentalControls.DVD_Adult, "0000"));
				UpdateObject(new AccessPIN(ParentalControls.DVD_Unrated, "0000"));
			}
						
			// Must come last so the maps and compiled adapters see the finished schema state.
			Init();
		}

		// open master database, drop old database, and create new database
		
		public static void Create(string server, string database, string dbUserPass)
		{
			// Connects to master because the target database may not exist yet.
			string connString = GetConnectionString(server, "master", dbUserPass);
			SqlConnection conn = new SqlConnection(connString);
			
			try
			{
				bool alreadyExist = false;
				
				try
				{
					conn.Open();
					SqlCommand cmd = conn.CreateCommand();
	
					cmd.CommandText = string.Format("CREATE DATABASE {0};", QuoteIdentifier(database));
					cmd.ExecuteNonQuery();
				}
				catch (SqlException ex)
				{
					// Only error number 5170 sets alreadyExist. Any other SqlException from
					// opening or from CREATE is swallowed, and the method goes straight on to
					// opening the database.
					alreadyExist = (ex.Number == 5170);
				}
				
				// delete database if it exists
				// and retry
				if (alreadyExist)
				{
					string sqlDataPath = null;
					
					try
					{
						// The data folder comes from the registry. A missing key makes GetValue
						// run on null, and the empty catch leaves sqlDataPath null, in which case
						// nothing is deleted or recreated.
						RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\BRAVIVIA\Setup");
						sqlDataPath = (string)key.GetValue("SQLDataRoot");
					}
					catch {}

					if (sqlDataPath != null)
					{
						// Example: root "C:\S" and database "Media" give "C:\S\Data\Media.mdf" and
						// "C:\S\Data\Media_log.ldf".
						sqlDataPath += @"\Data\";
						
						string mdf = sqlDataPath + database + ".mdf";
						if (File.Exists(mdf))
							File.Delete(mdf);
						
						string ldf = sqlDataPath + database + "_log.ldf";
						if (File.Exists(ldf))
							File.Delete(ldf);
						
						// Reuses the master connection that is still open from the first CREATE
						// attempt.
						SqlCommand cmd = conn.CreateCommand();
		
						cmd.CommandText = string.Format("CREATE DATABASE {0};", QuoteIdentifier(database));
						cmd.ExecuteNonQuery();
					}
				}
			}
			catch (SqlException)
			{
			}
			finally
			{
				if (conn != null)
					conn.Close();
			}
			
			// open database
			
			string dataConnString = GetConnectionString(server, database, dbUserPass);
			SqlConnection dConn = new SqlConnection(dataConnString);
			
			try
			{
				// wait until database is ready
			
				int retry;
				// Up to 20 open attempts one second apart. If all of them fail the loop just ends,
				// and ExecuteNonQuery on the closed connection throws, which the catch turns into
				// DBCreateFailed.
				for (retry=0; retry<20; retry++)
				{
					try
					{
						dConn.Open();
						break;
					}
					catch
					{
						System.Threading.Thread.Sleep(1000);
					}
				}
				
				// should transform Date to American Date format

				SqlCommand cmd2 = dConn.CreateCommand();
				cmd2.CommandText = "SET DATEFORMAT mdy;";
				cmd2.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				// Every failure in this block, including open attempts running out, is reported as
				// DBCreateFailed with the full exception text.
				throw new MediaServerException (MediaServerResult.DBCreateFailed, e.ToString());
			}
			finally
			{
				dConn.Close();
			}
		}

		/// <summary>
		/// Returns true only if DROP ran without a SqlException; other exception types propagate
		/// after the connection is closed.
		/// </summary>
		public static bool Delete(string server, string database, string dbUserPass)
		{
			bool success = false;
			string connString = GetConnectionString(server, "master", dbUserPass);
			SqlConnection conn = new SqlConnection(connString);
			
			try
			{
				conn.Open();
				SqlCommand cmd = conn.CreateCommand();

				cmd.CommandText = string.Format("DROP DATABASE {0};", QuoteIdentifier(database));
				cmd.ExecuteNonQuery();
				
				success = true;
			}
			catch (SqlException)
			{
			}
			finally
			{
				if (conn != null)
					conn.Close();
			}
			return success;
		}

		public IPMediaContext MediaContext
		{
			get { return m_MediaContext; }
			set { m_MediaContext = value; }
		}
		
		/// <summary>
		/// Doubles single quotes so the text can sit inside a quoted SQL literal; "O'Brien" becomes
		/// "O''Brien". A null Text throws.
		/// </summary>
		public static string EscapeString (string Text)
		{
			string newText = Text.Replace ("\'", "\'\'");
			return newText;
		}

		/// <summary>
		/// Brackets make LIKE wildcards match literally, e.g. "a_b%" becomes "a[_]b[%]". "[" must
		/// be replaced first, or the brackets added for "_" and "%" would be escaped again.
		/// </summary>
		public static string EscapeQueryStringForLike(string Text)
		{
			string newText = Text.Replace ("'", "''");
			newText = newText.Replace ("[", "[[]");
			newText = newText.Replace ("_", "[_]");
			newText = newText.Replace ("%", "[%]");
			return newText;
		}
		
		/// <summary>
		/// Reverses EscapeString, turning each pair of quotes back into one.
		/// </summary>
		public static string UnEscapeString(string Text)
		{
			string newText = Text.Replace ("''", "'");
			return newText;
		}
		
		/// <summary>
		/// Reverses EscapeQueryStringForLike, e.g. "a[_]b[%]" back to "a_b%".
		/// </summary>
		public static string UnEscapeQueryStringForLike(string Text)
		{
			string newText = Text.Replace ("''", "'");
			newText = newText.Replace ("[[]", "[");
			newText = newText.Replace ("[_]", "_");
			newText = newText.Replace ("[%]", "%");
			return newText;
		}
		
		/// <summary>
		/// Loads the DatabaseInfo record stored under key 1, which the creating constructor writes.
		/// </summary>
		public DatabaseInfo DatabaseInfo 
		{ 
			get 
			{
				lock (this)
				{
					return (DatabaseInfo)RetrieveObject(1, typeof(DatabaseInfo));
				}
			} 
		}
		
		public void UpdateDbVersion()
		{
			lock (this)
			{
				DALCreator.UpdateSchemeFromAssembly(Connection, Versions.Database, this.GetType().Assembly);
				DatabaseInfo dbinfo = DatabaseInfo;
				if (dbinfo.GetVersion() < new Version("2.2.0.0"))
				{
					__AddPredefinedSmartPlaylistQueries();
				}
				dbinfo.Version = Versions.Database.ToString();
				UpdateObject(dbinfo);
			}
		}

		/// <summary>
		/// Drops SmartPlaylistQuery, ignoring the error if it is absent, then writes eight
		/// read-only queries for each of Audio, Video and Image: 24 records in all. Their $-names
		/// are resolved later by DecodeQuery.
		/// </summary>
		void __AddPredefinedSmartPlaylistQueries()
		{
			// delete smart song query table if exists

			IDbCommand cmd;
			try
			{
				cmd = Connection.CreateCommand();
				cmd.CommandText = string.Format("DROP TABLE SmartPlaylistQuery");
				cmd.ExecuteNonQuery();
			}
			catch{}

			// build smart query
			
			ItemTypes[] itemTypes = new ItemTypes[]
				{ItemTypes.Audio, ItemTypes.Video, ItemTypes.Image};
			
			foreach (ItemTypes itemType in itemTypes)
			{
				string itemTypeStr = "";
				switch(itemType)
				{
					case ItemTypes.Audio	: itemTypeStr = "Audio"; break;
					case ItemTypes.Video	: itemTypeStr = "Video"; break;
					case ItemTypes.Image	: itemTypeStr = "Image"; break;
				}

				// ${0} becomes e.g. "$Audio", which Init maps to the table name of that item type.
				Hashtable queries = new Hashtable();
				queries.Add("SmartPlaylistQuery.LastImported", 
					string.Format("($IPPropertiesPrivate.AddTransactionID IN (SELECT DISTINCT $IPPropertiesPrivate.AddTransactionID FROM ${0} WHERE ( ($IPPropertiesPrivate.DBCreationDate = (SELECT MAX($IPPropertiesPrivate.DBCreationDate) FROM ${0} WHERE ($IPPropertiesPrivate.AddTransactionID != '{1}'))) )) )",
						itemTypeStr, Guid.Empty));
				queries.Add("SmartPlaylistQuery.NewMedia", 
					string.Format("($IPPropertiesPrivate.DBCreationDate >= ((SELECT MAX($IPPropertiesPrivate.DBCreationDate) FROM ${0})-1))", itemTypeStr));
				// Flags are written as decimal numbers with "D" so SQL can test them with a
				// bitwise AND.
				queries.Add("SmartPlaylistQuery.BrokenLinks", 
					string.Format("(($IPPropertiesBase.Info & {0}) > 0)", InfoFlags.StorageBroken.ToString("D")));
				queries.Add("SmartPlaylistQuery.LastModified", 
					string.Format("(($IPPropertiesBase.Info & {0}) > 0)", InfoFlags.StorageHasChanged.ToString("D")));
				queries.Add("SmartPlaylistQuery.TopRated", 
					string.Format("($IPPropertiesTags.MediaRating > 3)"));
				// MostPlayed and LeastPlayed both take 40 items among those played at least once,
				// with rating as the tie-break.
				queries.Add("SmartPlaylistQuery.MostPlayed", 
					string.Format("($ID IN (SELECT TOP 40 $ID FROM ${0} WHERE $PlayCount > 0 ORDER BY $PlayCount DESC, $MediaRating DESC))", itemTypeStr));
				queries.Add("SmartPlaylistQuery.LeastPlayed", 
					string.Format("($ID IN (SELECT TOP 40 $ID FROM ${0} WHERE $PlayCount > 0 ORDER BY $PlayCount ASC, $MediaRating ASC))", itemTypeStr));
				queries.Add("SmartPlaylistQuery.NotYetPlayed", 
					string.Format("($IPPropertiesPrivate.PlayCount = 0)"));
				
				foreach (DictionaryEntry kv in queries)
				{
					SmartPlaylistQuery query = new SmartPlaylistQuery();
					query.QueryItemType = itemType;
					// The dictionary key, such as "SmartPlaylistQuery.TopRated", is stored as the
					// display name and flagged for translation.
					query.Info = InfoFlags.ReadOnly | InfoFlags.TranslateDisplayName;
					query.DisplayName = (string)kv.Key;
					query.Condition = (string)kv.Value;
					
					UpdateObject(query);
				}
			}
		}
		
		public void Add(IPMediaItem Item)
		{
			lock (this)
			{
				UpdateObject(Item);
			}
		}
		
		/// <summary>
		/// Deletes by ID in the item type's table and resets Item.ID to 0, so Contains reports
		/// false for non-BaseMedia items afterwards. Errors are logged and rethrown.
		/// </summary>
		public void Remove(IPMediaItem Item)
		{
			lock (this)
			{
				try
				{
					string queryString = String.Format ("DELETE FROM {0} WHERE (ID = {1});", TableNameForMediaItemType (Item.ItemType), Item.ID);
					ExecQuery_NonQuery (queryString);
					Item.ID = 0;
				}
				catch (Exception e)
				{
					PTrace.DERR (e.ToString());
					throw;
				}
			}
		}
		
		/// <summary>
		/// Change flags are cleared only after the UPDATE succeeds; if NewUpdateObject throws they
		/// stay set.
		/// </summary>
		public void UpdateToDb(IPMediaItem Item)
		{
			lock (this)
			{
				NewUpdateObject(Item);
				Item.SetProperty("ChangedFlags", ChangedFlags.Clear);
			}
		}
		
		/// <summary>
		/// Copies the row with the item's ID into it. With no such row the item is left unchanged,
		/// and errors are only logged, not rethrown.
		/// </summary>
		public void UpdateFromDb(IPMediaItem Item)
		{
			IDataReader reader = null;
			lock (this)
			{
				try
				{
					string queryString = String.Format ("SELECT * FROM {0} WHERE (ID = {1});", TableNameForMediaItemType (Item.ItemType), Item.ID);
					reader = ExecQuery_DataReader(queryString);
					
					if (reader != null && reader.Read())
					{
						DALEngine.UpdateFromReader(reader, Item);
						Item.SetProperty("ChangedFlags", ChangedFlags.Clear);
					}
				}
				catch (Exception e)
				{
					PTrace.DERR (e.ToString());
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
		}
		
		/// <summary>
		/// BaseMedia items are checked against their table. Any other item counts as stored
		/// whenever its ID is non-zero.
		/// </summary>
		public bool Contains(IPMediaItem Item)
		{
			lock (this)
			{
				try
				{
					if (Item is BaseMedia)
					{
						string queryString = String.Format ("SELECT ID FROM {0} WHERE ID = '{1}';", TableNameForMediaItemType (Item.ItemType), Item.ID);
						object val = ExecQuery_Scalar(queryString);
						return val != null;
					}
					return Item.ID != 0;
				}
				catch (Exception e)
				{
					PTrace.DERR (e.ToString());
					throw;
				}
			}
		}
		
		/// <summary>
		/// Matches BaseMedia items by escaped StoragePath. When updateItemID is set, the found ID
		/// is copied into the item; other item types always give false.
		/// </summary>
		public bool ContainsStorage(IPMediaItem Item, bool updateItemID)
		{
			lock (this)
			{
				try
				{
					if (Item is BaseMedia)
					{
						string pathStr = EscapeString(((IPPropertiesBase)Item).StoragePath);
						string queryString = String.Format ("SELECT ID FROM {0} WHERE StoragePath = '{1}';", TableNameForMediaItemType (Item.ItemType), pathStr);
						object val = ExecQuery_Scalar(queryString);

						if (val != null)
						{
							if (updateItemID)
								Item.ID = (int)val;
							return true;
						}
					}
				}
				catch (Exception e)
				{
					PTrace.DERR (e.ToString());
					throw;
				}

				return false;
			}
		}
		
		public string GetQueryString (ItemTypes QueryItemType, string Select,
			DefinedQueryCondition DefCondition, object[] Params,
			string ExtendedCondition, string Sorting, int limit)
		{
			return InternalGetQueryString (QueryItemType, Select, DefCondition, 
				Params, ExtendedCondition, Sorting, limit);
		}

		public string GetQueryString (ItemTypes QueryItemType, string Select,
			string Condition, string ExtendedCondition, string Sorting, int limit)
		{
			return InternalGetQueryString (QueryItemType, Select, Condition,
				ExtendedCondition, Sorting, limit);
		}
				
		/// <summary>
		/// Runs Query exactly as given, with no $-name decoding, and returns every row in a new
		/// table.
		/// </summary>
		public DataTable DoQuery (ItemTypes QueryItemType, string Query)
		{
			lock (this)
			{
				DataTable table = new DataTable();
				SqlDataAdapter adapter = new SqlDataAdapter (Query, (SqlConnection)Connection);
				adapter.Fill (table);
				return table;
			}
		}

		/// <summary>
		/// Builds items for rows startIndex up to startIndex+count-1, clamped to the table; with 10
		/// rows, start 8 and count 5 it reads rows 8 and 9. Enum columns are parsed from their
		/// text. Runs without the lock, and an error is only logged, keeping the items already
		/// added.
		/// </summary>
		public void GetItems (ItemTypes QueryItemType,
			int startIndex, int count, ref DataTable Table, ref IList List)
		{
			try
			{
				Type type = ItemFactory.TypeOfItemType (QueryItemType);
				DALMapping[] dals = GetDALMappingHash(type);
				int endIndex = startIndex + count;
				if (endIndex >= Table.Rows.Count)
					endIndex = Table.Rows.Count;
				
				
				for (int rr = startIndex; rr < endIndex; rr++)
				{
					IPMediaItem item = (IPMediaItem)Activator.CreateInstance (type, true);
					DataRow row = Table.Rows[rr];
					
					foreach (DALMapping dal in dals)
					{
						Type dalType = dal.Property.PropertyType;
						if (dalType.IsEnum)
							dal.Property.SetValue (item,
								Enum.Parse(dalType, row[dal.DbFieldName].ToString()), null);
						else
							dal.Property.SetValue (item, row[dal.DbFieldName], null);
					}
					item.SetProperty("ChangedFlags", ChangedFlags.Clear);
					
					List.Add (item);
				}
			}
			catch (Exception e)
			{
				PTrace.DERR (e.ToString());
			}
		}

		// all things are inserted into List
		
		public void DoPropertyQuery (ItemTypes QueryItemType, string Query,
			int startIndex, int count, ref IList List)
		{
			IDataReader reader = null;
			lock (this)
			{
				try
				{
					bool isFloat = false;
					
					reader = ExecQuery_DataReader(Query);
					if (reader.Read())
					{
						// The first value decides the mode: if it is a float, every row is widened
						// to double, otherwise values are added unchanged.
						object val = reader.GetValue(0);
						isFloat = (val is float);
						if (isFloat)
							List.Add((double)(float)val);
						else
							List.Add(val);
					}
	
					// avoid runtime localization issue
					
					if (isFloat)
					{
						while (reader.Read())
							List.Add((double)(float)reader.GetValue(0));
					}
					else
					{
						while (reader.Read())
							List.Add(reader.GetValue(0));
					}
				}
				catch (Exception e)
				{
					PTrace.DERR (e.ToString());
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
		}

		/// <summary>
		/// Returns the first column of the first row, whatever ExecQuery_Scalar yields for an empty
		/// result.
		/// </summary>
		public void DoScalarQuery (string Query, out object Result)
		{
			lock (this)
			{
				Result = ExecQuery_Scalar (Query);
			}
		}
		
		#region IPDbAdapter
		string IPDbAdapter.ConnectionString 
		{
			get { return ConnectionString; }
		}
		#endregion
		
		#region MediaContextClient
		/// <summary>
		/// ItemTypes to table name, filled from DataTable attributes in Init.
		/// </summary>
		Hashtable	m_TableNames;
		/// <summary>
		/// Keys are the text after "$" in queries: item type names, "Class.Interface.Property" and
		/// "Class.Property"; values are SQL table or column names.
		/// </summary>
		Hashtable	m_MappedNames;
		
		/// <summary>
		/// Gives null for item types whose class has no DataTable attribute.
		/// </summary>
		public String TableNameForMediaItemType (ItemTypes ItemType)
		{
			return (string)m_TableNames[ItemType];
		}
		
		/// <summary>
		/// Tries the item-qualified key first, then the bare name. For Audio, "PlayCount" looks up
		/// "Audio.PlayCount", while "Audio" misses "Audio.Audio" and falls back to "Audio", the
		/// table name.
		/// </summary>
		public string MappedName(ItemTypes ItemType, string fieldName)
		{
			try
			{
				string ret = (string)m_MappedNames[ItemType.ToString() + "." + fieldName];
				if (ret == null)
					ret = (string)m_MappedNames[fieldName];
				return ret;
			}
			catch
			{
				return null;
			}
		}
		#endregion
		#region LOW LEVEL API

		/// <summary>
		/// Per-type cache of property-to-column mappings. Types without mapped properties return
		/// null and are not cached, so they are rescanned on each call.
		/// </summary>
		Hashtable m_DALHash = new Hashtable();
		DALMapping[] GetDALMappingHash(Type itemType)
		{
			if (m_DALHash.Contains(itemType))
			{
				return (DALMapping[])m_DALHash[itemType];
			}
			
			ArrayList dals = new ArrayList (100);
			PropertyInfo[] props = itemType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
			for (int ii=0; ii<props.Length; ii++)
			{
				BaseFieldAttribute[] attrs = (BaseFieldAttribute[])props[ii].GetCustomAttributes(typeof (BaseFieldAttribute), true);
				if (attrs.Length > 0)
				{
					dals.Add(new DALMapping(props[ii], attrs[0].ColumnName));
				}
			}
			
			DALMapping[] ret = null;
			if (dals.Count != 0)
			{
				ret = (DALMapping[])dals.ToArray(typeof(DALMapping));
				m_DALHash.Add (itemType, ret);
			}
			return ret;
		}
		#endregion
		#region MID LEVEL API

		/// <summary>
		/// Turns a predefined condition into a $-template, then defers to the string overload. All
		/// and unknown values add no condition.
		/// </summary>
		string InternalGetQueryString (ItemTypes QueryItemType,
			string Select, DefinedQueryCondition DefCondition, object[] Params,
			string ExtendedCondition, string Sorting, int limit)
		{
			string Condition = "";
			string TableName = TableNameForMediaItemType (QueryItemType);

			switch (DefCondition)
			{
				case (DefinedQueryCondition.Newest):

					TimeSpan TimeFrame;
					// Uses one day unless exactly one TimeSpan parameter is given.
					if (Params != null && Params.Length == 1 && Params[0] is TimeSpan)
						TimeFrame = (TimeSpan)Params[0];
					else
						TimeFrame = new TimeSpan(1, 0, 0, 0, 0);
					
					// Converts the span to fractional days because the condition subtracts a day
					// count from the newest DBCreationDate; 12 hours gives 0.5.
					double dspanDays = (double)TimeFrame.TotalSeconds/86400d;
					// Invariant formatting keeps the decimal separator a dot whatever the culture.
					Condition = String.Format (
						"($IPPropertiesPrivate.DBCreationDate >= ((SELECT MAX($IPPropertiesPrivate.DBCreationDate) FROM {0})-{1}))",
						TableName, dspanDays.ToString(NumberFormatInfo.InvariantInfo)
						); 
					break;
				case (DefinedQueryCondition.LastImported):
					// Selects every item sharing an AddTransactionID with the newest items whose
					// AddTransactionID is not Guid.Empty.
					Condition = String.Format (
						"($IPPropertiesPrivate.AddTransactionID IN (SELECT DISTINCT $IPPropertiesPrivate.AddTransactionID FROM {0} WHERE ( ($IPPropertiesPrivate.DBCreationDate = (SELECT MAX($IPPropertiesPrivate.DBCreationDate) FROM {1} WHERE ($IPPropertiesPrivate.AddTransactionID != '{2}'))) )) )",
						TableName, TableName, Guid.Empty );
					break;
				case (DefinedQueryCondition.TopRated):
					Condition = String.Format ("($IPPropertiesTags.MediaRating > 3)"); 
					break;
				case (DefinedQueryCondition.BrokenLinks):
					Condition = String.Format ("(($IPPropertiesBase.Info & {0}) > 0)", InfoFlags.StorageBroken.ToString("d")); 
					break;
				case (DefinedQueryCondition.All):
				default:
					break;
			}

			return InternalGetQueryString (QueryItemType, Select, Condition, ExtendedCondition, Sorting, limit);
		}

		/// <summary>
		/// Example: Select null, limit 5, Condition "A", ExtendedCondition "B", Sorting "X" gives
		/// "SELECT TOP 5 * FROM T WHERE A AND B ORDER BY X;" before decoding. A limit of 0 means no
		/// TOP.
		/// </summary>
		string InternalGetQueryString (ItemTypes QueryItemType, string Select,
			string Condition, string ExtendedCondition, string Sorting, int limit)
		{
			string TableName = TableNameForMediaItemType (QueryItemType);
			StringBuilder sb = new StringBuilder (200);

			if (Select == null)
			{
				if (limit == 0)
					sb.AppendFormat ("SELECT * FROM {0} ", TableName);
				else
					sb.AppendFormat ("SELECT TOP {0} * FROM {1} ", limit.ToString(), TableName);
			}
			else
			{
				if (limit == 0)
					sb.AppendFormat ("SELECT ");
				else
					sb.AppendFormat ("SELECT TOP {0} ", limit.ToString());
				
				sb.AppendFormat ("{0} ", Select);
				sb.AppendFormat (" FROM {0} ", TableName);
			}

			bool hasCondition = (Condition != null && Condition.Length > 0);
			bool hasExtendCond = (ExtendedCondition != null && ExtendedCondition.Length > 0);
			
			// WHERE is written only when at least one part exists, and AND only when both do.
			if (hasCondition || hasExtendCond)
				sb.AppendFormat ("WHERE ");
			
			if (hasCondition)
				sb.Append (Condition);
			
			if (hasCondition)
				if (hasExtendCond)
					sb.Append (" AND ");
			
			if (hasExtendCond)
				sb.Append (ExtendedCondition);
			
			if (Sorting != null && Sorting.Length > 0)
			{
				sb.Append (" ORDER BY ");
				sb.Append (Sorting);
			}
			
			sb.Append (";");
			
			return DecodeQuery (QueryItemType, sb.ToString());
		}

		/// <summary>
		/// Scans for "$" and takes the following run of letters, digits and dots as a name,
		/// replacing it with MappedName's result. Unknown names stay with their "$"; after the last
		/// "$" the rest of the string is copied and the loop ends.
		/// </summary>
		string DecodeQuery (ItemTypes ItemType, string inQuery)
		{
			StringBuilder sb =new StringBuilder(inQuery.Length*2);
			int lastPos = 0;
			int fp = -1;
			
			do
			{
				fp = inQuery.IndexOf ("$", lastPos);
				if (fp > -1)
				{
					sb.Append (inQuery.Substring(lastPos, fp-lastPos));
					fp++;
					int p = fp;
					for (; p < inQuery.Length; p++)
					{
						char c = inQuery[p];
						if ((c >= '0' && c <= '9') ||
							(c >= 'a' && c <= 'z') ||
							(c >= 'A' && c <= 'Z') ||
							 c == '.')
							continue;
						break;
					}

					// Moves past the name so the next search starts after it.
					lastPos = p;
					string found = inQuery.Substring(fp, p-fp);
					string mapped = MappedName (ItemType, found);
					
					if (mapped != null)
						sb.Append (mapped);
					else
						sb.Append ("$" + found);
				}
				else
				{
					sb.Append (inQuery.Substring (lastPos, inQuery.Length-lastPos));
				}
				
			} while (fp >= 0);
			
			return sb.ToString();
		}

		/// <summary>
		/// Compiles the update adapters first, then maps item types to tables. It then instantiates
		/// every DataTable class, which requires a parameterless constructor. Media items are keyed
		/// by their ItemType name and other classes by class name. Hashtable.Add throws on a
		/// duplicate key, for example a property shared by two listed interfaces; the error is
		/// logged and the rest of that class is skipped.
		/// </summary>
		void Init()
		{
			// cache compiled updates
			BuildCompiledAdapter();

			// cache query table names
			
			m_ITypes = new Type[]
			{
				typeof(IPMediaItem),
				typeof(IPPropertiesBase),
				typeof(IPPropertiesPrivate),
				typeof(IPPropertiesTags),
				typeof(IPPropertiesAudio),
				typeof(IPPropertiesVideo),
				typeof(IPPropertiesImage),
				typeof(IPPropertiesTag),
				typeof(IPPropertiesMetadata),
				typeof(IPPropertiesKeyword)
			};
				
			m_MappedNames = new Hashtable();
			m_TableNames = new Hashtable();

			ItemTypes[] itypes = ItemFactory.SupportedItemTypes;
			foreach (ItemTypes itype in itypes)
			{
				Type type = ItemFactory.TypeOfItemType(itype);
				if (type == null)
					continue;
				
				DataTableAttribute[] atts = (DataTableAttribute[])type.GetCustomAttributes (typeof(DataTableAttribute), true);
				if (atts.Length > 0)
				{
					m_TableNames.Add(itype, atts[0].TableName);
					m_MappedNames.Add(itype.ToString(), atts[0].TableName);
				}
			}
			
			Type[] types = this.GetType().Assembly.GetTypes();
			foreach (Type type in types)
			{
				try
				{
					if (!type.IsClass)
						continue;
					
					DataTableAttribute[] atts = (DataTableAttribute[])type.GetCustomAttributes (typeof(DataTableAttribute), true);
					if (atts.Length > 0)
					{
						string className = type.Name;
						object obj = Activator.CreateInstance(type);
						
						// Using the ItemType name makes keys like "Audio.PlayCount" match the
						// lookups MappedName builds from the query's item type.
						if (obj is IPMediaItem)
							className = ((IPMediaItem)obj).ItemType.ToString();
					
						foreach (Type interfaceType in m_ITypes)
						{
							Type itf = type.GetInterface(interfaceType.Name);
							if (itf == null)
								continue;
							
							PropertyInfo[] props = itf.GetProperties();
							foreach (PropertyInfo prop in props)
							{
								PropertyInfo p = type.GetProperty(prop.Name);
								if (p != null)
								{
									BaseFieldAttribute[] fieldAtts = (BaseFieldAttribute[])p.GetCustomAttributes (typeof(BaseFieldAttribute), true);
									if (fieldAtts.Length > 0)
									{
										string mappedName = className +  "." + itf.Name + "." + p.Name;
										m_MappedNames.Add (mappedName, fieldAtts[0].ColumnName);
										
										mappedName = className +  "." + p.Name;
										m_MappedNames.Add (mappedName, fieldAtts[0].ColumnName);
									}                            	
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					PTrace.DERR(e.ToString());
				}
			}
		}

		public string InsertString(object obj)
		{
			return null;
		}

		/// <summary>
		/// Looks up the adapter for the exact runtime type; a type without one throws when
		/// UpdateObject is called on null.
		/// </summary>
		public string UpdateString(object obj)
		{
			return CompiledAdapter(obj.GetType()).UpdateObject(obj);
		}

		// speeded up version of basically UpdateObject
		public void NewUpdateObject(object o)
		{
			string query = null;
			// Objects implementing IPDbAccess supply their own UPDATE text; all others use the
			// compiled adapter for their type.
			IPDbAccess dbaccess = o as IPDbAccess;
			
			// call update function
			if (dbaccess != null)
			{
				query = dbaccess.UpdateString;
			}
			else
			{
				query = CompiledAdapter(o.GetType()).UpdateObject(o);
			}
			try
			{
				IDbCommand cmd = Connection.CreateCommand();
				cmd.CommandText = query;
				cmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				// Wraps any execution failure with the failing query text attached.
				throw new DALException ("Error in DALEngine::ExecQuery_NonQuery, in query '"  + query + "'", e);
			}
		}
		
		ICompiledAdapter CompiledAdapter(Type type)
		{
			return (ICompiledAdapter)m_CompiledAdapters[type];
		}
		
		// Compile until we run the dark ages of .NET
		Assembly m_CompiledAssembly = null;
		/// <summary>
		/// Type to generated adapter instance, filled once by BuildCompiledAdapter; CompiledAdapter
		/// returns null for types missing here.
		/// </summary>
		Hashtable m_CompiledAdapters = new Hashtable();

		/// <summary>
		/// Writes one adapter class per DataTable class into a single source, compiles it in memory
		/// and instantiates each "CompiledAdapter" plus class name. A failure for any class aborts
		/// with PDBEngineException.
		/// </summary>
		void BuildCompiledAdapter()
		{
			// Scan for all classes which derive from
			// Compiled update base class
			
			ArrayList classes = CollectClasses(GetType().Assembly);
			
			// write code for all new and old classes
			
			StringBuilder sb = new StringBuilder();
			
			// write header
			
			BuildCompiledHeader (ref sb);
			
			// write function for new and old classes

			foreach (Type current in classes)
			{
				try
				{
					DataTableAttribute[] atts = (DataTableAttribute[])current.GetCustomAttributes (typeof(DataTableAttribute), true);
					string tableName = atts[0].TableName;
					
					// gather database field mapping
					
					Property2FieldMap KeyFieldMap = null;
					ArrayList dataFieldMaps = new ArrayList ();
					PropertyInfo[] props = current.GetProperties(BindingFlags.Instance | BindingFlags.Public);
					for (int ii=0; ii<props.Length; ii++)
					{
						// Unlike GetDALMappingHash, inherited attributes are ignored here. If
						// several key fields exist, the last one seen wins.
						BaseFieldAttribute[] attrs = (BaseFieldAttribute[])props[ii].GetCustomAttributes (typeof(BaseFieldAttribute), false);
						if (attrs.Length > 0)
						{
							BaseFieldAttribute attr = attrs[0];
							if (attr is DataFieldAttribute)
							{
								dataFieldMaps.Add (new Property2FieldMap(props[ii], attr.ColumnName));
							}
							else if (attr is KeyFieldAttribute)
							{
								KeyFieldMap = new Property2FieldMap(props[ii], attr.ColumnName);
							}
						}
					}
					Property2FieldMap[] DataFieldMaps =
						(Property2FieldMap[])dataFieldMaps.ToArray(typeof(Property2FieldMap));
					
					BuildCompiledUpdateFunction (
						ref sb, current, tableName, KeyFieldMap, DataFieldMaps);
				}
				catch (Exception e)
				{
					PTrace.DERR (e.ToString());
					throw new PDBEngineException ("BuildCompiledAdapter failed", e);
				}
			}
				
			// write footer
			
			BuildCompiledFooter (ref sb);
				
			// Compile and get assembly
			{
				string source;
				
				try
				{
					source = sb.ToString();
					
					string assemblyLocation = GetType().Assembly.Location;
					
					// The generated code needs System.dll and this assembly for the item classes
					// and ICompiledAdapter.
					string[] references = new string[] {"System.dll", assemblyLocation};
					m_CompiledAssembly = Compile ("CompiledAdapter", source, references);
				}
				catch (Exception e)
				{
					PTrace.DERR (e.ToString());
					throw new PDBEngineException ("BuildCompiledAdapter failed", e);
				}
				
				// get interface for all new classes
				foreach (Type type in classes)
				{
					// CreateInstance gives null for an unknown name, so such a type simply gets no
					// adapter.
					ICompiledAdapter adapter = (ICompiledAdapter)m_CompiledAssembly.CreateInstance("CompiledAdapter" + type.Name);
					if (adapter != null)
						m_CompiledAdapters.Add (type, adapter);
				}
			}
		}
		
		protected static ArrayList CollectClasses (Assembly assembly)
		{
			ArrayList classes = new ArrayList();
			Type[] types = assembly.GetTypes();
			foreach (Type current in types)
			{
				if (current.IsClass)
				{
					DataTableAttribute[] atts = (DataTableAttribute[])current.GetCustomAttributes (typeof(DataTableAttribute), true);
					if (atts.Length > 0)
						classes.Add (current);
				}
			}
			return classes;
		}

		/// <summary>
		/// The generated code needs System.Globalization for invariant formats and System.Text for
		/// StringBuilder.
		/// </summary>
		void BuildCompiledHeader(ref StringBuilder sb)
		{
			sb.Append ("\n");
			sb.Append ("using System;\n");
			sb.Append ("using System.Globalization;\n");
			sb.Append ("using System.Text;\n");
			sb.Append ("using BraviVia.MediaServer;\n");
			sb.Append ("\n\n");
		}
		
		void BuildCompiledFooter(ref StringBuilder sb)
		{
			sb.Append ("\n\n");
		}
		
		/// <summary>
		/// Every value is quoted, including numbers. For table T with Name "O'Brien", Rating 3 and
		/// key ID 7 the generated method returns "UPDATE T SET Name='O''Brien', Rating='3'WHERE
		/// ID='7';". Enums are written as numbers, while dates and floats use invariant formats.
		/// </summary>
		void BuildCompiledUpdateFunction(
			ref StringBuilder sb,
			Type Class,
			string TableName,
			Property2FieldMap KeyFieldMap,
			Property2FieldMap[] DataFieldMaps
			)
		{
			sb.AppendFormat ("public class CompiledAdapter{0} : ICompiledAdapter\n", Class.Name);
			sb.Append ("{\n");
			sb.Append ("public string UpdateObject(object obj)\n");
			sb.Append ("{\n");
			
			sb.AppendFormat ("{0} item = obj as {0};\n", Class.Name);
			sb.Append ("StringBuilder b = new StringBuilder();\n");
			sb.AppendFormat ("b.Append(\"UPDATE {0} SET \");\n", TableName);
		
			foreach (Property2FieldMap current in DataFieldMaps)
			{
				Type valueType = current.Property.PropertyType;
				string propname = current.Property.Name;
				
				sb.AppendFormat ("b.Append(\"{0}='\");\n", current.DbFieldName);
				if (valueType.IsEnum)
				{
					sb.AppendFormat ("b.Append(item.{0}.ToString(\"D\"));\n", propname);
				}
				else if (valueType == typeof(DateTime))
				{
					sb.AppendFormat ("b.Append(item.{0}.ToString(\"G\",DateTimeFormatInfo.InvariantInfo));\n", propname);
				}
				else if (valueType == typeof(string))
				{
					sb.AppendFormat ("b.Append(item.{0}.ToString().Replace (\"'\", \"''\"));\n", propname);
				}
				else if (valueType == typeof(double) || valueType == typeof(float))
				{
					sb.AppendFormat ("b.Append(item.{0}.ToString(NumberFormatInfo.InvariantInfo));\n", propname);
				}
				else
				{
					sb.AppendFormat ("b.Append(item.{0}.ToString());\n", propname);
				}
				sb.Append ("b.Append(\"', \");\n");
			}
			// Removes the trailing ", " after the last field, keeping its closing quote.
			sb.Append("b.Remove(b.Length-2, 2);");
			
			sb.AppendFormat ("b.Append(\"WHERE {0}='\");\n", KeyFieldMap.DbFieldName);
			sb.AppendFormat ("b.Append(item.{0}.ToString());\n", KeyFieldMap.Property.Name);
			sb.Append ("b.Append(\"';\");\n");
			sb.Append ("return b.ToString();\n");
			sb.Append ("}\n}\n");
		}
		
		/// <summary>
		/// Compiles into memory without debug info. Compiler errors are logged one per line and
		/// raised as MissingComponents, and the catch below logs any exception with the full source
		/// before rethrowing.
		/// </summary>
		Assembly Compile(string assemblyName, string source, string[] references)
		{
			Assembly assy = null;
			
			try
			{
				ICodeCompiler compiler = new CSharpCodeProvider().CreateCompiler();
				CompilerParameters	cpp = new CompilerParameters(references, assemblyName, false);
				
				cpp.GenerateExecutable = false;
				cpp.GenerateInMemory = true;
				cpp.IncludeDebugInformation = false;
				
				CompilerResults results = compiler.CompileAssemblyFromSource (cpp, source);
				
				if (results.Errors.Count == 0)
				{
					// Return compiled assembly. 
					assy = results.CompiledAssembly;
				}
				else
				{
					PTrace.DERR(results.Errors.ToString());

					foreach (CompilerError ce in results.Errors)
						PTrace.DERR (ce.FileName + " " + ce.Line + " #" + ce.ErrorNumber + " : " + ce.ErrorText);
					
					throw new MediaServerException(MediaServerResult.MissingComponents, "Can't create Compiled Adapter");
				}
			}
			catch (Exception e)
			{
				PTrace.DERR(e.ToString() + "\nSource: \n\n" + source);
				throw;
			}
			return assy;
		}
		#endregion
	}
}	// namespace
