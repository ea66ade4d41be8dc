/*
 * Defines the read sequence for string files: Read checks that the file exists, clears the table,
 * lets the subclass Load it, then throws if Validate fails.
 */
using System;
using System.IO;

namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for StringTableReader.
	/// </summary>
	public abstract class StringTableReader
	{
		protected string filename;
		protected StringTable stringTable;

		protected abstract void Load();

		/// <summary>
		/// CreateStringTable is virtual and runs here, before the body of any subclass constructor.
		/// </summary>
		public StringTableReader()
		{
			stringTable=CreateStringTable();
		}

		public StringTableReader(string aFilename) : this()
		{
			filename=aFilename;
		}

		public string Filename
		{
			get { return filename; }
			set { filename=value; }
		}

		public StringTable StringTable
		{
			get { return stringTable; }
		}

		public void Read()
		{
			if (!File.Exists(filename)) 
			{
				throw new FileNotFoundException(string.Format("Unable to find '{0}' file", filename));
			}

			ClearStringTable();

			Load();

			bool valid=Validate();

			if (!valid) 
			{
				throw new ApplicationException("Cannot validate data");
			}
		}

		protected virtual bool Validate()
		{
			return true;
		}

		protected virtual StringTable CreateStringTable()
		{
			return new StringTable();
		}

		/// <summary>
		/// Overridable so that a reader can add into an existing table without wiping it.
		/// </summary>
		protected virtual void ClearStringTable()
		{
			stringTable.Clear();
		}
	}
}
