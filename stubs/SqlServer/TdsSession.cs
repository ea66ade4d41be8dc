// Stand-in for SQL Server: one client connection. Reads TDS messages (PRELOGIN, LOGIN7, SQL
// batch, RPC to sp_executesql, attention) and answers them from the session's SQLite database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
	internal class TdsSession
	{
		const int PacketSize = 4096;
		const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttention = 0x20;
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		static readonly Regex CreateDb = new Regex(@"^CREATE\s+DATABASE\s+\[?([^\]\s;]+)\]?$", RegexOptions.IgnoreCase);
		static readonly Regex DropDb = new Regex(@"^DROP\s+DATABASE\s+\[?([^\]\s;]+)\]?$", RegexOptions.IgnoreCase);
		static readonly Regex SpColumns = new Regex(@"^(EXEC(UTE)?\s+)?sp_columns\s+\[?([^\]\s;]+)\]?$", RegexOptions.IgnoreCase);
		static readonly Regex Aggregate = new Regex(@"^(MIN|MAX|SUM|AVG)\s*\(\s*\[?([\w]+)\]?\s*\)$", RegexOptions.IgnoreCase);

		private readonly SqlServer m_Server;
		private readonly TcpClient m_Client;
		private readonly Stream m_Stream;
		private string m_Database = "master";
		private SqliteConnection m_Db;
		private int m_DbGeneration;
		private byte m_PacketId;

		public TdsSession(SqlServer server, TcpClient client)
		{
			m_Server = server;
			m_Client = client;
			m_Stream = client.GetStream();
		}

		public void Run()
		{
			try
			{
				byte type;
				byte[] message;
				while ((message = ReadMessage(out type)) != null)
				{
					TokenWriter w = new TokenWriter();
					// Only prelogin, LOGIN7, batch, RPC and attention are handled; any other type,
					// such as a transaction manager request, ends the session, where SQL Server
					// answers it. Attention is only acknowledged, since the request before it has
					// already finished.
					if (type == 0x12)
						Prelogin(w);
					else if (type == 0x10)
					{
						if (!Login(message, w))
						{
							Send(w);
							break;
						}
					}
					else if (type == 0x01)
						Batch(message, w);
					else if (type == 0x03)
						Rpc(message, w);
					else if (type == 0x06)
						w.Done(0xFD, DoneAttention, 0, 0);
					else
						break;
					Send(w);
				}
			}
			catch (IOException)
			{
			}
			finally
			{
				if (m_Db != null)
					m_Db.Dispose();
				m_Client.Close();
			}
		}

		#region Packets

		private byte[] ReadMessage(out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			while (true)
			{
				if (!ReadFully(header, 8))
					return null;
				type = header[0];
				int length = (header[2] << 8) | header[3];
				byte[] payload = new byte[length - 8];
				if (!ReadFully(payload, payload.Length))
					return null;
				message.Write(payload, 0, payload.Length);
				// Only the end-of-message bit is read; a reset-connection bit, which SqlClient
				// sets on a reused pooled connection, is ignored, while SQL Server would reset the
				// session.
				if ((header[1] & 0x01) != 0)
					return message.ToArray();
			}
		}

		private bool ReadFully(byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = m_Stream.Read(buffer, read, count - read);
				if (n <= 0)
					return false;
				read += n;
			}
			return true;
		}

		private void Send(TokenWriter w)
		{
			byte[] data = w.ToArray();
			int offset = 0;
			do
			{
				int chunk = Math.Min(PacketSize - 8, data.Length - offset);
				bool last = offset + chunk >= data.Length;
				// Header bytes 4 and 5 stay zero, where SQL Server puts the session's process ID.
				byte[] packet = new byte[chunk + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)((chunk + 8) >> 8);
				packet[3] = (byte)(chunk + 8);
				packet[6] = ++m_PacketId;
				Buffer.BlockCopy(data, offset, packet, 8, chunk);
				m_Stream.Write(packet, 0, packet.Length);
				offset += chunk;
			} while (offset < data.Length);
			m_Stream.Flush();
		}

		#endregion

		#region Login

		private void Prelogin(TokenWriter w)
		{
			// VERSION, ENCRYPTION (NOT_SUP, so no TLS follows), INSTOPT, MARS; then their data.
			byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
			byte[][] data = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
			int offset = tokens.Length * 5 + 1;
			for (int i = 0; i < tokens.Length; i++)
			{
				w.Byte(tokens[i]);
				w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
				w.Byte(0); w.Byte((byte)data[i].Length);
				offset += data[i].Length;
			}
			w.Byte(0xFF);
			foreach (byte[] d in data)
				w.Bytes(d);
		}

		private bool Login(byte[] m, TokenWriter w)
		{
			string user = LoginString(m, 40, false);
			string password = LoginString(m, 44, true);
			string database = LoginString(m, 68, false);
			if (user != m_Server.User || password != m_Server.Password)
			{
				w.Error(18456, 14, string.Format("Login failed for user '{0}'.", user));
				w.Done(0xFD, DoneError, 0, 0);
				return false;
			}
			if (database.Length > 0 && !m_Server.Exists(database))
			{
				w.Error(4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database));
				w.Done(0xFD, DoneError, 0, 0);
				return false;
			}
			if (database.Length > 0)
				m_Database = database;

			w.EnvChange(1, m_Database, "master");
			w.Byte(0xE3); w.UShort(8); w.Byte(7); w.Byte(5); w.Bytes(Collation); w.Byte(0);
			TokenWriter ack = new TokenWriter();
			ack.Byte(1);
			ack.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
			ack.BVarChar("Microsoft SQL Server");
			ack.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
			byte[] body = ack.ToArray();
			w.Byte(0xAD); w.UShort((ushort)body.Length); w.Bytes(body);
			// The packet size stays 4096 whatever LOGIN7 asked for, where SQL Server grants the
			// client's requested size within its limits.
			w.EnvChange(4, PacketSize.ToString(), PacketSize.ToString());
			w.Done(0xFD, 0, 0, 0);
			return true;
		}

		/// <summary>A LOGIN7 string at its offset/length pair; the password's bytes are unscrambled as TDS lays them down.</summary>
		private static string LoginString(byte[] m, int pair, bool password)
		{
			int offset = BitConverter.ToUInt16(m, pair);
			int chars = BitConverter.ToUInt16(m, pair + 2);
			byte[] bytes = new byte[chars * 2];
			Buffer.BlockCopy(m, offset, bytes, 0, bytes.Length);
			if (password)
			{
				for (int i = 0; i < bytes.Length; i++)
				{
					int b = bytes[i] ^ 0xA5;
					bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
				}
			}
			return Encoding.Unicode.GetString(bytes);
		}

		#endregion

		#region Requests

		private void Batch(byte[] m, TokenWriter w)
		{
			int headers = BitConverter.ToInt32(m, 0);
			string sql = Encoding.Unicode.GetString(m, headers, m.Length - headers);
			Execute(sql, new Dictionary<string, object>(), w, false);
		}

		/// <summary>An RPC to sp_executesql: the statement, the declarations, then the parameters.</summary>
		private void Rpc(byte[] m, TokenWriter w)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(m), Encoding.Unicode);
			r.BaseStream.Position = BitConverter.ToInt32(m, 0);
			// The procedure's name or number is skipped, so every RPC runs as sp_executesql; SQL
			// Server would run the procedure it names.
			ushort nameLength = r.ReadUInt16();
			if (nameLength == 0xFFFF)
				r.ReadUInt16();
			else
				r.ReadBytes(nameLength * 2);
			r.ReadUInt16();

			List<KeyValuePair<string, object>> args = new List<KeyValuePair<string, object>>();
			while (r.BaseStream.Position < r.BaseStream.Length)
			{
				string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
				// The status flags are skipped, so output parameters get no RETURNVALUE back as
				// SQL Server would send.
				r.ReadByte();
				args.Add(new KeyValuePair<string, object>(name, ReadValue(r)));
			}
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			for (int i = 2; i < args.Count; i++)
				parameters[args[i].Key] = args[i].Value;
			Execute((string)args[0].Value, parameters, w, true);
		}

		/// <summary>A TYPE_INFO and its value, as SqlClient writes parameters.</summary>
		private static object ReadValue(BinaryReader r)
		{
			byte type = r.ReadByte();
			switch (type)
			{
				case 0x30: return r.ReadByte();
				case 0x32: return r.ReadByte() != 0;
				case 0x34: return r.ReadInt16();
				case 0x38: return r.ReadInt32();
				case 0x7F: return r.ReadInt64();
				case 0x3B: return r.ReadSingle();
				case 0x3E: return r.ReadDouble();
				case 0x26: case 0x6D: case 0x68: case 0x24: case 0x6E: case 0x6F:
				{
					r.ReadByte();
					int length = r.ReadByte();
					if (length == 0)
						return null;
					byte[] v = r.ReadBytes(length);
					if (type == 0x26) return length == 1 ? v[0] : length == 2 ? BitConverter.ToInt16(v, 0) : length == 4 ? (object)BitConverter.ToInt32(v, 0) : BitConverter.ToInt64(v, 0);
					if (type == 0x6D) return length == 4 ? (double)BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
					if (type == 0x68) return v[0] != 0;
					if (type == 0x24) return new Guid(v);
					if (type == 0x6E) return (length == 4 ? BitConverter.ToInt32(v, 0) : ((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m;
					return length == 4
						? SqlTranslator.DayZero.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
						: SqlTranslator.DayZero.AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(BitConverter.ToUInt32(v, 4) * 10 / 3.0);
				}
				case 0x6A: case 0x6C:
				{
					r.ReadByte(); r.ReadByte();
					byte scale = r.ReadByte();
					int length = r.ReadByte();
					if (length == 0)
						return null;
					bool positive = r.ReadByte() == 1;
					byte[] v = new byte[16];
					Buffer.BlockCopy(r.ReadBytes(length - 1), 0, v, 0, length - 1);
					decimal d = new decimal(BitConverter.ToInt32(v, 0), BitConverter.ToInt32(v, 4), BitConverter.ToInt32(v, 8), !positive, scale);
					return d;
				}
				case 0x2A: case 0x28:
				{
					byte scale = type == 0x2A ? r.ReadByte() : (byte)0;
					int length = r.ReadByte();
					if (length == 0)
						return null;
					byte[] v = r.ReadBytes(length);
					long time = 0;
					for (int i = length - 4; i >= 0 && type == 0x2A; i--)
						time = (time << 8) | v[i];
					int date = v[length - 3] | (v[length - 2] << 8) | (v[length - 1] << 16);
					return new DateTime(0).AddDays(date).AddTicks(time * (long)Math.Pow(10, 7 - scale));
				}
				case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
				{
					ushort max = r.ReadUInt16();
					bool text = type != 0xA5 && type != 0xAD;
					if (text)
						r.ReadBytes(5);
					byte[] v;
					if (max == 0xFFFF)
						v = ReadPlp(r);
					else
					{
						ushort length = r.ReadUInt16();
						v = length == 0xFFFF ? null : r.ReadBytes(length);
					}
					if (v == null || !text)
						return v;
					return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(v) : Latin1.GetString(v);
				}
				default:
					throw new NotSupportedException("Parameter type 0x" + type.ToString("X2"));
			}
		}

		private static byte[] ReadPlp(BinaryReader r)
		{
			ulong total = r.ReadUInt64();
			if (total == ulong.MaxValue)
				return null;
			MemoryStream data = new MemoryStream();
			for (uint chunk = r.ReadUInt32(); chunk != 0; chunk = r.ReadUInt32())
				data.Write(r.ReadBytes((int)chunk), 0, (int)chunk);
			return data.ToArray();
		}

		#endregion

		#region Execution

		private SqliteConnection Db
		{
			get
			{
				int generation = m_Server.Generation(m_Database);
				if (m_Db == null || generation != m_DbGeneration)
				{
					if (m_Db != null)
						m_Db.Dispose();
					// only CREATE DATABASE makes a file: a session whose database was dropped fails
					m_Db = new SqliteConnection("Data Source=" + m_Server.FileOf(m_Database) + ";Version=3;Default Timeout=30;FailIfMissing=True");
					m_Db.Open();
					m_DbGeneration = generation;
				}
				return m_Db;
			}
		}

		/// <summary>
		/// Runs each statement of the batch; the first failing one ends it with SQL Server's error.
		/// </summary>
		private void Execute(string sql, Dictionary<string, object> parameters, TokenWriter w, bool rpc)
		{
			byte done = rpc ? (byte)0xFF : (byte)0xFD;
			List<string> statements = SqlTranslator.SplitStatements(sql);
			ushort error = 0;
			try
			{
				// Any error stops the remaining statements of the batch, where SQL Server goes on
				// with the next statement after most severity 16 errors.
				for (int i = 0; i < statements.Count; i++)
					Statement(statements[i], parameters, w, done, rpc || i < statements.Count - 1 ? DoneMore : (ushort)0);
			}
			catch (SqliteException e)
			{
				w.Error(ErrorNumber(e.Message), 16, e.Message);
				error = DoneError;
			}
			catch (SqlError e)
			{
				w.Error(e.Number, 16, e.Message);
				error = DoneError;
			}
			if (rpc)
			{
				w.Byte(0x79); w.Int(0);
				w.Done(0xFE, error, 0, 0);
			}
			else if (error != 0 || statements.Count == 0)
				w.Done(0xFD, error, 0, 0);
		}

		private class SqlError : Exception
		{
			public readonly int Number;

			public SqlError(int number, string message) : base(message)
			{
				Number = number;
			}
		}

		private static int ErrorNumber(string message)
		{
			if (message.Contains("no such table")) return 208;
			if (message.Contains("no such column")) return 207;
			if (message.Contains("NOT NULL constraint")) return 515;
			if (message.Contains("UNIQUE constraint")) return 2627;
			if (message.Contains("already exists")) return 2714;
			if (message.Contains("syntax error")) return 102;
			return 50000;
		}

		private void Statement(string statement, Dictionary<string, object> parameters, TokenWriter w, byte done, ushort more)
		{
			Match m;
			if ((m = CreateDb.Match(statement)).Success)
			{
				if (!m_Server.CreateDatabase(m.Groups[1].Value))
					throw new SqlError(1801, string.Format("Database '{0}' already exists. Choose a different database name.", m.Groups[1].Value));
			}
			else if ((m = DropDb.Match(statement)).Success)
			{
				if (!m_Server.DropDatabase(m.Groups[1].Value))
					throw new SqlError(3701, string.Format("Cannot drop the database '{0}', because it does not exist or you do not have permission.", m.Groups[1].Value));
			}
			else if (Regex.IsMatch(statement, @"^SET\s", RegexOptions.IgnoreCase))
			{
			}
			else if ((m = SpColumns.Match(statement)).Success)
			{
				string table = m.Groups[3].Value.Replace("'", "''");
				// Only three columns come back, with the type as declared in the SQLite table; SQL
				// Server's sp_columns returns many more, such as DATA_TYPE and NULLABLE, with its
				// own type names.
				Query("SELECT '" + table + "' AS TABLE_NAME, name AS COLUMN_NAME, type AS TYPE_NAME FROM pragma_table_info('" + table + "')", parameters, w, done, more);
				return;
			}
			else
			{
				List<string> parts = SqlTranslator.Translate(statement);
				for (int i = 0; i < parts.Count; i++)
					Query(parts[i], parameters, w, done, i < parts.Count - 1 ? DoneMore : more);
				return;
			}
			// A SET statement also ends here without changing anything, where SQL Server would
			// change the session's options.
			w.Done(done, more, 0, 0);
		}

		/// <summary>
		/// Runs one SQLite statement; a result set goes out as COLMETADATA and ROWs with the SQL
		/// Server types of its columns, then DONE with the row count.
		/// </summary>
		private void Query(string sql, Dictionary<string, object> parameters, TokenWriter w, byte done, ushort more)
		{
			using (SqliteCommand cmd = Db.CreateCommand())
			{
				cmd.CommandText = sql;
				foreach (KeyValuePair<string, object> p in parameters)
				{
					if (sql.IndexOf(p.Key, StringComparison.OrdinalIgnoreCase) >= 0)
						cmd.Parameters.Add(new SqliteParameter(p.Key, ToSqlite(p.Value)));
				}
				using (SqliteDataReader reader = cmd.ExecuteReader())
				{
					if (reader.FieldCount == 0)
					{
						int affected = reader.RecordsAffected;
						ushort cmdType = Regex.IsMatch(sql, @"^\s*INSERT", RegexOptions.IgnoreCase) ? (ushort)0xC3
							: Regex.IsMatch(sql, @"^\s*DELETE", RegexOptions.IgnoreCase) ? (ushort)0xC4
							: Regex.IsMatch(sql, @"^\s*UPDATE", RegexOptions.IgnoreCase) ? (ushort)0xC5 : (ushort)0;
						w.Done(done, (ushort)(more | (cmdType != 0 ? DoneCount : 0)), cmdType, cmdType != 0 ? affected : 0);
						return;
					}
					Column[] columns = new Column[reader.FieldCount];
					for (int i = 0; i < columns.Length; i++)
						columns[i] = new Column(reader.GetName(i), reader.GetDataTypeName(i));
					List<object[]> rows = new List<object[]>();
					while (reader.Read())
					{
						object[] row = new object[columns.Length];
						reader.GetValues(row);
						rows.Add(row);
					}
					reader.Close();
					for (int i = 0; i < columns.Length; i++)
						columns[i].Decide(rows, i, this);
					w.ColMetadata(columns);
					foreach (object[] row in rows)
					{
						w.Byte(0xD1);
						for (int i = 0; i < columns.Length; i++)
							w.Value(columns[i], row[i]);
					}
					w.Done(done, (ushort)(more | DoneCount), 0xC1, rows.Count);
				}
			}
		}

		private static object ToSqlite(object value)
		{
			if (value is DateTime) return SqlTranslator.ToDays((DateTime)value);
			if (value is Guid) return value.ToString();
			if (value is bool) return (bool)value ? 1 : 0;
			if (value is decimal) return (double)(decimal)value;
			return value == null ? DBNull.Value : value;
		}

		/// <summary>The declared type of a column of that name in any table of the database.</summary>
		internal string DeclaredTypeOf(string column)
		{
			using (SqliteCommand cmd = Db.CreateCommand())
			{
				cmd.CommandText = "SELECT p.type FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND p.name = @c COLLATE NOCASE LIMIT 1";
				cmd.Parameters.Add(new SqliteParameter("@c", column));
				object type = cmd.ExecuteScalar();
				return type as string;
			}
		}

		#endregion

		/// <summary>A result column: its name and the SQL Server type it goes out as.</summary>
		internal class Column
		{
			public string Name;
			public string Declared;
			public char Kind;   // i int, l bigint, r real, f float, g guid, d datetime, m money, s string

			public Column(string name, string declared)
			{
				Name = name;
				Declared = declared;
			}

			/// <summary>
			/// By the declared type; an aggregate takes that of its column; else by the values.
			/// </summary>
			public void Decide(List<object[]> rows, int index, TdsSession session)
			{
				string type = Declared;
				if (string.IsNullOrEmpty(type))
				{
					Match m = Aggregate.Match(Name);
					if (m.Success)
					{
						type = session.DeclaredTypeOf(m.Groups[2].Value);
						if (m.Groups[1].Value.ToUpperInvariant() == "AVG")
							type = "FLOAT";
					}
				}
				if (Name.Contains("("))
					Name = "";
				Kind = KindOf(type == null ? "" : type.ToUpperInvariant());
				if (Kind != '?')
					return;
				Kind = 'i';
				foreach (object[] row in rows)
				{
					object v = row[index];
					if (v is string) Kind = 's';
					else if (v is double && Kind != 's') Kind = 'f';
					else if (v is long && Kind == 'i' && ((long)v > int.MaxValue || (long)v < int.MinValue)) Kind = 'l';
				}
			}

			private static char KindOf(string type)
			{
				if (type.Contains("BIGINT")) return 'l';
				// BIT, TINYINT and SMALLINT columns go out as 4-byte int, not as SQL Server's bit
				// and smaller integer types.
				if (type.Contains("INT") || type == "BIT") return 'i';
				if (type.Contains("UNIQUEIDENTIFIER")) return 'g';
				if (type.Contains("DATE")) return 'd';
				if (type == "REAL") return 'r';
				if (type.Contains("FLOA") || type.Contains("DOUB")) return 'f';
				// Decimal and numeric columns go out as money, with four decimal places, not with
				// their declared precision and scale as in SQL Server.
				if (type.Contains("MONEY") || type.Contains("DECIMAL") || type.Contains("NUMERIC")) return 'm';
				if (type.Contains("CHAR") || type.Contains("TEXT")) return 's';
				return '?';
			}
		}

		/// <summary>Writes TDS tokens, little-endian.</summary>
		internal class TokenWriter
		{
			private readonly MemoryStream m_Data = new MemoryStream();

			public byte[] ToArray() { return m_Data.ToArray(); }
			public void Byte(byte b) { m_Data.WriteByte(b); }
			public void Bytes(byte[] b) { m_Data.Write(b, 0, b.Length); }
			public void UShort(ushort v) { Bytes(BitConverter.GetBytes(v)); }
			public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
			public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }

			public void BVarChar(string s)
			{
				Byte((byte)s.Length);
				Bytes(Encoding.Unicode.GetBytes(s));
			}

			public void UsVarChar(string s)
			{
				UShort((ushort)s.Length);
				Bytes(Encoding.Unicode.GetBytes(s));
			}

			public void EnvChange(byte type, string newValue, string oldValue)
			{
				Byte(0xE3);
				UShort((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
				Byte(type);
				BVarChar(newValue);
				BVarChar(oldValue);
			}

			public void Error(int number, byte severity, string message)
			{
				TokenWriter body = new TokenWriter();
				body.Int(number);
				body.Byte(1);
				body.Byte(severity);
				body.UsVarChar(message);
				body.BVarChar("127.0.0.1");
				body.BVarChar("");
				// The line number is always 1, where SQL Server gives the line of the batch on
				// which the error occurred.
				body.Int(1);
				byte[] b = body.ToArray();
				Byte(0xAA);
				UShort((ushort)b.Length);
				Bytes(b);
			}

			public void Done(byte token, ushort status, ushort command, long count)
			{
				Byte(token);
				UShort(status);
				UShort(command);
				Long(count);
			}

			public void ColMetadata(Column[] columns)
			{
				Byte(0x81);
				UShort((ushort)columns.Length);
				foreach (Column c in columns)
				{
					Int(0);
					// Every column is flagged nullable with user type 0, where SQL Server reports
					// each column's nullability and identity.
					UShort(0x0001);
					switch (c.Kind)
					{
						case 'i': Byte(0x26); Byte(4); break;
						case 'l': Byte(0x26); Byte(8); break;
						case 'r': Byte(0x6D); Byte(4); break;
						case 'f': Byte(0x6D); Byte(8); break;
						case 'g': Byte(0x24); Byte(16); break;
						// A date column goes out as datetime2 with scale 7 even when declared
						// datetime, which SQL Server sends as its 8-byte datetime type.
						case 'd': Byte(0x2A); Byte(7); break;
						case 'm': Byte(0x6E); Byte(8); break;
						// String columns go out as nvarchar(max) whatever length was declared,
						// where SQL Server sends the declared type and length.
						default: Byte(0xE7); UShort(0xFFFF); Bytes(Collation); break;
					}
					BVarChar(c.Name);
				}
			}

			public void Value(Column c, object v)
			{
				if (v is DBNull || v == null)
				{
					if (c.Kind == 's')
						Long(-1);
					else
						Byte(0);
					return;
				}
				switch (c.Kind)
				{
					case 'i': Byte(4); Int(Convert.ToInt32(v, CultureInfo.InvariantCulture)); break;
					case 'l': Byte(8); Long(Convert.ToInt64(v, CultureInfo.InvariantCulture)); break;
					case 'r': Byte(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v, CultureInfo.InvariantCulture))); break;
					case 'f': Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture))); break;
					case 'g': Byte(16); Bytes((v is byte[] ? new Guid((byte[])v) : new Guid(Convert.ToString(v, CultureInfo.InvariantCulture))).ToByteArray()); break;
					case 'm': Byte(8); long money = (long)Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture) * 10000m); Int((int)(money >> 32)); Int((int)money); break;
					case 'd':
					{
						DateTime d = v is string ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : SqlTranslator.FromDays(Convert.ToDouble(v, CultureInfo.InvariantCulture));
						Byte(8);
						long time = d.TimeOfDay.Ticks;
						for (int i = 0; i < 5; i++) Byte((byte)(time >> (8 * i)));
						int days = (int)(d.Date.Ticks / TimeSpan.TicksPerDay);
						for (int i = 0; i < 3; i++) Byte((byte)(days >> (8 * i)));
						break;
					}
					default:
					{
						byte[] s = v is byte[] ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v, CultureInfo.InvariantCulture));
						Long(s.Length);
						if (s.Length > 0)
						{
							Int(s.Length);
							Bytes(s);
						}
						Int(0);
						break;
					}
				}
			}
		}
	}
}
