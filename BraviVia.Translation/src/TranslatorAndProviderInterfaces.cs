using System;
using System.Windows.Forms;
using System.Globalization;

namespace BraviVia.Translation
{
	/// <summary>
	/// Raised when the current culture changes.
	/// </summary>
	public delegate void CultureChangedEventHandler(CultureInfo culture);

	/// <summary>
	/// Mode used in Translator.Localize
	/// </summary>
	public enum LocalizeFailedMode
	{
		/// <summary>
		/// Returns a null string.
		/// </summary>
		Null,
		/// <summary>
		/// Returns a default string.
		/// </summary>
		Default,
		/// <summary>
		/// Returns the Key.
		/// </summary>
		Key,
	}
	/// <summary>
	/// Mode used in Translator.Cultures
	/// </summary>
	public enum GetCulturesMode
	{
		/// <summary>
		/// Only Master providers.
		/// </summary>
		Master,
		/// <summary>
		/// All loaded providers.
		/// </summary>
		Union,
		/// <summary>
		/// Only providers that supports all.
		/// </summary>
		Intersect,
	}
	/// <summary>
	/// Mode used when Translator loads Translations.
	/// </summary>
	public enum DuplicateMode
	{
		/// <summary>
		/// Ignores the old value and preserves the new.
		/// </summary>
		Ignore,
		/// <summary>
		/// Overwrites the old value with the new.
		/// </summary>
		Overwrite,
		/// <summary>
		/// Throws an Exception.
		/// </summary>
		Exception,
	}

	
}
