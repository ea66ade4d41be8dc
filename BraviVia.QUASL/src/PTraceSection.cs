/*
 * Wraps the config section's XML node so PTrace can read attributes of a named child element;
 * PTraceSectionHandler is the handler registered for the section and wraps each section node it
 * receives in a new PTraceSection.
 */
using System.Xml;//needed

namespace BraviVia.QUASL
{
	// Entry:		<section name="BraviVia.QUASL.PTrace" type="BraviVia.QUASL.PTraceSectionHandler" />
	// Configuration:	<BraviVia.QUASL.PTrace>
	//						<PTrace ShowCaller="true" ShowMethod="true" ShowThread="true" ShowTime="false" ShowLevel="false" />
	//					</BraviVia.QUASL.PTrace>	
	public class PTraceSection
	{
		/////////////////////////////////////////////////////////////////
		// Data Members
		private XmlNode m_Section;

		/////////////////////////////////////////////////////////////////
		// Constructor
		public PTraceSection(XmlNode section)
		{
			m_Section = section;
		}

		/////////////////////////////////////////////////////////////////
		// Public Methods

		public string GetValue(string name, string key)
		{
			// Null covers three cases: the section has no children, no child has the given name,
			// or that child lacks the attribute.
			if (!m_Section.HasChildNodes)
				return null;

			XmlNodeList nl = m_Section.ChildNodes;
			for (int i = 0; i < nl.Count; ++i)
			{
				XmlNode node = nl[i];
				// Only the first child with a matching name is consulted; later children with the
				// same name are ignored.
				if (node.Name == name)
				{
					node = node.Attributes.GetNamedItem(key);
					if (node == null)
						return null;
					return node.Value;
				}
			}
			return null;
		}
	}

	// -----------------------------------------------------------------------------
	public class PTraceSectionHandler : System.Configuration.IConfigurationSectionHandler
	{
		public virtual object Create(object parent, object configContext, System.Xml.XmlNode section)
		{
			return new PTraceSection(section);
		}
	}
}//End of Namespace
