/*
 * Builds a PDF for one stored quote and returns it as a byte array. GenerarPdf reads the quote,
 * its article rows, its client and the "Iva" parameter through the given FacturasContext. It then
 * lays out the document in iText in order: title and heading lines, client block, a six-column
 * article table, and a two-column totals table. Everything is written to an in-memory stream, and
 * the bytes are taken only after the document has been closed.
 */
using Facturas.Models;
using iText.Kernel.Colors;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Draw;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;

namespace Facturas.Classes.Cotizaciones
{
    /// <summary>
    /// Holds a single static helper; it has no state of its own, so every call depends only on its
    /// arguments and the database.
    /// </summary>
    public class Funciones
    {
        /// <summary>
        /// CotizacionId must match an existing quote. A null id matches no row, and the quote is
        /// then dereferenced without a check, so a missing quote ends in a NullReferenceException
        /// rather than an empty PDF.
        /// </summary>
        public static async Task<byte[]> GenerarPdf(decimal? CotizacionId, FacturasContext db)
        {
            var Cotizacion = await db.T_Cotizaciones.Where(u => u.Id == CotizacionId).FirstOrDefaultAsync();

            // Article rows are loaded in one query; an empty list still produces the table with
            // only its header row.
            var Articulos = await db.T_Cotizaciones_Articulos.Where(u => u.Cotizacion_Id == Cotizacion.Id).ToListAsync();

            // The client is read without a null check; its Nombre, Rfc, Domicilio and
            // Codigo_Postal are used further down.
            var Cliente = await db.T_Clientes.Where(u => u.Id == Cotizacion.Cliente_Id).FirstOrDefaultAsync();

            // The tax rate is read as a percentage from the parameter named "Iva". It is needed
            // below for every article row, so a missing parameter fails as soon as the first
            // article is rendered.
            var Iva = await db.T_Parametros.Where(u => u.Nombre == "Iva").FirstOrDefaultAsync();

            // Crear un nuevo documento PDF
            using (var stream = new MemoryStream())
            {
                using (PdfWriter writer = new PdfWriter(stream))
                {
                    // With this set, closing the writer also closes the MemoryStream. ToArray
                    // still works on a closed MemoryStream, which is why the bytes are read after
                    // the using blocks.
                    writer.SetCloseStream(true); // Cierra el stream automáticamente
                    using (var pdf = new PdfDocument(writer))
                    {
                        Document document = new Document(pdf);

                        Paragraph titulo = new Paragraph("SOLICITUD DE COTIZACION")
                           .SetTextAlignment(TextAlignment.CENTER)
                           .SetFontSize(20);
                        document.Add(titulo);

                        // One paragraph instance is reused as a blank-line spacer wherever a gap
                        // is needed.
                        Paragraph saltoDeLinea = new Paragraph(new Text("\n"));

                        Paragraph nombre = new Paragraph("Organizacion.NOMBRE")
                           .SetTextAlignment(TextAlignment.CENTER)
                           .SetFontSize(15);
                        document.Add(nombre);

                        LineSeparator ls = new LineSeparator(new SolidLine());
                        document.Add(ls);

                        // Folio and date are joined with fixed runs of spaces to spread them
                        // across one centered line. Registro uses its default ToString, so the
                        // date format follows the current culture.
                        Paragraph cotizacion = new Paragraph("FOLIO: "+Cotizacion.Id+"             FECHA: " + Cotizacion.Registro+"          AGENTE: Usuario.NOMBRE")
                           .SetTextAlignment(TextAlignment.CENTER)
                           .SetFontSize(8);
                        document.Add(cotizacion);

                        LineSeparator ls2 = new LineSeparator(new SolidLine());
                        document.Add(ls2);

                        Paragraph nombreLegal = new Paragraph("Organizacion.NOMBRE_LEGAL")
                            .SetFontSize(7)
                            .SetMarginBottom(1);
                        document.Add(nombreLegal);

                        Paragraph calle = new Paragraph("CALLE: Organizacion.CALLE")
                            .SetFontSize(7)
                            .SetMarginBottom(1);
                        document.Add(calle);

                        Paragraph colonia = new Paragraph("COLONIA:  Organizacion.COLONIA Organizacion.CIUDAD Organizacion.ESTADO")
                            .SetFontSize(7)
                            .SetMarginBottom(1);
                        document.Add(colonia);

                        Paragraph rfc = new Paragraph("RFC: Organizacion.RFC TELEFONO: Organizacion.TELEFONO CORREO: Organizacion.EMAIL_SOPORTE")
                            .SetFontSize(7)
                            .SetMarginBottom(1);
                        document.Add(rfc);

                        document.Add(saltoDeLinea);

                        Paragraph cliente = new Paragraph("CLIENTE")
                            .SetFontSize(10)
                            .SetBold()
                            .SetMarginBottom(1);
                        document.Add(cliente);

                        // Agregar nombre, dirección y caja del cliente
                        Paragraph clientenombre = new Paragraph("NOMBRE: " + Cliente.Nombre)
                            .SetFontSize(7)
                            .SetMarginBottom(1);
                        document.Add(clientenombre);

                        // Agregar nombre, dirección y caja del cliente
                        Paragraph clienterfc = new Paragraph("RFC: " + Cliente.Rfc)
                            .SetFontSize(7)
                            .SetMarginBottom(1);
                        document.Add(clienterfc);

                        Paragraph clientedomicilio = new Paragraph("DOMICILIO: " + Cliente.Domicilio+" #: "+Cliente.Codigo_Postal)
                            .SetFontSize(7)
                            .SetMarginBottom(1);
                        document.Add(clientedomicilio);

                        document.Add(saltoDeLinea);
                        //Tabla
                        Table table = new Table(6);
                        table.SetWidth(530);
                        table.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                        // SetTextAlignment is called twice on each cell, and the later call
                        // decides. In the data rows this makes numbers right-aligned and text
                        // left-aligned.
                        table.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("Cantidad")).SetFontSize(10).SetTextAlignment(TextAlignment.CENTER));
                        table.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("Unidad")).SetFontSize(10).SetTextAlignment(TextAlignment.CENTER));
                        table.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("Concepto / Descripcion")).SetFontSize(10).SetTextAlignment(TextAlignment.CENTER));
                        table.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("P. S/Iva")).SetFontSize(10).SetTextAlignment(TextAlignment.CENTER));
                        table.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("P. Unit.")).SetFontSize(10).SetTextAlignment(TextAlignment.CENTER));
                        table.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("Importe")).SetFontSize(10).SetTextAlignment(TextAlignment.CENTER));

                        foreach (var Articulo in Articulos)
                        { 
                            // One synchronous product lookup runs per article. A missing product
                            // makes the Unidad_Sat and Nombre cells below throw.
                            var Producto  = db.T_Productos.Where(u => u.Id ==Articulo.Producto_Id).FirstOrDefault();

                            // Strips the tax from the stored tax-inclusive price. For example,
                            // Precio 116 with Iva.Numero 16 gives 116 / (0.16 + 1) = 100. If
                            // Precio or Numero is null, the result is null.
                            decimal? precioSinIva = Articulo.Precio / ((Iva.Numero / 100) + 1);

                            // A null price converts to 0. Otherwise the value is rounded to two
                            // decimals in double, with Math.Round's default to-even mode. For
                            // example, 99 / 1.16 = 85.3448… becomes 85.34.
                            double precioSinIvaRedondeado = Math.Round(Convert.ToDouble(precioSinIva), 2);

                            // Values become text by concatenating with an empty string, so decimal
                            // separators follow the current culture.
                            table.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph( Articulo.Cantidad+"")).SetFontSize(8).SetTextAlignment(TextAlignment.RIGHT));
                            table.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph( Producto.Unidad_Sat)).SetFontSize(8).SetTextAlignment(TextAlignment.LEFT));
                            table.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph( Producto.Nombre)).SetFontSize(8).SetTextAlignment(TextAlignment.LEFT));
                            table.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph(precioSinIvaRedondeado + "")).SetFontSize(8).SetTextAlignment(TextAlignment.RIGHT));
                            table.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph( Articulo.Precio + "")).SetFontSize(8).SetTextAlignment(TextAlignment.RIGHT));
                            // Total is printed as stored; it is not recomputed here from Cantidad
                            // and Precio.
                            table.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph( Articulo.Total+"")).SetFontSize(8).SetTextAlignment(TextAlignment.RIGHT));

                        }

                        document.Add(table);

                        document.Add(saltoDeLinea);

                        // The totals table is two columns wide, label then value, and 100 points
                        // wide.
                        Table totales = new Table(2);
                        totales.SetWidth(100);
                        totales.SetHorizontalAlignment(HorizontalAlignment.CENTER);

                        totales.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("Subtotal: ")).SetFontSize(10).SetTextAlignment(TextAlignment.RIGHT));
                        // Subtotal, IVA and TOTAL come from the stored quote fields, not from sums
                        // over the article rows. They can therefore differ from the table above if
                        // the stored values disagree.
                        totales.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph(Cotizacion.Subtotal + "")).SetFontSize(10).SetTextAlignment(TextAlignment.RIGHT));


                        totales.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("IVA: ")).SetFontSize(10).SetTextAlignment(TextAlignment.RIGHT));
                        totales.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph(Cotizacion.Iva + "")).SetFontSize(10).SetTextAlignment(TextAlignment.RIGHT));

                        totales.AddCell(new Cell(1, 1).SetBackgroundColor(ColorConstants.GRAY).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph("TOTAL: ")).SetFontSize(10).SetTextAlignment(TextAlignment.RIGHT));
                        totales.AddCell(new Cell(1, 1).SetTextAlignment(TextAlignment.CENTER).Add(new Paragraph(Cotizacion.Total + "")).SetFontSize(10).SetTextAlignment(TextAlignment.RIGHT));
                        document.Add(totales);

                        // Cerrar el documento
                        document.Close();
                        // Closing flushes the remaining PDF structure into the stream. This must
                        // finish before ToArray, or the returned bytes would not form a complete
                        // file.
                        pdf.Close();
                    }
                }
                // Copies the finished buffer; the returned array stays valid after the stream is
                // disposed.
                return stream.ToArray();
            }
        }
    }
}
