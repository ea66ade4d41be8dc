/*
 * Holds descriptive, non-format data for an info item: usage type, container position,
 * description, date and parental control. Unlike the audio, image and video items, its setters
 * call CheckValue and store the value but never touch ChangedFlags.
 */
using System;
using System.Data;
using System.ComponentModel;

namespace BraviVia.MediaServer
{
	#region InfoItem
	
	[Serializable]
	[DataTable("InfoItem")]
	public class InfoItem : BaseMedia, IPPropertiesInfo
	{
		private string m_UsageType = string.Empty;
		private string m_UsageSubtype = string.Empty;
		private int m_ContainerIndex = 0;
		private int m_ContainerCount = 0;
		private string m_Description = string.Empty;
		/// <summary>
		/// The date starts at DateConstants.UnknownDate instead of DateTime's default, and parental
		/// control starts at DVD_General.
		/// </summary>
		private DateTime m_Date = DateConstants.UnknownDate;
		private ParentalControls m_ParentalControl = ParentalControls.DVD_General;
		
		public InfoItem() 
		{ 
			ItemType = ItemTypes.Info;  
		}

		public InfoItem(IPMediaContext context) : base(context)
		{
			ItemType = ItemTypes.Info;
		}

		/// <summary>
		/// UsageType, UsageSubtype and Description declare Size = 256 in DataField; apart from the
		/// CheckValue call, the setter does not look at the string's length.
		/// </summary>
		[DataField("UsageType", Size = 256)]
		public string UsageType
		{
			get { return m_UsageType; }
			set
			{
				CheckValue(value);

				m_UsageType = value;
			}
		}

		[DataField("UsageSubtype", Size = 256)]
		public string UsageSubtype
		{
			get { return m_UsageSubtype; }
			set
			{
				CheckValue(value);

				m_UsageSubtype = value;
			}
		}

		/// <summary>
		/// ContainerIndex and ContainerCount are stored independently, so nothing here keeps the
		/// index below the count.
		/// </summary>
		[DataField("ContainerIndex")]
		public int ContainerIndex
		{
			get { return m_ContainerIndex; }
			set
			{
				CheckValue(value);

				m_ContainerIndex = value;
			}
		}

		[DataField("ContainerCount")]						   
		public int ContainerCount
		{
			get { return m_ContainerCount; }
			set
			{
				CheckValue(value);

				m_ContainerCount = value;
			}
		}

		[DataField("Description", Size = 256)]
		public string Description
		{
			get { return m_Description; }
			set
			{
				CheckValue(value);

				m_Description = value;
			}
		}

		[DataField("Date")]
		public DateTime Date
		{
			get { return m_Date; }
			set
			{
				CheckValue(value);

				m_Date = value;
			}
		}

		[DataField("ParentalControl")]
		public ParentalControls ParentalControl
		{
			get { return m_ParentalControl; }
			set
			{
				CheckValue(value);

				m_ParentalControl = value;
			}
		}
	}

	#endregion

}
