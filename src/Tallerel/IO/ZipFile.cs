using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Tallerel.IO
{
    /// <summary>
    /// Builds a zip archive from files, and unpacks archives into folders.
    /// </summary>
    public class ZipFile
    {
        private readonly List<FileInfo> _files = new List<FileInfo>();

        /// <summary>
        /// Adds the file to the archive, under its own name at the archive's root.
        /// </summary>
        public void AddFile(FileInfo file)
        {
            _files.Add(file);
        }

        /// <summary>
        /// Writes the added files to a new archive, replacing any file of that name.
        /// </summary>
        public void Save(string fileName)
        {
            using (var archive = new ZipArchive(new FileStream(fileName, FileMode.Create), ZipArchiveMode.Create))
            {
                foreach (var file in _files)
                {
                    archive.CreateEntryFromFile(file.FullName, file.Name);
                }
            }
        }

        /// <summary>
        /// Unpacks every entry of the archive into the folder, keeping the archive's subfolders
        /// and overwriting files that already exist.
        /// </summary>
        public void Extract(string zipFileName, string targetFolder)
        {
            var root = Path.GetFullPath(targetFolder);
            using (var archive = System.IO.Compression.ZipFile.OpenRead(zipFileName))
            {
                foreach (var entry in archive.Entries)
                {
                    var path = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (!path.StartsWith(root + Path.DirectorySeparatorChar))
                    {
                        throw new InvalidDataException("The archive entry lies outside the target folder: " + entry.FullName);
                    }

                    // Entries whose name ends in '/' stand for folders.
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, true);
                }
            }
        }
    }
}
