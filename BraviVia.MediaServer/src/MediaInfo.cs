/*
 * Bundles seven values given to the constructor into public, still-writable fields, pairing each
 * of two link strings with an ItemTypes value: KwLink with KwType, VarLink with VarType.
 */
using System;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// Summary description for MediaInfo.
	/// </summary>
	public class MediaInfo 
	{
		public MediaInfo(String inBase, String inContent, String inKeywords, 
			String inKwLink, ItemTypes inKwType, String inVarLink, ItemTypes inVarType )
		{
			Base = inBase;
			Content = inContent;
			Keywords= inKeywords;
			KwLink = inKwLink;
			KwType = inKwType;
			VarLink = inVarLink;
			VarType = inVarType;
		}
		public String Base;
		public String Content;
		public String Keywords;
		public String KwLink;
		public ItemTypes KwType;
		public String VarLink;
		public ItemTypes VarType;
	}
}
