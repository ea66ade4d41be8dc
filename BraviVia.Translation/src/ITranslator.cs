using System.Globalization;

namespace BraviVia.Translation
{
	/// <summary>
	/// Definition for Translator.
	/// </summary>
	public interface ITranslator : ITranslate
	{
		/// <summary>
		/// The default behaviour of Localize().
		/// Default value is LocalizeFailedMode.Default.
		/// </summary>
		LocalizeFailedMode LocalizeFailedMode {get; set;}
		/// <summary>
		/// The default string to use when LocalizeFailedMode is set to Default.
		/// </summary>
		string DefaultString {get; set;}
		/// <summary>
		/// Translate a Key, with a specified LocalizeFailedMode.
		/// </summary>
		string Localize(string key, LocalizeFailedMode mode);

		/// <summary>
		/// The behaviour when loading Translations from a Provider and
		/// an existing Translation with the same keyword exists.
		/// Default value is DuplicateMode.Ignore.
		/// </summary>
		DuplicateMode DuplicateMode {get; set;}

		/// <summary>
		/// Add or overwrite a Translation
		/// </summary>
		void Set(string key, string value);
		/// <summary>
		/// Remove a Translation
		/// </summary>
		void Remove(string key);
		/// <summary>
		/// Removes all Translations.
		/// </summary>
		void Clear();

		/// <summary>
		/// Add/Load translations from a TranslatorProvider
		/// </summary>
		void Add(ITranslatorProvider provider, bool master);
		/// <summary>
		/// Removes any tranlations loaded from this provider.
		/// Note: This will not affect the current language.
		/// </summary>
		void Remove(ITranslatorProvider provider);

		/// <summary>
		/// The default culture to use. Default is invariant culture.
		/// </summary>
		CultureInfo DefaultCulture {get; set;}
		/// <summary>
		/// The current selected culture.
		/// </summary>
		CultureInfo CurrentCulture {get; set;}
		/// <summary>
		/// Raised when CurrentCulture changes.
		/// </summary>
		event CultureChangedEventHandler CultureChanged;

		/// <summary>
		/// Calculates a CultureInfo within the specified GetCulturesMode.
		/// </summary>
		CultureInfo[] Cultures(GetCulturesMode mode);
	}
}
