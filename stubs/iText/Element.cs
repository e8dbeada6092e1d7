// Stand-in for the iText 7 layout API (not served here), handing the work on to iTextSharp.LGPLv2.Core.
using iText.Kernel.Colors;
using iText.Kernel.Pdf.Canvas.Draw;
using iText.Layout.Properties;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace iText.Layout.Element;

public interface IBlockElement
{
    // Each element is turned into iTextSharp's when added, so setters called in any order count.
    internal IElement Build();
}

public class Text
{
    internal readonly string Value;

    public Text(string text) { Value = text; }
}

public class Paragraph : IBlockElement
{
    private readonly string text;
    private float? fontSize;
    private TextAlignment? alignment;
    private bool bold;
    private float marginBottom = 4;

    public Paragraph(string text) { this.text = text; }

    public Paragraph(Text text) { this.text = text.Value; }

    public Paragraph SetFontSize(float fontSize) { this.fontSize = fontSize; return this; }

    public Paragraph SetTextAlignment(TextAlignment alignment) { this.alignment = alignment; return this; }

    public Paragraph SetBold() { bold = true; return this; }

    public Paragraph SetMarginBottom(float marginBottom) { this.marginBottom = marginBottom; return this; }

    IElement IBlockElement.Build() => Build(null, null);

    // In a cell, the cell's font size and alignment apply where the paragraph sets none (iText 7's 12 pt and left otherwise).
    internal IElement Build(float? cellFontSize, TextAlignment? cellAlignment)
    {
        var font = new Font(BaseFont.CreateFont(bold ? BaseFont.HELVETICA_BOLD : BaseFont.HELVETICA, BaseFont.CP1252, false),
            fontSize ?? cellFontSize ?? 12);
        var paragraph = new iTextSharp.text.Paragraph(text, font)
        {
            Alignment = (int)(alignment ?? cellAlignment ?? TextAlignment.LEFT),
            SpacingBefore = 4,
            SpacingAfter = marginBottom,
        };
        paragraph.SetLeading(0, 1.35f);
        return paragraph;
    }
}

public class LineSeparator : IBlockElement
{
    // SolidLine is the only drawer, so the line is always solid, black, 1 point and full width.
    public LineSeparator(ILineDrawer lineDrawer) { }

    IElement IBlockElement.Build() =>
        new iTextSharp.text.pdf.draw.LineSeparator(1, 100, BaseColor.Black, iTextSharp.text.Element.ALIGN_CENTER, 0);
}

public class Cell
{
    private readonly int rowspan;
    private readonly int colspan;
    private readonly List<Paragraph> content = new();
    private Color background;
    private TextAlignment? alignment;
    private float? fontSize;

    public Cell(int rowspan, int colspan)
    {
        this.rowspan = rowspan;
        this.colspan = colspan;
    }

    public Cell SetBackgroundColor(Color color) { background = color; return this; }

    public Cell SetTextAlignment(TextAlignment alignment) { this.alignment = alignment; return this; }

    public Cell SetFontSize(float fontSize) { this.fontSize = fontSize; return this; }

    public Cell Add(Paragraph paragraph) { content.Add(paragraph); return this; }

    internal PdfPCell Build()
    {
        var cell = new PdfPCell { Rowspan = rowspan, Colspan = colspan, BackgroundColor = background?.Value };
        foreach (var paragraph in content) cell.AddElement(paragraph.Build(fontSize, alignment));
        return cell;
    }
}

public class Table : IBlockElement
{
    private readonly int numColumns;
    private readonly List<Cell> cells = new();
    private float width;
    private HorizontalAlignment alignment;

    // largeTable changes nothing here: the whole table is written when it is added.
    public Table(int numColumns, bool largeTable = false) { this.numColumns = numColumns; }

    public Table SetWidth(float width) { this.width = width; return this; }

    public Table SetHorizontalAlignment(HorizontalAlignment alignment) { this.alignment = alignment; return this; }

    public Table AddCell(Cell cell) { cells.Add(cell); return this; }

    IElement IBlockElement.Build()
    {
        var table = new PdfPTable(numColumns) { TotalWidth = width, LockedWidth = true, HorizontalAlignment = (int)alignment };
        foreach (var cell in cells) table.AddCell(cell.Build());
        return table;
    }
}
