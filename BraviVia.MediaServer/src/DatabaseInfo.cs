/*
 * Maps a row of the "General" table: an integer key and a version string that defaults to the
 * current database version.
 */
using System;

namespace BraviVia.MediaServer
{
	[Serializable()]
	[DataTable("General")]
	public sealed class DatabaseInfo
	{
		int			m_ID = 0;
        string      m_Version = Versions.Database.ToString();

        [KeyField("ID")]
		public int ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

        [DataField("Version")]
        public string Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        public Version GetVersion()
        {
            // Throws if the stored text is not a dotted numeric version.
            return new Version(m_Version);
        }
	}
}
