/*
 * Exception type for errors raised while accessing the database; marked serializable so its
 * message and inner exception survive serialization.
 */
using System;
using System.Runtime.Serialization;

namespace BraviVia.PDBEngine
{
	/// <summary>
	/// Bezeichnet Fehler, die beim Zugriff auf die Datenbank auftreten
	/// </summary>
	[Serializable()]
	public class PDBEngineException : Exception
	{
		public PDBEngineException(string message) : base(message)
		{
		}

		public PDBEngineException(string message, System.Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Deserialization constructor; restores the state GetObjectData wrote.
		/// </summary>
		public PDBEngineException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}
	}
}
