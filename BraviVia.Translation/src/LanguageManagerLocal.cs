namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for LanguageManagerLocal.
	/// </summary>
	public class LanguageManagerLocal : LanguageManager
	{
		/// <summary>
		/// Gives a public constructor, so instances separate from the shared GetInstance one can be
		/// made.
		/// </summary>
		public LanguageManagerLocal()
		{
		}
	}
}
