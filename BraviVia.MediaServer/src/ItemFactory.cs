/*
 * Maps each ItemTypes value to the class that implements it and creates items of that class by
 * reflection. This goes through one private instance that is made on first use and fills its type
 * table in its constructor. It also gives property descriptors for an item type: either every
 * property of the class, or, for UI use, a filtered list for Audio, Video, Image and VideoTag. The
 * filtered list is in a fixed order, each entry carries a translated display name and a read-only
 * flag, and it is cached per type.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

using BraviVia.QUASL;

namespace BraviVia.MediaServer {
	public class ItemFactory {

		// Item description factory
		static private ItemFactory	s_ItemFactory = null;
		/// <summary>
		/// This caches filtered UI collections keyed by ItemTypes. Only GetItemProperties fills it
		/// and nothing clears it, so each type's display names are translated once, on the first UI
		/// call.
		/// </summary>
		static private Hashtable s_PropertyDescHash;
		/// <summary>
		/// The static constructor fills only the four property-name lists; the type table is built
		/// when the first instance is made.
		/// </summary>
		static ItemFactory() {
			s_ItemFactory = null;
			s_PropertyDescHash = new Hashtable();

			// The order of the names here is the order of the filtered descriptors; a name that
			// the item class does not have as a property is skipped.
			string[] AudioProperties = new string[] {
				"Title", "Artist", "Album", "Genre", "SubContainerIndex", "CreationDate",
				"ParentalControl", "MediaRating", "Comment", "aDuration",
				"aBitRate", "DBCreationDate", "PlayCount",
				"StoragePath", "FileType", "FileSubtype", "aStreamSubtype"
			};
			m_AudioProperties = AudioProperties;
			string[] VideoProperties = new string[] {
				"Title", "Album", "Grouping", "Genre", "ParentalControl", "MediaRating", "Comment",
				"vDuration", "vWidth", "vHeight", "vFrameRate", "vBitRate",
				"DBCreationDate", "PlayCount",
				"StoragePath", "FileType", "FileSubtype",
				"vStreamSubtype", "aStreamSubtype",
			};
			m_VideoProperties = VideoProperties;
			string[] ImageProperties = new string[] {
				"Title", "Album", "iRotation", "ParentalControl", "MediaRating", "Comment",
				"iWidth", "iHeight", "CreationDate", "PlayCount",
				"StoragePath", "FileType", "FileSubtype", "iStreamSubtype"
			};
			m_ImageProperties = ImageProperties;
			string[] VideoTagProperties = new string[] {
				"DisplayName", "InPoint", "OutPoint"
			};
			m_VideoTagProperties = VideoTagProperties;
		}

		/// <summary>
		/// The instance is made on first call. The null check that follows always passes, since a
		/// constructor either returns an object or throws.
		/// </summary>
		public static object CreateItem( ItemTypes ItemType ) {
			if( s_ItemFactory == null )
				s_ItemFactory = new ItemFactory();

			if (s_ItemFactory != null)
				return s_ItemFactory.InternalCreateItem(ItemType);
			else 
				return null; 
		}

		/// <summary>
		/// The array is built from the table's keys in Hashtable enumeration order, not in the
		/// order they were added.
		/// </summary>
		public static ItemTypes[] SupportedItemTypes {
			get {
				if( s_ItemFactory == null )
					s_ItemFactory = new ItemFactory();

				if (s_ItemFactory != null)
					return s_ItemFactory.InternalSupportedItemTypes;
				else 
					return null; 
			}
		}

		/// <summary>
		/// An ItemTypes value with no class in the table gives null, because the Hashtable indexer
		/// returns null for a missing key.
		/// </summary>
		public static System.Type TypeOfItemType(ItemTypes ItemType) {
			if( s_ItemFactory == null )
				s_ItemFactory = new ItemFactory();

			if (s_ItemFactory != null)
				return s_ItemFactory.InternalTypeOfItemType(ItemType);
			else 
				return null; 
		}

		public static PropertyDescriptorCollection GetItemProperties(ItemTypes ItemType, bool bUIPropertiesOnly) {

			// If we already have UI item descriptors for this type in the hashtable, then use them.
			if (bUIPropertiesOnly && s_PropertyDescHash.ContainsKey(ItemType)) {
				return s_PropertyDescHash[ItemType] as PropertyDescriptorCollection;
			}

			string[] sProperties=null;
			PropertyDescriptorCollection pdFull = null;
			Type itemType = null;

			// This should only contain implementation items for each category
			itemType = ItemFactory.TypeOfItemType(ItemType);

			// Only these four types have a filter list. For any other type sProperties stays null,
			// so the full collection is returned even when UI properties are asked for.
			if (ItemType == ItemTypes.Audio)
				sProperties = m_AudioProperties;
			else if (ItemType == ItemTypes.Video)
				sProperties = m_VideoProperties;
			else if (ItemType == ItemTypes.Image)
				sProperties = m_ImageProperties;
			else if (ItemType == ItemTypes.VideoTag)
				sProperties = m_VideoTagProperties;

			// An item type with no class leaves pdFull null, and the method then returns null.
			if (itemType != null)
				pdFull = TypeDescriptor.GetProperties(itemType);

			if (sProperties == null || pdFull == null || !bUIPropertiesOnly)
				return pdFull;

			// The descriptors are indexed by name so that the order of sProperties, not the
			// class's own property order, decides the output.
			Hashtable fullHash = new Hashtable();
			foreach (PropertyDescriptor pd in pdFull) {
				fullHash.Add(pd.Name, pd);
			}

			ArrayList paramList = new ArrayList();
			foreach (string sProp in sProperties) {

				if (fullHash.ContainsKey(sProp)) {
					PropertyDescriptor pdFilteredProperty = (PropertyDescriptor)fullHash[sProp];
					GUIParamsAttribute attrib = GetGUIParams(pdFilteredProperty);

					// Only override properties on the specified type if they're in our list of properties
					// for this itemtype. Set the ReadOnly attribute as needed.
					bool bReadOnly = (attrib != null ? attrib.ReadOnly : false);
					// While there is no advantage to this, it indicates the fully qualified name if the
					//  property is part of a declared interface.
					string sName = GetNameWithInterface(pdFilteredProperty);
					string sDisplayName = Translator.theTranslator.Translate(sName, ItemType);
					paramList.Add(new GlobalizedPropertyDescriptor(pdFilteredProperty, sDisplayName, bReadOnly));
				}
			}

			PropertyDescriptorCollection pdFiltered = new PropertyDescriptorCollection(
				(PropertyDescriptor[])paramList.ToArray(typeof(PropertyDescriptor)));
			// Only filtered collections are cached; full collections are returned above without
			// being stored.
			s_PropertyDescHash.Add(ItemType, pdFiltered);

			return pdFiltered;
		}

		/// <summary>
		/// The first interface in GetInterfaces order that declares a property of this name wins;
		/// if none does, the plain name is returned.
		/// </summary>
		static private string GetNameWithInterface(PropertyDescriptor Desc) {
			// Used to obtain the fully qualified name, or name with declared interface prefix.
			Type[] types = Desc.ComponentType.GetInterfaces();
			foreach (Type t in types) {
				if (t.GetProperty(Desc.Name) != null)
					return t.Name + "." + Desc.Name;
			}
			return Desc.Name;
		}

		/// <summary>
		/// Reads only the attribute declared on the component type's own property, with inherit set
		/// to false, and takes the first one. No attribute gives null, which the caller treats as
		/// not read-only.
		/// </summary>
		static private GUIParamsAttribute GetGUIParams(PropertyDescriptor Desc) {

			PropertyInfo pi = Desc.ComponentType.GetProperty(Desc.Name);
			GUIParamsAttribute[] attribs = (GUIParamsAttribute[])pi.GetCustomAttributes(
				typeof(GUIParamsAttribute), false);
			if (attribs.Length > 0)
				return attribs[0];
			return null;
		}

		static string[] m_AudioProperties;
		static string[] m_VideoProperties;
		static string[] m_ImageProperties;
		static string[] m_VideoTagProperties;

		private Hashtable			m_TypeHash = null;

		/// <summary>
		/// Each ItemTypes value may be added only once, since Hashtable.Add throws on a duplicate
		/// key. Values not listed here, such as Unknown, have no class.
		/// </summary>
		private ItemFactory() {
			m_TypeHash = new Hashtable();
			m_TypeHash.Add(ItemTypes.Audio,				   typeof(AudioItem));
			m_TypeHash.Add(ItemTypes.Video,				   typeof(VideoItem));
			m_TypeHash.Add(ItemTypes.Image,				   typeof(ImageItem));
			m_TypeHash.Add(ItemTypes.Info,				   typeof(InfoItem));
			m_TypeHash.Add(ItemTypes.Radio,				   typeof(RadioItem));

			m_TypeHash.Add(ItemTypes.AudioVariation,	   typeof(AudioVariation));
			m_TypeHash.Add(ItemTypes.VideoVariation,	   typeof(VideoVariation));
			m_TypeHash.Add(ItemTypes.ImageVariation,	   typeof(ImageVariation));

			m_TypeHash.Add(ItemTypes.AudioKeyword,		   typeof(AudioKeyword));
			m_TypeHash.Add(ItemTypes.VideoKeyword,		   typeof(VideoKeyword));
			m_TypeHash.Add(ItemTypes.ImageKeyword,		   typeof(ImageKeyword));

			m_TypeHash.Add(ItemTypes.AudioTag,			   typeof(AudioTag));
			m_TypeHash.Add(ItemTypes.VideoTag,			   typeof(VideoTag));
			m_TypeHash.Add(ItemTypes.ImageTag,			   typeof(ImageTag));

			m_TypeHash.Add(ItemTypes.AudioMetadata,		   typeof(AudioMetadata));
			m_TypeHash.Add(ItemTypes.VideoMetadata,		   typeof(VideoMetadata));
			m_TypeHash.Add(ItemTypes.ImageMetadata,		   typeof(ImageMetadata));

			m_TypeHash.Add(ItemTypes.Playlist,			   typeof(MediaPlaylist));
			m_TypeHash.Add(ItemTypes.AudioPlaylist,		   typeof(AudioPlaylist));
			m_TypeHash.Add(ItemTypes.VideoPlaylist,		   typeof(VideoPlaylist));
			m_TypeHash.Add(ItemTypes.ImagePlaylist,		   typeof(ImagePlaylist));

			m_TypeHash.Add(ItemTypes.MediaQuery,		   typeof(MediaDatabaseQuery));
			m_TypeHash.Add(ItemTypes.MediaPropertyQuery,   typeof(MediaItemPropertyQuery));
			m_TypeHash.Add(ItemTypes.SmartPlaylistQuery,   typeof(SmartPlaylistQuery));

			m_TypeHash.Add(ItemTypes.MediaLink,			   typeof(MediaLink));
			m_TypeHash.Add(ItemTypes.Transaction,		   typeof(MediaDatabaseTransaction));

			m_TypeHash.Add(ItemTypes.MediaCollection,	   typeof(MediaItemCollection));

			m_TypeHash.Add(ItemTypes.Track,				   typeof(MediaTrack));
			m_TypeHash.Add(ItemTypes.TrackItem,			   typeof(MediaTrackItem));
			m_TypeHash.Add(ItemTypes.AudioTrack,		   typeof(AudioTrack));
			m_TypeHash.Add(ItemTypes.VideoTrack,		   typeof(VideoTrack));
			m_TypeHash.Add(ItemTypes.ImageTrack,		   typeof(ImageTrack));
		}

		private ItemTypes[] InternalSupportedItemTypes {
			get {
				// Array.CreateInstance with the enum type makes a real ItemTypes array, so the
				// cast at the end succeeds.
				Array itemTypes = Array.CreateInstance(typeof(ItemTypes), m_TypeHash.Count); 

				int index = 0; 
				foreach (DictionaryEntry entry in m_TypeHash)
					itemTypes.SetValue(entry.Key ,index++); 
				
				return (ItemTypes[])itemTypes; 
			}
		}

		private System.Type InternalTypeOfItemType(ItemTypes ItemType) {
			System.Type type = (System.Type)m_TypeHash[ItemType];
			return type;
		}

		/// <summary>
		/// An unlisted type gives a null Type, and Activator.CreateInstance then throws. A class
		/// without a public parameterless constructor, or one whose constructor throws, also throws
		/// here. All of these are caught, traced, and turned into null.
		/// </summary>
		private object InternalCreateItem(ItemTypes ItemType) {
			try {
				System.Type type = ItemFactory.TypeOfItemType(ItemType);
				return Activator.CreateInstance(type);
			}
			catch {
				PTrace.DERR("InternalCreateItem: Unknown ItemType " + ItemType.ToString());
				return null;
			}
		}

	} // End of class ItemFactory

} //**Namespace** BraviVia.MediaServer
