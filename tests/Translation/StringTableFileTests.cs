/*
 * Tests that string tables survive a write and read through XML, that the writer and reader raise
 * errors for a missing culture, missing attributes or an unsupported version, and that a form
 * designer keeps its resource file up to date as component properties and names change. Each test
 * works inside a TestFolder that is disposed when the test ends. The static Read helper builds a
 * reader, calls Read and only then takes StringTable, the order these tests use for every load.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Windows.Forms;
using BraviVia.Translation;
using Xunit;

namespace BraviVia.Tests.Translation
{
	public class StringTableFileTests
	{
		[Fact]
		public void WrittenTableReadsBackWithSchemaVersion()
		{
			using (TestFolder dir = new TestFolder())
			{
				StringTable table = new StringTable();
				table.CultureId = new CultureInfo("de").LCID;
				table.ReferenceCultureId = new CultureInfo("en").LCID;
				table.LanguageName = "Deutsch";
				// The ampersand must be escaped in XML, so this checks that it comes back
				// unchanged; keys are also added out of order.
				table.AddString("b", "Zwei & drei");
				table.AddString("a", "Eins");
				// An empty value must read back as an empty string, not as null.
				table.AddString("e", "");
				new XmlStringTableWriter(dir.File("t_de.xml"), table).Write();

				XmlStringTableReader reader = new XmlStringTableReader(dir.File("t_de.xml"));
				reader.Read();
				StringTable read = reader.StringTable;
				// The table never set a Version, yet it reads back as 1.0, so the writer stamps
				// the schema version itself.
				Assert.Equal(new Version(1, 0), read.Version);
				Assert.Equal("Deutsch", read.LanguageName);
				Assert.Equal(table.CultureId, read.CultureId);
				Assert.Equal(table.ReferenceCultureId, read.ReferenceCultureId);
				Assert.Equal("Zwei & drei", read.GetString("b"));
				Assert.Equal("Eins", read.GetString("a"));
				Assert.Equal("", read.GetString("e"));

				// This file is written by hand with no version or languageName attribute and is
				// still accepted; the self-closing element reads as an empty string.
				System.IO.File.WriteAllText(dir.File("s_en.xml"), "<stringtable language=\"en\"><string id=\"e\"/><string id=\"a\">A</string></stringtable>");
				read = Read(dir.File("s_en.xml"));
				Assert.Equal("", read.GetString("e"));
				Assert.Equal("A", read.GetString("a"));
			}
		}

		[Fact]
		public void WriterRejectsATableWithoutCultureOrWithANewerVersion()
		{
			using (TestFolder dir = new TestFolder())
			{
				StringTable table = new StringTable();
				// A new table has no culture set, so Write must throw.
				Assert.Throws<ApplicationException>(() => new XmlStringTableWriter(dir.File("x.xml"), table).Write());
				table.CultureId = new CultureInfo("en").LCID;
				table.Version = new Version(2, 0);
				// The culture is now set, so this throw comes from version 2.0 being newer than
				// the writer handles.
				Assert.Throws<ApplicationException>(() => new XmlStringTableWriter(dir.File("x.xml"), table).Write());
			}
		}

		/// <summary>
		/// Each case drops or changes one attribute, and the error message must name the missing
		/// attribute or say "not supported".
		/// </summary>
		[Theory]
		[InlineData("language=\"en\" version=\"2.0\" languageName=\"English\"", "not supported")]
		[InlineData("language=\"en\" version=\"1.0\"", "'languageName'")]
		[InlineData("version=\"1.0\" languageName=\"English\"", "'language'")]
		public void ReaderChecksRequiredAttributesAndVersion(string attributes, string message)
		{
			using (TestFolder dir = new TestFolder())
			{
				XmlStringTableReader reader = new XmlStringTableReader(dir.Table("t_en.xml", attributes, "a", "A"));
				XmlStringTableReaderException e = Assert.Throws<XmlStringTableReaderException>(() => reader.Read());
				Assert.Contains(message, e.Message);
			}
		}

		[Fact]
		public void DesignerKeepsTheResourceFileInStep()
		{
			using (TestFolder dir = new TestFolder())
			{
				// The table starts with an unrelated entry so the test can check that a rename
				// leaves other keys alone.
				string file = dir.Table("Form_en.xml", "language=\"en\"", "other.Text", "Other");
				using (DesignSurface surface = new DesignSurface())
				{
					IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));
					host.CreateComponent(typeof(Form), "form");
					IComponent localizable = host.CreateComponent(typeof(LocalizableComponent), "localizer");
					LocalizableDesigner designer = (LocalizableDesigner)host.GetDesigner(localizable);
					designer.ResourceFilename = file;

					// a second form with a resource file of its own
					string otherFile = dir.Table("Other_en.xml", "language=\"en\"", "x.Text", "X");
					// A second form with its own file checks that changes on the first form do not
					// leak into another designer's file.
					DesignSurface otherSurface = new DesignSurface();
					IDesignerHost otherHost = (IDesignerHost)otherSurface.GetService(typeof(IDesignerHost));
					otherHost.CreateComponent(typeof(Form), "form");
					((LocalizableDesigner)otherHost.GetDesigner(otherHost.CreateComponent(typeof(LocalizableComponent), "localizer"))).ResourceFilename = otherFile;

					Button button = (Button)host.CreateComponent(typeof(Button), "button1");
					// Setting Text through the property descriptor lets the design surface hear of
					// the change, which is what makes the designer write button1.Text to the file.
					TypeDescriptor.GetProperties(button)["Text"].SetValue(button, "Press");
					Assert.Equal("Press", Read(file).GetString("button1.Text"));

					// Renaming the site moves the entry from button1.Text to okButton.Text.
					button.Site.Name = "okButton";
					StringTable table = Read(file);
					Assert.Equal("Press", table.GetString("okButton.Text"));
					Assert.Null(table.GetString("button1.Text"));
					Assert.Equal("Other", table.GetString("other.Text"));
					Assert.Null(Read(otherFile).GetString("okButton.Text"));
					otherSurface.Dispose();
				}
			}
		}

		static StringTable Read(string file)
		{
			XmlStringTableReader reader = new XmlStringTableReader(file);
			reader.Read();
			return reader.StringTable;
		}
	}
}
