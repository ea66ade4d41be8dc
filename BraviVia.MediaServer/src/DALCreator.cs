using BraviVia.QUASL;
using System;
using System.Collections;            // For ArrayList
using System.Data;                    // For IDbConnection & IDataReader
using System.Data.SqlClient;        // For SqlDataAdapter & SqlConnection
using System.Reflection;            // For PropertyInfo & Assembly
using System.Text;                    // For StringBuilder

namespace BraviVia.MediaServer
{
    #region Custom Attributes
    /// <summary>
    /// BaseFieldAttribute
    /// Base class for field attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BaseFieldAttribute : System.Attribute
    {
        //  Local Variables
        private string columnName;      // Column field name

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="columnName">Database table's column name</param>
        public BaseFieldAttribute(string columnName)
        {
            this.columnName = columnName;
        }

        /// <summary>
        /// Get/Set functions for the column name
        /// </summary>
        public string ColumnName
        {
            get { return this.columnName; }
            set { this.columnName = value; }
        }

    }

    /// <summary>
    /// DataFieldAttribute
    /// Class containing information about non-key fields
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DataFieldAttribute : BaseFieldAttribute
    {
        //  Local Variables
        private DbType dbType = DbType.String;  // Database type
        /// <summary>
        /// 0 means the schema builder uses varchar(256) for string columns.
        /// </summary>
        private int size = 0;                   // Field's size (only for strings)

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="columnName">Database table's column name</param>
        public DataFieldAttribute(string columnName) : base(columnName) {}

        /// <summary>
        /// Get/Set functions for the database field type
        /// </summary>
        public DbType Type
        {
            get { return this.dbType; }
            set { this.dbType = value; }
        }

        /// <summary>
        /// Get/Set functions for the database field size
        /// </summary>
        public int Size
        {
            get { return this.size; }
            set { this.size = value; }
        }
    }

    /// <summary>
    /// KeyFieldAttribute
    /// Key field attribute class
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyFieldAttribute : BaseFieldAttribute
    {
        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="columnName">Database table's column name</param>
        public KeyFieldAttribute(string columnName) : base(columnName) {}
    }

    /// <summary>
    /// ForeignKeyFieldAttribute
    /// Foreign key field attribute class
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyFieldAttribute : BaseFieldAttribute
    {
        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="columnName">Database table's column name</param>
        public ForeignKeyFieldAttribute(string columnName) : base(columnName) {}
    }

    /// <summary>
    /// DataTableAttribute
    /// Attribute class for data field classes
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public class DataTableAttribute : System.Attribute
    {
        //  Local Variables
        private string tableName;                               // Database table name
        private string updateStoredProcedure = "";              // Stored procedure used to update the database

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="tableName">Database table name</param>
        public DataTableAttribute(string tableName)
        {
            this.tableName = tableName;
        }

        /// <summary>
        /// Get/Set functions for the table name
        /// </summary>
        public string TableName
        {
            get { return this.tableName; }
            set { this.tableName = value; }
        }

        /// <summary>
        /// Get/Set functions for the update stored procedure
        /// </summary>
        public string UpdateStoredProcedure
        {
            get { return this.updateStoredProcedure; }
            set { this.updateStoredProcedure = value; }
        }

    }
    #endregion

    /// <summary>
    /// DALCreator
    /// Database schema factory
    /// </summary>
    public class DALCreator
    {
        #region Public Functions
        /// <summary>
        /// Adds classes and their tables definitions.
        /// </summary>
        /// <param name="assembly">The assembly to be added</param>
        public static void UpdateSchemeFromAssembly(IDbConnection connection, Version version, Assembly assembly)
        {
            // If the connection is closed, open it
            bool closeAfter = (connection.State == ConnectionState.Closed);
            // Only a connection opened here is closed again; one the caller passed in already open
            // is left open, on success and on failure.
            try
            {
                // Opening inside the try reports a failed open as DBVersionUpdateFailed too.
                if(closeAfter)
                    connection.Open();

                // Collect classes from the assembly which have the DataTableAttribute set
                ArrayList classes = CollectClasses(assembly);

                // get all existing tables 
                ArrayList tables = CollectTables(connection);

                // Request all the classes to update the db schema
                foreach(Type t in classes)
                    UpdateClassTables(t, ref tables, connection);
            }
            catch(Exception ex)
            {
                if(closeAfter)
                    connection.Close();
                PTrace.DERR(ex.ToString());

                // Every failure, including one partway through the class list, is logged and
                // rethrown as DBVersionUpdateFailed; tables already created or altered stay as
                // they are.
                throw new MediaServerException(MediaServerResult.DBVersionUpdateFailed, ex.ToString());
            }

            if(closeAfter)
                connection.Close();
        }
        #endregion
    
