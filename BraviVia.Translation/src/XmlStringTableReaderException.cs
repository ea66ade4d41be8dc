/*
 * Exception whose Message is the given text followed by the reader's base URI, line number and
 * position, built once in the constructor and returned by the Message override.
 */
using System;
using System.Xml;

namespace BraviVia.Translation
{

	/// <summary>
	/// Provides extra debug info to the normal XmlException.
	/// </summary>
	public class XmlStringTableReaderException : ApplicationException
	{
		string message;

		public XmlStringTableReaderException(string aMessage, XmlTextReader aReader)
		{
			message = aMessage;
			message += string.Format(" Error in file {0}, line {1}, position {2}.",
				aReader.BaseURI, aReader.LineNumber, aReader.LinePosition);
		}
		
		public override string Message
		{
			get { return message;}
		}

	}
}
