/*
 * Stand-in for the iTextSharp 5 PDF classes SignInvoice calls (not served): reading, merging and
 * preparing a signature, each handing on to iTextSharp.LGPLv2.Core.
 */
extern alias lgpl;
using System;
using System.IO;
using L = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PdfReader : IDisposable
    {
        internal readonly L.PdfReader Inner;

        public PdfReader(string filename)
        {
            Inner = new L.PdfReader(filename);
        }

        public int NumberOfPages
        {
            get { return Inner.NumberOfPages; }
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Close();
        }
    }

    public class PdfStamper
    {
        public PdfSignatureAppearance SignatureAppearance { get; private set; }

        /// <summary>
        /// Prepares a signature of the reader's document, written to os; MakeSignature finishes it.
        /// </summary>
        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            var stamper = L.PdfStamper.CreateSignature(reader.Inner, os, pdfVersion, tempFile, append);
            return new PdfStamper { SignatureAppearance = new PdfSignatureAppearance(stamper.SignatureAppearance) };
        }
    }

    public class PdfSignatureAppearance
    {
        internal readonly L.PdfSignatureAppearance Inner;

        internal PdfSignatureAppearance(L.PdfSignatureAppearance inner)
        {
            Inner = inner;
        }

        /// <summary>
        /// The caption of the reason in a visible signature's text; an invisible one shows none.
        /// </summary>
        public string ReasonCaption { get; set; } = "Reason: ";

        public string Reason
        {
            get { return Inner.Reason; }
            set { Inner.Reason = value; }
        }

        public string Location
        {
            get { return Inner.Location; }
            set { Inner.Location = value; }
        }
    }

    public class PdfImportedPage
    {
        internal readonly L.PdfImportedPage Inner;

        internal PdfImportedPage(L.PdfImportedPage inner)
        {
            Inner = inner;
        }
    }

    /// <summary>
    /// Copies pages of other documents into the document it was made with; closing that document
    /// finishes the file.
    /// </summary>
    public class PdfCopy : IDisposable
    {
        private readonly L.PdfCopy inner;

        public PdfCopy(Document document, Stream os)
        {
            inner = new L.PdfCopy(document.Inner, os);
        }

        public PdfImportedPage GetImportedPage(PdfReader reader, int pageNumber)
        {
            return new PdfImportedPage(inner.GetImportedPage(reader.Inner, pageNumber));
        }

        public void AddPage(PdfImportedPage page)
        {
            inner.AddPage(page.Inner);
        }

        public void FreeReader(PdfReader reader)
        {
            inner.FreeReader(reader.Inner);
        }

        public void Dispose()
        {
        }
    }
}
