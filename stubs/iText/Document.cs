// Stand-in for the iText 7 layout API (not served here), handing the work on to iTextSharp.LGPLv2.Core.
using iText.Kernel.Pdf;
using iText.Layout.Element;

namespace iText.Layout;

public class Document
{
    private readonly PdfDocument pdfDoc;

    public Document(PdfDocument pdfDoc) { this.pdfDoc = pdfDoc; }

    public Document Add(IBlockElement element)
    {
        pdfDoc.Doc.Add(element.Build());
        return this;
    }

    public void Close() => pdfDoc.Close();
}
