using System.IO;

namespace NorriZo
{
    /// <summary>
    /// Password-protected zip archives.
    /// </summary>
    public static class ZipFile
    {
        /// <summary>
        /// Adds the file under entryName to the zip, which is created where missing; an entry of
        /// that name is replaced.
        /// </summary>
        public static void AddToZip(string file, string zipPath, string entryName, string password)
        {
            using (Ionic.Zip.ZipFile zip = File.Exists(zipPath) ? Ionic.Zip.ZipFile.Read(zipPath) : new Ionic.Zip.ZipFile(zipPath))
            {
                zip.Password = string.IsNullOrEmpty(password) ? null : password;
                zip.UpdateEntry(entryName, File.ReadAllBytes(file));
                zip.Save();
            }
        }
    }
}
