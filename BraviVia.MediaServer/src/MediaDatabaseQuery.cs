/*
 * Presents the result of a media database query as a read-only, data-bindable list whose items are
 * built lazily, page by page. Execute builds the query text from the condition, sorting and limit
 * settings and runs it through the database adapter to get a table of rows and a row count, then
 * raises a Reset notice. The indexer turns rows into item objects one page at a time and keeps
 * every loaded page cached until the next Execute, Clear or page size change. HasChanged maps
 * database change records onto either a full refresh or a list of changed row positions.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

using BraviVia.QUASL;

namespace BraviVia.MediaServer
{
	[Serializable()]
	public class MediaDatabaseQuery : MediaItem, IPMediaQuery, IBindingList, ITypedList
	{
        ListChangedEventHandler ListChangedHandler;

		private ItemTypes		m_QueryItemType = ItemTypes.Unknown;

		/// <summary>
		/// Result table of the last Execute; the paging code passes it to the adapter by reference
		/// when building items, and IndexOf scans its ID column.
		/// </summary>
		protected DataTable		m_DataTable = null;
		protected string		m_QueryString = null;

		/// <summary>
		/// Maps page number to the IList of items built for that page; m_LastPage and
		/// m_LastPageIndex remember the page used most recently, so consecutive reads skip the
		/// hashtable lookup, and -1 means no page.
		/// </summary>
		protected Hashtable		m_PageCache = new Hashtable();
		protected int			m_LastPageIndex = -1;
		protected IList			m_LastPage = null;
		protected int			m_PageSize = 200;

		/// <summary>
		/// Number of visible items: the row count of the last Execute, clamped to m_Limit when a
		/// limit is set.
		/// </summary>
		protected int			m_Count = 0;

		protected int			m_Limit = 0;

		/// <summary>
		/// The text condition and the predefined condition exclude each other: setting Condition
		/// marks the predefined one Unknown, and SetDefinedCondition nulls this string, which moves
		/// QueryString onto the predefined path.
		/// </summary>
		private string			m_Condition = String.Empty;

		private DefinedQueryCondition	m_DefinedCondition = DefinedQueryCondition.All;
		private object[]			m_DefinedConditionParams = null;

		private string			m_ExtendedCondition = String.Empty;

        private string          m_Sorting = String.Empty;

        private string          m_SmartSorting = String.Empty;

        /// <summary>
        /// Passed to ItemFactory.GetItemProperties to choose the set of properties reported to
        /// bound views.
        /// </summary>
        private bool            m_bUIPropertiesOnly = true;

        private ListSortDirection m_SortDirection = ListSortDirection.Ascending;
        private PropertyDescriptor m_SortProperty = null;

        #region Construction
        public MediaDatabaseQuery()
			: base()
		{
			ItemType = ItemTypes.MediaQuery;
		}

		public MediaDatabaseQuery(IPMediaContext context, ItemTypes queryItemType)
			: base(context)
		{
			ItemType = ItemTypes.MediaQuery;
			QueryItemType = queryItemType;
		}

		~MediaDatabaseQuery()
		{
			if (m_DataTable != null)
			{
				m_DataTable.Dispose();
			}
		}
		
		#endregion
		
		#region IList Members

		[System.Runtime.CompilerServices.IndexerName("Item")]
		public object this[int index]
		{
			// The getter maps a position to a page and an offset in it, and loads the page from
			// the adapter on a cache miss. Example: with the default page size of 200, index 450
			// gives page 2 and offset 50, and a miss asks for 200 rows starting at row 400.
			get
			{
				// Negative positions yield null instead of an exception; positions at or past
				// Count throw ParameterError.
				if (index < 0)
					return null;

				if (index >= m_Count)
					throw new MediaServerException(MediaServerResult.ParameterError);

				IPMediaItem item = null;
				try
				{
					int page = index / m_PageSize;
					int pageIndex = index - (page * m_PageSize);

					if (page != m_LastPageIndex)
					{
						if (m_PageCache.ContainsKey(page))
						{
                            m_LastPage = (IList) m_PageCache[page];
						}
						else 
						{
							IList newPage = new ArrayList();
							DbAdapter.GetItems(QueryItemType, page * m_PageSize, m_PageSize, ref m_DataTable, ref newPage);

							m_PageCache.Add(page, newPage);

							m_LastPage = newPage;
						}
						m_LastPageIndex = page;
					}

					item = (IPMediaItem) m_LastPage[pageIndex];
					// Each read stamps the item with this query's current context and adapter, so
					// cached items pick up a changed connection.
					item.MediaContext = MediaContext;
					((IPDbAdapterClient)item).DbAdapter = DbAdapter;
					return item;
				}
				catch(Exception e)
				{
					// Load failures are traced together with the query text instead of thrown, and
					// the getter then returns whatever item it had reached, normally null.
					PTrace.DERR(e.ToString());
					PTrace.DERR(QueryString);
				}

				return item;
			}
			set
			{
				//it is only possible to update items, not to add them
				IPMediaItem item = (IPMediaItem) this[index];

                // Only positions that already hold an item can be replaced. The new item is
                // written to the database first; because the read above has just cached its page,
                // the cached entry is swapped too, so later reads return the new item.
                if (item != null)
				{
					IPMediaItem newItem = (IPMediaItem) value;
					newItem.UpdateDB(false);

					int page = index / m_PageSize;
					int pageIndex = index - (page * m_PageSize);

					//now we have to change the item in the cached page, if it is already cached
					if (m_PageCache.ContainsKey(page))
					{
                        IList list = (IList)m_PageCache[page];

						list[pageIndex] = newItem;
					}
				}
			}
		}

		public int Count
		{
			get { return m_Count; }
		}

		bool IList.IsReadOnly
		{
			get { return true; }
		}

		bool IList.IsFixedSize 
		{
			get { return true; }
		}

		/// <summary>
		/// Returns the list to an empty, unexecuted state: count zero, no stored query text, result
		/// table disposed and page cache emptied.
		/// </summary>
		public void Clear()
		{
			m_Count = 0;

			m_QueryString = null;
			if (m_DataTable != null)
			{
				m_DataTable.Dispose();
				m_DataTable = null;
			}

			ClearCache();
		}

        public IEnumerator GetEnumerator()
		{
			// Enumeration goes through the indexer one position at a time, so pages load only when
			// the loop reaches them.
			return new IListEnumerator(this);
		}

		public bool Contains(object value)
		{
			if (value == null)
				return false;

			// Non-null values must be IPMediaItem, otherwise the cast throws; the lookup goes by
			// ID and item type.
			return Contains(((IPMediaItem) value).ID, ((IPMediaItem) value).ItemType);
		}
		
		public int IndexOf(object value)
		{
			if (value == null)
				return -1;

			int[] indexes = IndexOf(((IPMediaItem) value).ID, ((IPMediaItem) value).ItemType);
			if (indexes.Length == 0)
				return -1;
			// Only the first matching position is returned, or -1 when the item is not in the
			// current result.
			return indexes[0];
		}
		#endregion

		#region ICollection Members

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return null; }
		}

		public void CopyTo(Array array, int index)
		{
			for (int i=0; i<Count; i++)
			{
				array.SetValue(this[i], index++);
			}
		}
		#endregion

		#region Unsupported IList Members
		public int Add(object value)
		{
			throw new NotSupportedException();
		}

		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region IBindingList Members

		[System.ComponentModel.Browsable(false)]
		public bool AllowNew
		{
			get { return false; }
		}

		[System.ComponentModel.Browsable(false)]
        public bool AllowRemove
        {
            get { return false; }
        }

		[System.ComponentModel.Browsable(false)]
		public bool AllowEdit
		{
			get { return true; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool SupportsSearching
		{
			get { return false; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool SupportsSorting
		{
			get { return true; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool SupportsChangeNotification
		{
			get { return true; }
		}

		protected virtual void OnListChanged(ListChangedEventArgs ev)
		{
            if (ListChangedHandler != null)
            {
                ListChangedHandler(this, ev);
            }
		}

		/// <summary>
		/// The order is applied by the database through GetSorting, so the query runs again only
		/// when the property or the direction actually changes.
		/// </summary>
		public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
		{
			if (m_SortProperty != property || m_SortDirection != direction)
			{
				m_SortProperty = property;
				m_SortDirection = direction;

				Execute();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public PropertyDescriptor SortProperty {
			get { return m_SortProperty; }
		}

		[System.ComponentModel.Browsable(false)]
		public bool IsSorted {
			get { return m_SortProperty != null; }
		}
		
		[System.ComponentModel.Browsable(false)]
		public ListSortDirection SortDirection {
			get { return m_SortDirection; }
		}

		public void RemoveSort()
		{
			m_SortProperty = null;
			Execute();
		}

		public int Find(PropertyDescriptor property, object key)
		{
			return 0;
		}

		public object AddNew()
		{
			return null;
		}

		public void RemoveIndex(PropertyDescriptor property)
		{
		}

        public void AddIndex(PropertyDescriptor property)
        {
        }

		#endregion

		#region ITypedList Members

		/// <summary>
		/// Bound views see the list under the name of the queried item type, with that type's
		/// properties.
		/// </summary>
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			return m_QueryItemType.ToString();
		}

		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			return ItemFactory.GetItemProperties(m_QueryItemType, UIPropertiesOnly);
		}

		#endregion

		#region Public functions and properties

        [DataField("QueryItemType")]
        public ItemTypes QueryItemType
		{
			get { return m_QueryItemType; }
			set { 
				m_QueryItemType = value;
			}
		}

        [DataField("Condition", Size=8000)]
        public string Condition
		{
			get { return m_Condition; }
			set { 
				m_DefinedCondition = DefinedQueryCondition.Unknown;
				m_DefinedConditionParams = null;

				m_Condition = value;
			}
		}

        public void SetDefinedCondition(DefinedQueryCondition condition, object[] param)
		{
			m_Condition = null;
				
			m_DefinedCondition = condition;
			m_DefinedConditionParams = param;
		}

        public DefinedQueryCondition DefinedCondition
		{
			get { return m_DefinedCondition; }
		}
		
        public object[] DefinedConditionParams
		{
			get { return m_DefinedConditionParams; }
		}

        [DataField("ExtendedCondition", Size=8000)]
        public string ExtendedCondition
		{
			get {
				return m_ExtendedCondition;
			}
			set { 
				m_ExtendedCondition = value;
			}
		}

        public string Sorting
		{
			get {
				return m_Sorting;
			}
			set { 
				m_Sorting = value;
			}
		}

        [DataField("SmartSorting")]
        public string SmartSorting
        {
            get 
            {
                return m_SmartSorting;
            }
            set 
            {
                m_SmartSorting = value;
            }
        }

        [DataField("Limit")]
        public int Limit
		{
			get { return m_Limit; }
			set { 
				m_Limit = value;
			}
		}

		public virtual void Execute()
		{
			// Clearing first discards the previous table, count and pages, so a failed query
			// leaves the list empty.
			Clear();

			if (DbAdapter == null)
				throw new MediaServerException(MediaServerResult.NotConnected);

			try
			{
				// Reading QueryString here builds and stores the query text from the current
				// condition, sorting and limit.
				m_DataTable = DbAdapter.DoQuery(QueryItemType, QueryString);
				if (m_DataTable != null)
				{
					m_Count = m_DataTable.Rows.Count;
				}

				// Example: 500 matching rows with Limit 100 give Count 100; with Limit 0 all 500
				// are exposed.
				if (m_Limit != 0 && m_Count > m_Limit)
				{
					m_Count = m_Limit;
				}
			}
			catch(Exception e)
			{
				PTrace.DERR(e.ToString());
				// Adapter failures are traced, then thrown again wrapped as Failed, with the
				// original exception kept as the inner exception.
				throw new MediaServerException(MediaServerResult.Failed, e.ToString(), e);
			}

			if (ListChangedHandler != null)
			{
				ListChangedHandler(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		public string EscapeQueryString(string Text)
		{
			return MediaDbAdapter.EscapeString(Text);
		}

		public string EscapeQueryStringForLike(string Text)
		{
			return MediaDbAdapter.EscapeQueryStringForLike(Text);
		}
		
		public int PageSize
		{
			get {return m_PageSize;}
			set { 
				if (value <= 0)
					throw new MediaServerException(MediaServerResult.ParameterError);

				m_PageSize = value; 
				// cached pages are numbered by the old size
				ClearCache();
			}
		}

		public override void UpdateDB(bool bSyncFiles)
		{
			throw new NotSupportedException();
		}
		
		public bool Contains(int ID, ItemTypes itemType)
		{
			return IndexOf(ID, itemType).Length > 0;
		}

		public int[] IndexOf(int id, ItemTypes itemType)
		{
			ArrayList indexes = new ArrayList();
			// Only rows of the queried type can match, and nothing matches before Execute; the ID
			// column is found by name and each of its cells is cast to int.
			if (QueryItemType == itemType && m_DataTable != null)
			{
				DataRowCollection rows = m_DataTable.Rows;
				int idCol = m_DataTable.Columns.IndexOf("ID");
				for (int i=0; i<rows.Count; i++)
				{
					if ((int) rows[i][idCol] == id)
					{
						indexes.Add(i);
						// Stops at the first hit, so the array holds at most one position.
						break;
					}
				}
			}

			return (int[]) indexes.ToArray(typeof(int));
		}

		/// <summary>
		/// Any add or remove of the queried type changes the result set itself, so null is passed
		/// to m_ChangedEvent to ask for a full refresh; otherwise updated items found in the
		/// current result are reported by row position. Records of other types are ignored, and
		/// nothing is raised when no row is affected or no handler is attached.
		/// </summary>
		public override void HasChanged(System.Collections.IList Items)
		{
			if (Items == null)
				return;

            if (m_ChangedEvent == null)
                return;

			RowList rows = new RowList();
			bool refresh = false;
			foreach (IPMediaDatabaseSinkItem item in Items)
			{
				if (item.ItemType == QueryItemType)
				{
					if (item.Action == MediaDatabaseAction.Add || item.Action == MediaDatabaseAction.Remove)
					{
						refresh = true;
						break;
					}

					int[] ind = IndexOf(item.ItemID, item.ItemType);
					if (ind.Length > 0)
					{
						rows.Add(ind[0]);
					}
				}
			}

			if (refresh)
			{
				m_ChangedEvent(null);

				return;
			}

			if (rows.Count > 0)
			{
				m_ChangedEvent(rows);
			}
		}
		
		public override object Clone()
		{
			// The clone gets its own empty page cache and its own copy of the predefined-condition
			// parameters, so paging or changing parameters on one query leaves the other
			// untouched.
			MediaDatabaseQuery ret = (MediaDatabaseQuery) base.Clone();

			ret.m_PageCache = new Hashtable();
			ret.m_LastPageIndex = -1;
			ret.m_LastPage = null;

			if (m_DefinedConditionParams != null)
			{
				ret.m_DefinedConditionParams = (object[]) Array.CreateInstance(typeof(object), m_DefinedConditionParams.Length);
				m_DefinedConditionParams.CopyTo(ret.m_DefinedConditionParams, 0);
			}

			return ret;
		}

        public bool UIPropertiesOnly
        {
            get {
                return m_bUIPropertiesOnly;
            }
            set {
                m_bUIPropertiesOnly = value;
                // Raises Reset because the reported properties, and so the columns of bound views,
                // change.
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

		public override string ToString()
		{
			return GetType().FullName + "  " + QueryString;
		}
		#endregion

		#region Protected functions and properties
		protected void ClearCache()
		{
			m_LastPageIndex = -1;
			m_LastPage = null;
			m_PageCache.Clear();
		}

        /// <summary>
        /// Builds sort text from the ApplySort settings as $Name followed by ASC or DESC, or
        /// returns null when no sort is applied.
        /// </summary>
        private string GetSorting()
        {
            PropertyDescriptor sortProperty = SortProperty;

            if (sortProperty == null)
            {
                return null;
            }

            string local = '$' + sortProperty.Name;

            if (SortDirection == ListSortDirection.Descending)
                local += " DESC";
            else
                local += " ASC";

            // always add stable secondary sort keys for media items
            if (   QueryItemType == ItemTypes.Audio
                || QueryItemType == ItemTypes.Video
                || QueryItemType == ItemTypes.Image)
            {
                // for sure a really special case
                if (sortProperty.Name == "Artist")
                    local += ", $Album ASC, $ContainerIndex ASC, $SubContainerIndex ASC";
                else if (sortProperty.Name == "Album")
                    local += ", $ContainerIndex ASC, $SubContainerIndex ASC";

                if (sortProperty.Name != "Title")
                    local += ", $Title ASC";
            }
            // Example: Artist descending on audio items gives "$Artist DESC, $Album ASC,
            // $ContainerIndex ASC, $SubContainerIndex ASC, $Title ASC"; Title ascending on video
            // gives just "$Title ASC"; other item types get no secondary keys.
            return local;
        }
        protected virtual string QueryString
        {
            get {
                // An explicit Sorting string takes precedence over the sort set through ApplySort.
                string sort = Sorting;
                if (sort == null || sort == String.Empty)
                    sort = GetSorting();
                if (Condition != null)
                {
                    string condition = Condition;

                    // if we have a smart sorting -> use something special
                    if (SmartSorting != null && SmartSorting != String.Empty && Limit > 0)
                    {
                        // With SmartSorting and a positive Limit, the condition becomes a subquery
                        // that picks the top Limit IDs by the smart order. For example, Limit 50,
                        // Condition "Rating > 3" and SmartSorting "PlayCount DESC" give "ID in
                        // (SELECT TOP 50 ID FROM <table> WHERE Rating > 3 ORDER BY PlayCount
                        // DESC)".
                        string whereCondition = String.Empty;
                        if (Condition != String.Empty)
                            whereCondition = "WHERE " + Condition;
                        // This path needs the adapter to be a MediaDbAdapter, otherwise the cast
                        // throws.
                        string typeTable = ((MediaDbAdapter)DbAdapter)
                            .TableNameForMediaItemType(QueryItemType);
                        condition = String.Format("ID in (SELECT TOP {0} ID FROM {1} {2} ORDER BY {3})",
                            Limit, typeTable, whereCondition, SmartSorting);
                    }
                    m_QueryString = DbAdapter.GetQueryString(QueryItemType, null, condition,
                        ExtendedCondition, sort, Limit);
                }
                else
                {
                    // Taken whenever Condition is null, which is the state SetDefinedCondition
                    // leaves.
                    m_QueryString = DbAdapter.GetQueryString(QueryItemType, null, DefinedCondition,
                        DefinedConditionParams, ExtendedCondition, sort, Limit);
                }

                return m_QueryString;
            }
        }
		#endregion
		#region Events
        public event System.ComponentModel.ListChangedEventHandler ListChanged
        {
            // Marked synchronized to ensure thread safety.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add 
            {
                this.ListChangedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove 
            {
                this.ListChangedHandler -= value;
            }
        }
		#endregion
	}

	/// <summary>
	/// Forward-only enumerator over any IList, reading by position through its indexer.
	/// </summary>
	internal class IListEnumerator : IEnumerator
	{
		private IList m_List = null;

		private int m_Index = -1;
	
		public IListEnumerator(IList list)
		{
			m_List = list;
		}

		#region IEnumerator Members

		public object Current
		{
			get {
				if (m_Index < 0)
					throw new InvalidOperationException();

				return m_List[m_Index];
			}
		}

		public bool MoveNext()
		{
			m_Index++;
			if (m_Index == m_List.Count)
			{
		       return false;
			}

			return true;
		}

		public void Reset()
		{
			m_Index = -1;
		}

		#endregion
	}
}
