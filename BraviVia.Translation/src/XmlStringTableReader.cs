/*
 * Reads a string file node by node with XmlTextReader. The stringtable element supplies the
 * culture, optional reference culture, version and language name, and each string element adds one
 * id and value. Values are stored through virtual hooks such as AddString and SetCultureId, which
 * lets a subclass redirect them. The culture set here is what StringTable.IsCultureSet later
 * checks.
 */
using System;
using System.Xml;
using System.Globalization;

namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for XmlStringTableReader.
	/// </summary>
	public class XmlStringTableReader : StringTableReader
	{
		//xml reader
		protected string currentId;
		/// <summary>
		/// Set first from the element's Value and then from its text node; it is reset, together
		/// with currentId, once the string is stored.
		/// </summary>
		protected string currentValue;

		public XmlStringTableReader(string aFilename) : base(aFilename)
		{
		}

		protected override void Load()
		{
			XmlTextReader r=new XmlTextReader(filename);

			r.WhitespaceHandling=WhitespaceHandling.None;
			// With no resolver, external resources referenced from the file are not fetched.
			r.XmlResolver=null;

			// The finally block closes the file even when a duplicate id or a missing attribute
			// aborts parsing.
			try
			{
				while (r.Read())
				{
					ParseNode(r);
				}
			}
			finally
			{
				r.Close();
			}
		}

		protected virtual void GetStringAttributes(XmlTextReader aReader)
		{
			currentId=GetAttribute(aReader, "id", true);
		}

		protected virtual void AddString()
		{
			stringTable.AddString(currentId, currentValue);
		}

		protected virtual void SetCultureId(int aCultureId)
		{
			stringTable.CultureId=aCultureId;
		}

		protected virtual void SetReferenceCultureId(int aReferenceCultureId)
		{
			stringTable.ReferenceCultureId=aReferenceCultureId;
		}

		protected void ParseNode(XmlTextReader aReader)
		{
			string elementName=null;

			switch (aReader.NodeType)
			{
				case XmlNodeType.Element:
					// Lowercased, so element names match without regard to case; attribute names
					// are not lowercased and must match exactly.
					elementName=aReader.Name.ToLower();

					if (elementName==Consts.STRINGTABLE_ELEMENT)
					{
						// language attribute
						string language=GetAttribute(aReader, Consts.LANGUAGE_ATTRIBUTE, true);

						if (language!=null) 
						{
							CultureInfo cultureInfo=new CultureInfo(language);

							SetCultureId(cultureInfo.LCID);
						}

						// reference language attribute
						string referenceLanguage=GetAttribute(aReader, Consts.REFERENCE_LANGUAGE_ATTRIBUTE, false);

						if (referenceLanguage!=null) 
						{
							CultureInfo cultureInfo=new CultureInfo(referenceLanguage);

							SetReferenceCultureId(cultureInfo.LCID);
						}

						// version
						string version=GetAttribute(aReader, Consts.VERSION_ATTRIBUTE, false);

						// Without a version attribute, languageName stays optional.
						bool isLanguageNameMandatory=false;

						if (version!=null)
						{
							// cache version
							Version v=XmlSchemaVersion.CreateVersion(version);

							SetVersion(v);

							isLanguageNameMandatory=IsLanguageNameMandatory(v, aReader);
						}

						// languageName
						string languageName=GetAttribute(aReader, Consts.LANGUAGE_NAME_ATTRIBUTE, isLanguageNameMandatory);
						if (languageName!=null)
						{
							SetLanguageName(languageName);
						}
					}
					else if (elementName==Consts.STRING_ELEMENT)
					{
						// A string element without an id throws here, because id is required.
						GetStringAttributes(aReader);

						currentValue=aReader.Value;

						// An empty element has no end tag, so its empty string is stored here.
						if (aReader.IsEmptyElement)
						{
							AddString();
							currentId=null;
							currentValue=null;
						}
					}

					break;

				case XmlNodeType.EndElement:
					elementName=aReader.Name.ToLower();

					// A string with content is stored at its end tag, and only when it had an id.
					if (elementName==Consts.STRING_ELEMENT) 
					{
						// Example: a string element with id ok and text OK sets currentId at its
						// start tag and currentValue at the text node, and is stored here as ok =
						// OK.
						if (currentId!=null)
						{
							AddString();
							currentId=null;
							currentValue=null;
						}
					}

					break;

				case XmlNodeType.Text:
				case XmlNodeType.SignificantWhitespace:
					currentValue=aReader.Value;
					break;
				default:
					break;
			}
		}

		protected string GetAttribute(XmlTextReader reader, string aName, bool isRequired)
		{
			string attribute=reader.GetAttribute(aName);

			if (attribute!=null)
			{
				// Values are trimmed, so a language attribute with surrounding spaces still names
				// a culture.
				return attribute.Trim();
			}
			else if (isRequired)
			{
				throw new XmlStringTableReaderException(string.Format("The required '{0}' attribute is missing.", aName), reader);
			}

			return null;
		}

		private void SetVersion(Version aVersion)
		{
			stringTable.Version=aVersion;
		}

		private void SetLanguageName(string aLanguageName)
		{
			stringTable.LanguageName=aLanguageName;
		}

		private bool IsLanguageNameMandatory(Version aVersion, XmlTextReader aReader)
		{
			bool result=false;

			Version schemaVersion=XmlSchemaVersion.GetSchemaVersion();

			if (schemaVersion==null)
			{
				throw new XmlStringTableReaderException("The XMLSchemaVersion attribute of the current assembly is not set!", aReader);
			}

			if (aVersion!=null)
			{
				// Only the major numbers are compared. With schema 2.x, a file of version 1.5 or
				// 2.9 must carry languageName, while 3.0 is rejected.
				if (aVersion.Major>schemaVersion.Major)
				{
					string msg="The xml version " + aVersion.ToString() + " is not supported by schema version " + schemaVersion.ToString();
					throw new XmlStringTableReaderException(msg, aReader);
				}
				else if (aVersion.Major<=schemaVersion.Major)
				{
					result=true;
				}
			}

			return result;
		}
	}
}
