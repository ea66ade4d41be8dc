using System;
using System.Data;

namespace BraviVia.MediaServer {
	// This class represents a single PIN in the Media Content Server database.
	[Serializable]
	[DataTable("Access")]
	public class AccessPIN {
		// Typed Constructor
		public AccessPIN() {}
		/// <summary>
		/// ID is left at 0 here; neither constructor sets the key field.
		/// </summary>
		public AccessPIN(ParentalControls level, string pin) {
			this.Level = level;
			this.PIN = pin;
		}

		// Public Properties
		[KeyField("ID")]
		public int ID {
			get { return m_ID; }
			set { m_ID = value; }
		}

		[DataField("Level")]
		public ParentalControls Level {
			get { return m_Level; }
			set { m_Level = value; }
		}

		[DataField("PIN", Size=256)]
		public string PIN {
			get { return m_PIN; }
			set { m_PIN = value; }
		}

		// Private Members
		private int						m_ID = 0;
		private string                  m_PIN = string.Empty;
		/// <summary>
		/// A PIN built with the parameterless constructor starts at DVD_General with an empty PIN.
		/// </summary>
		private ParentalControls		m_Level = ParentalControls.DVD_General;
	}
}
