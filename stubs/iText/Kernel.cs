// Stand-in for iText 7's iText.Kernel assemblies, which no registry here serves. It holds only the
// members that ExportService calls and hands the writing on to iTextSharp.LGPLv2.Core.
namespace iText.Kernel.Pdf
{
    /// <summary>The file that the PDF is written to.</summary>
    public class PdfWriter : IDisposable
    {
        internal Stream Stream { get; }

        public PdfWriter(string filename)
        {
            Stream = new FileStream(filename, FileMode.Create, FileAccess.Write);
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    /// <summary>An open PDF document on a writer; closing it finishes the file.</summary>
    public class PdfDocument : IDisposable
    {
        private bool _closed;

        internal iTextSharp.text.Document Document { get; }

        public PdfDocument(PdfWriter writer)
        {
            Document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
            iTextSharp.text.pdf.PdfWriter.GetInstance(Document, writer.Stream);
            Document.Open();
        }

        internal void Close()
        {
            if (_closed) return;
            _closed = true;
            Document.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}

namespace iText.Kernel.Events
{
    /// <summary>Handles a document event; ExportService only imports this namespace.</summary>
    public interface IEventHandler
    {
    }
}
