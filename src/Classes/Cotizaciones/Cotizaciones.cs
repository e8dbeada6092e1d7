/*
 * Builds a quotation PDF in memory with iText and returns its bytes. It loads the quote, its line
 * items, the client and the "Iva" parameter, then writes a title, fixed organization text, the
 * client block, a six-column item table and a three-row summary table. Each item also triggers its
 * own product lookup inside the loop. The document must be closed before the stream is read,
 * because iText finishes writing the file on close.
 */
using Facturas.Models;
using iText.Kernel.Colors;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Draw;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using Microsoft.EntityFrameworkCore;

namespace Facturas.Classes.Cotizaciones;

public class Cotizaciones
{
    /// <summary>
    /// A null CotizacionId matches no row, so Cotizacion comes back null. The next query then fails
    /// on Cotizacion.Id before any PDF work starts, so callers must pass an existing quote id.
    /// </summary>
    public static async Task<byte[]> GenerarPdf(decimal? CotizacionId, FacturasContext db)
    {
        var Cotizacion = await db.T_Cotizaciones
            .Where(u => u.Id == CotizacionId)
            .FirstOrDefaultAsync();
        
        // Items are matched by the loaded quote's Id; an empty list gives a table with only the
        // header row.
        var Articulos = await db.T_Cotizaciones_Articulos
            .Where(u => u.Cotizacion_Id == Cotizacion.Id)
            .ToListAsync();

        // The client must exist, because its fields are read later without a null check.
        var cliente = await db.T_Clientes
            .Where(u => u.Id == Cotizacion.Cliente_Id)
            .FirstOrDefaultAsync();

        // The VAT parameter is read only inside the item loop, so a missing "Iva" row matters only
        // when the quote has at least one item.
        var  parametroIva = await db.T_Parametros.Where(u => u.Nombre == "Iva").FirstOrDefaultAsync();

        // The using declarations dispose in reverse order: the PdfDocument block first, then the
        // writer, and the MemoryStream last, after ToArray at the end of the method has copied its
        // contents.
        using var memoryStream = new MemoryStream();
        using var writer = new PdfWriter(memoryStream);
        using (var pdfDoc = new PdfDocument(writer))
        {
            // Closing the writer also closes memoryStream, which is fine because
            // MemoryStream.ToArray still works on a closed stream.
            writer.SetCloseStream(true);
            var document = new Document(pdfDoc);
            // Encabezado
            Paragraph header = new Paragraph("SOLICITUD DE COTIZACION")
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontSize(20);
            document.Add(header);

            // This one paragraph instance is added as the blank spacer after the organization
            // block, the client block and the item table.
            Paragraph saltoDeLinea = new Paragraph(new Text("\n"));

            // These strings are literals printed exactly as written; nothing in this method reads
            // organization or user data.
            Paragraph Negocio_Nombre = new Paragraph("Organizacion.NOMBRE")
                .SetTextAlignment(TextAlignment.CENTER)
                .SetFontSize(15);
            document.Add(Negocio_Nombre);

            var lineSeparator = new LineSeparator(new SolidLine());
            document.Add(lineSeparator);

            // The folio and date use the default ToString of Id and Registro, so the date format
            // follows the current culture.
            Paragraph folioFecha = new Paragraph(string.Concat("FOLIO: ", Cotizacion.Id,
                    "             FECHA: ",  Cotizacion.Registro, "          AGENTE: Usuario.NOMBRE"))
                .SetTextAlignment(TextAlignment.CENTER).
                SetFontSize(8);
            document.Add(folioFecha);

            // A new separator instance is created for the second rule instead of adding the first
            // one again.
            lineSeparator = new LineSeparator(new SolidLine());
            document.Add(lineSeparator);

            // textoNegocio is reused for each of the four small organization lines;
            // SetMarginBottom(1) keeps them tightly stacked.
            var textoNegocio = "Organizacion.NOMBRE_LEGAL";
            Paragraph infoNegocio1 = new Paragraph(textoNegocio).SetFontSize(7);
            infoNegocio1.SetMarginBottom(1);
            document.Add(infoNegocio1);

            textoNegocio = "CALLE: Organizacion.CALLE";
            Paragraph infoNegocio2 = new Paragraph(textoNegocio).SetFontSize(7);
            infoNegocio2.SetMarginBottom(1);
            document.Add(infoNegocio2);

            textoNegocio = "COLONIA:  Organizacion.COLONIA Organizacion.CIUDAD Organizacion.ESTADO";
            Paragraph infoNegocio3 = new Paragraph(textoNegocio).SetFontSize(7);
            infoNegocio3.SetMarginBottom(1);
            document.Add(infoNegocio3);

            textoNegocio = "RFC: Organizacion.RFC TELEFONO: Organizacion.TELEFONO CORREO: Organizacion.EMAIL_SOPORTE";
            Paragraph infoNegocio4 = new Paragraph(textoNegocio).SetFontSize(7);
            infoNegocio4.SetMarginBottom(1);
            document.Add(infoNegocio4);

            document.Add(saltoDeLinea);

            Paragraph infoCliente = new Paragraph("CLIENTE")
                .SetFontSize(10).SetBold();
            infoCliente.SetMarginBottom(1);
            document.Add(infoCliente);

            // String.Concat treats a null field as an empty string, so a blank client name prints
            // as just "NOMBRE: ".
            var textoCliente = String.Concat("NOMBRE: ", cliente.Nombre);
            Paragraph infoCliente1 = new Paragraph(textoCliente).SetFontSize(7);
            infoCliente1.SetMarginBottom(1);
            document.Add(infoCliente1);

            textoCliente = String.Concat("RFC: ", cliente.Rfc);
            Paragraph infoCliente2 = new Paragraph(textoCliente).SetFontSize(7);
            infoCliente2.SetMarginBottom(1);
            document.Add(infoCliente2);

            // The postal code is printed after the address behind a "#:" label.
            textoCliente = String.Concat("DOMICILIO: ", cliente.Domicilio , " #: ", cliente.Codigo_Postal);
            Paragraph infoCliente3 = new Paragraph(textoCliente).SetFontSize(7);
            infoCliente3.SetMarginBottom(1);
            document.Add(infoCliente3);

            document.Add(saltoDeLinea);

            // Crear la tabla de productos
            var productosTabla = new Table(6);
            // The table has six columns and fills cells row by row, so every header and every item
            // must add exactly six cells, or all later cells shift columns. The width is in PDF
            // points, and the table is right-aligned.
            productosTabla.SetWidth(530);
            productosTabla.SetHorizontalAlignment(HorizontalAlignment.RIGHT);

            // Añadir encabezados de la tabla
            // In each cell chain, the later SetTextAlignment call replaces the earlier one, so
            // only the last alignment takes effect.
            productosTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("Cantidad"))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER));

            productosTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("Unidad"))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER));


            productosTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("Concepto / Descripcion"))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER));

            productosTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("P. S/Iva"))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER));

            productosTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("P. Unit."))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER));

            productosTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("Importe"))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.CENTER));

            // Each item runs a separate synchronous product query. The product must exist, because
            // its Unidad_Sat and Nombre are read directly.
            foreach (var Articulo in Articulos)
            {

                var producto = db.T_Productos
                .Where(u => u.Id == Articulo.Producto_Id)
                .FirstOrDefault();

                // The stored Precio is shown as the unit price, and the pre-VAT price is derived
                // from it.
                var precio = Articulo.Precio;
                // The price is divided by (rate/100 + 1) and rounded to two decimals as a double.
                // For example, with a decimal Numero of 16 and Precio 116, the divisor is 1.16 and
                // the cell shows 100.
                double subtotal = Math.Round(Convert.ToDouble(Articulo.Precio / ((parametroIva.Numero / 100) + 1)), 2);
                
                productosTabla.AddCell(new Cell(1, 1)
                    .SetTextAlignment(TextAlignment.CENTER)
                    .Add(new Paragraph(Articulo.Cantidad.ToString()))
                    .SetFontSize(8)
                    .SetTextAlignment(TextAlignment.RIGHT));

                productosTabla.AddCell(new Cell(1, 1)
                    .SetTextAlignment(TextAlignment.CENTER)
                    .Add(new Paragraph(producto.Unidad_Sat))
                    .SetFontSize(8)
                    .SetTextAlignment(TextAlignment.LEFT));

                productosTabla.AddCell(new Cell(1, 1)
                     .SetTextAlignment(TextAlignment.CENTER)
                     .Add(new Paragraph(producto.Nombre))
                    .SetFontSize(8)
                    .SetTextAlignment(TextAlignment.LEFT));

                // The "P. S/Iva" column shows the derived pre-VAT value, formatted by
                // double.ToString in the current culture.
                productosTabla.AddCell(new Cell(1, 1)
                    .SetTextAlignment(TextAlignment.CENTER)
                    .Add(new Paragraph(subtotal.ToString()))
                    .SetFontSize(8)
                    .SetTextAlignment(TextAlignment.RIGHT));

                productosTabla.AddCell(new Cell(1, 1)
                    .SetTextAlignment(TextAlignment.CENTER)
                     .Add(new Paragraph(precio.ToString()))
                    .SetFontSize(8)
                    .SetTextAlignment(TextAlignment.RIGHT));

                // "Importe" shows the stored Articulo.Total; it is not recomputed from quantity
                // and price here.
                productosTabla.AddCell(new Cell(1, 1)
                    .SetTextAlignment(TextAlignment.CENTER)
                    .Add(new Paragraph(Articulo.Total.ToString()))
                    .SetFontSize(8)
                    .SetTextAlignment(TextAlignment.RIGHT));
            }

            // The table is added only after all rows are built, so it is laid out once with every
            // item.
            document.Add(productosTabla);
            document.Add(saltoDeLinea);

            // The summary table pairs a gray label cell with a value cell in each of its two
            // columns. Its 100-point width is right-aligned so it sits under the item table's last
            // columns.
            Table ResumenTabla = new Table(2, false);
            ResumenTabla.SetWidth(100);
            ResumenTabla.SetHorizontalAlignment(HorizontalAlignment.RIGHT);

            ResumenTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("Subtotal: "))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.RIGHT));
            // Subtotal, IVA and TOTAL come from the quote's stored fields, not from summing the
            // item rows, so they show whatever was saved on the quote.
            ResumenTabla.AddCell(new Cell(1, 1)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph(Cotizacion.Subtotal.ToString()))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.RIGHT));

            ResumenTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("IVA: "))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.RIGHT));
            ResumenTabla.AddCell(new Cell(1, 1)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph(Cotizacion.Iva.ToString()))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.RIGHT));

            ResumenTabla.AddCell(new Cell(1, 1)
                .SetBackgroundColor(ColorConstants.GRAY)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph("TOTAL: "))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.RIGHT));
            ResumenTabla.AddCell(new Cell(1, 1)
                .SetTextAlignment(TextAlignment.CENTER)
                .Add(new Paragraph(Cotizacion.Total.ToString()))
                .SetFontSize(10)
                .SetTextAlignment(TextAlignment.RIGHT));

            document.Add(ResumenTabla);
            // Closing the Document also closes the PdfDocument and writes out the finished file.
            // This has to happen before memoryStream is read, or the returned bytes would not form
            // a complete PDF.
            document.Close();
            pdfDoc.Close();
        }

        // Convertir el flujo de memoria a un arreglo de bytes
        return memoryStream.ToArray();
    }
}
