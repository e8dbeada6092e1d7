// Stand-in for the iText 7 layout API (not served here), handing the work on to iTextSharp.LGPLv2.Core.
using iTextSharp.text;

namespace iText.Kernel.Colors;

public class Color
{
    internal readonly BaseColor Value;

    internal Color(BaseColor value) { Value = value; }
}

public static class ColorConstants
{
    public static readonly Color GRAY = new(BaseColor.Gray);
}
