/*
 * Checks that a file name and a string table with a culture id are present before handing off to
 * the subclass's Save.
 */
using System;

namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for StringTableWriter.
	/// </summary>
	public abstract class StringTableWriter
	{
		protected string filename;
		protected StringTable stringTable;

		protected abstract void Save();

		public StringTableWriter(string aFilename, StringTable aStringTable)
		{
			filename=aFilename;
			stringTable=aStringTable;
		}

		public string Filename
		{
			get { return filename; }
		}

		public StringTable StringTable
		{
			get { return stringTable; }
		}

		/// <summary>
		/// Both checks throw ApplicationException before Save runs, so no file is touched when
		/// either fails.
		/// </summary>
		public void Write()
		{
			if (stringTable==null || filename==null) 
			{
				throw new ApplicationException("Filename or string table cannot be null");
			}

			if (!stringTable.IsCultureSet()) 
			{
				throw new ApplicationException("In the string table isn't set a culture identifier");
			}

			Save();
		}
	}
}
