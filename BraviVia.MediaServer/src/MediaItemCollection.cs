using System;
using System.Collections;
using System.ComponentModel;

namespace BraviVia.MediaServer
{
	#region MediaItemCollection Class

	/// <summary>
	/// This class implements the IBindingList, IList and IPMediaCollection interfaces, providing functionality
	/// for a collections of IPMediaItem-based objects. Used for grids and standard user interface controls that use
	/// this interface. Also used to update a DORLELIO media databse from a block of media items.
	/// </summary>
	[Serializable]
	public class MediaItemCollection : MediaItem, IPMediaCollection, IBindingList, ITypedList
	{
		#region Constructors

		/// <summary>
		/// Non-Bound constructor
		/// </summary>
		public MediaItemCollection()
		{
		}

		/// <summary>
		/// Bound-constructor
		/// </summary>
		/// <param name="context">Reference to an IPMediaContext object</param>
		public MediaItemCollection(IPMediaContext context) : base(context) 
		{
		}

		#endregion

		#region UpdateDB function

		/// <summary>
		/// This method adds all items in this collection to the media database.
		/// Only items of type Collection, Playlist, SmartCollection, Source, Archive
		///	and MediaDisk may be updated to the database.
		/// </summary>
		/// <param name="bSyncFiles">Synchronize disk files</param>
		public override void UpdateDB(bool bSyncFiles)
		{
			// A collection that was built with the non-bound constructor has no context, so it
			// cannot be saved to the database.
			if(m_Context == null) 
			{
				throw new MediaServerException(MediaServerResult.NotConnected);
			}
			if(this.IsReadOnly) 
			{
				throw new MediaServerException(MediaServerResult.IsReadOnly);
			}

			// AddOrUpdate is always used; UpdateFiles is added only when the caller asks for disk
			// files to be synchronized.
			TransactionFlags flags = TransactionFlags.AddOrUpdate;

			if(bSyncFiles) 
			{
				flags |= TransactionFlags.UpdateFiles;
			}

			MediaDatabaseTransaction Transaction = new MediaDatabaseTransaction();

			Transaction.UpdateMediaCollection(this,flags);
			// The Clear flag is passed when the transaction is executed; what it clears is decided
			// by the database object.
			m_Context.GetDatabase().ExecuteTransaction(Transaction,ExecuteTransactionFlags.Clear);
		}

		#endregion

		#region IBindingList Members

		/// <summary>
		/// Private change helper function
		/// </summary>
		private void __FireChanged(int index,ListChangedType change)
		{
			this.OnListChanged(new ListChangedEventArgs(change,index));

			// An index of -1 stands for a reset, so HasChanged gets null in place of a list of
			// indices.
			if(index == -1) 
			{
				this.HasChanged(null);
			}
			else 
			{
				// On an add, every index from the new item to the end counts as changed; otherwise
				// only the one index. For example, inserting at 2 into a list that now holds 5
				// items marks 2, 3 and 4.
				int first = change == ListChangedType.ItemAdded ? this.Count : index + 1;
				ArrayList list = new ArrayList(first - index);
				for(int i=index; i < first; i++) 
				{
					list.Add(i);
				}
				this.HasChanged(list);
			}
		}

		/// <summary>
		/// Returns whether this collection contains an item with the specified ID and ItemType
		/// combination.
		/// </summary>
		/// <param name="ID">The ID of the item</param>
		/// <param name="itemType">The item type of the item</param>
		/// <returns>Returns true if an item with the specified ID and type is present.</returns>
		public bool Contains(int ID,ItemTypes itemType)
		{
			// IndexOf returns an empty array rather than null when nothing matches, so checking
			// the length is enough.
			int[] res = this.IndexOf(ID,itemType);
			return (res.Length > 0);
		}

		/// <summary>
		/// Returns the index of this item in the collection given its ItemType and
		/// ID properties. Note that ItemID is NOT a unique index for this type!
		/// </summary>
		/// <param name="ID">The ID of the item</param>
		/// <param name="itemType">The item type of the item</param>
		/// <returns>Returns an array of the indices in the collection of the item with the specified ID and type.
		/// The length of the array will be 0 if those items are not present.</returns>
		public int[] IndexOf(int ID,ItemTypes itemType)
		{
			ArrayList list = new ArrayList();
			for(int i=0; i < this.Count; i++) 
			{
				IPMediaItem obj = (IPMediaItem)this[i];

				// IDs are only unique within an item type, so both the type and the ID have to
				// match; one ID can show up under more than one type.
				if((obj.ItemType == itemType)&&(obj.ID == ID)) 
				{
					list.Add(i);
				}
			}

			return (int[])list.ToArray(typeof(int));
		}

		/// <summary>
		/// No new items allowed
		/// </summary>
		[Browsable(false)]
		public bool AllowNew
		{
			get { return false; }
		}

		/// <summary>
		/// Always allow remove.
		/// </summary>
		[Browsable(false)]
		public bool AllowRemove
		{
			get { return true; }
		}

		/// <summary>
		/// Always allow edit.
		/// </summary>
		[Browsable(false)]
		public bool AllowEdit
		{
			get { return true; }
		}

