/*
 * Looks up localized strings for the media server through one LanguageManagerLocal, loaded at
 * construction from a string table in the assembly's folder for the current culture. theTranslator
 * is created when the class is first used, so callers can share that instance. Each lookup falls
 * back to more general keys and then to the raw key, property name or enum value. If the manager
 * could not be created, GetString returns null while the Translate methods return unlocalized
 * text. ParentalControls values get locale-dependent labels and value lists chosen by LCID.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using BraviVia.QUASL;
using BraviVia.Translation;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// Summary description for Translator.
	/// </summary>
	public class Translator
	{
		public static Translator theTranslator = new Translator();

		private LanguageManagerLocal m_LangMan;

		public Translator()
		{
			try
			{
				m_LangMan = new LanguageManagerLocal();
				// Resources are searched next to this assembly's file; exceptions are only traced,
				// and one thrown by the LanguageManagerLocal constructor leaves m_LangMan null,
				// which the lookup methods test.
				m_LangMan.BasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				m_LangMan.LoadResource("DORLELIOStringTable", CultureInfo.CurrentCulture);
				PTrace.D1(string.Format("Loading strings from {0}.", m_LangMan.BasePath));
			}
			catch(Exception e)
			{
				PTrace.DERR(e.ToString());
			}
		}

		public int LCID
		{
			get
			{
				return m_LangMan.CurrentCulture.LCID;
			}
			set
			{
				// Builds a CultureInfo from the number and switches the manager's language; the
				// CultureInfo constructor throws for an LCID it does not know.
				m_LangMan.ChangeLanguage(new CultureInfo(value));
			}
		}

		public string GetString(string key)
		{
			if(m_LangMan == null)
			{
				// Null here, whereas the Translate methods return the key.
				return null;
			}
			return m_LangMan.GetString(key);
		}

		public string Translate(string key)
		{
			if(m_LangMan == null)
			{
				return key;
			}
			else
			{
				string s = m_LangMan.GetString(key);
				// Null and empty both count as missing, so the key itself is shown.
				if(s == null || s == string.Empty)
					s = key;

				return s;
			}
		}

		/// <summary>
		/// Tries "&lt;itemType&gt;.&lt;propertyName&gt;", then propertyName alone, then the text
		/// after the last dot; e.g. "Tags.Artist" finally falls back to "Artist".
		/// </summary>
		public string Translate(string propertyName, ItemTypes itemType)
		{
			if(m_LangMan == null)
			{
				string[] sA = propertyName.Split('.');
				return sA[sA.Length-1];
			}

			string s = m_LangMan.GetString(itemType.ToString() + "." + propertyName);
			if(s == null || s == string.Empty)
			{
				s = m_LangMan.GetString(propertyName);
			}

			if(s == null || s == string.Empty)
			{
				string[] sA = propertyName.Split('.');
				s = sA[sA.Length-1];
			}

			return s;
		}

		public string EnumTranslate(Type enumType, object val)
		{
			if(m_LangMan == null)
			{
				return val.ToString(); //unlocalized
			}

			// localize parental controls
			if(enumType == System.Type.GetType("BraviVia.MediaServer.ParentalControls"))
			{
				ParentalControls parentalControl = (ParentalControls)val;
				
				// For these six LCIDs, five levels map to FSK_ keys and DVD_Unrated has no case,
				// so it falls through to the generic lookup below; other LCIDs map six levels to
				// MPAA_ keys. Any level not listed also falls through.
				if(LCID == 7 || LCID == 3079 || LCID == 1031 || LCID == 5127 || 
					LCID == 4103 || LCID == 2055)
				{
					if(parentalControl == ParentalControls.DVD_General)
						return Translate("ParentalControls.FSK_0");
					if(parentalControl == ParentalControls.DVD_MatureYoung)
						return Translate("ParentalControls.FSK_6");
					if(parentalControl == ParentalControls.DVD_Teenage)
						return Translate("ParentalControls.FSK_12");
					if(parentalControl == ParentalControls.DVD_Mature)
						return Translate("ParentalControls.FSK_16");
					if(parentalControl == ParentalControls.DVD_Adult)
						return Translate("ParentalControls.FSK_18");
				}
				else
				{
					if(parentalControl == ParentalControls.DVD_General)
						return Translate("ParentalControls.MPAA_G");
					if(parentalControl == ParentalControls.DVD_MatureYoung)
						return Translate("ParentalControls.MPAA_PG");
					if(parentalControl == ParentalControls.DVD_Teenage)
						return Translate("ParentalControls.MPAA_PG13");
					if(parentalControl == ParentalControls.DVD_Mature)
						return Translate("ParentalControls.MPAA_R");
					if(parentalControl == ParentalControls.DVD_Adult)
						return Translate("ParentalControls.MPAA_NC17");
					if(parentalControl == ParentalControls.DVD_Unrated)
						return Translate("ParentalControls.MPAA_NR");
				}				
			}

			// The generic key is the enum's simple type name, a dot and the member name, e.g.
			// "DisplayModes.Letterbox"; a missing entry shows the member name.
			string s = m_LangMan.GetString(enumType.Name + "." + val.ToString());
			if(s == null || s == string.Empty)
			{
				s = val.ToString();
			}

			return s;
		}

		public Array EnumGetValues(Type enumType)
		{
			if(!enumType.IsEnum)
			{
				return null;
			}

			// localize parental controls
			if(enumType == System.Type.GetType("BraviVia.MediaServer.ParentalControls"))
			{
				// Mirrors EnumTranslate: DVD_Unrated is left out for the six LCIDs and included
				// otherwise, and the list is copied into a typed ParentalControls array.
				ArrayList aList = new ArrayList();

				if(LCID == 7 || LCID == 3079 || LCID == 1031 || LCID == 5127 || 
					LCID == 4103 || LCID == 2055)
				{
					aList.Add(ParentalControls.DVD_General);
					aList.Add(ParentalControls.DVD_MatureYoung);
					aList.Add(ParentalControls.DVD_Teenage);
					aList.Add(ParentalControls.DVD_Mature);
					aList.Add(ParentalControls.DVD_Adult);
				}
				else
				{
					aList.Add(ParentalControls.DVD_General);
					aList.Add(ParentalControls.DVD_MatureYoung);
					aList.Add(ParentalControls.DVD_Teenage);
					aList.Add(ParentalControls.DVD_Mature);
					aList.Add(ParentalControls.DVD_Adult);
					aList.Add(ParentalControls.DVD_Unrated);
				}

				Array a;
				a = Array.CreateInstance(typeof(ParentalControls), aList.Count);
				aList.CopyTo(a);
				return a;
			}

			// Every other enum returns all its declared values.
			return Enum.GetValues(enumType);
		}

		public string[] EnumGetNames(Type enumType)
		{
			if(!enumType.IsEnum)
			{
				return null;
			}

			// Names come from ToString on each value from EnumGetValues, so they are untranslated
			// member names in the same order, with the same ParentalControls filtering.
			Array valArray = EnumGetValues(enumType);
			IEnumerator e = valArray.GetEnumerator(); e.Reset();

			ArrayList list = new ArrayList(valArray.Length);
			while(e.MoveNext())
			{
				list.Add(e.Current.ToString());
			}
			string[] sNames = (string[]) Array.CreateInstance(typeof(string), list.Count);
			list.CopyTo(sNames);
			return sNames;
		}
	}
}
