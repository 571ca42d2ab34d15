/*
 * Checks an update server for a newer three-part program version, downloads the zip package for
 * the OS bitness, unpacks it into a fresh temp directory and starts the setup program inside it.
 * The host stores its own version with SetCurrentVersion. NewUpdateAvailable reads the first line
 * of the server's version file, compares it and remembers a newer version in lastUpdateChecked.
 * DownloadAndApplyUpdate builds the package name from that remembered version, so it should follow
 * a check that returned true. Progress goes through an OnProgress callback whose false return
 * cancels before extraction or before setup starts.
 */
using System;
using System.IO;
using System.Net;

namespace IxreRia.DownloaderEngine
{
    public static class UpdateClient
    {
        /// <summary>
        /// Receives a fraction from 0 to 1 and the current step; its return value is checked only
        /// at the checkpoints in DownloadAndApplyUpdate.
        /// </summary>
        public delegate bool OnProgress(double progress, Operations operationID);

        public enum Operations
        {
            Download,
            Extract,
            ApplyUpdate
        }

        /// <summary>
        /// Server base from the UpdateServer app setting or a built-in default, with the engine
        /// folder appended.
        /// </summary>
        private static string address { get { return CombineUrl(System.Configuration.ConfigurationManager.AppSettings["UpdateServer"] ?? "http://zengine.taltafen.com/", "SSEngineUpdates/"); } }
        private const string versionsFileName = "versions.txt";
        private const string updaterExeName = "SteelSetup.exe";
        private const string x64_ext = "x64";
        private const string x32_ext = "x86";

        /// <summary>
        /// Three zeros returned when the check fails; they never compare as newer than a local
        /// version with non-negative parts.
        /// </summary>
        private static readonly int[] defaultVersionValue = new int[3];
        /// <summary>
        /// Until SetCurrentVersion runs this is 0.0.0, so any positive server version counts as
        /// newer.
        /// </summary>
        private static int[] currentVersion = new int[3];

        public static void SetCurrentVersion(int[] version)
        {
            currentVersion = version;
        }

        public static int[] GetLatestUpdateVersion() {
            string versionFile = GetTempFile();
            return DownloadVersionFile(versionFile);

        }
        private static int[] DownloadVersionFile(string versionFile)
        {

            try
            {
                WebClient webClient = new WebClient();
                // Test mode reads a separate version file from the same server folder.
                string versionsFileNameUsed = BLManager.BLManager.TestModeEnabled ? "test_versions.txt" : versionsFileName;
                string getVersionsFrom = CombineUrl(address, versionsFileNameUsed);
                // make sure the file gets downloaded from the CLEAN address without cache.
                getVersionsFrom = getVersionsFrom + "?a=" + new Random().Next().ToString();
                webClient.DownloadFile(getVersionsFrom, versionFile);
                return ParseVersionFile(versionFile);
            }
            catch(Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                // Download and parse errors, including an empty file or a non-numeric part, all
                // end here.
                return defaultVersionValue;
            }
        }

        /// <summary>
        /// Example: a first line of "1.4.12" gives [1, 4, 12]; later lines are ignored.
        /// </summary>
        private static int[] ParseVersionFile(string versionFile)
        {
            StreamReader variablesFileReader = new StreamReader(new FileStream(versionFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));

            string line = variablesFileReader.ReadLine();
            string[] versionStrings = line.Split(new[] { '.' });

            int[] versionNumbers = new int[versionStrings.Length];

            for (int custIndex = 0; custIndex < versionStrings.Length; custIndex++)
            {
                versionNumbers[custIndex] = int.Parse(versionStrings[custIndex]);
            }
            return versionNumbers;
        }

        private static string CombineUrl(string address, string versionsFileName)
        {
            if (!address.EndsWith("/"))
            {
                address += "/";
            }

            return address + versionsFileName;
        }

        public static int[] GetLocalUpdateVersion() {
            return currentVersion;
        }
        /// <summary>
        /// Set only when a check finds a newer version; otherwise it stays 0.0.0, which
        /// DownloadAndApplyUpdate turns into a package named "0.0.0_x64.zip" or "0.0.0_x86.zip".
        /// </summary>
        private static int[] lastUpdateChecked = new int[3];

        /// <summary>
        /// Returns true and remembers the server version only when it is strictly newer; otherwise
        /// false, including when the server could not be reached.
        /// </summary>
        public static bool? NewUpdateAvailable(bool manual)
        {
            int[] latest = GetLatestUpdateVersion();
            if (compareVersions(latest, GetLocalUpdateVersion()) > 0) {
                lastUpdateChecked = latest;
                return true;
            }
            return false;
            
        }

