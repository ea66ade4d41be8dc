using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Data;

using BraviVia.QUASL;

namespace BraviVia.MediaServer
{
	#region MediaItem
	[Serializable]	
	public class MediaItem :
		System.MarshalByRefObject,
		System.ICloneable,
		IPMediaItem, 
		IPMediaContextClient,
		IPMediaDatabaseSink,
		IPDbAdapterClient,
		IPDbAccess
	{
		#region Constructor

		public MediaItem()
		{
		}

		public MediaItem(IPMediaContext context)
		{
			this.MediaContext = context;
		}

		public MediaItem(IPDbAdapter dbAdapter)
		{
			this.DbAdapter = dbAdapter;
		}

		#endregion

		#region Finalize

		/// <summary>
		/// Finalizer drops any database subscription this item still holds.
		/// </summary>
		~MediaItem()
		{
			__CheckIPMediaDatabaseSink(true);
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Remote leases start at 5 minutes and are extended to at least 1 minute on each call;
		/// sponsors get 10 seconds to answer.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();

			if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
			{
				lease.InitialLeaseTime = System.TimeSpan.FromMinutes(5);
				lease.SponsorshipTimeout = System.TimeSpan.FromSeconds(10);
				lease.RenewOnCallTime = System.TimeSpan.FromMinutes(1);
			}
			return lease;
		}
		#endregion

///////////////////////////////////////////////////////////
// attribs
///////////////////////////////////////////////////////////
		#region Privates

		/// <summary>
		/// Holds the ID of this item.
		/// </summary>
		protected int m_ID = 0;
		
		/// <summary>
		/// What kind of item is this?
		/// </summary>
		protected ItemTypes m_ItemType = ItemTypes.Unknown;

		/// <summary>
		/// The result will always be set when executing functions in this object.
		/// </summary>
		protected MediaServerResult m_Result = MediaServerResult.OK;

		/// <summary>
		/// What name would you like to see?
		/// </summary>
		protected string m_DisplayName = String.Empty;

		#endregion
		#region Protecteds

		/// <summary>
		/// The MediaContext holds all the properties regarding the Media Server.
		/// This item does not hold instances of the media server as a whole, and therefore is not a complete
		/// snapshot of the server state.
		/// </summary>
		[NonSerialized]
		protected IPMediaContext m_Context = null;

		/// <summary>
		/// Database adapter
		/// </summary>
		[NonSerialized]
		protected IPDbAdapter m_DbAdapter = null;

		/// <summary>
		/// bool indicating if we've hooked up to the Database
		/// </summary>
		protected bool m_bAdvised = false;

		/// <summary>
		/// Gets informed when changed otherwise.
		/// </summary>
		protected ChangedEvent m_ChangedEvent = null;

		/// <summary>
		/// Default value
		/// </summary>
		private ChangedFlags m_ChangedFlags = ChangedFlags.Clear;

		#endregion

///////////////////////////////////////////////////////////
// IPMediaItem implmentation:
///////////////////////////////////////////////////////////
		#region IPMediaItem implementation

		/// <summary>
		/// Creates a shallow copy of this item.
		/// </summary>
		/// <returns>A new MediaItem, with the same properties as this one</returns>
		public virtual object Clone()
		{
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Gets/Sets the value of the ItemType
		/// </summary>
		public virtual ItemTypes ItemType
		{
			get
			{
				return m_ItemType;
			}
			set
			{
				m_ItemType = value;
			}
		}

		/// <summary>
		/// Gets/Sets the value of the ID
		/// </summary>
		[KeyField("ID")]
		public int ID
		{
			get
			{
				return m_ID;
			}
			set
			{
				m_ID = value;
			}
		}
	
		/// <summary>
		/// Gets/Sets the value of the DisplayName
		/// </summary>
		[DataField("DisplayName", Size = 256)]
		public string DisplayName
		{
			get
			{
				return m_DisplayName;
			}
			set
			{
				m_DisplayName = value;
			}
		}

		/// <summary>
		/// Gets/Sets the value of the Result
		/// </summary>
		public MediaServerResult Result
		{
			get
			{
				return m_Result;
			}
			set
			{
				m_Result = value;
			}
		}

		/// <summary>
		/// Gets/Sets the value of the MediaContext
		/// </summary>
		public virtual IPMediaContext MediaContext
		{
			get
			{
				return m_Context;
			}
			set
			{
				// Unhooks from the old context's database before the swap, then hooks to the new
				// one if handlers exist.
				this.__CheckIPMediaDatabaseSink(true);
				m_Context = value;
				this.__CheckIPMediaDatabaseSink(false);
			}
		}

		/// <summary>
		/// Adds or removes the IPMediaDatabaseSink
		/// </summary>
		public event ChangedEvent Changed
		{
			add
			{
				m_ChangedEvent += value;
				this.__CheckIPMediaDatabaseSink(false);
			}
			remove
			{
				// Check if remove fails
				try
				{
					m_ChangedEvent -= value;
				}
				catch
				{
				}
				this.__CheckIPMediaDatabaseSink(false);
			}
		}

		/// <summary>
		/// Updates the Database with this items values
		/// </summary>
		public virtual void UpdateDB(bool bSyncFiles)
		{
			if (m_Context == null)
			{
				throw new MediaServerException(MediaServerResult.NotConnected);
			}

			TransactionFlags flags = TransactionFlags.AddOrUpdate;

			if (bSyncFiles)
			{
				flags |= TransactionFlags.UpdateFiles;
			}

			try
			{
				MediaDatabaseTransaction trans = new MediaDatabaseTransaction();
				trans.UpdateMedia(this, flags);
			
				m_Context.GetDatabase().ExecuteTransaction(trans, ExecuteTransactionFlags.Clear);
			}
			catch (Exception exc)
			{
				PTrace.DERR(exc.ToString());
				throw;
			}
		}

		/// <summary>
		/// Updates the values of this item to the current values in the Database.
		/// </summary>
		public virtual void UpdateFromDB()
		{
			if (m_DbAdapter == null)
			{
				if (m_Context != null)
				{
					m_DbAdapter = m_Context.DbAdapter;
				}
			}

			if (m_DbAdapter != null)
			{
				m_DbAdapter.UpdateFromDb(this);
			}
		}

		public virtual void CopyFrom(IPMediaItem other)
		{
			Type type = this.GetType();
			PropertyInfo[] infos = type.GetProperties();
			object val;

			foreach (PropertyInfo info in infos)
			{
				if (!info.CanWrite)
				{
					continue;
				}

				val = info.GetValue(other, null);
				info.SetValue(this, val, null);
			}
		}

		public object GetProperty(string name)
		{
			Type type = this.GetType();
			PropertyInfo info = type.GetProperty(__ResolvePropertyName(name));

			if (info == null)
			{
				return null;
			}

			MethodInfo get = info.GetGetMethod();
			return get.Invoke(this, null);
		}

		public bool SetProperty(string name, object val)
		{
			Type type = this.GetType();
			PropertyInfo info = type.GetProperty(__ResolvePropertyName(name));

			if (info == null || val == null)
			{
				return false;
			}

			// Values of the exact type are set directly; anything else goes through invariant
			// strings, for example "5" parsed into an int property.
			if (info.PropertyType == val.GetType())
			{
				info.SetValue(this, val, null);
				return true;
			}
	
			System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(info.PropertyType);
			if (converter == null)
			{
				return false;
			}

			System.ComponentModel.TypeConverter valueConverter = System.ComponentModel.TypeDescriptor.GetConverter(val.GetType());
			if (valueConverter == null)
			{
				return false;
			}
  
			object objVal = converter.ConvertFromInvariantString(valueConverter.ConvertToInvariantString(val));
			if (objVal == null)
			{
				return false;
			}

			info.SetValue(this, objVal, null);

			return true;
		}

		// mainly internal function
		public string __ResolvePropertyName(String name)
		{
			// A leading "?" is a type-dependent prefix: "a" for Audio, "v" for Video, "i" for
			// Image. Other types keep the name unchanged. Replace changes every "?" in the name.
			if (name.StartsWith("?"))
			{
				if (this.ItemType == ItemTypes.Audio)
				{
					return name.Replace("?", "a");
				}
				else if (this.ItemType == ItemTypes.Video)
				{
					return name.Replace("?", "v");
				}
				else if (this.ItemType == ItemTypes.Image)
				{
					return name.Replace("?", "i");
				}
			}
			
			return name;
		}				

		public bool SetPrevEnum(string name)
		{
			object enumVal = GetProperty(name);
			if (enumVal == null)
			{
				return false;
			}

			Type type = enumVal.GetType();
			if (!type.IsEnum)
			{
				return false;
			}
			
			// Steps cyclically through the declared enum values, wrapping at either end.
			System.Collections.IList arr = Enum.GetValues(type);
			int index = arr.IndexOf(enumVal);
			if (index <= 0)
			{
				index = arr.Count - 1;
			}
			else
			{
				index--;
			}

			return SetProperty(name, arr[index]);
		}

		public bool SetNextEnum(string name)
		{
			object enumVal = GetProperty(name);
			if (enumVal == null)
			{
				return false;
			}

			Type type = enumVal.GetType();
			if (!type.IsEnum)
			{
				return false;
			}
			
			System.Collections.IList arr = Enum.GetValues(type);
			int index = arr.IndexOf(enumVal);
			if (index == (arr.Count - 1))
			{
				index = 0;
			}
			else
			{
				index++;
			}

			return SetProperty(name, arr[index]);
		}

		#endregion

///////////////////////////////////////////////////////////
// IPMediaDatabaseSink implementation
///////////////////////////////////////////////////////////
		#region IPMediaDatabaseSink implementation

		// will be called when items in the database change
		public virtual void HasChanged(System.Collections.IList Items)
		{
			if (Items == null)
			{
				return;
			}

			// notify item's clients
			if (m_ChangedEvent == null)
			{
				return;
			}

			m_ChangedEvent(null);
		}
		#endregion

///////////////////////////////////////////////////////////
// IPDbAdapterClient implementation
///////////////////////////////////////////////////////////
		#region IPDbAdapterClient implementation

		public IPDbAdapter DbAdapter
		{
			get
			{
				return m_DbAdapter;
			}

			set
			{
				m_DbAdapter = value;
			}
		}
		#endregion
		
///////////////////////////////////////////////////////////
// IPDbAccess implementation
///////////////////////////////////////////////////////////
		#region IPDbAccess implementation

		public string UpdateString
		{
			get
			{
				return m_DbAdapter.UpdateString(this);
			}
		}
	
		public string InsertString
		{
			get
			{
				// the adapter knows what to do
				// so refer to Update...
				return m_DbAdapter.UpdateString(this);
			}
		}
			
		#endregion

///////////////////////////////////////////////////////////
// other properties
///////////////////////////////////////////////////////////
		#region ChangedFlags property 

		/// <summary>
		/// Gets/Sets the ChangedFlags
		/// </summary>
		public ChangedFlags ChangedFlags
		{
			get
			{
				return m_ChangedFlags;
			}
			set
			{
				m_ChangedFlags = value;
			}
		}
		#endregion

///////////////////////////////////////////////////////////
// helpers
///////////////////////////////////////////////////////////
		#region Helpers

		internal void CheckValue(object obj)
		{
			if (obj == null)
			{
				throw new MediaServerException(MediaServerResult.ParameterError);
			}
		}

		internal void CheckDate(object obj)
		{
			if ((obj == null) || (obj.GetType() != typeof(System.DateTime)) || ((DateTime)obj < DateConstants.UnknownDate))
			{
				throw new MediaServerException(MediaServerResult.ParameterError);
			}
		}

		#region private helper

		/// <summary>
		/// Checks the state of IPMediaDatabaseSink
		/// Hooks or unhooks as appropriate from MediaContext's database
		/// </summary>
		private void __CheckIPMediaDatabaseSink(bool bForceUnadvise)
		{
			// Subscribed while handlers exist; unsubscribed when none are left or when an
			// unsubscribe is forced. m_bAdvised becomes true even without a context, so a later
			// context swap unadvises first.
			if (m_bAdvised)
			{
				// check if should be unadvised
				// use try/catch here since the object might not be advised
				try
				{
					if (m_ChangedEvent == null || bForceUnadvise)
					{
						if (m_Context != null)
						{
							IPMediaDatabase db = m_Context.GetDatabase();

							if (db != null)
							{
								db.Unadvise(this);
							}
						}

						m_bAdvised = false;
					}
				}
				catch
				{
				}
			}
			else
			{
				if (m_ChangedEvent != null)
				{
					// check if should be advised
					if (m_Context != null)
					{
						m_Context.GetDatabase().Advise(this);
					}

					m_bAdvised = true;
				}
			}
		}
		#endregion
		#endregion
	}
	#endregion
}
