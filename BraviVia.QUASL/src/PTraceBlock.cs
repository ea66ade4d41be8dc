using System;
using System.Diagnostics;

namespace BraviVia.QUASL
{
	/// <summary>
	/// Represents a tracing block, giving the ability to indent/unindent
	/// a block of code.
	/// </summary>
	public class PTraceIndent : IDisposable
	{
		public PTraceIndent()
		{
			PTrace.Indent();
		}

		public void Dispose()
		{
			PTrace.Unindent();
		}
	}

	/// <summary>
	/// Used within using of block for indent tracing.
	/// </summary>
	public sealed class PTraceBlock : IDisposable
	{
		private string m_Message;
		private TraceLevel m_Level;

		/// <summary>
		/// The message and level are kept for when the block ends at Dispose.
		/// </summary>
		public PTraceBlock(string message, TraceLevel level)
		{
			m_Message = message;
			m_Level = level;
			PTrace.WriteLine(m_Message, m_Level);
			PTrace.Indent();
		}

		public void Dispose()
		{
			PTrace.Unindent();
			PTrace.WriteLine(m_Message + " - end", m_Level);
		}
	}
}
