/*
 * Builds translation keys from type and control names and formats byte counts and bit rates with
 * localized unit labels, with every lookup going through the global translator.
 */
using System;

namespace BraviVia.Translation
{
	public class TranslatorHelper
	{
		public static string Localize(Type type, string key)
		{
			// The key is the type's full name without its namespace and dot, with the nested-type
			// '+' turned into '.', e.g. type Ns.Outer+Inner and key "A" give "Outer.Inner.A".
			string newKey = String.Format("{0}.{1}", type.FullName.Substring(type.Namespace.Length + 1), key);
			newKey = newKey.Replace('+', '.');
			return Translator.Global.Localize(newKey);
		}
		public static void Localize(System.Windows.Forms.Control control, bool deep)
		{
			// The control's Name is the key, and whatever Localize returns replaces Text.
			control.Text = Translator.Global.Localize(control.Name);
			if (deep)
			{
				// Localize all child controls
				foreach (System.Windows.Forms.Control ctrl in control.Controls)
				{
					// Recursive deep
					Localize(ctrl, deep);
				}
			}
		}
		public static string EnumGetValue(Type type, object val)
		{
			return Localize(type, val.ToString());
		}
		public static string[] EnumGetNames(Type type)
		{
			System.Collections.ArrayList arr = new System.Collections.ArrayList();
			foreach (string val in Enum.GetNames(type))
			{
				arr.Add(Localize(type, val));
			}
			return (string[])arr.ToArray(typeof(string));
		}
		public static string Bytes2String(long val)
		{
			return Bytes2String(val, "f");
		}
		public static string Bytes2String(long val, string format)
		{
			float convert;
			string unit;
			// Thresholds are powers of 1024: 0x0400 is 1024, 0x100000 is 1024², 0x40000000 is
			// 1024³, so 1536 becomes 1.5 with unit KB.
			if (val < 0x0400)
			{
				convert = val;
				unit = "Bytes";
			}
			else if (val < 0x100000)
			{
				convert =  val / (float) 0x00000400;
				unit = "KB";
			}
			else if (val < 0x40000000)
			{
				convert =  val / (float) 0x100000;
				unit = "MB";
			}
			else
			{
				convert =  val / (float) 0x40000000;
				unit = "GB";
			}
			// Units are looked up under keys such as "TranslatorHelper.KB", and a null result
			// falls back to the plain unit.
			string ret = Localize(typeof(TranslatorHelper), unit);
			if (ret == null)
			{
				// Cannot localize
				ret = unit;
			}
			return String.Format("{0} {1}", convert.ToString(format), ret);
		}

		public static string Bitrate2String(long val)
		{
			return Bitrate2String(val, "f");
		}
		public static string Bitrate2String(long val, string format)
		{
			float convert;
			string unit;
			// Bit rates step by 1000, unlike the byte sizes, e.g. 2500000 gives 2.5 Mb/s.
			if (val < 1000)
			{
				convert = val;
				unit = "Bit/s";
			}
			else if (val < 1000000)
			{
				convert =  val / (float) 1000;
				unit = "Kb/s";
			}
			else
			{
				convert =  val / (float) 1000000;
				unit = "Mb/s";
			}
			string ret = Localize(typeof(TranslatorHelper), unit);
			if (ret == null)
			{
				// Cannot localize
				ret = unit;
			}
			return String.Format("{0} {1}", convert.ToString(format), ret);
		}
	}
}
