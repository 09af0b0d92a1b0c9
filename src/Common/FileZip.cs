/*
 * Unpacks invoice archives into folders and packs invoice folders back into zips, replacing any
 * earlier output of the same name each time.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace SignInvoice.Common
{
    public static class FileZip
    {
        /// <summary>
        /// Does nothing when the archive is missing. Otherwise it extracts into decFile plus the
        /// archive name without its extension, after deleting any old folder of that name, and only
        /// then deletes the archive, so a failed extraction leaves the archive in place.
        /// </summary>
        public static void ExtractFileInvoice(string sourceFile, string decFile)
        {
            if (!File.Exists(sourceFile))
                return;
            var dec = Path.Combine(decFile, Path.GetFileNameWithoutExtension(sourceFile));
            if (Directory.Exists(dec)) Directory.Delete(dec, true);

            ZipFile.ExtractToDirectory(sourceFile, dec);
            File.Delete(sourceFile);
        }
        /// <summary>
        /// Function zip file invoice
        /// </summary>
        public static async Task<string> ZipFileInvoice(string sourceFile)
        {
            // Stays null, and is returned as null, when the folder is missing; otherwise the zip
            // is built on a worker task at the folder path plus .zip, for example C:\Inv\A to
            // C:\Inv\A.zip, with any old zip deleted first; a failed zip creation throws on to the
            // caller.
            string zipFullPathFile = null;
            //source Folder File
            if (Directory.Exists(sourceFile))
            {
               await Task.Factory.StartNew(() =>
                {
                    zipFullPathFile = string.Format("{0}.zip", sourceFile);
                    if (File.Exists(zipFullPathFile))
                        File.Delete(zipFullPathFile);
                    ZipFile.CreateFromDirectory(sourceFile, zipFullPathFile);
                }).ContinueWith(x => { x.GetAwaiter().GetResult(); return zipFullPathFile; });
            }

            return zipFullPathFile;
        }
    }
}
