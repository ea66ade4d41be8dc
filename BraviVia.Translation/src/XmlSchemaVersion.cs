using System;
using System.Reflection;

namespace BraviVia.Translation
{
	/// <summary>
	/// Use this class as an Assembly attribute.
	/// Example:
	/// [assembly:XmlSchemaVersionAttribute("1.1")]
	/// </summary>
	public class XmlSchemaVersion : Attribute
	{
		private string value;

		public XmlSchemaVersion(string aValue)
		{
			this.value = aValue;
		}

		public string Value
		{
			get {return value;}
		}

		/// <summary>
		/// A version is NOT guaranteed to be available for all assemblies,
		/// thus this function has to be placed in the global compilation unit
		/// where you know for sure that no invalid version will occur.
		/// </summary>
		public static Version GetSchemaVersion()
		{
			// This reads the assembly running this code, so only an attribute placed on that
			// assembly counts.
			Assembly a = Assembly.GetExecutingAssembly();
			object[] vers = a.GetCustomAttributes(typeof(XmlSchemaVersion), false);
			string strVersion = null;
			if (vers.Length > 0)
				strVersion = ((XmlSchemaVersion)vers[0]).Value;

			// With no attribute the string is null, and the Version constructor then throws, which
			// is reported as an ApplicationException.
			return CreateVersion(strVersion);
		}
		
		public static Version CreateVersion(string aString)
		{
			try
			{
				return new Version(aString);
			}
			catch (Exception exc)
			{
				throw new ApplicationException("Invalid version format!" + exc.Message);
			}
		
		}

	}

}
