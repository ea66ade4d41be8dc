using System;

namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for StringTableException.
	/// </summary>
	public class StringTableException : ApplicationException
	{
		public StringTableException(string aMessage) : base (aMessage)
		{
		}
	}
}