		/// <summary>
		/// No search support is provided.
		/// </summary>
		[Browsable(false)]
		public bool SupportsSearching
		{
			get { return false; }
		}

		/// <summary>
		/// No client- side sorting is provided.
		/// </summary>
		[Browsable(false)]
		public bool SupportsSorting
		{
			get { return false; }
		}

		/// <summary>
		/// Changes are definitely supported.
		/// </summary>
		[Browsable(false)]
		public bool SupportsChangeNotification
		{
			get { return true; }
		}

		/// <summary>
		/// The list changed event.
		/// </summary>
		public event ListChangedEventHandler ListChanged;

		/// <summary>
		/// This method is called to when the ListChanged event is fired. Normally is is not necessary
		/// to override this function.
		/// </summary>
		protected virtual void OnListChanged(ListChangedEventArgs ev)
		{
			if(ListChanged != null) 
			{
				ListChanged(this,ev);
			}
		}

		/// <summary>
		/// This property applies some sort of client side sorting routine to the collection.
		/// </summary>
		/// <param name="property">Metadata object to sort on</param>
		/// <param name="direction">Sort direction</param>
		/// <exception cref="NotSupportedException">May be thorwn if property cannot be applied (can't sort on the input field or the current
		/// implementation is not designed to sort on input properties)</exception>
		public void ApplySort(PropertyDescriptor property,ListSortDirection direction)
		{
			// Records the property and direction only; the items themselves are never reordered.
			if(!(m_SortProperty == property)||(m_SortDirection != direction)) 
			{
				m_SortProperty = property;
				m_SortDirection = direction;
			}
		}

		private ListSortDirection m_SortDirection = ListSortDirection.Ascending;
		/// <summary>
		/// Sort direction
		/// </summary>
		[Browsable(false)]
		public ListSortDirection SortDirection 
		{
			get { return m_SortDirection; }
		}

		private PropertyDescriptor m_SortProperty = null;
		/// <summary>
		/// Sorting property
		/// </summary>
		[Browsable(false)]
		public PropertyDescriptor SortProperty
		{
			get { return m_SortProperty; }
		}

		/// <summary>
		/// Returns the IsSorted property
		/// </summary>
		[Browsable(false)]
		public bool IsSorted
		{
			get { return m_SortProperty != null; }
		}

		/// <summary>
		/// Removes the current sort if any is installed (must be lazy). Internal - PMSUI only.
		/// </summary>
		public void RemoveSort()
		{
			m_SortProperty = null;
		}

		/// <summary>
		/// No searching is provided
		/// </summary>
		/// <param name="property">Property descriptor</param>
		/// <param name="key">Key</param>
		public int Find(PropertyDescriptor property,Object key)
		{
			// Returns 0 rather than -1, so a caller cannot tell a miss from a hit at index 0.
			return 0;
		}

		/// <summary>
		/// New items may not be added to this collection directly.
		/// </summary>
		public object AddNew()
		{
			// Returns null, in line with AllowNew being false.
			return null;
		}

		/// <summary>
		/// No searching (or therefore indices) are supported.
		/// </summary>
		/// <param name="property">Property descriptor</param>
		public void AddIndex(PropertyDescriptor property)
		{
		}

		/// <summary>
		/// No searching (or therefore indices) are supported.
		/// </summary>
		/// <param name="property">Property descriptor</param>
		public void RemoveIndex(PropertyDescriptor property)
		{
		}

		#endregion

		#region ITypedList Members

		/// <summary>
		/// Returns the name of the collection, generally the name of the type contained in the 
		/// collection.
		/// </summary>
		/// <param name="listAccessors">Unused</param>
		/// <returns>Returns the string name of the type of this collection.</returns>
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			if(this.Count == 0) 
			{
				return typeof(MediaItem).FullName;
			}

			// Assumes every element is an IPMediaItem; any other element would make the as-cast
			// null, and reading ItemType would throw.
			ItemTypes ItemType = (this.m_Items[0] as IPMediaItem).ItemType;
			int n = 1;

			while(n < this.Count) 
			{
				// When the items are of more than one type, the list name falls back to the common
				// MediaItem type.
				if(ItemType != (this.m_Items[n++] as IPMediaItem).ItemType) 
				{
					return typeof(MediaItem).FullName;
				}
			}

			return ItemFactory.TypeOfItemType(ItemType).FullName;
		}

		/// <summary>
		/// This method returns the property descriptor collection describing the columns for UI usage.
		/// </summary>
		/// <param name="listAccessors">Unused</param>
		/// <returns>Returns a PropertyDescriptorCollection containing all of the public properties for this object.</returns>
		public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			if(this.Count == 0) 
			{
				// An empty collection returns null here, not an empty descriptor collection, so
				// binders must expect null.
				return null;
			}

			ItemTypes ItemType = (this.m_Items[0] as IPMediaItem).ItemType;
			int n = 1;

