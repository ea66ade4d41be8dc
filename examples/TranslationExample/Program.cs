using System;
using System.Globalization;
using System.IO;
using BraviVia.Translation;

namespace TranslationExample
{
	/// <summary>
	/// Loads the "Example" string table of a culture from the folder given on the command line,
	/// prints a few translated strings, and writes the table back out beside it.
	/// Usage: TranslationExample.exe FOLDER [CULTURE]
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: TranslationExample.exe FOLDER [CULTURE]");
				return 2;
			}
			CultureInfo culture = new CultureInfo(args.Length > 1 ? args[1] : "en");

			LanguageManager lm = new LanguageManagerLocal();
			lm.BasePath = args[0];
			if (!lm.LoadResource("Example", culture))
			{
				Console.WriteLine("Cannot load the table: " + lm.GetLastError().Message);
				return 1;
			}
			Console.WriteLine("Language: " + lm.LanguageName);
			foreach (string id in new string[] { "greeting", "question", "farewell" })
				Console.WriteLine("{0} = {1}", id, lm.GetString(id));

			XmlStringTableReader reader = new XmlStringTableReader(Path.Combine(args[0], "Example_" + lm.CurrentCulture.Name + ".xml"));
			reader.Read();
			string output = Path.Combine(Path.GetTempPath(), "Example_" + lm.CurrentCulture.Name + ".written.xml");
			new XmlStringTableWriter(output, reader.StringTable).Write();
			Console.WriteLine("Written: " + output);
			return 0;
		}
	}
}
