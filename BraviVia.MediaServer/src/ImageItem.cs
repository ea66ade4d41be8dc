/*
 * Holds the format metadata of an image item: aspect ratio, bit depth, compression codes, display
 * mode, size and rotation. Each setter hands the value to CheckValue, stores it, and then ORs
 * ChangedFlags.FileFormat into ChangedFlags, keeping any bits already set.
 */
using System;
using System.Data;

namespace BraviVia.MediaServer
{
	#region ImageItem

	[Serializable]
	[DataTable("ImageItem")]
	public class ImageItem : BaseMedia3, IPPropertiesImage
	{
		
		private double m_AspectRatio = 0;
		private int m_BitsPerPixel = 0;
		private int m_CompressionType = 0;
		private int m_CompressionSubtype = 0;
		/// <summary>
		/// Display mode starts as DisplayModes.Standard; every other field starts at zero.
		/// </summary>
		private DisplayModes m_DisplayMode = DisplayModes.Standard;
		private int m_Height = 0;
		private double m_Rotation = 0;
		private int m_Width = 0;

		/// <summary>
		/// ItemType is assigned after the base constructor, so Image overrides any value the base
		/// constructor left in it.
		/// </summary>
		public ImageItem() 
		{ 
			ItemType = ItemTypes.Image;  
		}

		public ImageItem(IPMediaContext context) : base(context)
		{
			ItemType = ItemTypes.Image;
		}

		[DataField("AspectRatio")]
		public double iAspectRatio
		{
			get { return m_AspectRatio; }
			set
			{
				CheckValue(value);

				m_AspectRatio = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		[DataField("BitsPerPixel")]
		[GUIParams(true)]
		public int iBitsPerPixel
		{
			get { return m_BitsPerPixel; }
			set
			{
				CheckValue(value);

				m_BitsPerPixel = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		[DataField("CompressionType")]
		public int iCompressionType
		{
			get { return m_CompressionType; }
			set
			{
				CheckValue(value);

				m_CompressionType = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		[DataField("CompressionSubtype")]
		public int iCompressionSubtype
		{
			get { return m_CompressionSubtype; }
			set
			{
				CheckValue(value);

				m_CompressionSubtype = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		[DataField("DisplayMode")]
		public DisplayModes iDisplayMode
		{
			get { return m_DisplayMode; }
			set
			{
				CheckValue(value);

				m_DisplayMode = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		[DataField("Height")]
		[GUIParams(true)]
		public int iHeight
		{
			get { return m_Height; }
			set
			{
				CheckValue(value);

				m_Height = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		/// <summary>
		/// This GUIParams attribute takes no argument, unlike BitsPerPixel, Height and Width, which
		/// pass true.
		/// </summary>
		[DataField("Rotation")]
		[GUIParams]
		public double iRotation
		{
			get { return m_Rotation; }
			set
			{
				CheckValue(value);

				m_Rotation = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
			
		/// <summary>
		/// Width and Height are stored apart from AspectRatio, and setting them does not recompute
		/// the ratio, so callers must keep the three consistent.
		/// </summary>
		[DataField("Width")]
		[GUIParams(true)]
		public int iWidth
		{
			get { return m_Width; }
			set
			{
				CheckValue(value);

				m_Width = value;
				ChangedFlags |= ChangedFlags.FileFormat;
			}
		}
	}
	#endregion
}
