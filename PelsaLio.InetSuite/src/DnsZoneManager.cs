/*
 * Stores a list of DNS records as a zone file in ZonePath, one record per line converted by
 * DnsRecordPersisterFactory, with the file named from the zone name. GetZoneFileName and
 * GetZoneName map between zone names and file names. Load and Save go through that mapping, and
 * ListZones turns the file names in the folder back into zone names.
 */
using System.IO;

namespace PelsaLio.InetSuite
{
	public class DnsZoneManager
	{
		public const string DnzZoneFileExt = ".txt";

		private string zonePath;
		private DnsRecordList records;

		public DnsZoneManager()
		{
			records = new DnsRecordList();
		}

		/// <summary>
		/// Keeps the given list itself rather than a copy, so loading fills the caller's list.
		/// </summary>
		public DnsZoneManager(DnsRecordList records)
		{
			this.records = records;
		}

		public static string GetZoneFileName(string zoneName)
		{
			if (StringUtils.IsEmpty(zoneName))
			{
				throw new DnsServerError(DnsError.DnsNameErrorCode);
			}

			if (zoneName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				throw new DnsServerError(DnsError.DnsNameErrorCode);
			}

			string result = string.Empty;

			// Dots become single underscores and underscores are doubled so the mapping can be
			// undone: "my_zone.example" becomes "my__zone_example.txt".
			for (int i = 0; i < zoneName.Length; i++)
			{
				char Chr = zoneName[i];

				switch (Chr)
				{
					case '.':
						result += "_";
						break;
					case '_':
						result += "__";
						break;
					default:
						result += Chr.ToString();
						break;
				}
			}

			return result + DnzZoneFileExt;
		}

		public static string GetZoneName(string fileName)
		{
			if (StringUtils.IsEmpty(fileName))
			{
				throw new DnsServerError(DnsError.DnsNameErrorCode);
			}

			string result = string.Empty;
			int dashSign = 0;

			// Stops at the first dot, which starts the extension. A single underscore followed by
			// a character becomes a dot, and a pair becomes one underscore, so
			// "my__zone_example.txt" yields "my_zone.example". A trailing single underscore, as
			// produced from "example.", is dropped.
			for (int i = 0; i < fileName.Length; i++)
			{
				char Chr = fileName[i];

				if (Chr == '.')
				{
					break;
				}

				if (Chr == '_')
				{
					dashSign++;
					if (dashSign == 2)
					{
						dashSign = 0;
						result += "_";
					}
				}
				else if (dashSign == 1)
				{
					dashSign = 0;
					result += ".";
					result += Chr.ToString();
				}
				else
				{
					dashSign = 0;
					result += Chr.ToString();
				}
			}

			return result;
		}

		public void Load(string zoneName)
		{
			string file = FileUtils.AddTrailingBackSlash(ZonePath) + GetZoneFileName(zoneName);
			// A missing zone file is skipped and the list is left unchanged.
			if (File.Exists(file))
			{
				LoadFromFile(file);
			}
		}

		public void LoadFromFile(string fileName)
		{
			Records.Clear();

			using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				StringCollectionEx collection = new StringCollectionEx();
				collection.LoadFromStream(stream, string.Empty);

				DnsRecordPersisterFactory factory = new DnsRecordPersisterFactory();

				foreach (string s in collection)
				{
					DnsRecord record = factory.LoadRecord(s);
					Records.Add(record);
				}
			}
		}

		public void Save(string zoneName)
		{
			// An empty list writes nothing, so an existing zone file is neither created nor
			// truncated.
			if (Records.Count == 0)
			{
				return;
			}

			Directory.CreateDirectory(FileUtils.AddTrailingBackSlash(ZonePath));

			string file = FileUtils.AddTrailingBackSlash(ZonePath) + GetZoneFileName(zoneName);
			SaveToFile(file);
		}

		public void SaveToFile(string fileName)
		{
			if (Records.Count == 0)
			{
				return;
			}

			using (Stream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				StringCollectionEx collection = new StringCollectionEx();
				DnsRecordPersisterFactory factory = new DnsRecordPersisterFactory();

				foreach (DnsRecord record in Records)
				{
					collection.Add(factory.SaveRecord(record));
				}

				collection.SaveToStream(stream, string.Empty);
			}
		}

		public string[] ListZones()
		{
			string[] files = Directory.GetFileSystemEntries(FileUtils.AddTrailingBackSlash(ZonePath), "*" + DnzZoneFileExt);
			StringCollectionEx list = new StringCollectionEx();

			foreach (string file in files)
			{
				FileInfo fi = new FileInfo(file);

				// The pattern also matches folders, which are skipped here.
				if ((fi.Attributes & FileAttributes.Directory) == 0)
				{
					list.Add(GetZoneName(fi.Name));
				}
			}

			return list.ToArray();
		}

		public string ZonePath
		{
			get
			{
				return zonePath;
			}
			set
			{
				zonePath = value;
			}
		}

		public DnsRecordList Records
		{
			get
			{
				return records;
			}
		}

	}
}
