// Stand-in for the iText 7 layout API (not served here), handing the work on to iTextSharp.LGPLv2.Core.
namespace iText.Kernel.Pdf.Canvas.Draw;

public interface ILineDrawer { }

// A solid black line 1 point thick, as in iText 7.
public class SolidLine : ILineDrawer { }
