/*
 * Loads per-culture XML string files into one StringTable and answers lookups from it.
 * LoadResource builds a file name from the path, resource name and culture, falls back to the
 * parent culture, and reads the file. It then fills gaps from the reference culture's file before
 * either replacing the held table or merging into it. A nested reader subclass does the gap
 * filling by writing into the already loaded table.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;

namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for LanguageResource.
	/// </summary>
	public class LanguageResource
	{
		private StringTable stringTable=new StringTable();

		/// <summary>
		/// Its overrides make clearing and culture setting do nothing, so Read adds to the table
		/// passed in without wiping it or changing its culture ids.
		/// </summary>
		class ReferenceXmlStringTableReader : XmlStringTableReader
		{
			public ReferenceXmlStringTableReader(string aFilename, StringTable aLoadedStringTable) : base(aFilename)
			{
				stringTable=aLoadedStringTable;
			}

			/// <summary>
			/// Only ids missing from the loaded table are taken, so translated strings are never
			/// replaced by reference ones.
			/// </summary>
			protected override void AddString()
			{
				string str=stringTable.GetString(currentId);

				if (str==null)
				{
					stringTable.AddString(currentId, currentValue);
				}
			}

			protected override void ClearStringTable()
			{
			}

			protected override void SetCultureId(int aCultureId)
			{
			}

			protected override void SetReferenceCultureId(int aReferenceCultureId)
			{
			}
		}

		public CultureInfo Culture
		{
			get 
			{
				if (stringTable==null)
					return null;

				// A new CultureInfo is built from the stored LCID on each call.
				return new CultureInfo(stringTable.CultureId);
			}
		}

		public string GetString(string anId)
		{
			if (stringTable==null)
				return null;

			return stringTable.GetString(anId);
		}

		public void SetString(string anId, string aValue)
		{
			if (stringTable!=null)
				stringTable.SetString(anId, aValue);
		}

		public void RemoveString(string anId)
		{
			if (stringTable!=null)
				stringTable.RemoveString(anId);
		}

		public void Clear()
		{
			if (stringTable!=null)
				stringTable.Clear();
		}

		public void LoadResource(
			string aBasePath, 
			string aResourceName, 
			CultureInfo aCultureInfo, 
			bool bClearExisting) 
		{
			// is the resource exists?
			string filename=GetResourceFilename(aBasePath, aResourceName, aCultureInfo);

			// is it a child culture?
			CultureInfo parentCulture;

			// Example: for culture de-DE with no strings_de-DE.xml, the name becomes
			// strings_de.xml. Its existence is not checked here, so a missing parent file surfaces
			// as the reader's FileNotFoundException.
			if (!aCultureInfo.IsNeutralCulture && !File.Exists(filename))
			{
				parentCulture=aCultureInfo.Parent;

				filename=GetResourceFilename(aBasePath, aResourceName, parentCulture);
			}

			// reading
			StringTable loadedStringTable=ReadResource(filename, bClearExisting);

			// new file with a reference ??
			int referenceCultureId=loadedStringTable.ReferenceCultureId;

			// A table whose reflanguage attribute was absent keeps the invariant LCID and skips
			// this step.
			if (referenceCultureId!=CultureInfo.InvariantCulture.LCID)
			{
				filename=GetResourceFilename(aBasePath, aResourceName, new CultureInfo(referenceCultureId));

				LanguageResource.ReferenceXmlStringTableReader referenceSTReader=new ReferenceXmlStringTableReader(filename, loadedStringTable);

				referenceSTReader.Read();
			}

			if (bClearExisting) 
			{
				SetStringTable(loadedStringTable);
			}
			else
			{
				AddStringsToCurrentStringTable(loadedStringTable);
			}
		}

		public void SetStringTable(StringTable aStringTable)
		{
			if (aStringTable==null)
				return;

			stringTable=aStringTable;
		}

		private void AddStringsToCurrentStringTable(StringTable t)
		{
			if (t!=null)
			{
				if (stringTable==null)
				{
					stringTable=t;
				}
				else
				{
					string id;

					// Each incoming id replaces any existing one; DeleteString ignores absent ids,
					// so AddString never meets a duplicate. The current table keeps its own
					// culture ids.
					foreach (DictionaryEntry de in t)
					{
						id = (string)de.Key;
						stringTable.DeleteString(id);
						stringTable.AddString(id, (string)de.Value);
					}
				}
			}
		}

		public void SetControlText(Control aParentControl, ArrayList customI18nProcessors)
		{
			if (stringTable==null)
				return ;

			stringTable.SetControlText(aParentControl, customI18nProcessors);
		}

		private string GetResourceFilename(string aBasePath, string aResourceName, CultureInfo aCultureInfo)
		{
			if (aBasePath==null) 
			{
				throw new ApplicationException("There isn't set a base path for this language resource.");
			}

			// Example: base lang, name app and culture fr-FR give lang\app_fr-FR.xml on Windows.
			string filename=string.Format("{0}_{1}.xml", Path.Combine(aBasePath, aResourceName), aCultureInfo.Name);

			return filename;
		}

		private StringTable ReadResource(string aFilename, bool bClearExisting)
		{
			if (aFilename==null)
				throw new ApplicationException("Filename cannot be null");

			XmlStringTableReader stringTableReader=new XmlStringTableReader(aFilename);

			stringTableReader.Read();

			StringTable stringTable=stringTableReader.StringTable;

			// A new StringTable starts at the invariant LCID, so a table passes only after its
			// language attribute has set a real culture.
			if (!stringTable.IsCultureSet()) 
			{
				throw new ApplicationException("In the string table isn't set a culture identifier.");
			}

			return stringTable;
		}
	}
}
