/*
 * Translates a key once through the global translator at construction, keeping the key itself when
 * the lookup returns null.
 */
namespace BraviVia.Translation
{
	public class TString
	{
		private string _str;
		public static string Translate(string key)
		{
			string ret = Translator.Global.Localize(key);
			if (ret == null)
				ret = key;
			
			return ret;
		}
		public TString(string key)
		{
			_str = Translate(key);
		}
		
		public override string ToString()
		{
			return _str;
		}
		
		public static implicit operator string(TString aString)
		{
			return aString._str;
		}
	}
}
