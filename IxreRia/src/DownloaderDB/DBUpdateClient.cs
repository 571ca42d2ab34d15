/*
 * Checks a database update server for newer device, profile and master-profile items and writes
 * downloaded items into the local writable database. The host first records its local item
 * versions and database version with SetCurrentVersions. NewUpdateAvailable fetches the server's
 * JSON version list, compares it item by item and keeps the server list when something is newer.
 * DownloadUpdate then posts the local item IDs and saves the response in a fresh temp directory.
 * It checks the response's framed, checksummed contents and stores the three parts in order,
 * reporting progress through an OnProgress callback. Most network and parsing errors are caught
 * and turned into false or null.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Threading;
using ISSPlugin;
using System.Data.SQLite;

using System.Runtime.Serialization.Json;

using DBUtils;


namespace IxreRia.DownloaderDB
{
	public class DBUpdateClient
	{
		/// <summary>
		/// Receives a fraction from 0 to 1 and the current step; returning false cancels only where
		/// the caller checks the result, as at the Extract and ApplyUpdate points in
		/// DownloadUpdateForIDS.
		/// </summary>
		public delegate bool OnProgress(double progress, Operations operationID);

		public enum Operations
		{
			Download,
			Extract,
			ApplyUpdate,
			Reading,
			Writing
		}

		/// <summary>
		/// Server base taken from the UpdateServer app setting, or a built-in default, with the DB
		/// updates folder appended by CombineUrl.
		/// </summary>
		private static string address { get { return CombineUrl(System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] ?? "http://zengine.taltafen.com/", "SSDBUpdates/"); } }
		private const string updaterWebService = "DBHandler.ashx";
		private const string versionsFileName = "GetVersions.ashx";

		/// <summary>
		/// Set by SetCurrentVersions: the item list is what gets sent as IDs, and the database
		/// version is posted as the version field, -1 until set.
		/// </summary>
		private static List<ItemVersion> currentVersions = new List<ItemVersion>();
		private static int currentDbVersion = -1;		

		public static void SetCurrentVersions(List<ItemVersion> versions, int dbVersion)
		{
			currentVersions = versions;
			currentDbVersion = dbVersion;
		}

		/// <summary>
		/// Downloads to a random temp path and returns null when the download or the JSON parse
		/// fails.
		/// </summary>
		public static DBMetadata GetLatestUpdateVersions() {
			string versionFile = GetTempFile();
			return DownloadVersionFile(versionFile);

		}
		private static DBMetadata DownloadVersionFile(string versionFile)
		{
			try
			{
				WebClient webClient = new WebClient();
				string getVersionsFrom = CombineUrl(address, versionsFileName);
				// make sure the file gets downloaded from the CLEAN address without cache.
				getVersionsFrom = getVersionsFrom + "?a=" + new Random().Next().ToString();
				webClient.DownloadFile(getVersionsFrom, versionFile);
				return ParseVersionFile(versionFile);
			}
			catch(Exception)
			{
				// Network, file and JSON errors all end here, so callers read null as "could not
				// check".
				return null;
			}
		}

		private static DBMetadata ParseVersionFile(string versionFile)
		{
			StreamReader variablesFileReader = new StreamReader(new FileStream(versionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

			string jsonText = variablesFileReader.ReadToEnd();

			// The text is re-encoded as UTF-16 bytes for DataContractJsonSerializer; a result that
			// is not a DBMetadata becomes null through the as cast.
			MemoryStream stream1 = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(jsonText));
			DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(DBMetadata));
			DBMetadata response = ser.ReadObject(stream1) as DBMetadata;
			stream1.Close();
			return response;
		}

		/// <summary>
		/// Adds a slash only when missing, so both "host/x" and "host/x/" give "host/x/" followed
		/// by the name.
		/// </summary>
		private static string CombineUrl(string address, string versionsFileName)
		{
			if (!address.EndsWith("/"))
			{
				address += "/";
			}

			return address + versionsFileName;
		}

		public static void Reboot()
		{
			BLManager.BLManager.Reboot();

		}
		
		private static List<ItemVersion> lastUpdateChecked = null;
		/// <summary>
		/// Returns null when the server list can't be fetched or an Id appears with two different
		/// item types, true when any server item is newer or missing locally, and false otherwise.
		/// The server is queried before the automatic-check shortcut, so that shortcut still needs
		/// a reachable server.
		/// </summary>
		public static bool? NewUpdateAvailable(bool manual)
		{									
			DBMetadata updates = GetLatestUpdateVersions();
			if (updates == null)
			{
				return null;
			}

			if (manual == false && lastUpdateChecked != null)
			{
				return false;
			}

			try
			{
				if (HasNewVersions(updates.Items, currentVersions))
				{
					// Set only when something is newer, which makes later non-manual checks return
					// false.
					lastUpdateChecked = updates.Items;
					return true;
				}
			}
			catch (Exception ex)
			{
				Utilities.LogWriter.LogSystem(ex.ToString());
				return null;
			}
			return false;
			 
		}
		/// <summary>
		/// True as soon as one server item needs an update; an empty server list gives false.
		/// </summary>
		public static bool HasNewVersions(List<ItemVersion> latest, List<ItemVersion> local)
		{
			foreach (ItemVersion item in latest)
			{
				if (NeedsUpdate(item, local))
				{
					return true;
				}

			}
			return false;
		}

		/// <summary>
		/// Scans every local item with the same Id: a local version at or above the server's means
		/// no update, a lower one keeps scanning. Example: server Id 5 v3 against local Id 5 v2
		/// gives true, against v3 or v4 false; an Id absent locally gives true. A matching Id with
		/// a different item type throws.
		/// </summary>
		private static bool NeedsUpdate(ItemVersion latestItem, List<ItemVersion> localItems)
		{
			foreach (ItemVersion localItem in localItems)
			{
				if (latestItem.Id == localItem.Id)
				{
					if (latestItem.Item != localItem.Item)
					{
						throw new Exception("Error in database");
					}

					if (latestItem.Version <= localItem.Version)
					{
						return false;
					}
				}
			}
			// Not found locally, needs download (new item on the server side)
			return true;
		}

		/// <summary>
		/// Only builds a random path under the temp folder; the download creates the file.
		/// </summary>
		public static string GetTempFile()
		{
			string result = Path.GetRandomFileName();
			return Path.Combine(Path.GetTempPath(), result);
		}

		/// <summary>
		/// Unlike GetTempFile this creates the directory, so later steps can write into it; each
		/// call gives a new one.
		/// </summary>
		public static string GetTempDirectory()
		{
			string result = Path.GetRandomFileName();
			result = Path.Combine(Path.GetTempPath(), result);
			Directory.CreateDirectory(result);
			return result;
		}

		/// <summary>
		/// Runs download, read and write in sequence and returns false at the first step that
		/// fails. The version file is fetched again into the update directory only as a
		/// reachability check. The callback results for Reading and Writing are not checked.
		/// </summary>
		public static bool DownloadUpdate(OnProgress onProgress)
		{
			string updateDir = GetTempDirectory();
			string versionFile = Path.Combine(updateDir, versionsFileName);
			// get the update id:s

			if (null == DownloadVersionFile(versionFile))
			{
				return false;
			}

			// Sends the local item list, each entry in FormatID form and comma-joined.
			String updateIdsStr = GetUpdateUids(currentVersions, lastUpdateChecked);
			if (! DownloadUpdateForIDS(onProgress, updateDir, updateIdsStr))
			{
				return false;
			}

			onProgress(0, Operations.Reading);
			byte[] updateContentsDevices = null;
			byte[] updateContentsProfiles = null;
			byte[] updateContentsMasterProfiles = null;

			// Same fixed path that DownloadUpdateForIDS wrote the extracted bytes to.
			string updateFrom = GetExtractedFN(updateDir);
			if (!ReadUpdate(updateFrom, out updateContentsDevices,out updateContentsProfiles, out updateContentsMasterProfiles))
			{
				return false;
			}

			onProgress(0, Operations.Writing);
			string toDatabaseFile = GetCurrentDBFileName();
			if (!WriteUpdate(onProgress, toDatabaseFile, updateContentsDevices, updateContentsProfiles, updateContentsMasterProfiles))
			{
				return false;
			}

			return true;
		}

		private static string GetCurrentDBFileName()
		{
			return DBUtils.DBManager.getWritableDatabaseFileAuto();
		}

		/// <summary>
		/// Expected layout, little-endian via BinaryReader: Int32 signature, Int32 format version,
		/// Int32 item count, then per item an Int32 length, that many bytes and an Int64 ComputeCRC
		/// checksum. Exactly three items must arrive, in the order devices, profiles, master
		/// profiles; a count of 2 passes the loop but fails the count check. Any mismatch or short
		/// read is logged and yields false with all outputs null.
		/// </summary>
		private static bool ReadUpdate(string updateFrom, out byte[] updateContentsDevices, out byte[] updateContentsProfiles, out byte[] updateContentsMasterProfiles)
		{
			updateContentsDevices = null;
			updateContentsProfiles = null;
			updateContentsMasterProfiles = null;

			try
			{
				byte[] buff = File.ReadAllBytes(updateFrom);

				MemoryStream myMemStream = new MemoryStream(buff);

				List<byte[]> updateContentsLists = new List<byte[]>();

				using (BinaryReader reader = new BinaryReader(myMemStream))
				{
					int updateHeaderSign = reader.ReadInt32();
					if (headerSignature != updateHeaderSign)
					{
						throw new Exception("Invalid header. Transmission was corrupted.");
					}
					int updateHeaderVersion = reader.ReadInt32();
					if (updateHeaderVersion != versionCurrent)
					{
						throw new Exception("Unsupported data format verson.");
					}
                    
					int itemsCount = reader.ReadInt32();
					for (int d = 0; d < itemsCount; d++)
					{
						int size = reader.ReadInt32();
						byte[] content = reader.ReadBytes(size);
						long readCRC = reader.ReadInt64();
						long realCRC = ComputeCRC(content);

						if (readCRC != realCRC)
						{
							throw new Exception("CRC has error. Transmission was corrupted.");
						}
						updateContentsLists.Add(content);						
					}
				}
				if (updateContentsLists.Count != 3)
				{
					throw new Exception("Invalid data items count. Transmission was corrupted or server error.");
				}

				updateContentsDevices = updateContentsLists[0];
				updateContentsProfiles = updateContentsLists[1];
				updateContentsMasterProfiles = updateContentsLists[2];
			}
			catch (Exception ex)
			{
				Utilities.LogWriter.LogSystem(ex.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Folds in each byte as two 4-bit halves, low half first, each by shifting right 4 and
		/// XORing with the half's product by 0x1081. Example for the single byte 0x01: after the
		/// low half crc is 0x1081, after the high half (0x1081 &gt;&gt; 4) ^ 0x1081 = 0x1189. An
		/// empty array gives 0.
		/// </summary>
		private static long ComputeCRC(byte[] val)
		{
			long crc = 0;
			long q;
			byte c;
			for (int i = 0; i < val.Length; i++)
			{
				c = val[i];
				q = (crc ^ c) & 0x0f;
				crc = (crc >> 4) ^ (q * 0x1081);
				q = (crc ^ (c >> 4)) & 0xf;
				crc = (crc >> 4) ^ (q * 0x1081);

			}
			return crc;
		}

		/// <summary>
		/// Stores the three parts in order with progress 0.1, 0.4, 0.6 and 1.0, returning false at
		/// the first failed store without attempting the later ones.
		/// </summary>
		private static bool WriteUpdate(OnProgress onProgress, string toDatabaseFile, byte[] updateContentsDevices, byte[] updateContentsProfiles, byte[] updateContentsMasterProfiles)
		{
			DBUtils.DBUtils dbu = new DBUtils.DBUtils(toDatabaseFile);
			UpdateProgressBar(onProgress, 100, 10, Operations.Writing);
			if (!dbu.StoreDevices(toDatabaseFile, updateContentsDevices))
			{
				return false;
			}

			UpdateProgressBar(onProgress, 100, 40, Operations.Writing);
			if (!dbu.StoreProfiles(toDatabaseFile, updateContentsProfiles))
			{
				return false;
			}

			UpdateProgressBar(onProgress, 100, 60, Operations.Writing);
			if (!dbu.StoreMasterProfiles(toDatabaseFile, updateContentsMasterProfiles))
			{
				return false;
			}
			UpdateProgressBar(onProgress, 100, 100, Operations.Writing);
			return true;
		}

		private static void UpdateProgressBar(OnProgress onProgress, int max, int now, Operations operations)
		{
			// Example: now 40 and max 100 give 0.4; the cast avoids integer division, which would
			// give 0.
			double progress = now / (double)max;
			onProgress(progress, operations);
		} 

		/// <summary>
		/// Posts the ID list, then runs the extract step between two Extract progress calls and
		/// ends with ApplyUpdate; a failed download, a false from any of these callbacks or an
		/// exception yields false.
		/// </summary>
		public static bool DownloadUpdateForIDS(OnProgress onProgress, string updateDir, String updateUIDs)
		{
			string updaterUrl = String.Format("{0}{1}", address, updaterWebService);
			string compressedFileName = "DBUpdate.compressed";
			string compressedFN = Path.Combine(updateDir, compressedFileName);
			string decompressFN = GetExtractedFN(updateDir);

			string exePath = string.Empty;

			
			try
			{
				if (!DownloadFile(onProgress, updaterUrl, updateUIDs, compressedFN))
				{
					return false;
				}

				if (!onProgress(0, Operations.Extract))
				{
					return false;
				}

				ExtractFile(compressedFN, decompressFN, onProgress);

				if (!onProgress(1, Operations.Extract))
				{
					return false;
				}
				if (Thread.CurrentThread.IsAlive && !onProgress(0, Operations.ApplyUpdate))
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				Utilities.LogWriter.LogSystem(ex.ToString());
				return false;
			}
			return true;
		}

		private static string GetExtractedFN(string updateDir)
		{
			string decompressFileName = "DBUpdate.decompressed";
			string decompressFN = Path.Combine(updateDir, decompressFileName);
			return decompressFN;
		}

		/// <summary>
		/// Builds the posted list from the local versions through IdsToString.
		/// </summary>
		private static string GetUpdateUids(List<ItemVersion> currentVersions, List<ItemVersion> lastUpdateChecked)
		{
			return IdsToString(currentVersions);
		}

		/// <summary>
		/// Keeps the server items that NeedsUpdate accepts; lastUpdateChecked must not be null.
		/// </summary>
		public static List<ItemVersion> MakeUdateIdsList(List<ItemVersion> currentVersions, List<ItemVersion> lastUpdateChecked)
		{
			List<ItemVersion> needsUpdate = new List<ItemVersion>();
			foreach (ItemVersion item in lastUpdateChecked)
			{
				if (NeedsUpdate(item, currentVersions))
				{
					needsUpdate.Add(item);
				}
			}			
			return needsUpdate;
		}

		/// <summary>
		/// Example: a profile Id 12 v3 and a driver Id 4 v1 give "P|12|3,D|4|1"; an empty list
		/// gives an empty string.
		/// </summary>
		public static string IdsToString(List<ItemVersion> needsUpdate)
		{
			string result = "";
			foreach (ItemVersion item in needsUpdate)
			{
				if (result != "")
				{
					result += ",";
				}
				result += FormatID(item);
			}
			return result;
		}

		/// <summary>
		/// Prefixes P for profiles, D for drivers and M for master profiles, then Id and Version
		/// separated by "|"; any other item type throws.
		/// </summary>
		private static string FormatID(ItemVersion item)
		{
			string typeID = "D";
			if (item.Item == ItemVersion.ItemType.Profile)
			{
				typeID = "P";
			}
			else if (item.Item == ItemVersion.ItemType.Driver)
			{
				typeID = "D";
			}
			else if (item.Item == ItemVersion.ItemType.MasterProfile)
			{
				typeID = "M";
			}
			else
			{
				throw new Exception("Unknow item type");
			}
			return String.Format("{0}|{1}|{2}",typeID, item.Id.ToString(), item.Version.ToString());
		}

		/// <summary>
		/// POSTs a form body and streams the response to localFilename in 10 KB chunks. Success
		/// means the bytes received equal the response's Content-Length; an exception before the
		/// response leaves totalsize 0 against totalLength -1, so false is returned.
		/// </summary>
		private static bool DownloadFile(OnProgress onProgress, string remoteFilename, string updateUIDs, string localFilename)
		{
			int totalsize = 0;
			Stream rStream = null;
			Stream lStream = null;
			WebResponse response = null;
			int totalLength = -1;
			try
			{
				System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(remoteFilename);

				string proxyURL = null;

				// Placeholder {1} comes first: with ids "P|12|3" and database version 7 the body
				// is "version=7&ids=P|12|3".
				string postData = String.Format("version={1}&ids={0}", updateUIDs,currentDbVersion);

				byte[] buffer = System.Text.Encoding.UTF8.GetBytes(postData);

				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = (long)buffer.Length;
				request.Proxy = new WebProxy(proxyURL, true);
				request.CookieContainer = new CookieContainer();

				Stream postStream = request.GetRequestStream();
				postStream.Write(buffer, 0, buffer.Length);
				postStream.Flush();
				postStream.Close();

				if (request != null)
				{
					response = (WebResponse)request.GetResponse();
					if (response != null)
					{
						rStream = response.GetResponseStream();
						totalLength = (int)response.ContentLength;
						lStream = File.Create(localFilename);
						byte[] buff = new byte[10240];
						int bytesRead;

						do
						{
							bytesRead = rStream.Read(buff, 0, buff.Length);
							lStream.Write(buff, 0, bytesRead);

							onProgress(totalsize / (double)totalLength, Operations.Download);
							totalsize = totalsize + bytesRead;
						} while (bytesRead > 0);
					}
				}
			}
			catch (Exception ex)
			{
				Utilities.LogWriter.LogSystem(ex.ToString());
				Utilities.SystemOutput.WriteLine(ex.Message);
			}
			finally
			{
				if (response != null)
				{
					response.Close();
				}
				if (rStream != null)
				{
					rStream.Close();
				}
				if (lStream != null)
				{
					lStream.Close();
				}
			}
			return totalsize == totalLength;
		}

		/// <summary>
		/// Writes the downloaded bytes unchanged to the decompressed path that ReadUpdate parses.
		/// </summary>
		private static void ExtractFile(string localFileName, string decompressFile, OnProgress onProgress)
		{
			byte[] buff = File.ReadAllBytes(localFileName);

			using (FileStream myWriter = File.OpenWrite(decompressFile))
			{
				myWriter.Write(buff, 0, buff.Length);
			}

		}

		/// <summary>
		/// Maps each byte to the char with the same code, trims spaces and parses an integer, e.g.
		/// the bytes of " 42 " give 42; non-numeric text throws FormatException.
		/// </summary>
		private static int ExtractNr(byte[] buf)
		{
			char[] chars = ByteToChar(buf);
			string s = new string(chars);
			string s2 = s.Trim(" ".ToCharArray());
			return Convert.ToInt32(s2);
		}

		private static char[] ByteToChar(byte[] buf)
		{
			char[] chars = new char[buf.Length];
			for (int i = 0; i < buf.Length; i++)
			{
				chars[i] = (char)buf[i];
			}
			return chars;
		}

		/// <summary>
		/// Overall progress is (done + copied/fullSize × entrySize) / totalSize; e.g. done 1000,
		/// half of a 500-byte entry copied and totalSize 4000 give 0.3125. The input stream must
		/// report Length.
		/// </summary>
		public static void CopyStream(Stream input, Stream output, OnProgress onProgress, long totalSize, long done, long entrySize)
		{
			byte[] buffer = new byte[32 * 1024];
			long fullSize = input.Length;
			long copied = 0;

			while (true)
			{
				int bytesRead = input.Read(buffer, 0, buffer.Length);

				if (bytesRead <= 0)
				{
					break;
				}

				output.Write(buffer, 0, bytesRead);
				copied += bytesRead;

				double percentDone = done + (copied / (double)fullSize) * entrySize;
				onProgress(percentDone / totalSize, Operations.Extract);
			}
		}

		/// <summary>
		/// Writes the list as JSON, then turns the bytes into a string with Encoding.Default.
		/// </summary>
		public static string Serialize(List<ItemVersion> versions)
		{
			DataContractJsonSerializer ser = new DataContractJsonSerializer(versions.GetType());
			
			MemoryStream stream1 = new MemoryStream();
			ser.WriteObject(stream1, versions);

			string jsonString = Encoding.Default.GetString(stream1.ToArray());
			return jsonString;
		}

		/// <summary>
		/// Values the first two Int32 fields of the update data must match in ReadUpdate.
		/// </summary>
		private const int versionCurrent = 1;
		private const int headerSignature = 291;
	}
}
