/*
 * Queries the distinct values of one property across items of a given type, in a chosen sort
 * direction, and offers MIN, MAX and SUM of that property under the same condition. Execute clears
 * cached results, fetches the value list through the database adapter and caps the reported count
 * at Limit; the indexer then reads from that list. The value query and the aggregates both use the
 * free Condition when set, and the defined condition with its parameters otherwise. HasChanged
 * raises the change event when a changed item has the queried type.
 */
using System;
using System.Collections;

namespace BraviVia.MediaServer
{
  [Serializable]
    public class MediaItemPropertyQuery : MediaDatabaseQuery, IPMediaPropertyQuery
  {
    //-----------------------------------------------------------------
    public MediaItemPropertyQuery()
    {
    }

    //-----------------------------------------------------------------
    public MediaItemPropertyQuery(IPMediaContext context, ItemTypes queryItemType,
      string propertyName) : base(context, queryItemType)
    {
      PropertyName = propertyName;
    }

    //-----------------------------------------------------------------
    public object this[int index]
    {
      get
      {
        object item = null;

        // Indexes at or past the end of the fetched list yield null instead of an exception.
        if (index >= m_LastPage.Count)
        {
          return null;
        }

        item = m_LastPage[index];

        return item;
      }

      set
      {
        throw new MediaServerException(MediaServerResult.IsReadOnly);
      }
    }

    /// <summary>
    /// Hides the base Clear with new, so only calls through this type also drop the cached
    /// aggregates; Execute calls this version.
    /// </summary>
    public new void Clear()
    {
      base.Clear();

      m_Min = null;
      m_Max = null;
      m_Sum = null;
    }

    //-----------------------------------------------------------------
    public string PropertyName
    {
      get
      {
        return m_PropertyName;
      }

      set
      {
        m_PropertyName = value;
      }
    }

    //-----------------------------------------------------------------
    public string Sorting
    {
      get
      {
        if (SortAscending == false)
        {
          return QuerySorting.Descending;
        }

        return QuerySorting.Ascending;
      }

      // Accepts only the two QuerySorting constants; any other string throws
      // NotSupportedException.
      set
      {
        if (value == QuerySorting.Ascending) 
        {
          SortAscending = true;
        }
        else if (value == QuerySorting.Descending)
        {
          SortAscending = false;
        }
        else
        {
          throw new NotSupportedException();
        }
      }
    }

    //-----------------------------------------------------------------
    public bool SortAscending
    {
      get
      {
        return m_SortAscending;
      }

      set
      {
        m_SortAscending = value;
      }
    }

    public override void Execute()
    {
      Clear();

      if (DbAdapter == null)
      {
        throw new MediaServerException(MediaServerResult.NotConnected);
      }

      // Any failure inside the try becomes a Failed result, while a missing adapter is reported as
      // NotConnected before it.
      try
      {
        int Count = 0;

        m_LastPage = new ArrayList();

        DbAdapter.DoPropertyQuery(QueryItemType, QueryString, 0, 0, ref m_LastPage);

        Count = m_LastPage.Count;

        // A Limit of 0 means no cap: with 15 rows and Limit 10 the count becomes 10, with Limit 0
        // it stays 15; the fetched list itself keeps all rows.
        if (Limit != 0 && Count > Limit)
        {
          Count = Limit;
        }

        m_Count = Count;
      }
      catch (Exception)
      {
        throw new MediaServerException(MediaServerResult.Failed);
      }
    }

    public object Min()
    {
      // Each aggregate is fetched once and cached until Clear; a null result leaves the cache
      // empty, so the next call queries again.
      if (m_Min == null)
      {
        String sQueryString = SpecialQueryString("MIN");

        DbAdapter.DoScalarQuery(sQueryString, out m_Min);
      }

      return m_Min;
    }

    public object Max()
    {
      if (m_Max == null)
      {
        String sQueryString = SpecialQueryString("MAX");

        DbAdapter.DoScalarQuery(sQueryString, out m_Max);
      }

      return m_Max;
    }

    public object Sum()
    {
      if (m_Sum == null)
      {
        String sQueryString = SpecialQueryString("SUM");

        DbAdapter.DoScalarQuery(sQueryString, out m_Sum);
      }

      return m_Sum;
    }

    public override void HasChanged(IList Items)
    {
      if (Items == null)
      {
        return;
      }

      if (m_ChangedEvent == null)
      {
        return;
      }

      bool hasChanged = false;

      // One matching item is enough; the event fires once, with a null argument, however many
      // items match.
      foreach (IPMediaDatabaseSinkItem item in Items)
      {
        if (item.ItemType == QueryItemType)
        {
          hasChanged = true;
          break;
        }
      }

      if (hasChanged == true)
      {
        m_ChangedEvent(null);
      }
    }

    protected override string QueryString
    {
      get
      {
        // For property Genre the fields read DISTINCT Genre and the sorting is Genre followed by
        // the QuerySorting constant for the current direction.
        string fields = String.Format("DISTINCT {0} ", PropertyName);
        string sorting = String.Format("{0} {1}", PropertyName, Sorting);

        if (Condition != null)
        {
          m_QueryString = DbAdapter.GetQueryString(QueryItemType, fields,
            Condition, ExtendedCondition, sorting, Limit);
        }
        else
        {
          m_QueryString = DbAdapter.GetQueryString(QueryItemType, fields,
            DefinedCondition, DefinedConditionParams, ExtendedCondition, sorting, Limit);
        }

        return m_QueryString;
      }
    }

    private string SpecialQueryString(string Special)
    {
      // Wraps the property in the aggregate function, for example MAX(Year), and passes no sorting
      // since one value comes back.
      String fields = String.Format("{0}({1}) ", Special, PropertyName);
      if (Condition != null)
      {
        return DbAdapter.GetQueryString(QueryItemType, fields, 
          Condition, ExtendedCondition, null, Limit);
      }

      return DbAdapter.GetQueryString(QueryItemType, fields,
        DefinedCondition, DefinedConditionParams, ExtendedCondition, null, Limit);

    }

    private string m_PropertyName;
    private bool m_SortAscending = true;
    private object m_Min = null;
    private object m_Max = null;
    private object m_Sum = null;
  }
}
