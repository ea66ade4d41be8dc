/*
 * An exception that carries a MediaServerResult beside its message; GetObjectData stores that
 * result as an int under "Result" and the serialization constructor reads it back, so Result
 * survives serialization.
 */
using System;
using System.Runtime.Serialization;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// An error of the media server, carrying its MediaServerResult. Serializable, as it crosses
	/// remoting.
	/// </summary>
	[Serializable]
	public class MediaServerException : Exception
	{
		private MediaServerResult m_Result;

		/// <summary>
		/// Without a message, the result's enum name becomes the message.
		/// </summary>
		public MediaServerException(MediaServerResult result) : this(result, result.ToString())
		{
		}

		public MediaServerException(MediaServerResult result, string message) : base(message)
		{
			m_Result = result;
		}

		public MediaServerException(MediaServerResult result, string message, Exception inner) : base(message, inner)
		{
			m_Result = result;
		}

		protected MediaServerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The key and the int type must match what GetObjectData writes.
			m_Result = (MediaServerResult)info.GetInt32("Result");
		}

		public MediaServerResult Result
		{
			get { return m_Result; }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Result", (int)m_Result);
		}
	}
}
