using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraviVia.Tests
{
	/// <summary>
	/// A temp folder for one test, with a helper that writes string table files into it.
	/// </summary>
	public sealed class TestFolder : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "braviviatest_" + Guid.NewGuid().ToString("N"));

		public TestFolder()
		{
			Directory.CreateDirectory(Path);
		}

		public string File(string name)
		{
			return System.IO.Path.Combine(Path, name);
		}

		/// <summary>Writes a string table: attributes of the root element, then id/value pairs.</summary>
		public string Table(string name, string rootAttributes, params string[] idValues)
		{
			string xml = "<stringtable " + rootAttributes + ">";
			for (int i = 0; i < idValues.Length; i += 2)
				xml += string.Format("<string id=\"{0}\">{1}</string>", idValues[i], idValues[i + 1]);
			System.IO.File.WriteAllText(File(name), xml + "</stringtable>");
			return File(name);
		}

		public void Dispose()
		{
			try { Directory.Delete(Path, true); } catch (IOException) { }
		}
	}
}
