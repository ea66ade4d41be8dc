using System.Globalization;

namespace BraviVia.Translation
{
	/// <summary>
	/// Translation interface for Translation data providers.
	/// </summary>
	public interface ITranslatorProvider
	{
		/// <summary>
		/// Supported cultures.
		/// An empty array == supports all.
		/// </summary>
		CultureInfo[] Cultures {get;}

		/// <summary>
		/// Load all culture translations into the Translator.
		/// </summary>
		/// <param name="translator">The destination Translator</param>
		/// <param name="culture">The selected culture, may be null</param>
		void Load(ITranslator translator, CultureInfo culture);

	}

}
