namespace BraviVia.QUASL
{
	/// <summary>
	/// The part of a program that a trace line comes from; its name is shown on the lines traced
	/// with it.
	/// </summary>
	public class PTraceModule
	{
		private string m_Name;

		public PTraceModule(string name)
		{
			m_Name = name;
		}

		public string Name
		{
			get { return m_Name; }
		}
	}
}
