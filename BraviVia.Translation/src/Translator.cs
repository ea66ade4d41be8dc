/*
 * Merges the strings of several providers into one dictionary and answers lookups from it. Adding
 * or removing a provider, or setting CurrentCulture, clears the dictionary and reloads every
 * provider. Non-master providers load first and the master loads last, so the master's values
 * overwrite the others for shared keys. Global creates a shared instance on first use.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Globalization;

namespace BraviVia.Translation
{
	/// <summary>
	/// Provides basic support in translating strings in multi-language applications.
	/// </summary>
	public class Translator : ITranslator, ITranslate
	{
		private static ITranslator	 s_Global = null;

		private LocalizeFailedMode   m_LocalizeFailedMode = LocalizeFailedMode.Key;
		private string               m_DefaultString = string.Empty;
		private DuplicateMode        m_DuplicateMode = DuplicateMode.Overwrite;

		private CultureInfo          m_DefaultCulture = new CultureInfo("en");
		private CultureInfo          m_CurrentCulture = CultureInfo.CurrentCulture;

		private ArrayList            m_Providers = new ArrayList();
		private ITranslatorProvider  m_MasterProvider = null;
		/// <summary>
		/// Filled only through Set, which providers call during Load. It is emptied on every
		/// reload, so values set by hand do not survive one.
		/// </summary>
		private StringDictionary     m_StringTable = new StringDictionary();

		/// <summary>
		/// Get the global <see cref="ITranslator"/> for your application.
		/// </summary>
		public static ITranslator Global
		{
			get
			{
				if(s_Global == null)
					s_Global = new Translator();
				return s_Global;
			}
		}

		#region ITranslator Members

		public LocalizeFailedMode LocalizeFailedMode
		{
			get
			{
				return m_LocalizeFailedMode;
			}
			set
			{
				m_LocalizeFailedMode = value;
			}
		}

		public string DefaultString
		{
			get
			{
				return m_DefaultString;
			}
			set
			{
				m_DefaultString = value;
			}
		}

		public string Localize(string key)
		{
			return Localize(key, this.LocalizeFailedMode);
		}

		/// <summary>
		/// Example: for a key with no entry, Key mode returns the key itself, Default mode returns
		/// DefaultString, and any other mode returns null.
		/// </summary>
		public string Localize(string key, LocalizeFailedMode mode)
		{
			if(m_StringTable.ContainsKey(key))
				return m_StringTable[key];
			else if(mode == LocalizeFailedMode.Default)
				return this.DefaultString;
			else if(mode == LocalizeFailedMode.Key)
				return key;
			else
				return null;
		}

		public DuplicateMode DuplicateMode
		{
			get
			{
				return m_DuplicateMode;
			}
			set
			{
				m_DuplicateMode = value;
			}
		}
		
		public void Set(string key, string value)
		{
			m_StringTable[key] = value;
		}

		public void Remove(string key)
		{
			m_StringTable.Remove(key);
		}

		public void Clear()
		{
			m_StringTable.Clear();
		}

		public void Add(ITranslatorProvider provider, bool master)
		{
			m_Providers.Add(provider);
			if(master) m_MasterProvider = provider;
			__Reload();
		}

		public void Remove(ITranslatorProvider provider)
		{
			m_Providers.Remove(provider);
			if(provider == m_MasterProvider) m_MasterProvider = null;
			__Reload();
		}

		public CultureInfo DefaultCulture
		{
			get
			{
				return m_DefaultCulture;
			}
			set
			{
				m_DefaultCulture = value;
			}
		}

		public CultureInfo CurrentCulture
		{
			get
			{
				return m_CurrentCulture;
			}
			// The reload runs before the event, so CultureChanged handlers already see strings for
			// the new culture.
			set
			{
				m_CurrentCulture = value;
				__Reload();
				FireCultureChanged(value);
			}
		}

		public event CultureChangedEventHandler CultureChanged;

		public CultureInfo[] Cultures(GetCulturesMode mode)
		{
			ArrayList list = new ArrayList();
			if (mode == GetCulturesMode.Master)
			{
				list = new ArrayList(m_MasterProvider.Cultures);
			}
			else if (mode == GetCulturesMode.Union)
			{
				// Union keeps cultures in first-seen order and drops any that Contains finds
				// already in the list.
				foreach (ITranslatorProvider provider in m_Providers)
				{
					foreach (CultureInfo culture in provider.Cultures)
					{
						if (!list.Contains(culture))
							list.Add(culture);
					}
				}
			}
			else if (mode == GetCulturesMode.Intersect)
			{
				// Intersect starts from the first provider's list and, for each later provider,
				// removes the cultures it lacks. The loop runs backwards so RemoveAt does not skip
				// items. Example: {en, de, fr} and {de, fr, it} give {de, fr}.
				ITranslatorProvider provider = (ITranslatorProvider)m_Providers[0];
				list = new ArrayList(provider.Cultures);
				for (int k = 1; k < m_Providers.Count; k++)
				{
					provider = (ITranslatorProvider)m_Providers[k];
					ArrayList suppliedCultures = new ArrayList(provider.Cultures);
					for (int j = list.Count - 1; j >= 0; j--)
					{
						if (!suppliedCultures.Contains(list[j] as CultureInfo))
							list.RemoveAt(j);
					}
				}
			}
			return (CultureInfo[])list.ToArray(typeof(CultureInfo));
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// A provider that fails even at the default culture is skipped without notice, and the
		/// rest still load.
		/// </summary>
		private void __Reload()
		{
			Clear();
			foreach(ITranslatorProvider p in m_Providers)
				if(p != m_MasterProvider)
					try
					{
						__Reload(p);
					}
					catch
					{
					}
			try
			{
				if(m_MasterProvider != null)
					__Reload(m_MasterProvider);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Tries the current culture first and, if Load throws, the default culture; a second
		/// failure propagates to the caller's catch.
		/// </summary>
		private void __Reload(ITranslatorProvider provider)
		{
			try
			{
				provider.Load(this, this.CurrentCulture);
			}
			catch
			{
				provider.Load(this, this.DefaultCulture);
			}
		}

		private void FireCultureChanged(CultureInfo culture)
		{
			if(CultureChanged != null)
				CultureChanged(culture);
		}
		#endregion
	}
}
