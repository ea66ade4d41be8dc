namespace BraviVia.Translation
{
	/// <summary>
	/// Translation interface for client code.
	/// </summary>
	public interface ITranslate
	{
		/// <summary>
		/// Translate a key.
		/// </summary>
		string Localize(string key);
	}

}
