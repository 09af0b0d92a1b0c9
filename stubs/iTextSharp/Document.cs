/*
 * Stand-in for iTextSharp 5's Document (not served), handing on to iTextSharp.LGPLv2.Core.
 */
extern alias lgpl;
using System;

namespace iTextSharp.text
{
    public class Document : IDisposable
    {
        internal readonly lgpl::iTextSharp.text.Document Inner = new lgpl::iTextSharp.text.Document();

        public void Open()
        {
            Inner.Open();
        }

        /// <summary>
        /// Closing the document closes the writers listening to it, which finish their files.
        /// </summary>
        public void Dispose()
        {
            if (Inner.IsOpen())
                Inner.Close();
        }
    }
}