        #region Protected Functions
        /// <summary>
        /// SqlCmdCreateTable
        /// </summary>
        protected static string SqlCmdCreateTable(Type type, string TableName)
        {
            // Columns are emitted in the order reflection returns the public properties, with the
            // key placed first.
            PropertyInfo[] infos = type.GetProperties();

            StringBuilder SqlString = new StringBuilder();

            // Every column is appended with a trailing ", " that is trimmed before the closing
            // bracket, so the class needs at least one mapped column or the trim removes the
            // opening "( " instead.
            SqlString.AppendFormat("CREATE TABLE {0} ( ", TableName);

            // Do the key first, if we have one.  The key is used to link tables so
            // add it first
            foreach(PropertyInfo inf in infos)
            {
                KeyFieldAttribute[] keys = (KeyFieldAttribute[]) inf.GetCustomAttributes(typeof(KeyFieldAttribute), true);
                if(keys.Length > 0)
                {
                    PTrace.D2("Key = " + inf.Name + " type is " + inf.PropertyType);

                    // Every key column is created as INT IDENTITY(1,1) whatever the property type,
                    // and the break keeps only the first key property found.
                    SqlString.AppendFormat("{0} INT IDENTITY (1, 1) NOT NULL, ", keys[0].ColumnName);

                    break;
                }
            }

            // Now look for all the other datafields
            foreach(PropertyInfo inf in infos)
            {
                // Get any available custom attributes
                BaseFieldAttribute[] fields = (BaseFieldAttribute[]) inf.GetCustomAttributes(typeof(BaseFieldAttribute), true);

                // If the attribute array is greater than zero, this field does need to be represented within the database
                if(fields.Length > 0 && (fields[0] is KeyFieldAttribute == false))
                {
                    // Only the first field attribute of a property is examined. Key properties
                    // were handled above and are skipped; foreign keys are mapped by property type
                    // like data fields.
                    PTrace.D2("Property " + inf.Name + " [" + inf.PropertyType + "] maps to column [" + fields[0].ColumnName + "]");

                    if(inf.PropertyType == typeof(string))
                    {
                        DataFieldAttribute attrib = fields[0] as DataFieldAttribute;
                        // A string property whose first attribute is not a DataFieldAttribute,
                        // such as a foreign key, gets no column at all.
                        if(attrib != null)
                        {
                            int len = attrib.Size;
                            // A Size of 0, the attribute's default, becomes varchar(256). No
                            // default value is set because the table is new and empty.
                            if(len == 0)
                                len = 256;

                            SqlString.AppendFormat("{0} varchar({1}) NOT NULL, ", attrib.ColumnName, len);
                        }
                    }
                    else if(inf.PropertyType == typeof(Guid))
                    {
                        SqlString.AppendFormat("{0} UNIQUEIDENTIFIER NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000', ", fields[0].ColumnName);
                    }
                    else if(inf.PropertyType == typeof(long))
                    {
                        SqlString.AppendFormat("{0} BIGINT NOT NULL DEFAULT 0, ", fields[0].ColumnName);
                    }
                    else
                    {
                        // Anything not matched below, including bool, enums and foreign key ints,
                        // falls back to int. DateTime columns also get DEFAULT 0, which SQL Server
                        // reads as 1900-01-01.
                        string dbType = "int";
                        if(inf.PropertyType == typeof(System.DateTime))
                            dbType = "datetime";
                        else if(inf.PropertyType == typeof(decimal))
                            dbType = "money";
                        else if(inf.PropertyType == typeof(ulong))
                            dbType = "BIGINT";
                        else if(inf.PropertyType == typeof(long))
                            dbType = "BIGINT";
                        else if(inf.PropertyType == typeof(double))
                            dbType = "FLOAT";

                        SqlString.AppendFormat("{0} {1} NOT NULL DEFAULT 0, ", fields[0].ColumnName, dbType);
                    }
                }
            }

            // Remove the last comma
            SqlString.Remove(SqlString.Length - 2, 2);

            SqlString.AppendFormat(");");

            return SqlString.ToString();
        }

