/*
 * Builds the SQL text of one INSERT or UPDATE statement from field and value pairs added in order.
 * The constructor picks the kind: a table name alone gives INSERT, and a table name with a clause
 * gives UPDATE. ToString writes each value straight into the text, formatted by its runtime type.
 * Strings, chars, Guids, dates and bools are quoted, while doubles and every other type are
 * written bare with the invariant culture.
 */
using System;
using System.Collections; 
using System.Text; 
  
namespace BraviVia.MediaServer {

/// Wrapper For the Query Fields
struct QueryItem
{
    /// <summary>
    /// Uses the invariant culture, so a value such as 1.5f is written "1.5" in any locale; a null
    /// value gives an empty string.
    /// </summary>
    public string GetSafeValue()
    {
        if (this.value != null)
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        else
            return "";    
    }

    /// <summary>
    /// Doubles each single quote so that the text stays inside its SQL quotes: O'Hara becomes
    /// O''Hara.
    /// </summary>
    public string GetSafeString()
    {
        if (this.value != null)
            return value.ToString().Replace("\'", "\'\'");
        else 
            return "";
    }

    public object value; 
    public string name; 
} 

public class DALQueryBuilder
{
    private string tableName;
    /// <summary>
    /// Holds boxed QueryItem copies in the order Add was called, and ToString emits them in that
    /// same order.
    /// </summary>
    private ArrayList fields = new ArrayList(); 
    private QueryType queryType = QueryType.Insert; 
    /// <summary>
    /// This is set only by the UPDATE constructor and is appended after WHERE unchanged.
    /// </summary>
    private string clause; 

    public DALQueryBuilder(string tableName)
    {
        this.tableName = tableName;
    } 

    public DALQueryBuilder(string tableName, string clause)
    {
        this.queryType = QueryType.Update;
        this.tableName = tableName;
        this.clause = clause;
    } 

    /// <summary>
    /// The query type is fixed by the constructor and nothing changes it afterwards.
    /// </summary>
    public bool IsInserting 
    { 
        get { return queryType == QueryType.Insert; } 
    } 

    /// <summary>
    /// Names are not checked for duplicates, so each call adds one more column to the statement.
    /// </summary>
    public void Add(string field, object value)
    {
        QueryItem item;

        item.value = value;
        item.name  = field; 

        this.fields.Add(item);
    } 

    public override string ToString()
    {
        // With the invariant culture, "G" gives the pattern MM/dd/yyyy HH:mm:ss.
        string DDATE_FORMAT = "G"; 
        StringBuilder q = new StringBuilder(); 
        Type type; 
        StringBuilder fieldNames; 
        StringBuilder fieldValues; 

        if (IsInserting)
        {
            q.Append("INSERT INTO ");
            q.Append(this.tableName);
            q.Append(" ("); 

            fieldNames  = new StringBuilder();
            fieldValues = new StringBuilder(); 

            foreach (QueryItem item in this.fields)
            {
                // A null value is written as an empty string, through the null-safe helpers.
                type = item.value != null ? item.value.GetType() : typeof(string);

                // append the field name 
                fieldNames.Append("["); 
				fieldNames.Append(item.name);
                fieldNames.Append("], "); 


                // These are exact type matches. Enums, ints, floats, decimals and other types that
                // match no branch fall through to the last branch and are written bare.
                if (type == typeof(string) || type == typeof(char))
                {
                    fieldValues.Append("\'"); 
                    fieldValues.Append(item.GetSafeString()); 
                    fieldValues.Append("\', "); 
                } 
                else if (type == typeof(Guid))
                {
                    fieldValues.Append("\'");
                    fieldValues.Append(item.GetSafeValue());
                    fieldValues.Append("\', "); 
                } 
                else if (type == typeof(DateTime))
                {
                    fieldValues.Append("\'"); 
                    fieldValues.Append(((DateTime)item.value).ToString(DDATE_FORMAT, System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    fieldValues.Append("\', ");
                } 
                else if (type == typeof(bool))
                {
                    // A bool is written as a quoted '1' or '0'.
                    fieldValues.Append("\'"); 

                    if( (bool) item.value ) 
                        fieldValues.Append("1\', "); 
                    else 
                        fieldValues.Append("0\', ");
                }
                else if (type == typeof(double))
                {
                    fieldValues.Append(((double)item.value).ToString(System.Globalization.NumberFormatInfo.InvariantInfo)); 
                    fieldValues.Append(", "); 
                }
                else
                {
                    fieldValues.Append(item.GetSafeValue());
                    fieldValues.Append(", ");
                } 
            } 

            // Cuts the trailing ", " from both lists. For example, Add("Name","O'Hara") followed
            // by Add("Count",3) gives INSERT INTO T ([Name], [Count]) VALUES ('O''Hara', 3). With
            // no fields added, both builders are empty, and Remove(-2, 2) throws
            // ArgumentOutOfRangeException.
            fieldNames.Remove(fieldNames.Length -2, 2); 
            fieldValues.Remove(fieldValues.Length-2, 2);
            q.Append(fieldNames.ToString()); 
            q.Append(") VALUES ("); 
            q.Append(fieldValues.ToString());
            q.Append(")"); 
        }
        else
        {
            q.Append("UPDATE ");
            q.Append(this.tableName);
            q.Append(" SET ");

            foreach (QueryItem item in this.fields)
            {
                type = item.value != null ? item.value.GetType() : typeof(string);

                q.Append("[");
                q.Append(item.name);
                q.Append("] = "); 

                if (type == typeof(string) || type == typeof(char))
                {
                    q.Append("\'");
                    q.Append(item.GetSafeString());
                    q.Append("\', ");
                }
                else if (type == typeof(Guid))
                {
                    q.Append("\'");
                    q.Append(item.GetSafeValue());
                    q.Append("\', "); 
                } 
                else if (type == typeof(DateTime))
                {
                    q.Append("\'"); 
                    q.Append(((DateTime)item.value).ToString(DDATE_FORMAT, System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    q.Append("\', "); 
                } 
                else if (type == typeof(bool))
                {
                    q.Append("\'");

                    if( (bool) item.value ) 
                        q.Append("1\', "); 
                    else
                        q.Append("0\', "); 
                }
                else if (type == typeof(double))
                {
                    q.Append(((double)item.value).ToString(System.Globalization.NumberFormatInfo.InvariantInfo)); 
                    q.Append(", "); 
                }
                else
                {
                    q.Append(item.GetSafeValue());
                    q.Append(", ");
                } 
            } 

            // Cuts the last ", ". For example, with clause "ID = 5" the result is UPDATE T SET
            // [Name] = 'x', [Count] = 3 WHERE ID = 5.
            q.Remove(q.Length-2, 2); 

            q.Append(" WHERE "); 
            q.Append(this.clause);
        } 

        return q.ToString(); 
    }
}

} // namespace BraviVia.MediaServer
