/*
 * Tests the Translator: providers that load per-culture XML files, the master provider winning on
 * shared keys, what a missed key returns, the three ways of listing cultures, and the static
 * helpers for TString, enums, control trees and byte or bitrate text. Translator.Global is shared
 * by every test, so the tests that use it clear it first or in a finally block. InvariantText
 * fixes the thread culture and the failure mode so that formatted numbers and unit names can be
 * compared exactly.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using BraviVia.Translation;
using Xunit;

namespace BraviVia.Tests.Translation
{
	public class TranslatorTests
	{
		[Fact]
		public void ProvidersLoadTheCurrentCultureAndTheMasterWins()
		{
			using (TestFolder dir = new TestFolder())
			{
				dir.Table("Master_en.xml", "language=\"en\"", "title", "Master title");
				dir.Table("Master_de.xml", "language=\"de\"", "title", "Haupttitel");
				dir.Table("Other_de.xml", "language=\"de\"", "title", "Anderer", "only", "Nur hier");
				Translator t = new Translator();
				// There is no de-CH file, yet the German strings load, so the neutral culture de
				// is used.
				t.CurrentCulture = new CultureInfo("de-CH");
				CultureInfo changed = null;
				t.CultureChanged += delegate(CultureInfo c) { changed = c; };

				XmlTranslatorProvider master = new XmlTranslatorProvider(dir.Path, "Master");
				// Both providers have "title"; passing true marks this one as master, and its
				// value wins.
				t.Add(master, true);
				t.Add(new XmlTranslatorProvider(dir.Path, "Other"), false);
				Assert.Equal("Haupttitel", t.Localize("title"));
				Assert.Equal("Nur hier", t.Localize("only"));

				// fr has no file: each provider falls back to the default culture (en); Other has
				// none and loads nothing.
				t.CurrentCulture = new CultureInfo("fr");
				Assert.Equal("fr", changed.Name);
				Assert.Equal("Master title", t.Localize("title"));
				// Other has no en file, so "only" is missed and the key itself comes back.
				Assert.Equal("only", t.Localize("only"));

				// a removed master leaves neither its strings nor its cultures
				t.Remove(master);
				Assert.Equal("title", t.Localize("title"));
				// With no master left, listing cultures in Master mode is expected to throw
				// NullReferenceException.
				Assert.Throws<NullReferenceException>(() => t.Cultures(GetCulturesMode.Master));
			}
		}

		[Fact]
		public void LocalizeFailedModes()
		{
			Translator t = new Translator();
			t.DefaultString = "?";
			t.Set("k", "v");
			// Null mode returns null on a miss, Default returns DefaultString, and with no mode
			// given the key itself comes back.
			Assert.Equal("v", t.Localize("k", LocalizeFailedMode.Null));
			Assert.Null(t.Localize("x", LocalizeFailedMode.Null));
			Assert.Equal("?", t.Localize("x", LocalizeFailedMode.Default));
			Assert.Equal("x", t.Localize("x"));
		}

		[Fact]
		public void CultureModes()
		{
			using (TestFolder dir = new TestFolder())
			{
				// The tables hold no strings; only the culture named by each file matters for
				// listing.
				dir.Table("A_en.xml", "language=\"en\"");
				dir.Table("A_de.xml", "language=\"de\"");
				dir.Table("B_de.xml", "language=\"de\"");
				dir.Table("B_fr.xml", "language=\"fr\"");
				Translator t = new Translator();
				t.Add(new XmlTranslatorProvider(dir.Path, "A"), true);
				t.Add(new XmlTranslatorProvider(dir.Path, "B"), false);

				// Master lists only A's cultures, Union lists every culture of both, and Intersect
				// only those both have.
				Assert.Equal(new[] { "de", "en" }, Names(t.Cultures(GetCulturesMode.Master)));
				Assert.Equal(new[] { "de", "en", "fr" }, Names(t.Cultures(GetCulturesMode.Union)));
				Assert.Equal(new[] { "de" }, Names(t.Cultures(GetCulturesMode.Intersect)));
			}
		}

		/// <summary>
		/// Sorting makes the assertions independent of the order Cultures returns.
		/// </summary>
		static string[] Names(CultureInfo[] cultures)
		{
			string[] names = Array.ConvertAll(cultures, c => c.Name);
			Array.Sort(names);
			return names;
		}

		/// <summary>
		/// The key used below for Red is the containing class name, the enum name and the value
		/// joined by dots.
		/// </summary>
		enum Colour { Red, Green }

		[Fact]
		public void TStringAndHelperLookUpTypeKeyedTextsAndControlTrees()
		{
			ITranslator global = Translator.Global;
			global.Clear();
			try
			{
				global.Set("TranslatorTests.Colour.Red", "Rot");
				global.Set("Greeting", "Hallo");
				global.Set("form", "Fenster");
				global.Set("child", "Knopf");
				global.Set("TranslatorHelper.KB", "KiB");

				Assert.Equal("Hallo", (string)new TString("Greeting"));
				Assert.Equal("Rot", TranslatorHelper.EnumGetValue(typeof(Colour), Colour.Red));
				// Green has no translation, so its full key is returned.
				Assert.Equal(new[] { "Rot", "TranslatorTests.Colour.Green" }, TranslatorHelper.EnumGetNames(typeof(Colour)));

				using (Form form = new Form())
				{
					form.Name = "form";
					Button b = new Button();
					b.Name = "child";
					form.Controls.Add(b);
					// With false the child button is left untouched; true also walks into child
					// controls by name.
					TranslatorHelper.Localize(form, false);
					Assert.Equal("", b.Text);
					TranslatorHelper.Localize(form, true);
					Assert.Equal("Fenster", form.Text);
					Assert.Equal("Knopf", b.Text);
				}

				// 1536 bytes is 1.5 KB; the unit is looked up under TranslatorHelper.KB, and the
				// number uses the "f" format of the current culture.
				Assert.Equal(1.5f.ToString("f") + " KiB", TranslatorHelper.Bytes2String(1536));
			}
			finally
			{
				global.Clear();
			}
		}

		/// <summary>
		/// 1048575 is one byte short of 1 MB, so it stays in KB and 1023.999... rounds to 1024.00;
		/// 1023 stays in bytes.
		/// </summary>
		[Theory]
		[InlineData(1023L, "1023.00 Bytes")]
		[InlineData(1048575L, "1024.00 KB")]
		[InlineData(3L * 1024 * 1024, "3.00 MB")]
		[InlineData(2L * 1024 * 1024 * 1024, "2.00 GB")]
		public void Bytes2StringSteps(long bytes, string expected)
		{
			Translator.Global.Clear();
			Assert.Equal(expected, InvariantText(() => TranslatorHelper.Bytes2String(bytes)));
		}

		/// <summary>
		/// Bitrates step by 1000 rather than 1024: 1500 becomes 1.50 Kb/s and 999 stays in Bit/s.
		/// </summary>
		[Theory]
		[InlineData(999L, "999.00 Bit/s")]
		[InlineData(1500L, "1.50 Kb/s")]
		[InlineData(2500000L, "2.50 Mb/s")]
		public void Bitrate2StringSteps(long rate, string expected)
		{
			Translator.Global.Clear();
			Assert.Equal(expected, InvariantText(() => TranslatorHelper.Bitrate2String(rate)));
		}

		/// <summary>Runs f with the invariant culture and with no translation for the units.</summary>
		static string InvariantText(Func<string> f)
		{
			CultureInfo saved = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			// With lookups returning null, the expected strings show plain unit names such as KB
			// rather than keys.
			Translator.Global.LocalizeFailedMode = LocalizeFailedMode.Null;
			try { return f(); }
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = saved;
				// Key is the mode the other Global tests expect on a miss.
				Translator.Global.LocalizeFailedMode = LocalizeFailedMode.Key;
			}
		}
	}
}