        /// <summary>
        /// SqlCmdAlterTable
        /// </summary>
        protected static string SqlCmdAlterTable(Type type, string TableName, ArrayList ExistingFields)
        {
            PropertyInfo[] infos = type.GetProperties();

            StringBuilder SqlString = new StringBuilder();

            // Mark our alter table as not needing to be modified, this will be set when we detect fields missing
            // from the table parameter
            bool bAlter = false;

            SqlString.AppendFormat("ALTER TABLE {0} ADD ", TableName);

            /*****************************************
             * Warnung.  An alter *SHOULD* never add
             * a key field to a table, it *MUST BE ADDED IN THE ORIGINAL CREATE STATMENT*
             ***************************************/

            // Now look for all the other datafields
            foreach(PropertyInfo inf in infos)
            {
                // Get any available custom attributes
                BaseFieldAttribute[] fields = (BaseFieldAttribute[]) inf.GetCustomAttributes(typeof(BaseFieldAttribute), true);

                // If the attribute array is greater than zero, this field does need to be represented within the database
                if(fields.Length > 0 && ExistingFields.Contains(fields[0].ColumnName) == false)
                {
                    // As in the create statement, a string that is neither key nor data field
                    // has no column, so it asks for no ALTER.
                    if(inf.PropertyType == typeof(string) && !(fields[0] is DataFieldAttribute) && !(fields[0] is KeyFieldAttribute))
                        continue;

                    // Existing column names are matched by exact, case-sensitive string
                    // comparison, so a column whose name differs only in case counts as missing.
                    bAlter = true;

                    // Special case for keys
                    if(fields[0] is KeyFieldAttribute)
                    {
                        PTrace.D2("ALTER Key = " + inf.Name + " type is " + inf.PropertyType);

                        SqlString.AppendFormat("{0} INT IDENTITY (1, 1) NOT NULL, ", fields[0].ColumnName);

                        // The break ends the scan, so this ALTER carries the key plus only the
                        // missing columns found before it; the rest are added on a later run, once
                        // the key exists.
                        break;
                    }

                    PTrace.D2("ALTER Property " + inf.Name + " [" + inf.PropertyType + "] maps to column [" + fields[0].ColumnName + "]");

                    if(inf.PropertyType == typeof(string))
                    {
                        DataFieldAttribute attrib = fields[0] as DataFieldAttribute;
                        if(attrib != null)
                        {
                            int len = attrib.Size;
                            if(len == 0)
                                len = 256;

                            // Unlike the create statement, added strings get DEFAULT '' because
                            // SQL Server refuses to add a NOT NULL column without a default to a
                            // table that already holds rows.
                            SqlString.AppendFormat("{0} varchar({1}) NOT NULL DEFAULT '', ", attrib.ColumnName, len);
                        }
                    }
                    else if(inf.PropertyType == typeof(Guid))
                    {
                        SqlString.AppendFormat("{0} UNIQUEIDENTIFIER NOT NULL DEFAULT '00000000-0000-0000-0000-000000000000', ", fields[0].ColumnName);
                    }
                    else if(inf.PropertyType == typeof(long))
                    {
                        SqlString.AppendFormat("{0} BIGINT NOT NULL DEFAULT 0, ", fields[0].ColumnName);
                    }
                    else
                    {
                        string dbType = "int";
                        if(inf.PropertyType == typeof(System.DateTime))
                            dbType = "datetime";
                        else if(inf.PropertyType == typeof(decimal))
                            dbType = "money";
                        else if(inf.PropertyType == typeof(ulong))
                            dbType = "BIGINT";
                        else if(inf.PropertyType == typeof(long))
                            dbType = "BIGINT";
                        else if(inf.PropertyType == typeof(double))
                            dbType = "FLOAT";

                        SqlString.AppendFormat("{0} {1} NOT NULL DEFAULT 0, ", fields[0].ColumnName, dbType);
                    }
                }
            }

            // With nothing missing an empty string is returned, which the caller reads as no ALTER
            // needed.
            if(bAlter == true)
            {
                // Remove the last comma
                SqlString.Remove(SqlString.Length - 2, 2);

                SqlString.AppendFormat(";");

                return SqlString.ToString();
            }
            else
                return "";
        }

