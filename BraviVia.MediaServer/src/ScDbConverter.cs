/*
 * Copies an old media catalog from a Jet database file into the media server's current database,
 * on a background thread. Convert checks CanConvert and starts ConvertAll. ConvertAll opens one
 * OLE DB connection and runs a per-type Convert for audio, then video, then image, for each type
 * that is enabled. Each Convert reads keywords, media rows, keyword links, variations and
 * playlists in that order. Every step fills a hashtable from old database UIDs to new item IDs,
 * and later steps use these to rebuild links between the new items. The audio pass keeps its
 * playlist map in m_AudioPLHash so the image pass can link image playlists to audio playlists.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using BraviVia.MediaServer;
using BraviVia.QUASL;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// Runs at most one conversion at a time: Convert refuses to start while IsRunning is set, and
	/// the worker clears the flag when it ends.
	/// </summary>
	public class ScDbConverter
	{
		private IPMediaContext  m_Context         = null;
		private Thread          m_ConvertThread   = null;
		private OleDbConnection m_Connection      = null;
		/// <summary>
		/// Defaults to true, so rows whose file can no longer be opened still become items, marked
		/// StorageBroken and filled from the old row.
		/// </summary>
		private bool            m_bConvertBrokenLink = true;
		/// <summary>
		/// The three media-type flags all default to false, so nothing is converted until at least
		/// one is set before calling Convert.
		/// </summary>
		private bool            m_bConvertAudio      = false;
		private bool            m_bConvertVideo      = false;
		private bool            m_bConvertImage      = false;
		private bool            m_bIsRunning         = false;
		/// <summary>
		/// Keyed by ItemTypes. It is filled once in the constructor and only read afterwards, by
		/// Convert looking up the table names for a pass.
		/// </summary>
		private Hashtable        m_MediaInfoHash      = new Hashtable();
		/// <summary>
		/// Maps old audio playlist UIDs to new IDs, set by the audio pass. It is reset at the start
		/// of every run and stays null if audio is not converted or its playlist step failed.
		/// </summary>
		private Hashtable        m_AudioPLHash        = null;
		/// <summary>
		/// Progress sink for the current run. It is null outside a run, and every OnConvert call
		/// checks for null, so a caller may pass null to Convert.
		/// </summary>
		private IPScDbConverterEvents m_Events = null;

		public ScDbConverter(IPMediaContext Context)
		{
			m_Context = Context;

			// One table-name set per media type; video uses the AV tables. Convert reads the base,
			// content, keyword, keyword-link and variation names and the keyword and variation
			// item types from these entries.
			m_MediaInfoHash.Add(ItemTypes.Audio, new MediaInfo("BaseAudio","ContentAudio","KeywordAudio","KwLinkAudio",ItemTypes.AudioKeyword,"VariationAudio",ItemTypes.AudioVariation));
			m_MediaInfoHash.Add(ItemTypes.Video, new MediaInfo("BaseAV","ContentAV","KeywordAV","KwLinkAV",ItemTypes.VideoKeyword,"VariationAV",ItemTypes.VideoVariation));
			m_MediaInfoHash.Add(ItemTypes.Image, new MediaInfo("BaseImage","ContentImage","KeywordImage","KwLinkImage",ItemTypes.ImageKeyword,"VariationImage",ItemTypes.ImageVariation));
		}

		/// <summary>
		/// Re-evaluated on every read: it queries the registry and checks the file system each
		/// time, and is false when no path is configured or the file is absent.
		/// </summary>
		public bool CanConvert
		{
			get
			{
				string location = GetDatabaseLocation();
				
				return (location != null && System.IO.File.Exists(location));
			}
		}

		/// <summary>
		/// The conversion thread reads this flag and the three below when it reaches each step, so
		/// set them before calling Convert.
		/// </summary>
		public bool ConvertBrokenLinks
		{
			set 
			{
				m_bConvertBrokenLink = value;
			}
		}

		public bool ConvertAudio
		{
			set 
			{
				m_bConvertAudio = value;
			}
		}

		public bool ConvertVideo
		{
			set 
			{
				m_bConvertVideo = value;
			}
		}

		public bool ConvertImage
		{
			set 
			{
				m_bConvertImage = value;
			}
		}

		public bool IsRunning
		{
			get 
			{
				return m_bIsRunning;
			}
		}

		/// <summary>
		/// Returns at once; the work continues on the new thread. It throws NotApplicable when
		/// there is no database file or a run is already active.
		/// </summary>
		public void Convert(IPScDbConverterEvents Events)
		{
			if (!CanConvert || IsRunning)
				throw new MediaServerException(MediaServerResult.NotApplicable);

			m_Events = Events;
			// Set before the thread starts so that a second Convert call made immediately
			// afterwards already sees IsRunning and throws.
			m_bIsRunning = true;
			m_ConvertThread = new Thread(new ThreadStart(ConvertAll));
			m_ConvertThread.Name = "ConvertThread";
			m_ConvertThread.Priority = ThreadPriority.Normal;
			m_ConvertThread.Start();
		}

		/// <summary>
		/// Does nothing when idle. Otherwise it aborts the worker and waits for it to end;
		/// ConvertAll's finally block also runs during the abort, and the second Disconnect here
		/// then finds the connection already null.
		/// </summary>
		public void Cancel()
		{
			if (!IsRunning)
				return;

			m_ConvertThread.Abort();
			m_ConvertThread.Join();
			Disconnect();
			m_bIsRunning = false;
			m_Events     = null;
		}

		/// <summary>
		/// Tries a configured DBPath value first, then falls back to the install "Main path" value
		/// plus a fixed relative file name. Returns null when neither value is set. CreateSubKey
		/// opens each key and creates it if it does not exist.
		/// </summary>
		public static string GetDatabaseLocation()
		{
			RegistryKey Key = Registry.LocalMachine.CreateSubKey(@"Software\Pinnacle Systems\ShowCenter\MediaServer");
			if (Key != null)
			{
				object Value = Key.GetValue("DBPath");
				if (Value != null)
					return(string)Value;
			}
			Key = Registry.LocalMachine.CreateSubKey(@"Software\Pinnacle Systems\ShowCenter\Install");
			if (Key != null)
			{
				object Value = Key.GetValue("Main path");
				if (Value != null)
				{
					string Str = (string)Value;
                    // For example, a Main path of C:\App gives
                    // C:\App\MediaServer\MediaSrv_Default.mdb. A Main path that ends in a
                    // backslash gives a doubled separator.
                    Str += @"\MediaServer\MediaSrv_Default.mdb";
					return Str;
				}
			}
			return null;
		}

		/// <summary>
		/// Does nothing if a connection is already held, so Disconnect must run before a new
		/// connection can be made.
		/// </summary>
		private void Connect()
		{
			if (m_Connection != null)
				return;

			// The path is quoted so that file names with spaces work. Share Deny None opens the
			// file without locking other processes out.
			string cnString = String.Format("Data Source=\"{0}\";",GetDatabaseLocation());
			cnString += "Provider=Microsoft.Jet.OLEDB.4.0;";
			cnString += "User ID=Admin;";
			cnString += "Password=\"\";";
			cnString += "Mode=Share Deny None;";
			cnString += "Jet OLEDB:Engine Type=5;";
			cnString += "Jet OLEDB:Database Locking Mode=1;";
			cnString += "Jet OLEDB:SFP=False;";
			cnString += "Jet OLEDB:Global Partial Bulk Ops=2;";
			cnString += "Jet OLEDB:Global Bulk Transactions=1;";

			try
			{
				m_Connection = new OleDbConnection(cnString);
				m_Connection.Open();
			}
			catch(Exception)
			{
				// Every open failure is reported as NotConnected. On the conversion thread ConvertAll
				// traces it and ends the run.
				throw new MediaServerException(MediaServerResult.NotConnected);
			}
		}

		/// <summary>
		/// Disposes the connection and nulls the field, so a second call does nothing and a later
		/// Connect opens a fresh connection.
		/// </summary>
		private void Disconnect()
		{
			if (m_Connection != null)
			{
				m_Connection.Dispose();
				m_Connection = null;
			}
		}

		/// <summary>
		/// Entry point of the conversion thread. A failure in one media-type pass ends the whole
		/// run, and the types after it are skipped.
		/// </summary>
		private void ConvertAll()
		{
			// Cleared so that an image pass in this run can never link to audio playlists left
			// over from an earlier run.
			m_AudioPLHash = null;

			try
			{
				Connect();

				// Audio has to run before image, because the image playlist step links to the
				// audio playlist IDs stored in m_AudioPLHash.
				if (m_bConvertAudio)
					Convert(ItemTypes.Audio);
				if (m_bConvertVideo)
					Convert(ItemTypes.Video);
				if (m_bConvertImage)
					Convert(ItemTypes.Image);
			}
			catch (Exception e)
			{
				// Catches the NotConnected error from Connect as well as any error escaping a
				// pass; the error is only traced, and the caller is not notified.
				PTrace.DERR(e.ToString());
			}
			finally
			{
				// Always runs, so the connection is released and IsRunning returns to false even
				// after a failure, which lets Convert start again.
				Disconnect();

				m_bIsRunning = false;
				m_Events     = null;
			}
		}

		/// <summary>
		/// Runs five steps, each in its own try, so a failing step is traced and the later steps
		/// still run with whatever maps were filled. The keyword map (HashKW) and media map
		/// (HashMD) must exist before the link, variation and playlist steps, which join through
		/// them.
		/// </summary>
		private void Convert(ItemTypes ItemType)
		{
			IPMediaDatabase	DB  = m_Context.GetDatabase();
			// One command and one adapter are reused by every step; only CommandText changes
			// between steps.
			OleDbCommand    cmd = m_Connection.CreateCommand();
			OleDbDataAdapter Adapt = new OleDbDataAdapter();
			DataTable CopyTable    = new DataTable();
			DataTable RelationTable = new DataTable();
			MediaInfo		minfo  = (MediaInfo) m_MediaInfoHash[ItemType];

			// Keywords	
			CopyTable.Clear();

			// Maps old keyword UIDs to new keyword item IDs, filled by ConvertTable through
			// UpdateDatabase.
			Hashtable HashKW = new Hashtable();

			cmd.CommandText = String.Format("SELECT * FROM {0}",minfo.Keywords);

			try
			{
				Adapt.AcceptChangesDuringFill = false;
				Adapt.ContinueUpdateOnError = false;
				Adapt.SelectCommand = cmd;
				Adapt.Fill(CopyTable);
				ConvertTable(minfo.KwType,ref CopyTable, ref HashKW);
			}
			catch
			{
				PTrace.DERR("Getting Keywords failed");
			}

			// Base	
			CopyTable.Clear();

			Hashtable HashMD = new Hashtable();

			// Joins base and content rows on UIDBase so that each row holds both the Location and
			// the metadata columns MediaItemFromRow reads. UIDContent in each row is the old key
			// stored in HashMD.
			cmd.CommandText = String.Format("SELECT * FROM {0} INNER JOIN {1} ON {0}.UIDBase = {1}.UIDBase",minfo.Base,minfo.Content);

			try
			{
				Adapt.AcceptChangesDuringFill = false;
				Adapt.ContinueUpdateOnError = false;
				Adapt.SelectCommand = cmd;
				Adapt.Fill(CopyTable);
				ConvertTable(ItemType,ref CopyTable, ref HashMD);
			}
			catch
			{
				PTrace.DERR("Getting Media data failed");
			}

			// Keyword Links 
			cmd.CommandText = String.Format("SELECT * FROM {0}",minfo.KwLink);
			try
			{
				Adapt.AcceptChangesDuringFill = false;
				Adapt.ContinueUpdateOnError = false;
				Adapt.SelectCommand = cmd;
				Adapt.Fill(RelationTable);

				// A link is rebuilt only when both the media item and the keyword were converted;
				// rows that point at skipped items are dropped.
				for(int row = 0;row < RelationTable.Rows.Count;row++)
				{
					int UIDMedia   = (int)RelationTable.Rows[row]["UIDContent"];
					int UIDKeyword = (int)RelationTable.Rows[row]["UID"];

					if (HashMD.ContainsKey(UIDMedia) && HashKW.ContainsKey(UIDKeyword))
					{
						// Fresh items are created only to carry the new IDs into AddLink.
						IPMediaItem Media   = (IPMediaItem)m_Context.CreateItem(ItemType);
						IPMediaItem Keyword = (IPMediaItem)m_Context.CreateItem(minfo.KwType);
						Media.ID     = (int)HashMD[UIDMedia];
						Keyword.ID   = (int)HashKW[UIDKeyword];
						// A failing link is ignored, so one bad row does not stop the remaining
						// links.
						try
						{
							DB.AddLink(Media,Keyword);
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
				PTrace.DERR("Getting Keyword Links failed");
			}

			// Variation	
			CopyTable.Clear();

			// Maps old UIDVariation values to new variation item IDs.
			Hashtable HashVar = new Hashtable();

			cmd.CommandText = String.Format("SELECT * FROM {0} INNER JOIN {1} ON {0}.UIDBase = {1}.UIDBase",minfo.Base,minfo.VarLink);

			try
			{
				Adapt.AcceptChangesDuringFill = false;
				Adapt.ContinueUpdateOnError = false;
				Adapt.SelectCommand = cmd;
				Adapt.Fill(CopyTable);
				// ConvertVarTable converts only the variations whose content row is in HashMD, so
				// every key found in HashVar has a converted parent.
				ConvertVarTable(ItemType,ref CopyTable, ref HashVar, ref HashMD);

				for(int row = 0;row < CopyTable.Rows.Count;row++)
				{
					int UIDMedia  = (int)CopyTable.Rows[row]["UIDContent"];
					int UIDVar    = (int)CopyTable.Rows[row]["UIDVariation"];

					if (HashVar.ContainsKey(UIDVar))
					{
						IPMediaItem Media   = (IPMediaItem)m_Context.CreateItem(ItemType);
						IPMediaItem Variant = (IPMediaItem)m_Context.CreateItem(minfo.VarType);
						Media.ID     = (int)HashMD[UIDMedia];
						Variant.ID   = (int)HashVar[UIDVar];
						try 
						{
							DB.AddLink(Media,Variant);
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
				PTrace.DERR("Getting Variations failed");
			}

			// Playlists	
			CopyTable.Clear();

			Hashtable HashPL = new Hashtable();

			// The playlist tables are shared by all media types. Every pass reads all playlists,
			// and PLFromRow keeps only those whose MediaType matches ItemType.
			cmd.CommandText = String.Format("SELECT * FROM {0} INNER JOIN {1} ON {0}.UIDBase = {1}.UIDBase","BaseMediaList","ContentMediaList");

			try
			{
				Adapt.AcceptChangesDuringFill = false;
				Adapt.ContinueUpdateOnError = false;
				Adapt.SelectCommand = cmd;
				Adapt.Fill(CopyTable);
				ConvertPLTable(ItemType,DB,ref CopyTable, ref  HashPL, ref HashMD);

				// Only the audio pass publishes its map; the video and image maps are discarded
				// when Convert returns.
				if (ItemType == ItemTypes.Audio)
					m_AudioPLHash = HashPL;
			}
			catch(System.Exception e)
			{
				PTrace.DERR(e.ToString());
				PTrace.DERR("Getting Playlist data failed");
			}
		}

		/// <summary>
		/// Builds one item per row and stores them in batches. A batch is flushed once the
		/// collection passes 100 items, and the final call stores the remainder. IDList is kept
		/// parallel to Col, so index i of both lists describes the same row, which UpdateDatabase
		/// relies on.
		/// </summary>
		private void ConvertTable(ItemTypes ItemType, ref DataTable Table,ref Hashtable IDHash)
		{
			IPMediaTransaction Trans   = (IPMediaTransaction)m_Context.CreateItem(ItemTypes.Transaction);
			IPMediaCollection  Col     = (IPMediaCollection) m_Context.CreateItem(ItemTypes.MediaCollection);
            ArrayList          IDList  = new ArrayList();

			for(int row = 0;row < Table.Rows.Count;row++)
			{
				IPMediaItem Media;
				IPMediaItem Keyword;
				
				switch(ItemType)
				{
					case ItemTypes.Image:
					case ItemTypes.Video:
					case ItemTypes.Audio:
						Media = MediaItemFromRow(Table.Rows[row],ItemType);
						if (Media != null)
						{
							// Media rows are keyed by UIDContent, keyword rows by UID; these old
							// keys become the keys of IDHash.
							IDList.Add((int)Table.Rows[row]["UIDContent"]);
							Col.Add(Media);
							if (m_Events != null)
								m_Events.OnConvert(Media.DisplayName);
						}
						break;
					case ItemTypes.ImageKeyword:
					case ItemTypes.VideoKeyword:
					case ItemTypes.AudioKeyword:
						Keyword = (IPMediaItem)m_Context.CreateItem(ItemType);
						if (Keyword != null)
						{
							Keyword.DisplayName = (string)Table.Rows[row]["Name"];
							IDList.Add((int)Table.Rows[row]["UID"]);
							Col.Add(Keyword);
							if (m_Events != null)
								m_Events.OnConvert(Keyword.DisplayName);
						}
						break;
				}
				
				// The check runs after every row, so 250 rows are stored as batches of 101, 101
				// and 48.
				if (Col.Count > 100)
				{
					UpdateDatabase(Trans,Col,IDList,ref IDHash);
					Col.Clear();
					IDList.Clear();
				}
			}

			// Flushes the rest; UpdateDatabase returns at once when nothing is left.
			UpdateDatabase(Trans,Col,IDList,ref IDHash);
		}

		/// <summary>
		/// Uses the same batching as ConvertTable, but keyed by UIDVariation. Rows whose media is
		/// missing from ItemIDHash are skipped without touching the batch.
		/// </summary>
		private void ConvertVarTable(ItemTypes ItemType, ref DataTable Table,ref Hashtable IDHash,ref Hashtable ItemIDHash)
		{
			IPMediaTransaction Trans   = (IPMediaTransaction)m_Context.CreateItem(ItemTypes.Transaction);
			IPMediaCollection  Col     = (IPMediaCollection) m_Context.CreateItem(ItemTypes.MediaCollection);
            ArrayList          IDList  = new ArrayList();

			for(int row = 0;row < Table.Rows.Count;row++)
			{
				int UIDVar   = (int)Table.Rows[row]["UIDVariation"];
				int UIDMedia = (int)Table.Rows[row]["UIDContent"];

				if (ItemIDHash.ContainsKey(UIDMedia))
				{
					IPMediaItem Var   = VariationFromRow(Table.Rows[row]);
				
					if (Var != null)
					{
						IDList.Add(UIDVar);
						Col.Add(Var);
						if (m_Events != null)
							m_Events.OnConvert(Var.DisplayName);
					}
				
					// Checked only for rows whose media was converted; skipped rows never trigger
					// a flush.
					if (Col.Count > 100)
					{
						UpdateDatabase(Trans,Col,IDList,ref IDHash);
						Col.Clear();
						IDList.Clear();
					}
				}
			}
			
			UpdateDatabase(Trans,Col,IDList,ref IDHash);
		}

		/// <summary>
		/// Converts playlists of one type with the same batching, keyed by UIDContent. During the
		/// image pass it then links image playlists to the audio playlists named in their link
		/// attribute.
		/// </summary>
		private void ConvertPLTable(ItemTypes ItemType, IPMediaDatabase DB, ref DataTable Table,ref Hashtable IDHash, ref Hashtable ItemHash)
		{
			IPMediaTransaction Trans   = (IPMediaTransaction)m_Context.CreateItem(ItemTypes.Transaction);
			IPMediaCollection  Col     = (IPMediaCollection) m_Context.CreateItem(ItemTypes.MediaCollection);
			ArrayList          IDList    = new ArrayList();
			// Filled by PLFromRow with the playlist's own old UIDContent mapped to the old UID
			// from the list element's link attribute.
			Hashtable          LinkHash  = new Hashtable();

			for(int row = 0;row < Table.Rows.Count;row++)
			{
				IPMediaItem Item;
				
				switch(ItemType)
				{
					case ItemTypes.Image:
					case ItemTypes.Video:
					case ItemTypes.Audio:
						Item = PLFromRow(Table.Rows[row],ItemType,ref ItemHash,ref LinkHash);
						if (Item != null)
						{
							IDList.Add((int)Table.Rows[row]["UIDContent"]);
							Col.Add(Item);
							if (m_Events != null)
								m_Events.OnConvert(Item.DisplayName);
						}
						break;
				}
				
				if (Col.Count > 100)
				{
					UpdateDatabase(Trans,Col,IDList,ref IDHash);
					Col.Clear();
					IDList.Clear();
				}
			}

			UpdateDatabase(Trans,Col,IDList,ref IDHash);
			
			// Runs only in the image pass and only when the audio pass stored its playlist map. A
			// link is made only when both the image playlist and its linked audio playlist were
			// converted.
			if (ItemType == ItemTypes.Image && m_AudioPLHash != null)
			{
				foreach(DictionaryEntry Entry in LinkHash)
				{
					if (IDHash.ContainsKey(Entry.Key) && m_AudioPLHash.ContainsKey(Entry.Value))
					{
						IPMediaItem Image = (IPMediaItem)m_Context.CreateItem(ItemTypes.ImagePlaylist);
						IPMediaItem Audio = (IPMediaItem)m_Context.CreateItem(ItemTypes.AudioPlaylist);
						Image.ID = (int)IDHash[Entry.Key];
						Audio.ID = (int)m_AudioPLHash[Entry.Value];
						try 
						{
							DB.AddLink(Image,Audio);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores one batch and records old-to-new IDs. An error from ExecuteTransaction is
		/// ignored, and the items are then read back anyway. An item left with ID 0 was not stored
		/// and gets no map entry. Any exception in the loop ends the mapping for the rest of the
		/// batch without a trace.
		/// </summary>
		private void UpdateDatabase(IPMediaTransaction Transaction,IPMediaCollection Collection, ArrayList OldIDs,ref Hashtable IDHash)
		{
			if (Collection.Count == 0)
				return;
		
			try
			{
				// The same transaction object is reused for every batch of a table, so it is reset
				// before each use.
				Transaction.Reset();
				Transaction.AddMediaCollection(Collection,TransactionFlags.Clear);
				try
				{
    				m_Context.GetDatabase().ExecuteTransaction(Transaction,ExecuteTransactionFlags.Clear);	
				}
				catch
				{
				}
			
				// Transfer Old ID's to new ones
				for(int i = 0;i < OldIDs.Count;i++)
				{
					// For example, OldIDs [7, 9] with stored IDs 120 and 0 add only 7 -> 120.
					int NewID = ((IPMediaItem)Collection[i]).ID;
					if (NewID != 0)
					{
						IDHash.Add(OldIDs[i],NewID);	
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Opens the file named by the row. When that fails and broken links are enabled, it
		/// creates an empty item of ItemType instead; otherwise it returns null. Row metadata is
		/// applied in both cases, but storage and stream facts are copied from the row only for
		/// broken items. An exception after the item exists is traced, and the partly filled item
		/// is still returned.
		/// </summary>
		private IPMediaItem MediaItemFromRow(DataRow row,ItemTypes ItemType)
		{
			IPMediaItem Media = null;
			
			try
			{
				bool bIsBroken = false;
				object Value;
			
				// Check if file exists
                string Location = (string)row["Location"];
                Location = Location.Replace("file://", "");
			
				try
				{
					Media = m_Context.CreateMediaFromFile(Location);
				}
				catch
				{
				    // Media is still null here because the assignment did not complete, so the
				    // choice depends only on m_bConvertBrokenLink.
				    if ((Media == null && m_bConvertBrokenLink))
					{
						bIsBroken = true;
					    // File is missing (probably broken link)
					    // so try to create media anyway
					    Media = (IPMediaItem)m_Context.CreateItem(ItemType);
					}
						
					else
						return null;
				}

				#region Metadata
                // The branch follows the type of the created item. For a file that opened, that
                // type comes from the file, not from ItemType.
                if (Media.ItemType == ItemTypes.Audio)
				{
					IPPropertiesTags Tags = (IPPropertiesTags)Media;
					IPPropertiesAudio Audio = (IPPropertiesAudio)Media;
					Value = row["UIDMediaGroup"];
					// Bit 0 of UIDMediaGroup marks adult content: 5 sets DVD_Adult, 4 leaves the
					// item's value as it was. Columns holding DBNull are skipped throughout, which
					// keeps the default or the value read from the file.
					if (Value != null && Value.GetType() != typeof(DBNull) && ((int)Value & 1) != 0)
						Tags.ParentalControl = ParentalControls.DVD_Adult;
					Value = row["Name"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Title = (string)Value;
					Value = row["Artist"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Artist = (string)Value;
					Value = row["Album"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Album = (string)Value;
					Value = row["Genre"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Genre = (string)Value;
					Value = row["Comment"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Comment = (string)Value;
					Value = row["ContainerSubIndex"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.SubContainerIndex = (int)Value;
					Value = row["ContainerSubIndexMax"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.SubContainerCount = (int)Value;
					Value = row["ContainerIndex"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.ContainerIndex = (int)Value;
					Value = row["ContainerIndexMax"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.ContainerCount = (int)Value;
					Value = row["CreationDate"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.CreationDate = (DateTime)Value;
				}
				else if (Media.ItemType == ItemTypes.Video)
				{
					IPPropertiesTags Tags = (IPPropertiesTags)Media;
					IPPropertiesVideo Video = (IPPropertiesVideo)Media;
					Value = row["UIDMediaGroup"];
					if (Value != null && Value.GetType() != typeof(DBNull) && ((int)Value & 1) != 0)
						Tags.ParentalControl = ParentalControls.DVD_Adult;
					Value = row["Name"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Title = (string)Value;
					Value = row["Artist"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Artist = (string)Value;
					Value = row["Album"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Album = (string)Value;
					Value = row["Genre"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Genre = (string)Value;
					Value = row["Comment"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Comment = (string)Value;

					Value = row["AspectRatio"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vAspectRatio = (double)Value;
					Value = row["DisplayMode"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vDisplayMode = (DisplayModes)(int)Value;

					Value = row["ContainerSubIndex"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.SubContainerIndex = (int)Value;
					Value = row["ContainerSubIndexMax"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.SubContainerCount = (int)Value;
					Value = row["ContainerIndex"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.ContainerIndex = (int)Value;
					Value = row["ContainerIndexMax"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.ContainerCount = (int)Value;
					Value = row["CreationDate"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.CreationDate = (DateTime)Value;

                    // Genre is never null here: it starts empty and its setter refuses null.
                    if (Tags.Genre.ToLower() == "tv")
                    {
                        // Compares in lower case, so a genre of "TV" or "Tv" also sets the source
                        // type.
                        Tags.SourceType = SourceTypes.TV;
                    }
				}
				else if (Media.ItemType == ItemTypes.Image)
				{
					IPPropertiesTags Tags = (IPPropertiesTags)Media;
					IPPropertiesImage Image = (IPPropertiesImage)Media;
					Value = row["UIDMediaGroup"];
					if (Value != null && Value.GetType() != typeof(DBNull) && ((int)Value & 1) != 0)
						Tags.ParentalControl = ParentalControls.DVD_Adult;
					Value = row["Name"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Title = (string)Value;
					Value = row["Artist"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Artist = (string)Value;
					Value = row["Album"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Album = (string)Value;
					Value = row["Comment"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.Comment = (string)Value;

					Value = row["Rotation"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iRotation = (double)Value;
					Value = row["AspectRatio"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iAspectRatio = (double)Value;
					Value = row["DisplayMode"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iDisplayMode = (DisplayModes)(int)Value;

					Value = row["ContainerSubIndex"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.SubContainerIndex = (int)Value;
					Value = row["ContainerSubIndexMax"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.SubContainerCount = (int)Value;
					Value = row["ContainerIndex"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.ContainerIndex = (int)Value;
					Value = row["ContainerIndexMax"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.ContainerCount = (int)Value;
					Value = row["CreationDate"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Tags.CreationDate = (DateTime)Value;
				}
				#endregion

				// A file that opened keeps the storage and stream values read from the file, with
				// only the row metadata above applied on top.
				if (!bIsBroken)
				{
					return Media;
				}
				
				// Only if media doesn't exists!
				IPPropertiesBase Base = (IPPropertiesBase)Media;
				// A broken item has no file to read, so storage and stream details all come from
				// the old row.
				Base.Info         = InfoFlags.StorageBroken;
				Base.StorageType  = StorageTypes.File;
				Base.StoragePath  = Location;

				Value = row["FileSize"];
				if (Value != null && Value.GetType() != typeof(DBNull))
					Base.FileSize = (long)(double)Value;

				Value = row["FileSubType"];
				if (Value != null && Value.GetType() != typeof(DBNull))
					Base.FileSubtype = new Guid((string)Value);
				
				#region Media Props
				
				if (Media.ItemType == ItemTypes.Audio)
				{
					IPPropertiesAudio Audio = (IPPropertiesAudio)Media;
					Value = row["SubTypeAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aStreamSubtype= new Guid((string)Value);
					Value = row["Length"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aDuration = (long)(double)Value;
					Value = row["Samplerate"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aSampleRate = (int)Value;
					Value = row["BitcountAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aBitsPerSample = (int)Value;
					Value = row["Channels"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aChannels = (int)Value;
					Value = row["BitrateAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aBitRate = (int)Value;
					Value = row["CompressionAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aCompressionType = (int)Value;
					Value = row["CompressionFormatAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aCompressionSubtype = (int)Value;
				}
				else if (Media.ItemType == ItemTypes.Video)
				{
					// Video rows also carry audio stream columns, and both interfaces are set on
					// the same item; Length fills both vDuration and aDuration.
					IPPropertiesVideo  Video = (IPPropertiesVideo)Media;
					IPPropertiesAudio Audio = (IPPropertiesAudio)Media;
					
					Value = row["Length"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vDuration = (long)(double)Value;
					Value = row["Width"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vWidth = (int)Value;
					Value = row["Height"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vHeight = (int)Value;
					Value = row["AspectRatio"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vAspectRatio = (double)Value;
					Value = row["DisplayMode"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vDisplayMode = (DisplayModes)(int)Value;
					Value = row["BitcountVid"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vBitsPerPixel = (int)Value;
					Value = row["SubTypeVid"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vStreamSubtype= new Guid((string)Value);
					Value = row["CompressionVid"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vCompressionType = (int)Value;
					Value = row["CompressionFormatVid"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vCompressionSubtype = (int)Value;
					Value = row["BitrateVid"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Video.vBitRate = (int)Value;

					Value = row["SubTypeAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aStreamSubtype= new Guid((string)Value);
					Value = row["Length"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aDuration = (long)(double)Value;
					Value = row["Samplerate"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aSampleRate = (int)Value;
					Value = row["BitcountAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aBitsPerSample = (int)Value;
					Value = row["Channels"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aChannels = (int)Value;
					Value = row["BitrateAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aBitRate = (int)Value;
					Value = row["CompressionAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aCompressionType = (int)Value;
					Value = row["CompressionFormatAud"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Audio.aCompressionSubtype = (int)Value;
				}
				else if (Media.ItemType == ItemTypes.Image)
				{
					IPPropertiesImage  Image = (IPPropertiesImage)Media;

					// Image rows use the unsuffixed Compression and CompressionFormat columns.
					Value = row["Compression"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iCompressionType = (int)Value;
					Value = row["CompressionFormat"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iCompressionSubtype = (int)Value;
					Value = row["Width"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iWidth = (int)Value;
					Value = row["Height"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iHeight = (int)Value;
					Value = row["AspectRatio"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iAspectRatio = (double)Value;
					Value = row["DisplayMode"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iDisplayMode = (DisplayModes)(int)Value;
					Value = row["Rotation"];
					if (Value != null && Value.GetType() != typeof(DBNull))
						Image.iRotation = (double)Value;
				}
				#endregion
			}
			catch(Exception e)
			{
				PTrace.DERR(e.ToString());
			}

			// Returns null only when neither the file nor an empty item could be created.
			return Media;
		}

		/// <summary>
		/// Needs the file to open: it reads the media from the file and copies its base, audio,
		/// video and image properties onto a new variation item of the matching type. The row's
		/// ProfileID then sets the format profile. It returns null for a missing file, an unmapped
		/// profile, or any exception.
		/// </summary>
		private IPMediaItem VariationFromRow(DataRow row)
		{
			try
			{
				string Location = (string)row["Location"];
                Location = Location.Replace("file://", "");

				IPMediaItem Media = m_Context.CreateMediaFromFile(Location);
				if (Media == null)
					return null;
			
				ItemTypes ItemType = ItemTypes.Unknown;
				if (Media.ItemType == ItemTypes.Audio)
					ItemType = ItemTypes.AudioVariation;
				else if (Media.ItemType == ItemTypes.Video)
					ItemType = ItemTypes.VideoVariation;
				else if (Media.ItemType == ItemTypes.Image)
					ItemType = ItemTypes.ImageVariation;
				
				IPMediaItem Variant = (IPMediaItem)m_Context.CreateItem(ItemType);
			
				// Each call stops at the first property that throws, leaving the rest of that
				// interface uncopied while the later calls still run.
				CopyProperties(typeof(IPPropertiesBase),Media,Variant);		
				CopyProperties(typeof(IPPropertiesAudio),Media,Variant);		
				CopyProperties(typeof(IPPropertiesVideo),Media,Variant);		
				CopyProperties(typeof(IPPropertiesImage),Media,Variant);		
			
				IPPropertiesBase BaseI = (IPPropertiesBase)Variant;

				int ProfileNr = (int)row["ProfileID"];

				// Only the six listed ProfileID values are kept; any other value drops the
				// variation.
				switch(ProfileNr)
				{
					case 65536:
						BaseI.FormatProfile = FormatProfiles.MP3;
						break;
					case 131072:
						BaseI.FormatProfile = FormatProfiles.VCD;
						break;
					case 131073:
						BaseI.FormatProfile = FormatProfiles.SVCD;
						break;
					case 131074:
						BaseI.FormatProfile = FormatProfiles.DVD;
						break;
					case 131075:
						BaseI.FormatProfile = FormatProfiles.DVDLongPlay;
						break;
					case 196608:
						BaseI.FormatProfile = FormatProfiles.JPEG;
						break;
					default:
						return null;
				}

				return Variant;
			}
			catch(Exception)
			{
				// Don't output any error messages!
				// This variation is not supported (probably because the new Database
				// doesn't support RAW audio etc.)
			}

			return null;
		}

		/// <summary>
		/// Returns null unless the row's MediaType (2 audio, 3 video, 4 image) equals WantedType.
		/// The MediaList XML is read in order: a list element creates the playlist and records its
		/// link, a track element adds a track to the current playlist, and a media element adds the
		/// item whose old UID is in ItemHash.
		/// </summary>
		private IPMediaItem PLFromRow(DataRow row,ItemTypes WantedType,ref Hashtable ItemHash,ref Hashtable LinkHash)
		{
			try
			{
				int PType = (int)row["MediaType"];
				string XmlDoc = (string)row["MediaList"];
		
				ItemTypes PLType = ItemTypes.Unknown;
				if (PType == 2)
					PLType = ItemTypes.Audio;
				else if (PType == 3)
					PLType = ItemTypes.Video;
				else if (PType == 4)
					PLType = ItemTypes.Image;

				if (WantedType != PLType)
					return null;

				// Parses the column text as an in-memory document. A null XmlResolver stops the
				// reader from fetching external resources.
				XmlTextReader XmlReader = new XmlTextReader(XmlDoc,XmlNodeType.Document,null);
				XmlReader.WhitespaceHandling = WhitespaceHandling.None;
				XmlReader.XmlResolver = null;

				IPMediaPlaylist Playlist = null;
				IPMediaTrack Track = null;
                try
                {
					while (XmlReader.Read())
					{
						switch (XmlReader.NodeType)
						{
							case XmlNodeType.Element:
								if (XmlReader.Name == "media")
								{
				    				// Extract Media URL
									try
									{
										if (Track != null)
										{
											// A missing or non-numeric id attribute throws, and
											// only that media entry is skipped.
											int UIDMedia = int.Parse(XmlReader.GetAttribute("id"));
											if (ItemHash.ContainsKey(UIDMedia))
											{
												IPMediaItem Media = (IPMediaItem)m_Context.CreateItem(PLType);
												Media.ID = (int)ItemHash[UIDMedia];
												// Built from the new ID in ItemHash and refreshed
												// through UpdateFromDB before it is added to the
												// track.
												Media.UpdateFromDB();
												Track.Add(Media);
											}
										}
									}
									catch(Exception)
									{
									}
								}
								else if (XmlReader.Name == "list")
								{
									try
									{
										// A second list element replaces Playlist, so only the
										// last one built is returned.
										Playlist = MediaPlaylist.CreateForType(m_Context,PLType);
										Playlist.DisplayName = (string)row["Name"];
										string Link= XmlReader.GetAttribute("link");
										// Only the first link for a UIDContent is kept; a
										// duplicate key makes Add throw into the empty catch.
										if (Link != null)
											LinkHash.Add((int)row["UIDContent"],int.Parse(Link));
									}
									catch(Exception)
									{
									}
								}
								else if (XmlReader.Name == "track")
								{
									try
									{
										if (Playlist != null)
										{
											Track = MediaTrack.CreateForType(m_Context,PLType);
											Playlist.Add(Track); 
										}
									}
									catch(Exception)
									{
									}
								}
								break;
							case XmlNodeType.EndElement:
								if (XmlReader.Name == "list")
								{
									// We are done, end of list!
								}
								else if (XmlReader.Name == "track")
								{
									// Save track
									Track = null;
								}

								break;
						}
					}
				}
                catch(System.Exception ex)
                {
					// A parse error is only traced; the playlist built up to that point is still
					// returned.
					PTrace.DERR(ex.ToString());
				}
			
				XmlReader.Close();

				return Playlist;
			}
			catch(Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Copies every property that Type.GetProperties reports for Props, reading from source and
		/// writing to dest. The first property that throws, for example one with no setter, ends
		/// the copy for that interface, and the error is swallowed.
		/// </summary>
		private void CopyProperties(Type Props,object source, object dest)
		{
			System.Reflection.PropertyInfo[] PropList = Props.GetProperties();
			try
			{
				foreach(System.Reflection.PropertyInfo PInfo in PropList)
				{
					PInfo.SetValue(dest,PInfo.GetValue(source,null),null);
				}
			}
			catch
			{
			}
		}
	}
}
