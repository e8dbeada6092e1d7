/*
 * Drives the quote chatbot end to end. Each test posts inbound messages from its own random sender
 * to api/Cotizaciones/Crear, then checks the outgoing messages recorded under "mensajes" and the
 * rows written to the database. Helpers seed a product with one price row, post a message, collect
 * the messages sent to this sender and load the sender's quote. Enviados returns every message
 * sent to the sender so far, so tests skip or index past earlier replies to reach the ones caused
 * by the latest message.
 */
using System.Text.Json;
using Facturas.Models;
using Microsoft.EntityFrameworkCore;

namespace Facturas.Tests;

/// <summary>
/// Cotizacion por el canal de mensajeria (api/Cotizaciones/Crear); las respuestas se leen del stand-in.
/// </summary>
[Collection("Servicio")]
public class MensajesTests(Fabrica Servicio)
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets a distinct sender and sees
    /// only its own messages and quote.
    /// </summary>
    private readonly string Remitente = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Wraps the text in an entry array with Message, From and MessageID, and fails the test unless
    /// the endpoint answers 200.
    /// </summary>
    private async Task Mensaje(string Texto) =>
        Assert.Equal(System.Net.HttpStatusCode.OK, (await Servicio.Cliente.PostAsync("api/Cotizaciones/Crear", JsonContent(new { entry = new[] { new { Message = Texto, From = Remitente, MessageID = "wamid.1" } } }))).StatusCode);

    private static HttpContent JsonContent(object Cuerpo) => System.Net.Http.Json.JsonContent.Create(Cuerpo, options: JsonSerializerOptions.Default);

    /// <summary>
    /// Returns, in log order, all messages sent to this test's sender, including those from earlier
    /// steps of the same test.
    /// </summary>
    private async Task<List<JsonElement>> Enviados() =>
        (await Fabrica.Registro("mensajes")).EnumerateArray().Where(u => u.GetProperty("Destinatario").GetString() == Remitente).ToList();

    /// <summary>
    /// Seeds a product with a unique name in category 1. The first save generates the product Id,
    /// and the price row added after it needs that Id. The price row is 100 at 16% tax.
    /// </summary>
    private static async Task<T_Productos> Producto(bool HasVariacion = false)
    {
        using var db = Fabrica.Db();
        var Producto = new T_Productos { Nombre = $"Taladro {Guid.NewGuid():N}", Categoria_Id = 1, HasVariacion = HasVariacion, RutaImagen = new Uri(new Uri(Classes.Booti.Chatbot.Url), "/imagenes/taladro.png").ToString() };
        db.T_Productos.Add(Producto);
        await db.SaveChangesAsync();
        db.T_Precios_Productos.Add(new T_Precios_Productos { IdProducto = Producto.Id, Codigo = "LISTA1", Precio = 100, PorcentajeImpuesto = 16, PrecioIva = true, RangoInicialCantidades = true });
        await db.SaveChangesAsync();
        return Producto;
    }

    /// <summary>
    /// Single throws if the sender has no quote or more than one, so each call also asserts there
    /// is exactly one.
    /// </summary>
    private T_Cotizaciones Cotizacion()
    {
        using var db = Fabrica.Db();
        return db.T_Cotizaciones.Single(u => u.RemitenteChatbot == Remitente);
    }

    [Fact]
    public async Task CotizaPorMensajes()
    {
        var Producto_ = await Producto();
        using (var db = Fabrica.Db())
        {
            db.T_Clientes.AddRange(new T_Clientes { Nombre = $"Activo {Remitente}" }, new T_Clientes { Nombre = $"Borrado {Remitente}", Eliminado = true });
            await db.SaveChangesAsync();
        }

        // 'Clientes' answers with one options message, and the deleted customer must be left out
        // of it.
        await Mensaje("Clientes");
        var Clientes = (await Enviados()).Single().GetProperty("Opciones").EnumerateArray().Select(u => u.GetProperty("title").GetString()).ToList();
        Assert.Contains($"Activo {Remitente}", Clientes);
        Assert.DoesNotContain($"Borrado {Remitente}", Clientes);

        // Messages 1 and 2 are the image and the three-button menu that open a quote.
        await Mensaje("Cotización");
        var Inicio = (await Enviados()).Skip(1).ToList();
        Assert.Equal(["imagen", "botones"], Inicio.Select(u => u.GetProperty("Tipo").GetString()));
        Assert.Equal(3, Inicio[1].GetProperty("Botones").GetArrayLength());

        await Mensaje("Producto");
        var Lista = (await Enviados())[3].GetProperty("Opciones").EnumerateArray().Select(u => u.GetProperty("payload").GetString());
        Assert.Contains($"PrcProducto,{Producto_.Id}", Lista);

        // A product id adds two images and a buttons message (indices 4 to 6). It also prices the
        // quote at a 100 subtotal, 16% tax and a 116 total.
        await Mensaje(Producto_.Id.ToString());
        var Agregado = (await Enviados()).Skip(4).ToList();
        Assert.Equal(["imagen", "imagen", "botones"], Agregado.Select(u => u.GetProperty("Tipo").GetString()));
        Assert.Contains("Añadir Producto", Agregado[2].GetProperty("Botones").EnumerateArray().Select(u => u.GetString()));
        Assert.Equal((100m, 16d, 116m), (Cotizacion().SubtotalAntesDescuento, Cotizacion().Impuestos, Cotizacion().IvaTotal));

        using var db2 = Fabrica.Db();
        // A deleted article for another product (5 units, 580 total) is inserted so the totals
        // below show deleted rows are ignored. Counting it would give a 700 subtotal.
        db2.T_Cotizaciones_Articulos.Add(new T_Cotizaciones_Articulos { Cotizacion_Id = Cotizacion().Id, Producto_Id = (await Producto()).Id, Cantidad = 5, Subtotal = 500, Total = 580, Eliminado = true });
        await db2.SaveChangesAsync();
        // Sending the same product id again raises the existing article to quantity 2 instead of
        // adding a row: 2 × 100 = 200, 16% of 200 = 32, total 232.
        await Mensaje(Producto_.Id.ToString());
        var Articulo = await db2.T_Cotizaciones_Articulos.SingleAsync(u => u.Cotizacion_Id == Cotizacion().Id && u.Eliminado == false);
        Assert.Equal((2, 100m, 200m, 232m), (Articulo.Cantidad, Articulo.PrecioUnitario, Articulo.Subtotal, Articulo.Total));
        Assert.Equal((200m, 32d, 232m), (Cotizacion().SubtotalAntesDescuento, Cotizacion().Impuestos, Cotizacion().IvaTotal));
    }

    [Fact]
    public async Task MensajeQueNoEsProductoNoFalla()
    {
        // Without an open quote, 'Producto' produces no reply.
        await Mensaje("Producto");
        Assert.Empty(await Enviados());

        await Mensaje("Cotización");
        // Text that is not a product id sends nothing and adds no article, so only the two
        // messages from starting the quote remain.
        await Mensaje("hola");

        Assert.Equal(2, (await Enviados()).Count);
        using var db = Fabrica.Db();
        Assert.False(await db.T_Cotizaciones_Articulos.AnyAsync(u => u.Cotizacion_Id == Cotizacion().Id));
    }

    [Fact]
    public async Task CotizacionDeMasDe30MinutosSeReemplaza()
    {
        var Producto_ = await Producto();
        await Mensaje("Cotización");
        await Mensaje(Producto_.Id.ToString());
        var Vieja = Cotizacion();
        // Backdates the quote by 31 minutes so that the next 'Cotización' finds it too old to
        // reuse.
        using (var db = Fabrica.Db())
            await db.T_Cotizaciones.Where(u => u.Id == Vieja.Id).ExecuteUpdateAsync(u => u.SetProperty(c => c.FechaCotizacion, DateTime.Now.AddMinutes(-31)));

        await Mensaje("Cotización");

        // Cotizacion() still finds exactly one quote for the sender, so the old one was replaced
        // rather than kept beside the new one, and its articles are gone too.
        var Nueva = Cotizacion();
        Assert.NotEqual(Vieja.Id, Nueva.Id);
        using var db2 = Fabrica.Db();
        Assert.False(await db2.T_Cotizaciones_Articulos.AnyAsync(u => u.Cotizacion_Id == Vieja.Id));
    }

    [Fact]
    public async Task ProductoConVariacionPideSusAtributos()
    {
        var Producto_ = await Producto(HasVariacion: true);
        using (var db = Fabrica.Db())
        {
            db.T_Productos_Atributos.AddRange(new T_Productos_Atributos { IdProducto = Producto_.Id, Atributo = "Rojo" }, new T_Productos_Atributos { IdProducto = Producto_.Id, Atributo = "Azul" });
            await db.SaveChangesAsync();
        }
        await Mensaje("Cotización");

        await Mensaje(Producto_.Id.ToString());

        // A product with variations answers with a 'herramientas' message that lists its
        // attributes as extras. They are sorted before comparing, and no article is added yet.
        var Herramientas = (await Enviados()).Last();
        Assert.Equal("herramientas", Herramientas.GetProperty("Tipo").GetString());
        var Extras = Herramientas.GetProperty("Herramientas")[0].GetProperty("extras").EnumerateArray().Select(u => u.GetString()).Order();
        Assert.Equal(["Azul", "Rojo"], Extras);
        using var db2 = Fabrica.Db();
        Assert.False(await db2.T_Cotizaciones_Articulos.AnyAsync(u => u.Cotizacion_Id == Cotizacion().Id));
    }
}
