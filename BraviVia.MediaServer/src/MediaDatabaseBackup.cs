/*
 * Writes the media database to an XML file and reads it back, each on a background thread started
 * by Export or Import. Export queries each item type and writes one Table element per non-empty
 * type, with one Item element per row whose attributes are its writable properties as invariant
 * strings, skipping names in m_IgnoredProperties. Import reads the same layout and rebuilds each
 * item with its ID cleared so the database assigns a new one. It stores items in batches of up to
 * 100 and records each old-to-new ID pair. After the whole file is read, __ResolveLinks rewrites
 * the imported track items and media links that still use old IDs. MediaContext must be set before
 * either call, and m_Filename and m_Thread are shared by both operations.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Text;
using System.ComponentModel;

namespace BraviVia.MediaServer
{
	#region MediaDatabaseBackup

	public class MediaDatabaseBackup : IPMediaContextClient
	{
		/// <summary>
		/// Set by Export or Import just before the thread starts and read only by that thread.
		/// </summary>
		private string m_Filename = string.Empty;
		private IPMediaContext m_Context = null;
		private System.Threading.Thread m_Thread = null;
		/// <summary>
		/// Property names that are neither written nor read back, such as context plumbing and
		/// collection members like Count and SyncRoot.
		/// </summary>
		private ArrayList m_IgnoredProperties = new ArrayList();

		public MediaDatabaseBackup()
		{
			// The same list filters both export and import, so a name added here is left out of
			// new files and ignored when reading older ones.
			m_IgnoredProperties.Add("Result");
			m_IgnoredProperties.Add("DbAdapter");
			m_IgnoredProperties.Add("MediaContext");
			m_IgnoredProperties.Add("RemovedItems");
			m_IgnoredProperties.Add("IsReadOnly");
			m_IgnoredProperties.Add("Item");
			m_IgnoredProperties.Add("IsFixedSize");
			m_IgnoredProperties.Add("IsSynchronized");
			m_IgnoredProperties.Add("Count");
			m_IgnoredProperties.Add("SyncRoot");
		}

		public IPMediaContext MediaContext
		{
			get
			{
				return m_Context;
			}
			set
			{
				m_Context = value;
			}
		}

		public void Export(string filename)
		{
			// Only one export or import runs at a time: while the previous thread is alive a
			// second call throws NotApplicable instead of overwriting the shared filename and
			// thread.
			if (this.IsWorking)
			{
				throw new MediaServerException(MediaServerResult.NotApplicable);
			}

			m_Filename = filename;
			// Export returns as soon as the thread starts; poll IsWorking to learn when the file
			// is complete.
			m_Thread = new System.Threading.Thread(new System.Threading.ThreadStart(__ExportThread));
			m_Thread.Priority = System.Threading.ThreadPriority.Normal;
			m_Thread.Start();
		}

		public void Import(string filename)
		{
			if (this.IsWorking)
			{
				throw new MediaServerException(MediaServerResult.NotApplicable);
			}

			m_Filename = filename;
			m_Thread = new System.Threading.Thread(new System.Threading.ThreadStart(__ImportThread));
			m_Thread.Priority = System.Threading.ThreadPriority.Normal;
			m_Thread.Start();
		}

		public bool IsWorking
		{
			get
			{
				// False before the first Export or Import, and again once that thread has
				// finished.
				if (m_Thread == null)
				{
					return false;
				}
				return m_Thread.IsAlive;
			}
		}

		#region Private stuff

		// exporting

		private void __ExportThread()
		{
			if (m_Context == null)
			{
				throw new MediaServerException(MediaServerResult.NotConnected);
			}

			BraviVia.QUASL.PTrace.D1(string.Format("Exporting database to {0}", m_Filename));

			// The writer is created before the try block, so the trace and Close below cover only
			// what happens after the file is opened.
			XmlTextWriter writer = new XmlTextWriter(m_Filename, Encoding.UTF8);

			writer.Formatting = Formatting.Indented;
			writer.Indentation = 2;

			try
			{
				writer.WriteStartDocument();
				// WriteRaw puts the creation comment on its own line between the declaration and
				// the root element.
				writer.WriteRaw("\r\n");
				writer.WriteComment(string.Format("Created: {0}", DateTime.Now.ToString()));
				writer.WriteRaw("\r\n");

				writer.WriteStartElement("Database");

				writer.WriteAttributeString("Version", m_Context.DbAdapter.DatabaseInfo.Version);

				// Tables are written in this order and Import handles them in the order they are
				// read, with TrackItem and MediaLink last.
				__Export(writer, ItemTypes.Audio);
				__Export(writer, ItemTypes.Video);
				__Export(writer, ItemTypes.Image);
				__Export(writer, ItemTypes.Info);
				__Export(writer, ItemTypes.AudioVariation);
				__Export(writer, ItemTypes.VideoVariation);
				__Export(writer, ItemTypes.ImageVariation);
				__Export(writer, ItemTypes.AudioKeyword);
				__Export(writer, ItemTypes.VideoKeyword);
				__Export(writer, ItemTypes.ImageKeyword);
				__Export(writer, ItemTypes.AudioPlaylist);
				__Export(writer, ItemTypes.VideoPlaylist);
				__Export(writer, ItemTypes.ImagePlaylist);
				__Export(writer, ItemTypes.TrackItem);
				__Export(writer, ItemTypes.MediaLink);
			
				writer.WriteEndElement();

				writer.WriteEndDocument();
			}
			catch (Exception exc)
			{
				// The error is traced and the file is still closed, leaving whatever XML was
				// written up to that point.
				BraviVia.QUASL.PTrace.DERR(exc.ToString());
			}
			finally
			{
				writer.Close();
			}
		}

		private void __Export(XmlTextWriter writer, ItemTypes type)
		{
			BraviVia.QUASL.PTrace.D1(string.Format("Exporting {0}", type.ToString()));

			// Only QueryItemType is set, with no Condition.
			IPMediaQuery query = (IPMediaQuery)m_Context.CreateItem(ItemTypes.MediaQuery);
			query.QueryItemType = type;
			query.Execute();

			// Empty types produce no Table element, so Import never sees them.
			if (query.Count == 0)
			{
				return;
			}

			writer.WriteStartElement("Table");
			writer.WriteAttributeString("ItemType", type.ToString());

			IPMediaItem item;
			// The property list comes from the first row's runtime type and is reused for every
			// row of the table.
			PropertyInfo[] infos = query[0].GetType().GetProperties();
			TypeConverter converter;
			object value;
			string val;

			for (int i = 0; i < query.Count; i++)
			{
				item = (IPMediaItem)query[i];

				writer.WriteStartElement("Item");

				foreach (PropertyInfo info in infos)
				{
					// Only properties with a setter are written, matching the CanWrite check in
					// Import so each attribute can be set back.
					if (info.CanWrite)
					{
						if (!m_IgnoredProperties.Contains(info.Name))
						{
							value = item.GetProperty(info.Name);

							converter = TypeDescriptor.GetConverter(info.PropertyType);
							// Invariant conversion keeps the text independent of the machine's
							// culture; for example 1.5 is written "1.5" even where the local
							// decimal separator is a comma.
							val = converter.ConvertToInvariantString(value);

							writer.WriteAttributeString(info.Name, val);
						}
					}
				}

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		// importing

		private class __ChangedID
		{
			public ItemTypes type;
			public int oldID;
			public int newID;

			public __ChangedID(ItemTypes _type, int _oldID, int _newID)
			{
				type = _type;
				oldID = _oldID;
				newID = _newID;
			}
		}

		private void __ImportThread()
		{
			if (m_Context == null)
			{
				throw new MediaServerException(MediaServerResult.NotConnected);
			}

			BraviVia.QUASL.PTrace.D1(string.Format("Importing database from {0}", m_Filename));

			XmlTextReader reader = new XmlTextReader(m_Filename);
			reader.WhitespaceHandling = WhitespaceHandling.None;
			// With no resolver, external DTDs and entities are not fetched while the file is read.
			reader.XmlResolver = null;

			// Batch buffer shared with UpdateDB, which stores it and empties it after each batch.
			IPMediaCollection coll = (IPMediaCollection)m_Context.CreateItem(ItemTypes.MediaCollection);

			try
			{
				ItemTypes type = ItemTypes.Unknown;
				IPMediaItem item = null;
				PropertyInfo[] infos = null;

				// itemIDs holds exported IDs at the same indexes as coll; changedIDs grows over
				// the whole run; trackIDs and mediaLinks hold the new IDs of imported rows so that
				// only those rows are rewritten later.
				ArrayList itemIDs = new ArrayList();
				ArrayList changedIDs = new ArrayList();
				ArrayList trackIDs = new ArrayList();
				ArrayList mediaLinks = new ArrayList();
			
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element :

							string attrVal;

							if (reader.Name == "Database")
							{
								try
								{
									attrVal = reader.GetAttribute("Version");
								}
								catch (Exception)
								{
								}
							}
							else if (reader.Name == "Table")
							{
								// A bad ItemType is swallowed and leaves type and infos unchanged,
								// which after a closed table are Unknown and null, so the
								// following Item elements fail and end the import through the
								// outer catch.
								try
								{
									attrVal = reader.GetAttribute("ItemType");
									type = (ItemTypes)Enum.Parse(typeof(ItemTypes), attrVal);
									BraviVia.QUASL.PTrace.D1(string.Format("Importing {0}", type.ToString()));
									// This item only supplies the property list for the table;
									// each Item element creates its own instance.
									item = (IPMediaItem)m_Context.CreateItem(type);
									infos = item.GetType().GetProperties();
								}
								catch (Exception)
								{
								}
							}
							else if (reader.Name == "Item")
							{
								// Attributes missing from the file leave the matching property at
								// the new item's default.
								item = (IPMediaItem)m_Context.CreateItem(type);

								foreach (PropertyInfo info in infos)
								{
									if (info.CanWrite)
									{
										if (!m_IgnoredProperties.Contains(info.Name))
										{
											try
											{									
												// SetProperty converts the string to the property
												// type; a failed conversion is swallowed so one bad
												// attribute does not stop the item.
												attrVal = reader.GetAttribute(info.Name);
												if (attrVal != null)
												{
													item.SetProperty(info.Name, attrVal);
												}
											}
											catch (Exception)
											{
											}
										}
									}
								}

								BraviVia.QUASL.PTrace.D1(string.Format("Importing {0}", item.DisplayName));
								
								// The exported ID is kept at the same index as the item in coll,
								// then cleared to 0 so the database assigns a new one; UpdateDB
								// compares the two afterwards.
								itemIDs.Add(item.ID);
								item.ID = 0;
								coll.Add(item);

								// For example, 250 items in one table are stored as 100, 100, and
								// then the last 50 when the table closes.
								if (coll.Count >= 100)
								{
									UpdateDB(type, ref coll, ref itemIDs, ref changedIDs, ref trackIDs, ref mediaLinks);
								}
							}

							break;

						case XmlNodeType.EndElement :
							
							if (reader.Name == "Table")
							{
								// Stores whatever is left of the table, even when coll is already
								// empty.
								UpdateDB(type, ref coll, ref itemIDs, ref changedIDs, ref trackIDs, ref mediaLinks);

								type = ItemTypes.Unknown;
								infos = null;
							}
							else if (reader.Name == "Item")
							{
								item = null;
							}

							break;
					}
				}

				// Runs only after every table is stored, so all ID changes are known before any
				// link row is rewritten; it is skipped if an exception reached the catch below.
				__ResolveLinks(changedIDs, trackIDs, mediaLinks);
			}
			catch (Exception exc)
			{
				BraviVia.QUASL.PTrace.DERR(exc.ToString());
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Stores coll in one transaction, then reads back the assigned IDs. TrackItem and
		/// MediaLink IDs are collected for link repair; for other types each stored item whose ID
		/// differs from the exported one is recorded. Both lists are cleared afterward for the next
		/// batch.
		/// </summary>
		private void UpdateDB(ItemTypes type, ref IPMediaCollection coll, ref ArrayList itemIDs, ref ArrayList changedIDs, ref ArrayList trackItemIDs, ref ArrayList mediaLinkIDs)
		{
			IPMediaTransaction trans;
	
			// A failed transaction is traced; an item that was not stored keeps ID 0, and its
			// references keep the exported ID.
			try
			{
				trans = (IPMediaTransaction)m_Context.CreateItem(ItemTypes.Transaction);
				trans.AddMediaCollection(coll, TransactionFlags.Clear);
				m_Context.GetDatabase().ExecuteTransaction(trans, ExecuteTransactionFlags.Clear);
			}
			catch (Exception exc)
			{
				BraviVia.QUASL.PTrace.DERR(exc.ToString());
			}

			IPMediaItem item;
			
			if (type == ItemTypes.TrackItem)
			{
				for (int i = 0; i < coll.Count; i++)
				{
					item = (IPMediaItem)coll[i];
					trackItemIDs.Add(item.ID);
				}
			}
			else if (type == ItemTypes.MediaLink)
			{
				for (int i = 0; i < coll.Count; i++)
				{
					item = (IPMediaItem)coll[i];
					mediaLinkIDs.Add(item.ID);
				}
			}
			else
			{
				int oldID;

				for (int i = 0; i < coll.Count; i++)
				{
					item = (IPMediaItem)coll[i];
					// Relies on coll and itemIDs having the same order and length, which holds
					// because they are filled together and cleared together.
					oldID = (int)itemIDs[i];
					// An ID of 0 means the item was not stored, so no mapping is recorded.
					if (item.ID != 0 && oldID != item.ID)
					{
						changedIDs.Add(new __ChangedID(type, oldID, item.ID));
					}
				}
			}

			itemIDs.Clear();
			coll.Clear();
		}

		/// <summary>
		/// For each changed ID, rewrites the track items and media links imported in this run that
		/// still refer to the old ID. Example: Audio 12 stored as 40 updates TrackItems with
		/// MediaItemType Audio and MediaItemID 12 to 40. Each field of a row is rewritten once, so
		/// a row set to 40 is not changed again by a later change of ID 40.
		/// </summary>
		private void __ResolveLinks(ArrayList changedIDs, ArrayList trackItemIDs, ArrayList mediaLinkIDs)
		{
			// The cast gives access to UpdateObject, which writes each rewritten row.
			DALEngine engine = (DALEngine)m_Context.DbAdapter;
			// These are copies, so removing IDs here leaves the caller's lists untouched.
			ArrayList mediaItemRows = new ArrayList(trackItemIDs), playlistRows = new ArrayList(trackItemIDs);
			ArrayList srcRows = new ArrayList(mediaLinkIDs), dstRows = new ArrayList(mediaLinkIDs);

			IPMediaQuery query;

			foreach (__ChangedID ci in changedIDs)
			{
				BraviVia.QUASL.PTrace.D1(string.Format("Changed {0} ID: {1} -> {2}", ci.type.ToString(), ci.oldID.ToString(), ci.newID.ToString()));

				// resolve track items

				query = (IPMediaQuery)m_Context.CreateItem(ItemTypes.MediaQuery);

				// media items
				query.QueryItemType = ItemTypes.TrackItem;
				// Casting to int and formatting with "D" writes the type as a decimal number.
				query.Condition = string.Format("(MediaItemType = {0}) AND (MediaItemID = {1})", ((int)ci.type).ToString("D"), ci.oldID.ToString());
				query.Execute();

				MediaTrackItem tItem;

				for (int i = 0; i < query.Count; i++)
				{
					tItem = (MediaTrackItem)query[i];
					
					// Matching rows that were not imported in this run are left alone.
					if (mediaItemRows.Contains(tItem.ID))
					{
						mediaItemRows.Remove(tItem.ID);
						tItem.MediaItemID = ci.newID;
						engine.UpdateObject(tItem);
					}
				}

				query.Clear();
				query.QueryItemType = ItemTypes.TrackItem;
				query.Condition = string.Format("(PlaylistType = {0}) AND (PlaylistID = {1})", ((int)ci.type).ToString("D"), ci.oldID.ToString());
				query.Execute();

				// playlists
				
				for (int i = 0; i < query.Count; i++)
				{
					tItem = (MediaTrackItem)query[i];
					
					if (playlistRows.Contains(tItem.ID))
					{
						playlistRows.Remove(tItem.ID);
						tItem.PlaylistID = ci.newID;
						engine.UpdateObject(tItem);
					}
				}

				query.Clear();

				// resolve media links

				// as source
				query.QueryItemType = ItemTypes.MediaLink;
				query.Condition = string.Format("(SrcType = {0}) AND (SrcID = {1})", ((int)ci.type).ToString("D"), ci.oldID.ToString());
				query.Execute();
				
				MediaLink mLink;

				for (int i = 0; i < query.Count; i++)
				{
					mLink = (MediaLink)query[i];
					
					if (srcRows.Contains(mLink.ID))
					{
						srcRows.Remove(mLink.ID);
						mLink.SrcID = ci.newID;
						engine.UpdateObject(mLink);
					}
				}

				query.Clear();

				// as dest
				query.QueryItemType = ItemTypes.MediaLink;
				query.Condition = string.Format("(DstType = {0}) AND (DstID = {1})", ((int)ci.type).ToString("D"), ci.oldID.ToString());
				query.Execute();
			
				for (int i = 0; i < query.Count; i++)
				{
					mLink = (MediaLink)query[i];

					if (dstRows.Contains(mLink.ID))
					{
						dstRows.Remove(mLink.ID);
						mLink.DstID = ci.newID;
						engine.UpdateObject(mLink);
					}
				}
			}
		}
		#endregion
	}
	#endregion
}