        /// <summary>
        /// Compares the first three parts left to right, so both arrays need at least three; extra
        /// parts are ignored. Example: [1, 5, 0] against [1, 4, 9] returns 1 at the second part.
        /// </summary>
        private static int compareVersions(int[] v1, int[] v2)
        {
            for (int i = 0; i < 3; i ++)
            {
                if (v1[i] > v2[i])
                {
                    return 1;
                }
                if (v1[i] < v2[i])
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Only builds a random path under the temp folder; the download creates the file.
        /// </summary>
        public static string GetTempFile()
        {
            string result = Path.GetRandomFileName();
            return Path.Combine(Path.GetTempPath(), result);
        }

        public static string GetTempDirectory()
        {
            string result = Path.GetRandomFileName();
            result = Path.Combine(Path.GetTempPath(), result);
            Directory.CreateDirectory(result);
            return result;
        }

        /// <summary>
        /// Example: remembered version 2.1.7 on a 64-bit OS downloads "2.1.7_x64.zip" from the
        /// server folder into a new temp directory. The setup program is started and not waited
        /// for, so true means it was launched, not that the update finished.
        /// </summary>
        public static bool DownloadAndApplyUpdate(OnProgress onProgress)
        {
            string updateDir = GetTempDirectory();
            string packageName = String.Format("{0}.{1}.{2}_{3}.zip", lastUpdateChecked[0], lastUpdateChecked[1], lastUpdateChecked[2], Environment.Is64BitOperatingSystem ? x64_ext : x32_ext);
            string packageFile = Path.Combine(updateDir, packageName);

            try
            {
                if (!DownloadFile(onProgress, CombineUrl(address, packageName), packageFile))
                {
                    return false;
                }

                if (!onProgress(0, Operations.Extract))
                {
                    return false;
                }

                ExtractFile(packageFile, updateDir, onProgress);

                if (!onProgress(0, Operations.ApplyUpdate))
                {
                    return false;
                }

                // The package must hold the setup executable at its top level, or Process.Start
                // throws and false is returned.
                System.Diagnostics.Process.Start(Path.Combine(updateDir, updaterExeName));
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// GETs the package and streams it to disk in 10 KB chunks; success means the byte count
        /// equals the response's Content-Length, and an exception before the response leaves 0
        /// against -1, returning false.
        /// </summary>
        private static bool DownloadFile(OnProgress onProgress, string remoteFilename, string localFilename)
        {
            int totalsize = 0;
            Stream rStream = null;
            Stream lStream = null;
            WebResponse response = null;
            int totalLength = -1;
            try
            {
                System.Net.WebRequest request = WebRequest.Create(remoteFilename);

                if (request != null)
                {
                    response = request.GetResponse();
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
        /// Walks the zip entries in order, turning "/" into "\" and resolving each name under
        /// updateDir through GetEntryPath. Directory entries are created if missing; file entries
        /// are copied with CopyStream. After each file, progress is the sum of uncompressed entry
        /// sizes so far over the compressed package length.
        /// </summary>
        private static void ExtractFile(string localFileName, string updateDir, OnProgress onProgress)
        {
            using (FileStream inStream = File.OpenRead(localFileName))
            {
                long totalSize = inStream.Length;
                ICSharpCode.SharpZipLib.Zip.ZipInputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(inStream);
                ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
                long done = 0;
                while ((entry = zipStream.GetNextEntry()) != null)
                {
                    string expandName = GetEntryPath(updateDir, entry.Name.Replace("/", "\\"));
                    // create file/directory

                    if (entry.IsDirectory)
                    {
                        if (!Directory.Exists(expandName))
                        {
                            Directory.CreateDirectory(expandName);
                        }
                        continue;
                    }
                    else
                    {
                        using (FileStream output = File.Create(expandName))
                        {
                            CopyStream(zipStream, output, onProgress, totalSize, done, entry.Size);
                        }
                    }
                    done += entry.Size;
                    onProgress(done / (double)totalSize, Operations.Extract);
                }
            }
        }

        /// <summary>
        /// Resolves the entry against the full base path and throws IOException unless the result
        /// lies inside it, compared case-insensitively. Example with base "C:\T": "a\b.txt" gives
        /// "C:\T\a\b.txt", while "..\x.exe" resolves to "C:\x.exe" and throws. The second test lets
        /// a name that resolves to the base itself pass; an empty base means the current directory.
        /// </summary>
        private static string GetEntryPath(string baseDir, string entryName)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            string baseRoot = basePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseRoot, entryName));
            if (!fullPath.StartsWith(baseRoot, StringComparison.OrdinalIgnoreCase)
                && !string.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar), baseRoot.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Archive entry is outside the target directory: " + entryName);
            }
            return fullPath;
        }

        /// <summary>
        /// Progress is (done + copied/fullSize × entrySize) / totalSize; e.g. done 2000, a 600-byte
        /// entry one third copied and totalSize 8000 give 0.275. The input stream must report
        /// Length.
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

                double percentDone = done + ((copied / (double)fullSize)) * entrySize;
                onProgress(percentDone / totalSize, Operations.Extract);
            }
        }
    }
}