			while(n < this.Count) 
			{
				// Items of mixed types get only the columns that Audio, Video and Image all share,
				// whatever the types actually in the list are.
				if(ItemType != (this.m_Items[n++] as IPMediaItem).ItemType) 
				{
					// generate the properties common to audio, video and image items
					PropertyDescriptorCollection a = ItemFactory.GetItemProperties(ItemTypes.Audio,true);
					PropertyDescriptorCollection v = ItemFactory.GetItemProperties(ItemTypes.Video,true);
					PropertyDescriptorCollection i = ItemFactory.GetItemProperties(ItemTypes.Image,true);

					ArrayList list = new ArrayList();
					foreach(PropertyDescriptor pd in a) 
					{
						// Contains on a PropertyDescriptorCollection tests whether that exact
						// descriptor instance is present.
						if(v.Contains(pd) && i.Contains(pd)) 
						{
							list.Add(pd);
						}
					}

					return new PropertyDescriptorCollection((PropertyDescriptor[])list.ToArray(typeof(PropertyDescriptor)));
				}
			}

			return ItemFactory.GetItemProperties(ItemType,true);
		}

		#endregion

		#region IList Members

		/// <summary>
		/// Returns if collection is read-only
		/// </summary>
		public bool IsReadOnly
		{
			get { return this.m_Items.IsReadOnly; }
		}

		/// <summary>
		/// Returns the item at the specified index
		/// </summary>
		public object this[int index]
		{
			get { return this.m_Items[index]; }
			set 
			{
				m_Items[index] = value;
				// The event is raised after the store, so handlers see the new item at that index.
				__FireChanged(index,ListChangedType.ItemChanged);
			}
		}

		/// <summary>
		/// Removes the item at the specified index
		/// </summary>
		/// <param name="index">The index to remove at.</param>
		public void RemoveAt(int index)
		{
			m_Items.RemoveAt(index);
			// The index is reported after removal, so it now points at whatever item followed the
			// removed one.
			__FireChanged(index,ListChangedType.ItemDeleted);
		}

		/// <summary>
		/// Inserts the item at the specified index in the array.
		/// </summary>
		/// <param name="index">Index to insert item</param>
		/// <param name="value">Value to insert</param>
		public void Insert(int index, object value)
		{
			m_Items.Insert(index,value);
			__FireChanged(index,ListChangedType.ItemAdded);
		}

		/// <summary>
		/// Removes the item equal to the specified value.
		/// </summary>
		/// <param name="value">Value to remove</param>
		public void Remove(object value)
		{
			// Only the first equal item is removed; later duplicates stay in the list.
			int index = this.IndexOf(value);
			if(index >= 0) 
			{
				this.RemoveAt(index);
			}
		}

		/// <summary>
		/// Returns whether this collection contains the specified value.
		/// </summary>
		/// <param name="value">Value</param>
		/// <returns>Returns true if the item is contained in the array list</returns>
		public bool Contains(object value)
		{
			return m_Items.Contains(value);
		}

		/// <summary>
		/// Empties the contents of the collection
		/// </summary>
		public void Clear()
		{
			// Clearing an empty list raises no Reset event.
			if(this.m_Items.Count > 0) 
			{
				this.m_Items.Clear();
				this.__FireChanged(-1,ListChangedType.Reset);
			}
		}

		/// <summary>
		/// Returns the index of the value in the collection.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <returns>Returns the numeric index of the item in the collection. -1 if the item is not contained in the collection.</returns>
		public int IndexOf(object value)
		{
			return m_Items.IndexOf(value);
		}

		/// <summary>
		/// Adds the value to the end of the collection.
		/// </summary>
		/// <param name="value">Value to add.</param>
		/// <returns>Returns the index in the collection where the item was added.</returns>
		public int Add(object value)
		{
			// Add raises ItemAdded at the new last index, so exactly one index is marked as
			// changed.
			int index = this.m_Items.Add(value);
			__FireChanged(index,ListChangedType.ItemAdded);
			return index;
		}

		/// <summary>
		/// No fixed size provided.
		/// </summary>
		public bool IsFixedSize
		{
			get { return this.m_Items.IsFixedSize; }
		}

		#endregion

		#region ICollection Members

		/// <summary>
		/// Returns whether or not this object is synchronized.
		/// </summary>
		public bool IsSynchronized
		{
			get { return this.m_Items.IsSynchronized; }
		}

		/// <summary>
		/// Returns the count of objects in the collection.
		/// </summary>
		public int Count
		{
			get { return this.m_Items.Count; }
		}

		/// <summary>
		/// Copy to array.
		/// </summary>
		/// <param name="array">Array to copy to</param>
		/// <param name="index">Index to copy at</param>
		public void CopyTo(Array array, int index)
		{
			this.m_Items.CopyTo(array,index);
		}

		/// <summary>
		/// Returns the sync object.
		/// </summary>
		public object SyncRoot
		{
			get { return this.m_Items.SyncRoot; }
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns the enumerator object.
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
		{
			return this.m_Items.GetEnumerator();
		}

		/// <summary>
		/// This array holds the items in the collection.
		/// </summary>
		protected ArrayList m_Items = new ArrayList();

		#endregion
	}

	#endregion
}
