using System;
using System.Collections;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// The indices of the rows of a query that changed, handed to its ChangedEvent.
	/// </summary>
	[Serializable]
	public class RowList : ArrayList
	{
	}
}
