// Stand-in for the iText 7 layout API (not served here), handing the work on to iTextSharp.LGPLv2.Core.
namespace iText.Kernel.Pdf;

public class PdfWriter : IDisposable
{
    internal readonly Stream Stream;
    // As in iText 7, closing the PDF closes the caller's stream unless told otherwise.
    internal bool CloseStream = true;

    public PdfWriter(Stream stream) { Stream = stream; }

    public void SetCloseStream(bool closeStream) { CloseStream = closeStream; }

    public void Dispose() { if (CloseStream) Stream.Dispose(); }
}

public class PdfDocument : IDisposable
{
    private readonly PdfWriter writer;
    internal readonly iTextSharp.text.Document Doc = new(iTextSharp.text.PageSize.Letter);

    public PdfDocument(PdfWriter writer)
    {
        this.writer = writer;
        iTextSharp.text.pdf.PdfWriter.GetInstance(Doc, writer.Stream);
        Doc.Open();
    }

    // Writes the whole file into the stream; later calls do nothing.
    public void Close()
    {
        if (!Doc.IsOpen()) return;
        Doc.Close();
        // iTextSharp's writer never closes the stream, so it is done here.
        if (writer.CloseStream) writer.Stream.Dispose();
    }

    public void Dispose() => Close();
}
