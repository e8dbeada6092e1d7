/*
 * Handles one incoming chatbot message and moves a sender's quote through its steps, choosing a
 * branch by comparing the message text with values stored in T_Variables. A client trigger sends a
 * list of clients. A quote trigger resumes or creates the sender's quote. A product trigger lists
 * categories and products. A numeric message adds that product id to the quote. Every branch
 * returns Ok as soon as a chatbot send reports status 200; otherwise control falls through to the
 * later checks and ends at the final Ok, so the endpoint answers Ok either way.
 */
using Facturas.Classes;
using Facturas.Classes.Booti;
using Facturas.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace Facturas.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public partial class CotizacionesController : ControllerBase
    {
        [HttpPost("[action]")]
        public async Task<IActionResult> Crear([FromBody] ChatBody Body)
        {
            using (var db = new FacturasContext())
            {
                // The first T_Variables row whose name contains "Clientes" holds the trigger text;
                // only the first entry of the body is read, so the body must carry at least one
                // entry.
                var VariableCliente = await db.T_Variables.Where(u => u.Variable.Contains("Clientes")).FirstOrDefaultAsync();
                if (Body.entry[0].Message == VariableCliente?.Valor)
                {
                    var Clientes = await db.T_Clientes.Where(u => u.Eliminado == false).ToListAsync();
                    List<ChatReturn.Entry._List._Options> options = new();
                    foreach (var item in Clientes)
                    {
                        options.Add(new ChatReturn.Entry._List._Options
                        {
                            title = item.Nombre,
                            subTitle = item.Ciudad,
                            payload = "Cliente," + item.Id.ToString()
                        });
                    }

                    T_Variables? VariableCotizacion = await db.T_Variables.Where(u => u.Variable.Contains("Cotización")).FirstOrDefaultAsync();
                    // Each client option carries the payload "Cliente,<Id>", so a client with Id 7
                    // comes back as "Cliente,7" when picked.
                    var resp = await Chatbot.Send5Lists(Body.entry[0].From, VariableCotizacion?.Valor, "Lista de clientes", "Selecciona el cliente al que deseas cotizar", "...", "Lista de cliente", options);
                    if (resp == 200) return Ok();
                }
                else
                {
                    T_Variables? VariableCotizacion = await db.T_Variables.Where(u => u.Variable.Contains("Cotización")).FirstOrDefaultAsync();
                    T_Variables? VariableProducto = await db.T_Variables.Where(u => u.Variable.Contains("Producto")).FirstOrDefaultAsync();
                    // The sender's number is the key for the quote: the first quote with this
                    // RemitenteChatbot is treated as the open one, with its client loaded.
                    var Cotizacion = await db.T_Cotizaciones.Where(u => u.RemitenteChatbot == Body.entry[0].From)
                        .Include(u => u.T_Clientes)
                        .FirstOrDefaultAsync();
                    if (Body.entry[0].Message == VariableCotizacion?.Valor)
                    {
                        // If Cotizacion is null, the lifted comparison yields false, so only an
                        // existing quote dated 30 or more minutes ago is cleared here.
                        if (Cotizacion?.FechaCotizacion <= DateTime.Now.AddMinutes(-30))
                        {
                            // Its article rows are removed and saved first. After
                            // EliminarCotizacion runs, the sender is treated as having no quote,
                            // so a new one is created below.
                            var Articulos = await db.T_Cotizaciones_Articulos.Where(u => u.Cotizacion_Id == Cotizacion.Id).ToListAsync();
                            db.T_Cotizaciones_Articulos.RemoveRange(Articulos);
                            await db.SaveChangesAsync();

                            await Functions.EliminarCotizacion(db);
                            Cotizacion = null;
                        }

                        if (Cotizacion is not null)
                        {
                            // Only non-deleted lines are rendered, with their products loaded, so
                            // the image shows the quote's current content.
                            var items = await db.T_Cotizaciones_Articulos.Include(u => u.T_Productos).Where(u => u.Cotizacion_Id == Cotizacion!.Id && u.Eliminado == false).ToListAsync();
                            string Img = Functions.Impresion.ImpresionCotizacion(Cotizacion!, items);

                            await Chatbot.SendImg(Cotizacion!.RemitenteChatbot!, "", "2", Img);

                            var resp1 = await Chatbot.Send3Buttons(Cotizacion!.RemitenteChatbot!, VariableProducto?.Valor, "Cotizacion, inicializada", "", "Elige una categoria:", VariableCotizacion?.Valor, "Siguiente producto", VariableCotizacion?.Valor);
                            if (resp1 == 200) return Ok();
                        }
                        else
                        {
                            // A new quote is stamped with the current time; that timestamp is what
                            // the 30-minute check above compares against on the next quote
                            // trigger.
                            var cotizacion = new T_Cotizaciones
                            {
                                FechaCotizacion = DateTime.Now,
                                RemitenteChatbot = Body.entry[0].From,
                            };
                            db.T_Cotizaciones.Add(cotizacion);
                            await db.SaveChangesAsync();

                            await Functions.EliminarCotizacion(db);

                            // A null item list is passed because the new quote has no lines yet.
                            string Img = Functions.Impresion.ImpresionCotizacion(cotizacion, null);

                            await Chatbot.SendImg(Body.entry[0].From!, "", "2", Img);

                            var resp1 = await Chatbot.Send3Buttons(Body.entry[0].From, VariableProducto?.Valor, "Cotizacion, inicializada", "", "Elige una categoria:", VariableCotizacion?.Valor, "Siguiente producto", VariableCotizacion?.Valor);
                            if (resp1 == 200) return Ok();
                        }
                    }
                    // The product list is offered only to a sender who already has a quote.
                    if (Body.entry[0].Message == VariableProducto?.Valor && Cotizacion is not null)
                    {
                        #region ListaProductos
                        List<ChatReturn.Entry._List._Options> options = new();
                        // Each category that has at least one non-deleted product becomes a
                        // "PrcCategoria,<id>" option, followed by one "PrcProducto,<id>" option
                        // per non-deleted product, so a flat list mixes headers and products in
                        // category order.
                        var Categorias = await db.T_Productos_Categorias.Include(u => u.T_Productos).Where(u => u.Eliminado == false).ToListAsync();
                        foreach (var item in Categorias)
                        {
                            if (item.T_Productos?.Where(u => u.Eliminado == false).Any() == true)
                            {
                                options.Add(new ChatReturn.Entry._List._Options
                                {
                                    title = item.Nombre,
                                    subTitle = "",
                                    payload = "PrcCategoria," + item.Id.ToString()
                                });
                            }

                            foreach (var item1 in item.T_Productos!.Where(u => u.Eliminado == false))
                            {
                                options.Add(new ChatReturn.Entry._List._Options
                                {
                                    title = item1.Nombre,
                                    subTitle = "",
                                    payload = "PrcProducto," + item1.Id.ToString()
                                });
                            }
                        }
                        #endregion


                        // The quote id goes in the fourth text argument, so the list is tied to
                        // this quote.
                        var resp = await Chatbot.Send5Lists(Cotizacion!.RemitenteChatbot!, VariableProducto?.Valor, "Lista de productos", "Selecciona el producto que agregaras a la cotización", Cotizacion.Id.ToString(), "Lista de productos", options);
                        if (resp == 200) return Ok();
                    }

                    // A message that parses as an integer is taken as a product id to add. The
                    // quote is fetched again here without its client.
                    if (Cotizacion is not null && int.TryParse(Body.entry[0].Message, out _))
                    {
                        var cotizacion = await db.T_Cotizaciones.Where(u => u.RemitenteChatbot == Body.entry[0].From).FirstOrDefaultAsync();
                        var Producto = await db.T_Productos.Where(u => u.Id.ToString() == Body.entry[0].Message).FirstOrDefaultAsync();
                        // Products with variations get a call-to-action whose tool lists the
                        // product's attribute names as extras. Only when that send returns 200
                        // does the method stop; otherwise it goes on to add the product directly.
                        if (Producto?.HasVariacion == true)
                        {
                            List<ChatReturn.Tools.Toolkit> tools = new();
                            List<string> extra = new();
                            foreach (var atributo in await db.T_Productos_Atributos.Where(u => u.IdProducto == Convert.ToInt32(Body.entry[0].Message)).ToListAsync())
                                extra.Add(atributo.Atributo);
                            tools.Add(new ChatReturn.Tools.Toolkit { name = "add_variacion", description = $"{Body.entry[0].Message} añadido a la cotización", extras = extra.ToArray(), requireConfirmation = false, required = new[] { "Atributo" } });
                            var respon = await Chatbot.SendCtaTools(cotizacion!.RemitenteChatbot!, VariableProducto?.Valor, $"Elige los atributos de: {Producto.Nombre}", $"{Producto.Nombre}\nCantidad: 1", "hola", "cta", Producto.Nombre, tools);
                            if (respon == 200) return Ok();
                        }

                        // An existing line for the same product in this quote is matched
                        // regardless of its Eliminado flag, so adding the product again raises
                        // that line's quantity instead of inserting a new one.
                        var item = await db.T_Cotizaciones_Articulos.Where(u => u.Producto_Id == Convert.ToInt32(Body.entry[0].Message) && u.Cotizacion_Id == cotizacion!.Id).FirstOrDefaultAsync();

                        int IdInserted;
                        if (item is null)
                        {
                            // The price is chosen in three passes, each taking the first row by
                            // ascending PrecioIva. First a row with the initial-range flag set and
                            // no final range, then one whose final range is 1, then any row with
                            // the initial-range flag set.
                            var precio = await db.T_Precios_Productos
                                .Where(u => u.IdProducto == Convert.ToInt32(Body.entry[0].Message) && u.RangoInicialCantidades == true && u.RangoFinalCantidades == null)
                                .OrderBy(u => u.PrecioIva)
                                .FirstOrDefaultAsync();

                            if (precio is null)
                            {
                                precio = await db.T_Precios_Productos
                                .Where(u => u.IdProducto == Convert.ToInt32(Body.entry[0].Message) && u.RangoInicialCantidades == true && u.RangoFinalCantidades == 1)
                                .OrderBy(u => u.PrecioIva)
                                .FirstOrDefaultAsync();
                            }
                            if (precio is null)
                            {
                                precio = await db.T_Precios_Productos
                                .Where(u => u.IdProducto == Convert.ToInt32(Body.entry[0].Message) && u.RangoInicialCantidades == true)
                                .OrderBy(u => u.PrecioIva)
                                .FirstOrDefaultAsync();
                            }



                            // Total is computed through double: a Precio of 100 with
                            // PorcentajeImpuesto 16 gives 100 × (1 + 0.16) = 116. PrcAplicado
                            // records code;price;quantity 1;timestamp;Original.
                            var cotizacionesArticulo = new T_Cotizaciones_Articulos
                            {
                                Cotizacion_Id = cotizacion!.Id,
                                Producto_Id = Convert.ToInt32(Body.entry[0].Message),
                                PrecioUnitario = precio!.Precio,
                                Cantidad = 1,
                                AplicaCalculoImpuestosSistema = precio!.AplicaCalculoImpuestosSistema!,
                                PrecioIvaCondicion = precio!.PrecioIva!,
                                Subtotal = precio!.Precio,
                                Total = (decimal?)((double?)precio.Precio * (1 + ((double?)precio.PorcentajeImpuesto / 100))),
                                Eliminado = false,
                                PrcAplicado = $"{precio.Codigo};{precio.Precio};1;{DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")};Original",
                                PrcFecha = precio.FechaModificacion,
                                PrcPrecio = precio.Precio,
                                PrcImpuesto = precio.PorcentajeImpuesto,
                                PrcLista = precio.Codigo,
                                PrcOrigen = "Original",
                            };
                            db.T_Cotizaciones_Articulos.Add(cotizacionesArticulo);
                            // The save runs before reading Id so that the database-generated key
                            // is filled in for IdInserted.
                            db.SaveChanges();
                            IdInserted = cotizacionesArticulo.Id;
                        }
                        else
                        {
                            // Producto is loaded again from the line's product id, for use by the
                            // image step below.
                            Producto = await db.T_Productos.Where(u => u.Id == item!.Producto_Id).FirstOrDefaultAsync();

                            // Quantity goes up by one and both amounts are recomputed from the
                            // stored unit price and tax. At 100 with 16%, quantity 2 gives
                            // Subtotal 200 and Total 232.
                            item!.Cantidad = item!.Cantidad + 1;
                            item.Subtotal = item.PrecioUnitario * item.Cantidad;
                            item.Total = item.Subtotal + (item.Subtotal * item.PrcImpuesto / 100);
                            db.T_Cotizaciones_Articulos.Update(item);
                            await db.SaveChangesAsync();

                            IdInserted = item.Id;
                        }


                        // The Facturapi client is built from the value of the FACTURAPI_KEY_SECRET
                        // parameter row.
                        var Token = await db.T_Parametros.Where(u => u.Variable == "FACTURAPI_KEY_SECRET").FirstOrDefaultAsync();
                        var FacturaApi = new Facturapi.Net.Facturapi(Token.Valor);

                        var imagen = "";
                        var ruta = "";
                        // The product image is resolved in one of three ways. A path starting with
                        // "http" or "www" is used as it is. With UsarQR, a QR image is generated
                        // from the path. Otherwise the path is mapped onto the local web folder.
                        if (Producto!.RutaImagen!.StartsWith("http") || Producto.RutaImagen!.StartsWith("www"))
                            imagen = Producto.RutaImagen;
                        else if (Producto.UsarQR == true)
                            imagen = Functions.GenerarQR(Producto.RutaImagen);
                        else
                        {
                            // The extension is replaced by ".png" from the first dot on, then
                            // everything before the first backslash is dropped. So "img\foo.jpg"
                            // becomes "\foo.png" under the web root. The path must contain a
                            // backslash, since the substring starts at the first one.
                            ruta = Producto.RutaImagen;
                            if (ruta.Contains("."))
                                ruta = ruta.Substring(0, ruta.IndexOf(".")) + ".png";
                            ruta = ruta.Substring(ruta.IndexOf("\\"));
                            imagen = @"C:\inetpub\wwwroot\Obvovio-Facturacion" + ruta;
                        }
                        await FacturaApi.DownloadFile("product", imagen);


                        // Quote totals are recomputed from all non-deleted lines and rounded to
                        // two places. With a Subtotal sum of 200 and a Total sum of 232, Impuestos
                        // is 32.
                        using (var transaction = await db.Database.BeginTransactionAsync())
                        {
                            var Articulos = await db.T_Cotizaciones_Articulos.Where(u => u.Cotizacion_Id == cotizacion!.Id && u.Eliminado == false).ToListAsync();
                            var suma = Math.Round(Articulos.Sum(u => u.Subtotal)!.Value, 2);
                            var total = Math.Round(Articulos.Sum(u => u.Total)!.Value, 2);
                            cotizacion!.SubtotalAntesDescuento = suma;
                            cotizacion!.Impuestos = Math.Round((double)(total - suma), 2);
                            cotizacion!.IvaTotal = total;

                            await db.SaveChangesAsync();
                            await transaction.CommitAsync();
                        }

                        // Two images go out: first the whole quote, then the quote with only the
                        // line just added or updated, found again by IdInserted.
                        string Img = Functions.Impresion.ImpresionCotizacion(cotizacion!, null);
                        var resp1 = await Chatbot.SendImg(cotizacion!.RemitenteChatbot!, "", "2", Img);

                        var ItemTemp = await db.T_Cotizaciones_Articulos.Where(u => u.Id == IdInserted).FirstOrDefaultAsync();
                        Img = Functions.Impresion.ImpresionCotizacion(cotizacion!, ItemTemp);
                        resp1 = await Chatbot.SendImg(cotizacion!.RemitenteChatbot!, "", "2", Img);

                        // Only a quote without a discount gets the fourth "OtroDescuento" button;
                        // once a discount is applied, the three-button reply explains that no more
                        // can be added.
                        if (cotizacion!.ConDescuento == false)
                        {
                            resp1 = await Chatbot.Send4Buttons(cotizacion!.RemitenteChatbot!, VariableCotizacion?.Valor, "Cotización actualizada", "Se agrego el producto a la cotización", "Tienes alguna otra meca venta?", VariableProducto?.Valor, "Añadir Producto", VariableCotizacion?.Valor, "Finalizar", "OtroDescuento");
                        }
                        else
                        {
                            resp1 = await Chatbot.Send3Buttons(cotizacion!.RemitenteChatbot!, VariableCotizacion?.Valor, "Cotización actualizada", "Se agrego el producto a la cotización, ya se aplico un descuento anteriormente, no se pueden aplicar mas.", "Tienes alguna otra meca venta?", VariableProducto?.Valor, "Añadir Producto", VariableCotizacion?.Valor, "Finalizar");
                        }
                        if (resp1 == 200) return Ok();
                    }
                }
                // Reached when no branch matched or when a send did not return 200; the response
                // is still Ok.
                return Ok();

            }
        }
    }
}
