/*
 * Writes a string table to an indented UTF-8 XML file. The root element carries the culture, an
 * optional reference culture, the language name and the version as attributes, followed by one
 * child element per entry, sorted by key. Save writes every root attribute before the first child
 * element, because XmlTextWriter only accepts attributes while a start tag is still open.
 * WriteStringAttributes lets subclasses add attributes to each entry element.
 */
using System;
using System.Globalization;
using System.Xml;

namespace BraviVia.Translation
{
	//////////////////////////////////////////////////////////////
	///	XmlStringTableWriter
	//////////////////////////////////////////////////////////////
	public class XmlStringTableWriter : StringTableWriter
	{
		public XmlStringTableWriter(string aFilename, StringTable aStringTable) : base(aFilename, aStringTable)
		{
		}

		protected override void Save()
		{
			System.Xml.XmlTextWriter writer = null;
			try
			{
				writer = new System.Xml.XmlTextWriter(filename, System.Text.Encoding.UTF8);
				writer.Formatting = System.Xml.Formatting.Indented;
				CultureInfo currentLanguage = new CultureInfo(stringTable.CultureId);
				CultureInfo referenceLanguage = new CultureInfo(stringTable.ReferenceCultureId);
				writer.WriteStartDocument();
				writer.WriteRaw("\r\n");
				writer.WriteComment(string.Format("Last updated: {0}", DateTime.Now.ToString()));
				writer.WriteRaw("\r\n");
				writer.WriteStartElement(BraviVia.Translation.Consts.STRINGTABLE_ELEMENT);
				writer.WriteAttributeString(BraviVia.Translation.Consts.LANGUAGE_ATTRIBUTE, currentLanguage.Name);
				// The reference-language attribute is written only when the reference culture
				// differs from the invariant culture, compared by LCID.
				if (CultureInfo.InvariantCulture.LCID != referenceLanguage.LCID)
				{
					writer.WriteAttributeString(BraviVia.Translation.Consts.REFERENCE_LANGUAGE_ATTRIBUTE, referenceLanguage.Name);
				}
				
				SaveCurrentLanguageName(writer);
				SaveCurrentVersion(writer);

				// Copying into a SortedList makes entries come out in key order, so the same table
				// always produces the same element order.
				System.Collections.SortedList sortedList = new System.Collections.SortedList();
				foreach (System.Collections.DictionaryEntry DE in this.StringTable)
				{
					sortedList.Add(DE.Key, DE.Value);
				}

				foreach (System.Collections.DictionaryEntry DE in sortedList)
				{
					// Keys and values are cast to string, so an entry of any other type throws
					// InvalidCastException at this point.
					string Key = (string)DE.Key;
					string Value = (string)DE.Value;
					writer.WriteStartElement(BraviVia.Translation.Consts.STRING_ELEMENT);
					WriteStringAttributes(writer, Key);
					writer.WriteString(Value);
					// WriteFullEndElement emits an explicit closing tag, so an empty value still
					// gives an open and close pair rather than a self-closing element.
					writer.WriteFullEndElement();
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			finally
			{
				if (writer != null)
				{
					writer.Flush();
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Writes attributes of the string element. It can be overriden by any derived class to add extra attributes. 
		/// 
		/// </summary>
		/// <param name="aWriter">The writer is opened</param>
		/// <param name="anId">The id attribute</param>
		protected virtual void WriteStringAttributes(System.Xml.XmlTextWriter aWriter, string anId)
		{
			aWriter.WriteAttributeString("id", anId);
		}

		/// <summary>
		/// Saves the language name
		/// </summary>
		/// <param name="aWriter">A writer</param>
		private void SaveCurrentLanguageName(System.Xml.XmlTextWriter aWriter)
		{
			// A null language name becomes an empty attribute, so the attribute is always present.
			if (this.stringTable.LanguageName != null)
				aWriter.WriteAttributeString(BraviVia.Translation.Consts.LANGUAGE_NAME_ATTRIBUTE, this.stringTable.LanguageName);
			else
				aWriter.WriteAttributeString(BraviVia.Translation.Consts.LANGUAGE_NAME_ATTRIBUTE, "");
		}

		/// <summary>
		/// Saves the current version to the xml file
		/// </summary>
		/// <param name="aWriter">The current xml writer</param>
		private void SaveCurrentVersion(System.Xml.XmlTextWriter aWriter)
		{
			// save the current (maximum) version
			System.Version SchemaVersion = BraviVia.Translation.XmlSchemaVersion.GetSchemaVersion();
			if (stringTable.Version == null)
			{
				aWriter.WriteAttributeString(BraviVia.Translation.Consts.VERSION_ATTRIBUTE, SchemaVersion.ToString());
			}
			else
			{
				// Only major numbers are compared: table 3.0 against schema 2.5 throws, while 2.9
				// passes. The exception propagates through the finally block in Save, which
				// flushes and closes the partly written file.
				if (stringTable.Version.Major > SchemaVersion.Major)
				{
					aWriter.WriteAttributeString(BraviVia.Translation.Consts.VERSION_ATTRIBUTE, stringTable.Version.ToString());
					string sMsg = "The xml version " + stringTable.Version.ToString() + " is not supported by schema version " + SchemaVersion.ToString();
					throw new ApplicationException(sMsg);
				}

				aWriter.WriteAttributeString(BraviVia.Translation.Consts.VERSION_ATTRIBUTE, stringTable.Version.ToString());
			}
		}
	}
}
