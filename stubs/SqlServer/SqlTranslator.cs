// Stand-in for SQL Server: turns the T-SQL that the project sends into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
	/// <summary>
	/// Splits a batch into statements and rewrites each: TOP n to LIMIT n, IDENTITY columns,
	/// SCOPE_IDENTITY, INFORMATION_SCHEMA.TABLES, ALTER TABLE with several columns,
	/// case-insensitive varchar columns, LIKE patterns' bracket escapes, and date literals to SQL
	/// Server's day numbers (days since 1900-01-01, the time of day as the fraction).
	/// </summary>
	public static class SqlTranslator
	{
		public static readonly DateTime DayZero = new DateTime(1900, 1, 1);

		static readonly string[] DateFormats = { "MM/dd/yyyy HH:mm:ss", "M/d/yyyy H:mm:ss", "MM/dd/yyyy", "M/d/yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" };
		static readonly Regex DateLiteral = new Regex(@"^(\d{1,2}/\d{1,2}/\d{4}|\d{4}-\d{2}-\d{2})( \d{1,2}:\d{2}:\d{2})?$");
		static readonly Regex Identity = new Regex(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", RegexOptions.IgnoreCase);
		static readonly Regex Varchar = new Regex(@"\b(n?varchar\s*\(\s*\d+\s*\))", RegexOptions.IgnoreCase);
		static readonly Regex DateTimeType = new Regex(@"\bdatetime\b", RegexOptions.IgnoreCase);
		static readonly Regex LikeClass = new Regex(@"\[([_%\[])\]");
		static readonly Regex AlterAdd = new Regex(@"^\s*ALTER\s+TABLE\s+(\S+)\s+ADD\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		public static double ToDays(DateTime value)
		{
			return (value - DayZero).Ticks / (double)TimeSpan.TicksPerDay;
		}

		public static DateTime FromDays(double days)
		{
			return DayZero.AddTicks((long)Math.Round(days * TimeSpan.TicksPerDay));
		}

		/// <summary>Splits at the semicolons outside literals, brackets and parentheses.</summary>
		public static List<string> SplitStatements(string sql)
		{
			List<string> result = new List<string>();
			List<string> tokens = Tokenize(sql);
			StringBuilder current = new StringBuilder();
			int depth = 0;
			foreach (string t in tokens)
			{
				if (t == "(") depth++;
				if (t == ")") depth--;
				if (t == ";" && depth == 0)
				{
					Add(result, current.ToString());
					current.Length = 0;
				}
				else
					current.Append(t);
			}
			Add(result, current.ToString());
			return result;
		}

		static void Add(List<string> list, string statement)
		{
			if (statement.Trim().Length > 0)
				list.Add(statement.Trim());
		}

		/// <summary>One T-SQL statement as one or more SQLite statements.</summary>
		public static List<string> Translate(string statement)
		{
			List<string> result = new List<string>();
			bool ddl = Regex.IsMatch(statement, @"^\s*(CREATE|ALTER)\s+TABLE\b", RegexOptions.IgnoreCase);
			string sql = Rewrite(statement, ddl);
			Match alter = AlterAdd.Match(sql);
			if (alter.Success)
			{
				foreach (string column in SplitTopLevel(alter.Groups[2].Value, ","))
					result.Add(string.Format("ALTER TABLE {0} ADD COLUMN {1}", alter.Groups[1].Value, column.Trim()));
				return result;
			}
			result.Add(sql);
			return result;
		}

		static string Rewrite(string statement, bool ddl)
		{
			List<string> tokens = Tokenize(statement);
			for (int i = 0; i < tokens.Count; i++)
			{
				string t = tokens[i];
				if (t.StartsWith("'"))
					tokens[i] = Previous(tokens, i).Equals("LIKE", StringComparison.OrdinalIgnoreCase) ? LikePattern(t) : Literal(t);
				else if (t.Equals("SCOPE_IDENTITY", StringComparison.OrdinalIgnoreCase))
					tokens[i] = "last_insert_rowid";
				else if (t.Equals("INFORMATION_SCHEMA.TABLES", StringComparison.OrdinalIgnoreCase))
					tokens[i] = "(SELECT 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, 'BASE TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')";
				else if (t.Equals("LIMIT", StringComparison.OrdinalIgnoreCase))
					tokens[i] = "[" + t + "]";   // a column name in T-SQL, a keyword in SQLite
				else if (t.Equals("TOP", StringComparison.OrdinalIgnoreCase) && IsAfterSelect(tokens, i))
					MoveTopToLimit(tokens, i);
			}
			string sql = string.Concat(tokens.ToArray());
			if (ddl)
			{
				sql = Identity.Replace(sql, "INTEGER PRIMARY KEY AUTOINCREMENT");
				sql = Varchar.Replace(sql, "$1 COLLATE NOCASE");
				// A type name of its own keeps Mono.Data.Sqlite from reading the day numbers as
				// its own date text.
				sql = DateTimeType.Replace(sql, "tsql_datetime");
			}
			return sql;
		}

		/// <summary>A date literal in one of the forms the project writes becomes its day number.</summary>
		static string Literal(string token)
		{
			string text = token.Substring(1, token.Length - 2);
			DateTime date;
			if (DateLiteral.IsMatch(text) && DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				return ToDays(date).ToString("R", CultureInfo.InvariantCulture);
			return token;
		}

		/// <summary>
		/// T-SQL's one-character classes [_], [%] and [[] as SQLite escapes: '\' escapes the
		/// wildcards, itself included, under ESCAPE '\'.
		/// </summary>
		static string LikePattern(string token)
		{
			string pattern = LikeClass.Replace(token.Replace("\\", "\\\\"), m => m.Groups[1].Value == "[" ? "[" : "\\" + m.Groups[1].Value);
			return pattern + " ESCAPE '\\'";
		}

		/// <summary>The token before i that is not white space; "" at the start.</summary>
		static string Previous(List<string> tokens, int i)
		{
			for (int j = i - 1; j >= 0; j--)
			{
				if (tokens[j].Trim().Length > 0)
					return tokens[j];
			}
			return "";
		}

		static bool IsAfterSelect(List<string> tokens, int i)
		{
			string previous = Previous(tokens, i);
			return previous.Equals("SELECT", StringComparison.OrdinalIgnoreCase) || previous.Equals("DISTINCT", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Removes "TOP n" (or "TOP (n)") and puts "LIMIT n" at the end of that SELECT: before the
		/// parenthesis that closes it, or at the end of the statement.
		/// </summary>
		static void MoveTopToLimit(List<string> tokens, int top)
		{
			int j = top + 1;
			while (j < tokens.Count && tokens[j].Trim().Length == 0) j++;
			bool paren = j < tokens.Count && tokens[j] == "(";
			if (paren) j++;
			while (j < tokens.Count && tokens[j].Trim().Length == 0) j++;
			string count = tokens[j];
			int last = j;
			if (paren)
			{
				while (tokens[last] != ")") last++;
			}
			for (int k = top; k <= last; k++)
				tokens[k] = "";

			int depth = 0;
			int end = last + 1;
			for (; end < tokens.Count; end++)
			{
				if (tokens[end] == "(") depth++;
				else if (tokens[end] == ")" && --depth < 0) break;
			}
			tokens.Insert(end, " LIMIT " + count + " ");
		}

		static List<string> SplitTopLevel(string text, string separator)
		{
			List<string> parts = new List<string>();
			StringBuilder current = new StringBuilder();
			int depth = 0;
			foreach (string t in Tokenize(text))
			{
				if (t == "(") depth++;
				if (t == ")") depth--;
				if (t == separator && depth == 0)
				{
					parts.Add(current.ToString());
					current.Length = 0;
				}
				else
					current.Append(t);
			}
			if (current.ToString().Trim().Length > 0)
				parts.Add(current.ToString());
			return parts;
		}

		/// <summary>
		/// Tokens: 'literals' (with '' inside), [names], words (letters, digits, _, @, #, $ and
		/// dots), runs of white space, and single other characters.
		/// </summary>
		public static List<string> Tokenize(string sql)
		{
			List<string> tokens = new List<string>();
			int i = 0;
			while (i < sql.Length)
			{
				char c = sql[i];
				int start = i;
				if (c == '\'')
				{
					i++;
					while (i < sql.Length)
					{
						if (sql[i] == '\'')
						{
							if (i + 1 < sql.Length && sql[i + 1] == '\'') { i += 2; continue; }
							break;
						}
						i++;
					}
					i = Math.Min(i + 1, sql.Length);
				}
				else if (c == '[')
				{
					while (i < sql.Length && sql[i] != ']') i++;
					i = Math.Min(i + 1, sql.Length);
				}
				else if (char.IsWhiteSpace(c))
				{
					while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
				}
				else if (IsWordChar(c))
				{
					while (i < sql.Length && IsWordChar(sql[i])) i++;
				}
				else
					i++;
				tokens.Add(sql.Substring(start, i - start));
			}
			return tokens;
		}

		static bool IsWordChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$' || c == '.';
		}
	}
}
