/*
 * Drives the quotation chat flow through api/Cotizaciones/TestFlow one step at a time. Each step
 * posts the current Status and the user's Value, and the reply's Status is the step to send next.
 * Every test first runs Abrir, which creates a client and product of its own and opens that
 * client's quotation, so tests sharing the service and database only touch their own rows. The
 * tests then assert on statuses, offered options and the totals stored in T_Cotizaciones.
 */
using Facturas.Models;
using Microsoft.EntityFrameworkCore;
using UglyToad.PdfPig;

namespace Facturas.Tests;

/// <summary>
/// Flujo de cotizacion por chat (api/Cotizaciones/TestFlow) y su PDF.
/// </summary>
[Collection("Servicio")]
public class CotizacionesTests(Fabrica Servicio)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test has its own chat id. Its first ten
    /// characters also serve as the product code.
    /// </summary>
    private readonly string Chat = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Chatusername, Username and Value go nested under Body here, not at top level as Fabrica.Paso
    /// sends them.
    /// </summary>
    private Task<System.Text.Json.JsonElement> Paso(int Status, string Value) =>
        Servicio.Post("api/Cotizaciones/TestFlow", new { Status, Body = new { Chatusername = Chat, Username = "prueba", Value } });

    /// <summary>Un cliente y un producto propios de la prueba; abre su cotizacion.</summary>
    private async Task<(T_Clientes Cliente, T_Productos Producto)> Abrir()
    {
        using var db = Fabrica.Db();
        var Cliente = new T_Clientes { Nombre = $"Cliente {Chat}", Rfc = "COT010101AB1", Domicilio = "Calle 5", Codigo_Postal = "44100" };
        // The price 116 is 100 plus 16% IVA, which is how the totals asserted below split it.
        var Producto = new T_Productos { Nombre = "Tuerca", Codigo = Chat[..10], Unidad_Sat = "H87", Precio = 116, Categoria_Id = 1 };
        db.AddRange(Cliente, Producto);
        await db.SaveChangesAsync();

        // Step 0 must list the new client. Sending its Id at step 1 opens the quotation and offers
        // only adding a product or cancelling.
        Assert.Contains(Cliente.Id.ToString(), (await Paso(0, "")).Opciones());
        Assert.Equal(["Agregar producto", "Cancelar cotizacion"], (await Paso(1, Cliente.Id.ToString())).Opciones());
        return (Cliente, Producto);
    }

    private async Task<System.Text.Json.JsonElement> Agregar(string Codigo, string Cantidad)
    {
        // Walks status 2, 3, 4 and 5: add a product, search by code, give the code, give the
        // quantity. It returns the quantity's reply so callers can read the running total.
        Assert.Equal(3, (await Paso(2, "Agregar producto")).Status());
        Assert.Equal(4, (await Paso(3, "Codigo")).Status());
        Assert.Equal(5, (await Paso(4, Codigo)).Status());
        return await Paso(5, Cantidad);
    }

    private static T_Cotizaciones Cotizacion(T_Clientes Cliente)
    {
        using var db = Fabrica.Db();
        // Single throws unless the test's client has exactly one quotation. A new context on each
        // call reads what the service has just written.
        return db.T_Cotizaciones.Single(u => u.Cliente_Id == Cliente.Id);
    }

    [Fact]
    public async Task GeneraLaCotizacionEnPdf()
    {
        var (Cliente, Producto) = await Abrir();
        var Agregado = await Agregar(Producto.Codigo, "3");
        // 3 × 116 = 348, and the count shows 1 although the quantity is 3.
        Assert.Equal("Total: $348 (1 articulos)", Agregado.GetProperty("Hint").GetProperty("Text").GetProperty("Text").GetString());
        // 348 splits into 300 subtotal and 48 IVA, that is 16% on 300.
        Assert.Equal((300m, 48m, 348m), (Cotizacion(Cliente).Subtotal, Cotizacion(Cliente).Iva, Cotizacion(Cliente).Total));

        // Generating jumps to status 11. The second answer carries the PDF as base64.
        var Respuesta = await Paso(2, "Generar cotizacion");
        Assert.Equal(11, Respuesta.Status());
        var Pdf = Respuesta.GetProperty("Answers")[1].GetProperty("Pdf").GetProperty("Content").GetBytesFromBase64();
        using var db = Fabrica.Db();
        // The PDF sent in the chat and one built directly from the stored quotation must both show
        // the same text.
        foreach (var Documento in new[] { Pdf, await Classes.Cotizaciones.Funciones.GenerarPdf(Cotizacion(Cliente).Id, db) })
        {
            using var Lector = PdfDocument.Open(Documento);
            // Page 1's words are joined with single spaces, so the expected strings below follow
            // word order, not layout.
            var Texto = string.Join(" ", Lector.GetPage(1).GetWords().Select(u => u.Text));
            Assert.Contains($"NOMBRE: {Cliente.Nombre}", Texto);
            Assert.Contains("RFC: COT010101AB1", Texto);
            Assert.Contains("DOMICILIO: Calle 5 #: 44100", Texto);
            // 100 is 116 without IVA, and 348 is 3 × 116.
            Assert.Contains("3 H87 Tuerca 100 116 348", Texto);
            Assert.Contains("Subtotal: 300 IVA: 48 TOTAL: 348", Texto);
        }

        Assert.Equal(1, (await Paso(11, "Si")).Status());
        Assert.Equal(-1, (await Paso(11, "No")).Status());
    }

    [Fact]
    public async Task BuscaElProductoPorCodigoOPorCategoria()
    {
        var (_, Producto) = await Abrir();
        await Paso(2, "Agregar producto");
        await Paso(3, "Codigo");
        var Desconocido = await Paso(4, "NO-EXISTE");
        // An unknown code keeps the chat at status 4 and repeats the question.
        Assert.Equal((4, "El codigo no se encontro, Por favor, escribe el codigo del producto"), (Desconocido.Status(), Desconocido.Texto()));

        await Paso(2, "Agregar producto");
        // Choosing by selection must offer category 1, the product's category. Answering 1 at
        // status 10 lists that category's products at status 6.
        Assert.Contains("1", (await Paso(3, "Seleccion")).Opciones());
        var Productos = await Paso(10, "1");
        Assert.Equal(6, Productos.Status());
        Assert.Contains(Producto.Id.ToString(), Productos.Opciones());
        // Picking the product asks for the quantity at 5. Giving it returns to the menu at 2.
        Assert.Equal(5, (await Paso(6, Producto.Id.ToString())).Status());
        Assert.Equal(2, (await Paso(5, "2")).Status());
    }

    [Fact]
    public async Task EliminarUnProductoRecalculaLosTotales()
    {
        var (Cliente, Producto) = await Abrir();
        await Agregar(Producto.Codigo, "3");
        await Agregar(Producto.Codigo, "1");
        // Two lines of the same product, 3 and 1 units: 4 × 116 = 464.
        Assert.Equal(464m, Cotizacion(Cliente).Total);

        var Articulos = await Paso(2, "Eliminar producto");
        // Text shows quantity-name for each line. Value is what is sent back to pick that line.
        Assert.Equal(["3-Tuerca", "1-Tuerca"], Articulos.Opciones("Text"));
        // Picking the first line (3 units) asks for confirmation at 9, and Si removes it and
        // returns to 2.
        Assert.Equal(9, (await Paso(8, Articulos.Opciones()[0])).Status());
        Assert.Equal(2, (await Paso(9, "Si")).Status());

        // Only the 1-unit line is left, so the stored totals must be recomputed to 100, 16 and
        // 116.
        Assert.Equal((100m, 16m, 116m), (Cotizacion(Cliente).Subtotal, Cotizacion(Cliente).Iva, Cotizacion(Cliente).Total));
    }

    [Fact]
    public async Task CancelarBorraLaCotizacionYSusArticulos()
    {
        var (Cliente, Producto) = await Abrir();
        await Agregar(Producto.Codigo, "2");
        var Id = Cotizacion(Cliente).Id;

        // Cancelling asks for confirmation at 7, and Si ends at 11.
        Assert.Equal(7, (await Paso(2, "Cancelar cotizacion")).Status());
        Assert.Equal(11, (await Paso(7, "Si")).Status());

        using var db = Fabrica.Db();
        // Both the quotation and its article rows must be deleted.
        Assert.False(await db.T_Cotizaciones.AnyAsync(u => u.Id == Id));
        Assert.False(await db.T_Cotizaciones_Articulos.AnyAsync(u => u.Cotizacion_Id == Id));
    }
}
