/*
 * Component that backs a DnsServer with files on disk by handling four of its events. Handed zone
 * records are read through a DnsZoneManager from HandedZonesPath. Each cache entry is stored in
 * its own file under CachedZonesPath, written and read as lines by DnsCachePersister. Setting
 * Server moves the handlers from the old server to the new one, and Dispose detaches them.
 * Handlers and path setters lock on the component, so its file reads, writes and deletes happen
 * one at a time.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;

namespace PelsaLio.InetSuite
{
	[ToolboxBitmap(typeof(DnsFileHandler), "Resources.DnsFileHandler.bmp")]
	public class DnsFileHandler : Component
	{
		private DnsServer server;
		private DnsZoneManager zoneManager;
		private string handedZonesPath;
		private string cachedZonesPath;

		public DnsFileHandler()
		{
			zoneManager = new DnsZoneManager();
			handedZonesPath = "Handed";
			cachedZonesPath = "Cached";
		}

		/// <summary>
		/// Builds the cache file name from the record type text and the encoded zone name, so one
		/// name gets a separate file per type: "example.com" becomes the type text, then "_", then
		/// "example_com.txt".
		/// </summary>
		private string EncodeCacheFileName(string name, int recordType)
		{
			return DnsUtils.GetRecordTypeStr(recordType) + "_" + 
				DnsZoneManager.GetZoneFileName(name);
		}

		private void DoGetHandedRecords(object sender, DnsRecordsEventArgs e)
		{
			// The manager wraps the event's own list, so loaded records land in e.Records; when no
			// zone file exists, the list is left as it was.
			DnsZoneManager manager = new DnsZoneManager(e.Records);
			manager.ZonePath = HandedZonesPath;

			lock (this)
			{
				manager.Load(e.Name);
			}
		}

		private void DoGetCachedRecords(object sender, DnsCacheEventArgs e)
		{
			lock (this)
			{
				string file = FileUtils.AddTrailingBackSlash(CachedZonesPath) + 
					EncodeCacheFileName(e.Name, e.RecordType);

				// A missing file leaves e.CacheEntry unchanged; a malformed one makes the
				// persister throw out of this handler.
				if (File.Exists(file))
				{
					FileInfo fileInfo = new FileInfo(file);

					using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						StringCollectionEx collection = new StringCollectionEx();
						collection.LoadFromStream(stream, string.Empty);

						DnsCachePersister persister = new DnsCachePersister();
						e.CacheEntry = persister.Load(collection);

						if (e.CacheEntry != null)
						{
							// The entry's creation time is taken from the file's last write time,
							// which is when it was saved.
							e.CacheEntry.CreatedOn = fileInfo.LastWriteTime;
						}
					}
				}
			}
		}

		private void DoAddCachedRecords(object sender, DnsCacheEventArgs e)
		{
			lock (this)
			{
				string file = FileUtils.AddTrailingBackSlash(CachedZonesPath) + 
					EncodeCacheFileName(e.Name, e.RecordType);
				// Creates the cache folder if needed; FileMode.Create then replaces any earlier
				// entry for the same name and type.
				Directory.CreateDirectory(CachedZonesPath);

				using (Stream stream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					StringCollectionEx collection = new StringCollectionEx();
					DnsCachePersister persister = new DnsCachePersister();
					persister.Save(e.CacheEntry, collection);

					collection.SaveToStream(stream, string.Empty);
				}
			}
		}

		private void DoDeleteCachedRecords(object sender, DnsDeleteCacheEventArgs e)
		{
			lock (this)
			{
				string file = FileUtils.AddTrailingBackSlash(CachedZonesPath) + 
					EncodeCacheFileName(e.Name, e.RecordType);

				if (File.Exists(file))
				{
					File.Delete(file);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CleanEventHandlers();
			}
			base.Dispose(disposing);
		}

		protected virtual void CleanEventHandlers()
		{
			if (server != null)
			{
				server.GetHandedRecords -= new DnsRecordsEventHandler(this.DoGetHandedRecords);
				server.GetCachedRecords -= new DnsCacheEventHandler(this.DoGetCachedRecords);
				server.AddCachedRecords -= new DnsCacheEventHandler(this.DoAddCachedRecords);
				server.DeleteCachedRecords -= new DnsDeleteCacheEventHandler(this.DoDeleteCachedRecords);
			}
		}

		protected virtual void InitEventHandlers()
		{
			if (server != null)
			{
				server.GetHandedRecords += new DnsRecordsEventHandler(this.DoGetHandedRecords);
				server.GetCachedRecords += new DnsCacheEventHandler(this.DoGetCachedRecords);
				server.AddCachedRecords += new DnsCacheEventHandler(this.DoAddCachedRecords);
				server.DeleteCachedRecords += new DnsDeleteCacheEventHandler(this.DoDeleteCachedRecords);
			}
		}

		public DnsZoneManager ZoneManager
		{
			get
			{
				return zoneManager;
			}
		}

		[DefaultValue((string)null)]
		public DnsServer Server
		{
			get
			{
				return server;
			}
			set
			{
				// Detaching before the assignment removes the handlers from the previous server
				// and keeps the same server from receiving them twice; assigning null just
				// detaches.
				CleanEventHandlers();
				server = value;
				InitEventHandlers();
			}
		}

		[DefaultValue("Handed")]
		public string HandedZonesPath
		{
			get
			{
				return handedZonesPath;
			}
			set
			{
				lock (this)
				{
					handedZonesPath = value;
				}
			}
		}

		[DefaultValue("Cached")]
		public string CachedZonesPath
		{
			get
			{
				return cachedZonesPath;
			}
			set
			{
				lock (this)
				{
					cachedZonesPath = value;
				}
			}
		}
		
	}
}
