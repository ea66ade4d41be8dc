/*
 * Reuses every AudioItem property under its own table name and marks the item as Radio, replacing
 * the Audio type the AudioItem constructor set first.
 */
using System;
using System.Data;

namespace BraviVia.MediaServer
{
	#region RadioItem

	[Serializable]
	[DataTable("RadioItem")]
	public class RadioItem : AudioItem
	{
		public RadioItem() 
		{ 
			ItemType = ItemTypes.Radio;  
		}

		public RadioItem(IPMediaContext context) : base(context)
		{
			ItemType = ItemTypes.Radio;
		}
	}

	#endregion
}
