// Zip files over System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace Jalmevik
{
    /// <summary>
    /// Zip archives of a folder's files, and their extraction, with entry paths kept relative to
    /// the source folder or the target folder.
    /// </summary>
    public static class Zip
    {
        public static void Compress(string source, string zipFile, string password, string comment, SearchOption option)
        {
            // source is a folder plus a file pattern, e.g. C:\data\*.txt; backslashes become the
            // platform separator so the same text works on either system.
            string ls_source = source.Replace('\\', Path.DirectorySeparatorChar);
            string ls_dir = Path.GetFullPath(Path.GetDirectoryName(ls_source));
            string ls_pattern = Path.GetFileName(ls_source);
            // A bare folder such as C:\data\ or the pattern *.* takes every file.
            if (ls_pattern == string.Empty || ls_pattern == "*.*") ls_pattern = "*";
            // Opening in Create mode fails when the file already exists, so an old archive is
            // removed first.
            if (File.Exists(zipFile)) File.Delete(zipFile);
            using (ZipArchive lz_zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
                foreach (string ls_file in Directory.GetFiles(ls_dir, ls_pattern, option))
                    lz_zip.CreateEntryFromFile(ls_file, ls_file.Substring(ls_dir.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/'));
        }

        public static void Decompress(string zipFile, string targetFolder)
        {
            string ls_target = Path.GetFullPath(targetFolder.Replace('\\', Path.DirectorySeparatorChar));
            using (ZipArchive lz_zip = ZipFile.OpenRead(zipFile))
                foreach (ZipArchiveEntry le_entry in lz_zip.Entries)
                {
                    string ls_file = Path.GetFullPath(Path.Combine(ls_target, le_entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
                    // Entries whose resolved path lands outside the target folder, e.g. through
                    // ../, are skipped.
                    if (!ls_file.StartsWith(ls_target)) continue;
                    // An entry with an empty Name is a folder entry, so it only creates its
                    // folder; files overwrite what is there.
                    if (le_entry.Name == string.Empty) { Directory.CreateDirectory(ls_file); continue; }
                    Directory.CreateDirectory(Path.GetDirectoryName(ls_file));
                    le_entry.ExtractToFile(ls_file, true);
                }
        }
    }
}
