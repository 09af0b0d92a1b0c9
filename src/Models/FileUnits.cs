/*
 * Splits a file into numbered part files of at most MaxFileSizeMB megabytes in TempFolder, so
 * that a large archive is uploaded one part at a time.
 */
using System.Collections.Generic;
using System.IO;

namespace SignInvoice.Models
{
    public class FileUnits
    {
        public string FileName { get; set; }

        public string TempFolder { get; set; }

        public int MaxFileSizeMB { get; set; }

        /// <summary>
        /// The part files in the order of their content.
        /// </summary>
        public List<string> FileParts { get; } = new List<string>();

        public int TotalFileParts
        {
            get { return FileParts.Count; }
        }

        public void SplitFile()
        {
            FileParts.Clear();
            var buffer = new byte[MaxFileSizeMB * 1024 * 1024];
            var baseName = Path.GetFileName(FileName);
            using (var source = File.OpenRead(FileName))
            {
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var part = Path.Combine(TempFolder, $"{baseName}.part{FileParts.Count}");
                    using (var target = File.Create(part))
                    {
                        target.Write(buffer, 0, read);
                    }
                    FileParts.Add(part);
                }
            }
        }
    }
}
