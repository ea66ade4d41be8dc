using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace BraviVia.Translation
{
	/// <summary>
	/// Supplies the translation service from XML files.
	/// </summary>
	public class XmlTranslatorProvider : ITranslatorProvider
	{
		/// <summary>
		/// The working directory is read once, when the provider is made, not at each load.
		/// </summary>
		private string m_BasePath = Directory.GetCurrentDirectory();
		private string m_BaseName = "StringTable";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public XmlTranslatorProvider()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="basePath">Specify <see cref="BasePath"/> for initialling the provider.</param>
		/// <param name="baseName">Specify <see cref="BaseName"/> for initialling the provider.</param>
		public XmlTranslatorProvider(string basePath, string baseName)
		{
			this.BasePath = basePath;
			this.BaseName = baseName;
		}

		/// <summary>
		/// The base name of each string table file.
		/// </summary>
		public string BaseName
		{
			get { return m_BaseName; }
			set { m_BaseName = value; }
		}

		/// <summary>
		/// The base path which the providered sting tables is placed in.
		/// </summary>
		public string BasePath
		{
			get { return m_BasePath; }
			set { m_BasePath = value; }
		}

		string __GetFilename(CultureInfo culture)
		{
			return string.Format("{0}_{1}.xml", Path.Combine(this.BasePath, this.BaseName), culture.Name);
		}

		#region ITranslatorProvider Members

		/// <summary>
		/// Tries the culture, then its parent for a specific culture, then the translator's default
		/// culture, and throws if none exists.
		/// </summary>
		public void Load(ITranslator translator, CultureInfo culture)
		{
			string filename = __GetFilename(culture);
			// is it a child culture?
			if (!culture.IsNeutralCulture && !File.Exists(filename))
				filename = __GetFilename(culture.Parent);
			if(!File.Exists(filename))
				filename = __GetFilename(translator.DefaultCulture);
			if(!File.Exists(filename))
				throw new Exception("Language file not found!");
			XmlStringTableReader reader = new XmlStringTableReader(filename);
			reader.Read();
			foreach(DictionaryEntry de in reader.StringTable)
				translator.Set((string)de.Key, (string)de.Value);
		}

		public CultureInfo[] Cultures
		{
			get 
			{ 
				string[] files = Directory.GetFiles(this.BasePath, this.BaseName + "_*.xml");
				ArrayList list = new ArrayList(files.Length);
				foreach (string file in files)
				{
					string fn = Path.GetFileNameWithoutExtension(file);
					// The culture is the text after the last underscore, so
					// "StringTable_de-DE.xml" gives "de-DE"; a name that is not a culture makes
					// CultureInfo throw.
					int pos = fn.LastIndexOf('_');
					string lang = fn.Substring(pos+1);
					CultureInfo c = new CultureInfo(lang);
					list.Add(c);
				}
				return (CultureInfo[])list.ToArray(typeof(CultureInfo));
			}
		}
		#endregion
	}

}
