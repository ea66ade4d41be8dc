/*
 * Holds the XML element and attribute names that XmlStringTableReader compares against when
 * parsing string files; element names are compared after lowercasing.
 */
namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for Consts.
	/// </summary>
	public class Consts
	{
		public static readonly string STRINGTABLE_ELEMENT="stringtable";
		public static readonly string LANGUAGE_ATTRIBUTE="language";
		public static readonly string REFERENCE_LANGUAGE_ATTRIBUTE="reflanguage";
		public static readonly string VERSION_ATTRIBUTE="version";
		public static readonly string LANGUAGE_NAME_ATTRIBUTE="languageName";
		public static readonly string STRING_ELEMENT="string";

		public Consts()
		{
		}
	}
}
