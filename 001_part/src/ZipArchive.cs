using System;
using System.IO;
using System.IO.Compression;

namespace ESRI.ArcGIS.Utilities.Compression
{
    /// <summary>
    /// Zips a folder into an archive and unzips an archive into a folder. Both return false, without
    /// throwing, when the work cannot be done.
    /// </summary>
    public static class ZipArchive
    {
        /// <summary>
        /// Writes every file under folderPath, subfolders included. Entry paths begin with the
        /// folder's own name unless omitRootFolder is set.
        /// </summary>
        public static bool Zip(string archivePath, string folderPath, bool omitRootFolder)
        {
            try
            {
                DirectoryInfo folder = new DirectoryInfo(Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar));
                // Listed before the archive is created, so an archive written inside the folder
                // does not take itself in.
                FileInfo[] files = folder.GetFiles("*", SearchOption.AllDirectories);
                string prefix = omitRootFolder ? "" : folder.Name + "/";
                using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(File.Create(archivePath), ZipArchiveMode.Create))
                {
                    foreach (FileInfo file in files)
                    {
                        string entryName = prefix + file.FullName.Substring(folder.FullName.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                        archive.CreateEntryFromFile(file.FullName, entryName);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Extracts every entry into folderPath, creating it and replacing files there.</summary>
        public static bool Unzip(string archivePath, string folderPath)
        {
            try
            {
                using (System.IO.Compression.ZipArchive archive = ZipFile.OpenRead(archivePath))
                {
                    Directory.CreateDirectory(folderPath);
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.Combine(folderPath, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (entry.Name != "")
                            entry.ExtractToFile(target, true);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
