/*
 * Maps string ids to values in a Hashtable, together with the culture, reference culture, version
 * and language name read from a string file. The invariant LCID in either culture id means unset,
 * which IsCultureSet and IsReferenceCultureSet test. Enumeration yields the Hashtable's
 * DictionaryEntry pairs, and SetControlText applies the strings to a control tree.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;


namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for StringTable.
	/// </summary>
	public class StringTable : IEnumerable
	{
		protected int cultureId;
		protected int referenceCultureId;

		protected Version version;
		protected string languageName=null;

		protected Hashtable stringTable;

		public StringTable()
		{
			stringTable=new Hashtable();

			cultureId=referenceCultureId=CultureInfo.InvariantCulture.LCID;
		}

		public int CultureId
		{
			get { return cultureId; }
			set { cultureId=value; }
		}

		public int ReferenceCultureId
		{
			get { return referenceCultureId; }
			set { referenceCultureId=value; }
		}

		public Version Version
		{
			get { return version; }
			set { version=value; }
		}

		public string LanguageName
		{
			get { return languageName; }
			set { languageName=value; }
		}

		public void Clear()
		{
			stringTable.Clear();
		}

		/// <summary>
		/// Unlike SetString, this throws on a duplicate id; the XML reader uses it, so a file that
		/// repeats an id fails to load.
		/// </summary>
		public void AddString(string anId, string aValue)
		{
			if (anId==null) 
			{
				throw new StringTableException("The string id cannot be null");
			}

			if (stringTable.ContainsKey(anId)) 
			{
				throw new StringTableException(string.Format("There is already a string with <{0}> id in the string table", anId));
			}

			stringTable.Add(anId, aValue);
		}

		public void SetString(string anId, string aValue)
		{
			if (anId==null) 
			{
				throw new StringTableException("The string id cannot be null");
			}

			stringTable[anId]=aValue;
		}

		public void RemoveString(string anId)
		{
			if (anId==null) 
			{
				throw new StringTableException("The string id cannot be null");
			}

			if (!stringTable.ContainsKey(anId)) 
			{
				throw new StringTableException(string.Format("There isn't a string with <{0}> id in the string table", anId));
			}

			stringTable.Remove(anId);
		}

		/// <summary>
		/// Returns null for an unknown id; a null id makes the Hashtable indexer throw
		/// ArgumentNullException.
		/// </summary>
		public string GetString(string anId)
		{
			return (string)stringTable[anId];
		}

		public IEnumerator GetEnumerator()
		{
			return stringTable.GetEnumerator();
		}

		public bool IsCultureSet()
		{
			return !(cultureId==CultureInfo.InvariantCulture.LCID);
		}

		public bool IsReferenceCultureSet()
		{
			return !(referenceCultureId==CultureInfo.InvariantCulture.LCID);
		}

		public void SetControlText(Control aParentControl)
		{
			SetControlText(aParentControl, new ArrayList());
		}

		/// <summary>
		/// Works depth-first, children before their parent. For a form MainForm holding okButton,
		/// okButton's processors run and okButton.Text is applied before MainForm's. A missing key
		/// leaves the control's text as it was.
		/// </summary>
		internal void SetControlText(Control aParentControl, ArrayList customStringProcessors)
		{
			Control.ControlCollection controls=aParentControl.Controls;

			foreach (Control c in controls)
			{
				SetControlText(c, customStringProcessors);
			}

			foreach (ICustomI18nProcessor processor in customStringProcessors)
			{
				processor.Localize(aParentControl);
			}

			string key=string.Format("{0}.Text", aParentControl.Name);

			string val=GetString(key);

			if (val!=null) 
			{
				aParentControl.Text=val;
			}
		}

		/// <summary>
		/// Unlike RemoveString, this ignores an absent id, which the merge in LanguageResource
		/// depends on.
		/// </summary>
		public virtual void DeleteString(string anId)
		{
			stringTable.Remove(anId);
		}
	}
}