        /// <summary>
        /// CollectClasses
        /// </summary>
        protected static ArrayList CollectClasses(Assembly assembly)
        {
            // Collect classes from the assembly which have the DataTableAttribute set
            ArrayList Classes = new ArrayList();

            // Get all the types within the assembly
            Type[] types = assembly.GetTypes();
            foreach(Type t in types)
            {
                // Structs are never collected, although DataTableAttribute may be placed on them.
                if(t.IsClass)
                {
                    // See which of these types have the DataTableAttribute
                    DataTableAttribute[] attributes = ( DataTableAttribute[] ) t.GetCustomAttributes(typeof(DataTableAttribute), true);
                    if(attributes.Length > 0)
                    {
                        Classes.Add(t);
                    }
                }
            }

            return Classes;
        }

        /// <summary>
        /// CollectTables
        /// </summary>
        protected static ArrayList CollectTables(IDbConnection connection)
        {
            ArrayList Tables = new ArrayList();

            // SqlDataAdapter needs a SqlConnection, so this cast fails for any other
            // IDbConnection. The list holds bare names from every schema, views included.
            SqlDataAdapter dataAdapter = new SqlDataAdapter("SELECT * FROM INFORMATION_SCHEMA.TABLES", ( SqlConnection ) connection);

            DataSet ds = new DataSet();
            dataAdapter.Fill(ds);

            // "Table" is the name Fill gives the first result set when no table mapping is set.
            foreach(DataRow row in ds.Tables["Table"].Rows)
            {
                Tables.Add(row["TABLE_NAME"].ToString());
            }

            return Tables;
        }

        /// <summary>
        /// UpdateClassTables
        /// </summary>
        protected static void UpdateClassTables(Type Class, ref ArrayList Tables, IDbConnection connection)
        {
            DataTableAttribute[] attributes = ( DataTableAttribute[] ) Class.GetCustomAttributes(typeof(DataTableAttribute), true);
            // CollectClasses only returns types carrying the attribute, so index 0 exists.
            DataTableAttribute attrib = attributes[0];

            // The lookup is case-sensitive against the names read from INFORMATION_SCHEMA.
            if(Tables.Contains(attrib.TableName) == false)
            {
                IDbCommand cmd = connection.CreateCommand();
                cmd.CommandText = SqlCmdCreateTable(Class, attrib.TableName);
                cmd.ExecuteNonQuery();

                // Recording the new table means a later class with the same table name is altered
                // rather than created a second time.
                Tables.Add(attrib.TableName);
            }
            else
            {
                DataTable table = new DataTable();
                // The table name is placed into the sp_columns call as it stands.
                SqlDataAdapter dataAdapter = new SqlDataAdapter(string.Format("sp_columns {0};", attrib.TableName), ( SqlConnection ) connection);
                dataAdapter.Fill(table);

                ArrayList Columns = new ArrayList();
                foreach(DataRow row in table.Rows)
                {
                    Columns.Add(row["COLUMN_NAME"].ToString());
                }

                // Check if we need to alter the table for any new fields
                string SqlString = SqlCmdAlterTable(Class, attrib.TableName, Columns);
                if(SqlString.Length > 0)
                {
                    IDbCommand cmd = connection.CreateCommand();
                    cmd.CommandText = SqlString;
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
    }
}
