/*
 * Tests LanguageManager loading XML string tables written by TestFolder.Table. Each file is named
 * by base name, underscore and culture name and is read from BasePath. Covered are an added table
 * layered over a loaded one, switching and reloading languages, and fallback from a specific
 * culture to its parent and to a reference language. Also covered are the rejection of bad tables
 * and filling a control tree with texts.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using BraviVia.Translation;
using Xunit;

namespace BraviVia.Tests.Translation
{
	public class LanguageManagerTests
	{
		[Fact]
		public void LoadsAddsChangesAndReloadsTables()
		{
			using (TestFolder dir = new TestFolder())
			{
				dir.Table("Lang_en.xml", "language=\"en\"", "hello", "Hello", "bye", "Bye");
				dir.Table("Lang_de.xml", "language=\"de\"", "hello", "Hallo", "bye", "Tschuess");
				dir.Table("Extra_en.xml", "language=\"en\"", "extra", "Extra", "bye", "Goodbye");
				dir.Table("Extra_de.xml", "language=\"de\"", "extra", "Zusatz");
				LanguageManager lm = new LanguageManagerLocal();
				lm.BasePath = dir.Path;

				Assert.True(lm.LoadResource("Lang", new CultureInfo("en")));
				// The added table is read for the current language and wins over the first table
				// for shared ids, so "bye" reads Goodbye.
				Assert.True(lm.AddResource(null, "Extra", null));
				Assert.Equal("Goodbye", lm.GetString("bye"));
				Assert.Equal("Extra", lm.GetString("extra"));

				// Changing the language reloads every loaded table for German, including the added
				// one.
				Assert.True(lm.ChangeLanguage(new CultureInfo("de")));
				Assert.Equal("de", lm.CurrentCulture.Name);
				Assert.Equal("Hallo", lm.GetString("hello"));
				Assert.Equal("Zusatz", lm.GetString("extra"));

				// SetString and RemoveString change only the loaded strings. Reload reads the
				// files again and brings back the file values.
				lm.SetString("hello", "Servus");
				lm.RemoveString("bye");
				Assert.Null(lm.GetString("bye"));
				Assert.True(lm.Reload());
				Assert.Equal("Hallo", lm.GetString("hello"));
				Assert.Equal("Zusatz", lm.GetString("extra"));

				lm.Clear();
				Assert.Null(lm.GetString("hello"));
			}
		}

		[Fact]
		public void SpecificCultureFallsBackToItsParentAndAMissingFileIsTheLastError()
		{
			using (TestFolder dir = new TestFolder())
			{
				dir.Table("Lang_de.xml", "language=\"de\"", "hello", "Hallo");
				LanguageManager lm = new LanguageManagerLocal();
				lm.BasePath = dir.Path;

				// No de-AT file exists, so loading falls back to the parent culture de.
				Assert.True(lm.LoadResource("Lang", new CultureInfo("de-AT")));
				Assert.Equal("Hallo", lm.GetString("hello"));

				// A failed change keeps the German strings loaded and stores a
				// FileNotFoundException as the last error.
				Assert.False(lm.ChangeLanguage(new CultureInfo("fr")));
				Assert.IsType<FileNotFoundException>(lm.GetLastError());
				Assert.Equal("Hallo", lm.GetString("hello"));
			}
		}

		[Fact]
		public void ReferenceLanguageFillsOnlyMissingIds()
		{
			using (TestFolder dir = new TestFolder())
			{
				dir.Table("Lang_en.xml", "language=\"en\"", "hello", "Hello", "only", "Only in English");
				// The reflanguage attribute fills ids missing from the German table from the
				// English one, while CurrentCulture stays de.
				dir.Table("Lang_de.xml", "language=\"de\" reflanguage=\"en\"", "hello", "Hallo");
				LanguageManager lm = new LanguageManagerLocal();
				lm.BasePath = dir.Path;

				Assert.True(lm.LoadResource("Lang", new CultureInfo("de")));
				Assert.Equal("Hallo", lm.GetString("hello"));
				Assert.Equal("Only in English", lm.GetString("only"));
				Assert.Equal("de", lm.CurrentCulture.Name);
			}
		}

		[Fact]
		public void ForceEmptyStringGivesEmptyForMissingIds()
		{
			LanguageManager lm = new LanguageManagerLocal();
			Assert.Null(lm.GetString("none"));
			// A missing id gives null by default, and ForceEmptyString turns that into an empty
			// string.
			lm.ForceEmptyString = true;
			Assert.Equal(string.Empty, lm.GetString("none"));
		}

		[Fact]
		public void TablesWithoutLanguageOrWithADuplicateIdAreRejected()
		{
			using (TestFolder dir = new TestFolder())
			{
				dir.Table("NoLang_en.xml", "", "a", "A");
				dir.Table("Dup_en.xml", "language=\"en\"", "a", "A", "a", "B");
				LanguageManager lm = new LanguageManagerLocal();
				lm.BasePath = dir.Path;

				// A root without a language attribute fails with a reader exception and a
				// duplicate id fails with a table exception. In both cases LoadResource returns
				// false and keeps the error for GetLastError.
				Assert.False(lm.LoadResource("NoLang", new CultureInfo("en")));
				Assert.IsType<XmlStringTableReaderException>(lm.GetLastError());
				Assert.False(lm.LoadResource("Dup", new CultureInfo("en")));
				Assert.IsType<StringTableException>(lm.GetLastError());
			}
		}

		/// <summary>
		/// Marks each control it is given and sets the control's text.
		/// </summary>
		class Marker : ICustomI18nProcessor
		{
			public void Localize(Control ctrl)
			{
				ctrl.Tag = "seen";
				ctrl.Text = "custom";
			}
		}

		[Fact]
		public void SetControlTextFillsTheControlTreeAfterCustomProcessors()
		{
			using (TestFolder dir = new TestFolder())
			{
				dir.Table("Lang_en.xml", "language=\"en\"", "okButton.Text", "OK", "mainForm.Text", "Main");
				LanguageManager lm = new LanguageManagerLocal();
				lm.BasePath = dir.Path;
				lm.LoadResource("Lang", new CultureInfo("en"));
				lm.Register(new Marker());

				using (Form form = new Form())
				{
					form.Name = "mainForm";
					Button ok = new Button();
					ok.Name = "okButton";
					Label other = new Label();
					other.Name = "other";
					form.Controls.Add(ok);
					form.Controls.Add(other);

					// The processor runs before the table lookup. Controls with a "Name.Text" id
					// in the table end up with the table text, while "other" keeps the processor's
					// text.
					lm.SetControlText(form);

					Assert.Equal("Main", form.Text);
					Assert.Equal("OK", ok.Text);
					Assert.Equal("custom", other.Text);
					Assert.Equal("seen", other.Tag);
				}
			}
		}
	}
}
