using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Text;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// An error of the data access layer, with the failing query in its message.
	/// </summary>
	[Serializable]
	public class DALException : Exception
	{
		public DALException(string message, Exception inner) : base(message, inner)
		{
		}

		protected DALException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// The data access layer over ADO.NET: objects map to tables by the DataTable, KeyField and
	/// DataField attributes, as DALCreator builds them. A MarshalByRefObject, so the media server
	/// can hand its adapter to a client by reference.
	/// </summary>
	public abstract class DALEngine : MarshalByRefObject
	{
		private string m_ConnectionString;
		private TimeSpan m_Timeout = TimeSpan.FromSeconds(30);

		protected DALEngine(string connectionString)
		{
			m_ConnectionString = connectionString;
		}

		public string ConnectionString
		{
			get { return m_ConnectionString; }
			set { m_ConnectionString = value; }
		}

		public TimeSpan Timeout
		{
			get { return m_Timeout; }
			set { m_Timeout = value; }
		}

		/// <summary>
		/// The open connection; opened on first use.
		/// </summary>
		public abstract IDbConnection Connection { get; }

		/// <summary>
		/// Reads the object of the given type whose key is id; null when there is none.
		/// </summary>
		public object RetrieveObject(int id, Type type)
		{
			PropertyInfo key = KeyProperty(type);
			string sql = string.Format("SELECT * FROM {0} WHERE {1} = @key;", TableName(type), Quote(Column(key)));
			IDataReader reader = ExecQuery_DataReader(sql, new DALParameter("@key", DbType.Int32, id));
			try
			{
				if (!reader.Read())
					return null;
				object obj = Activator.CreateInstance(type, true);
				UpdateFromReader(reader, obj);
				return obj;
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Inserts the object when its key is 0 and puts the new key into it; else updates its row.
		/// </summary>
		public void UpdateObject(object obj)
		{
			Type type = obj.GetType();
			PropertyInfo key = KeyProperty(type);
			ArrayList fields = DataProperties(type);
			DALParameter[] parameters = new DALParameter[fields.Count + 1];
			StringBuilder columns = new StringBuilder();
			StringBuilder values = new StringBuilder();
			StringBuilder sets = new StringBuilder();
			for (int i = 0; i < fields.Count; i++)
			{
				PropertyInfo prop = (PropertyInfo)fields[i];
				string name = "@p" + i.ToString(CultureInfo.InvariantCulture);
				parameters[i] = ToParameter(name, prop.PropertyType, GetValue(prop, obj));
				string separator = i == 0 ? "" : ", ";
				columns.Append(separator).Append(Quote(Column(prop)));
				values.Append(separator).Append(name);
				sets.Append(separator).Append(Quote(Column(prop))).Append(" = ").Append(name);
			}
			int id = Convert.ToInt32(GetValue(key, obj));
			parameters[fields.Count] = new DALParameter("@key", DbType.Int32, id);

			if (id == 0)
			{
				string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT CAST(SCOPE_IDENTITY() AS int);", TableName(type), columns, values);
				SetValue(key, obj, Convert.ToInt32(ExecQuery_Scalar(sql, parameters)));
			}
			else
			{
				string sql = string.Format("UPDATE {0} SET {1} WHERE {2} = @key;", TableName(type), sets, Quote(Column(key)));
				ExecQuery_NonQuery(sql, parameters);
			}
		}

		public int ExecQuery_NonQuery(string sql, params DALParameter[] parameters)
		{
			try
			{
				return CreateCommand(sql, parameters).ExecuteNonQuery();
			}
			catch (Exception e)
			{
				throw new DALException("Error in DALEngine::ExecQuery_NonQuery, in query '" + sql + "'", e);
			}
		}

		public IDataReader ExecQuery_DataReader(string sql, params DALParameter[] parameters)
		{
			try
			{
				return CreateCommand(sql, parameters).ExecuteReader();
			}
			catch (Exception e)
			{
				throw new DALException("Error in DALEngine::ExecQuery_DataReader, in query '" + sql + "'", e);
			}
		}

		/// <summary>
		/// The first column of the first row; null when there is no row.
		/// </summary>
		public object ExecQuery_Scalar(string sql, params DALParameter[] parameters)
		{
			try
			{
				return CreateCommand(sql, parameters).ExecuteScalar();
			}
			catch (Exception e)
			{
				throw new DALException("Error in DALEngine::ExecQuery_Scalar, in query '" + sql + "'", e);
			}
		}

		/// <summary>
		/// Sets each mapped property of obj from the reader's column of the same name.
		/// </summary>
		public static void UpdateFromReader(IDataReader reader, object obj)
		{
			Hashtable ordinals = new Hashtable(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < reader.FieldCount; i++)
				ordinals[reader.GetName(i)] = i;

			foreach (PropertyInfo prop in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				BaseFieldAttribute[] attrs = (BaseFieldAttribute[])prop.GetCustomAttributes(typeof(BaseFieldAttribute), true);
				if (attrs.Length == 0 || !prop.CanWrite || ordinals[attrs[0].ColumnName] == null)
					continue;
				object value = reader.GetValue((int)ordinals[attrs[0].ColumnName]);
				if (value is DBNull)
					continue;
				SetValue(prop, obj, FromDb(value, prop.PropertyType));
			}
		}

		/// <summary>
		/// A media item of another process (a client's item in the server's transaction) is read
		/// through its own GetProperty, as reflection on its remoting proxy misreads value types.
		/// </summary>
		private static object GetValue(PropertyInfo prop, object obj)
		{
			if (RemotingServices.IsTransparentProxy(obj) && obj is IPMediaItem)
				return ((IPMediaItem)obj).GetProperty(prop.Name);
			return prop.GetValue(obj, null);
		}

		private static void SetValue(PropertyInfo prop, object obj, object value)
		{
			if (RemotingServices.IsTransparentProxy(obj) && obj is IPMediaItem)
				((IPMediaItem)obj).SetProperty(prop.Name, value);
			else
				prop.SetValue(obj, value, null);
		}

		private static object FromDb(object value, Type type)
		{
			if (type.IsEnum)
				return Enum.ToObject(type, value);
			if (type.IsInstanceOfType(value))
				return value;
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		private IDbCommand CreateCommand(string sql, DALParameter[] parameters)
		{
			IDbCommand cmd = Connection.CreateCommand();
			cmd.CommandText = sql;
			cmd.CommandTimeout = (int)Math.Ceiling(m_Timeout.TotalSeconds);
			foreach (DALParameter p in parameters)
			{
				IDbDataParameter param = cmd.CreateParameter();
				param.ParameterName = p.Name;
				param.DbType = p.Type;
				param.Direction = p.Direction;
				param.Value = p.Value == null ? DBNull.Value : p.Value;
				cmd.Parameters.Add(param);
			}
			return cmd;
		}

		/// <summary>
		/// The parameter for a property value, in the column type that DALCreator gives it.
		/// </summary>
		private static DALParameter ToParameter(string name, Type type, object value)
		{
			if (type.IsEnum)
			{
				type = Enum.GetUnderlyingType(type);
				value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			if (type == typeof(string))
				return new DALParameter(name, DbType.String, value);
			if (type == typeof(Guid))
				return new DALParameter(name, DbType.Guid, value);
			if (type == typeof(DateTime))
				return new DALParameter(name, DbType.DateTime2, value);
			if (type == typeof(double) || type == typeof(float))
				return new DALParameter(name, DbType.Double, Convert.ToDouble(value, CultureInfo.InvariantCulture));
			if (type == typeof(decimal))
				return new DALParameter(name, DbType.Currency, value);
			if (type == typeof(long) || type == typeof(ulong))
				return new DALParameter(name, DbType.Int64, unchecked(Convert.ToInt64(value is ulong ? (long)(ulong)value : value, CultureInfo.InvariantCulture)));
			if (type == typeof(bool))
				return new DALParameter(name, DbType.Int32, (bool)value ? 1 : 0);
			return new DALParameter(name, DbType.Int32, unchecked((int)Convert.ToInt64(value, CultureInfo.InvariantCulture)));
		}

		private static string TableName(Type type)
		{
			DataTableAttribute[] atts = (DataTableAttribute[])type.GetCustomAttributes(typeof(DataTableAttribute), true);
			return Quote(atts[0].TableName);
		}

		private static string Column(PropertyInfo prop)
		{
			return ((BaseFieldAttribute[])prop.GetCustomAttributes(typeof(BaseFieldAttribute), true))[0].ColumnName;
		}

		private static string Quote(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}

		private static PropertyInfo KeyProperty(Type type)
		{
			foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (prop.GetCustomAttributes(typeof(KeyFieldAttribute), true).Length > 0)
					return prop;
			}
			throw new DALException("No key field in " + type.FullName, null);
		}

		/// <summary>
		/// The non-key properties that have a column: as DALCreator, a string property needs a
		/// DataField attribute.
		/// </summary>
		private static ArrayList DataProperties(Type type)
		{
			ArrayList list = new ArrayList();
			foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				BaseFieldAttribute[] attrs = (BaseFieldAttribute[])prop.GetCustomAttributes(typeof(BaseFieldAttribute), true);
				if (attrs.Length == 0 || attrs[0] is KeyFieldAttribute)
					continue;
				if (prop.PropertyType == typeof(string) && !(attrs[0] is DataFieldAttribute))
					continue;
				list.Add(prop);
			}
			return list;
		}
	}

	/// <summary>
	/// The data access layer on SQL Server through SqlClient.
	/// </summary>
	public class DALSqlEngine : DALEngine
	{
		private SqlConnection m_Connection;

		public DALSqlEngine(string connectionString) : base(connectionString)
		{
		}

		/// <summary>
		/// Opened on first use, and again after it was closed or broke; when opening fails the
		/// SqlException reaches the caller.
		/// </summary>
		public override IDbConnection Connection
		{
			get
			{
				if (m_Connection == null || m_Connection.State != ConnectionState.Open)
				{
					SqlConnection conn = new SqlConnection(ConnectionString);
					conn.Open();
					m_Connection = conn;
				}
				return m_Connection;
			}
		}

		public void Disconnect()
		{
			if (m_Connection != null)
				m_Connection.Close();
			m_Connection = null;
		}
	}
}
