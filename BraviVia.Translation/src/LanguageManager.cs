/*
 * Wraps one LanguageResource as a shared string source: GetInstance creates a single instance on
 * first call and returns it afterwards. LoadResource stores the main resource name and replaces
 * the whole table, while AddResource merges more files into it and remembers them. ChangeLanguage
 * and Reload replay that sequence for another culture, loading the main file first so the added
 * files are merged on top. Load failures are not thrown from this class; they return false and
 * leave the exception in GetLastError.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for LanguageManager.
	/// </summary>
	public class LanguageManager
	{
		private LanguageResource m_resource=null;
		private string m_resourceName=null;
		private string basePath=null;

		private Exception lastError=null;

		private bool forceEmptyString=false;

		private static LanguageManager theLanguageManager=null;

		internal class ResPath
		{
			public string m_dir;
			public string m_resname;

			public ResPath(string dir, string resname)
			{
				m_dir=dir;
				m_resname=resname;
			}

		}

		ArrayList m_AdditionalResources = new ArrayList();


		private ArrayList customStringProcessors = new ArrayList();

		protected LanguageManager()
		{
			m_resource=new LanguageResource();
		}

		public static LanguageManager GetInstance()
		{
			if (theLanguageManager==null)
			{
				theLanguageManager=new LanguageManager();
			}

			return theLanguageManager;
		}

		public string BasePath
		{
			get { return basePath; }
			set { basePath=value; }
		}

		public bool ForceEmptyString
		{
			get { return forceEmptyString; }
			set { forceEmptyString=value; }
		}

		public CultureInfo CurrentCulture
		{
			get 
			{
				return m_resource.Culture;
			}
		}

		public string LanguageName
		{
			get 
			{
				return m_resource.Culture.DisplayName;
			}
		}

		/// <summary>
		/// A missing id yields null, unless ForceEmptyString is set, in which case the caller gets
		/// an empty string instead.
		/// </summary>
		public string GetString(string anId)
		{
			string str=m_resource.GetString(anId);

			if (str==null && forceEmptyString)
			{
				str=string.Empty;
			}

			return str;
		}

		public void SetString(string anId, string aValue)
		{
			m_resource.SetString(anId, aValue);
		}

		public void RemoveString(string anId)
		{
			m_resource.RemoveString(anId);
		}

		public void Register(ICustomI18nProcessor aProcessor)
		{
			customStringProcessors.Add(aProcessor);
		}

		public bool LoadResource(string aResourceName, CultureInfo aCultureInfo)
		{
			m_resourceName=aResourceName;

			return _LoadResource(BasePath, m_resourceName, aCultureInfo, true);
		}

		/// <summary>
		/// A null path falls back to BasePath and a null culture to the current one. The pair is
		/// remembered only when the load succeeds, so ChangeLanguage replays only files that once
		/// loaded.
		/// </summary>
		public bool AddResource(string aPathName, string aResourceName, CultureInfo aCultureInfo)
		{
			if (aPathName==null)
				aPathName = this.BasePath;

			if (aCultureInfo==null)
				aCultureInfo = this.CurrentCulture;

			if (_LoadResource(aPathName, aResourceName, aCultureInfo, false) == false)
				return false;

			m_AdditionalResources.Add(new ResPath(aPathName, aResourceName));

			return true;
		}

		/// <summary>
		/// The main resource name is kept, so a later ChangeLanguage still reloads the main file
		/// but no longer reloads the added ones.
		/// </summary>
		public void Clear()
		{
			m_resource.Clear();
			m_AdditionalResources.Clear();
		}

		/// <summary>
		/// A failed file does not stop the loop, so every remembered resource is tried; one failure
		/// is enough to make the result false.
		/// </summary>
		public bool ChangeLanguage(CultureInfo aCultureInfo)
		{
			// try to change
			bool result = _LoadResource(BasePath, m_resourceName, aCultureInfo, true);

			// try to change the rest of the resources
			foreach (ResPath res in m_AdditionalResources)
				if (_LoadResource(res.m_dir, res.m_resname, aCultureInfo, false) == false)
					result = false;

			return result;
		}

		public bool Reload()
		{
			CultureInfo cultureInfo=m_resource.Culture;

			if (cultureInfo==null)
				return false;

			return ChangeLanguage(cultureInfo);
		}

		public Exception GetLastError()
		{
			return lastError;
		}

		public void SetControlText(Control aParentControl)
		{
			m_resource.SetControlText(aParentControl, customStringProcessors);
		}

		public void SetResource(LanguageResource aResource)
		{
			if (aResource==null)
			{
				return;
			}

			CultureInfo cultureInfo=aResource.Culture;

			// A resource whose culture is still the invariant LCID that a new StringTable starts
			// with is ignored, just like a null one.
			if (cultureInfo==null || cultureInfo.LCID==CultureInfo.InvariantCulture.LCID)
			{
				return;
			}

			m_resource=aResource;
		}

		/// <summary>
		/// Every load goes through here, so a missing base path, a missing file or bad XML becomes
		/// a false result with lastError set.
		/// </summary>
		private bool _LoadResource(string aPathName, string aResourceName, CultureInfo aCultureInfo, bool bClearExisting)
		{
			try
			{
				m_resource.LoadResource(aPathName, aResourceName, aCultureInfo, bClearExisting);
			}
			catch (Exception e)
			{
				lastError=e;

				return false;
			}

			return true;
		}
	}
}
