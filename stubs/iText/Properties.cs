// Stand-in for the iText 7 layout API (not served here), handing the work on to iTextSharp.LGPLv2.Core.
namespace iText.Layout.Properties;

// The values are iTextSharp's, so a cast converts them.
public enum TextAlignment
{
    LEFT = iTextSharp.text.Element.ALIGN_LEFT,
    CENTER = iTextSharp.text.Element.ALIGN_CENTER,
    RIGHT = iTextSharp.text.Element.ALIGN_RIGHT,
}

// The default (0) is iTextSharp's left, as iText 7 places a table left when told nothing.
public enum HorizontalAlignment
{
    CENTER = iTextSharp.text.Element.ALIGN_CENTER,
    RIGHT = iTextSharp.text.Element.ALIGN_RIGHT,
}
