using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Facturas.Models;
using Microsoft.EntityFrameworkCore;

namespace Facturas.Tests;

/// <summary>
/// Factura de una venta (api/Facturas/Crear) contra los stand-ins de facturacion, empresa, archivos y correo.
/// </summary>
[Collection("Servicio")]
public class FacturasTests(Fabrica Servicio)
{
    private readonly string Marca = Random.Shared.Next(100000, 999999).ToString();

    /// <summary>Cifra la sesion como la envia el chat (AES-CBC en base64, clave y vector de la configuracion).</summary>
    private static string Sesion(object Datos)
    {
        // The key and IV are the UTF-8 bytes of the configured strings. They must come to a valid
        // AES size (16, 24 or 32 bytes for the key, 16 for the IV) or this throws. EncryptCbc pads
        // with PKCS7 by default.
        using var Aes_ = Aes.Create();
        Aes_.Key = Encoding.UTF8.GetBytes(Security.Encrypt.Clave);
        return Convert.ToBase64String(Aes_.EncryptCbc(JsonSerializer.SerializeToUtf8Bytes(Datos), Encoding.UTF8.GetBytes(Security.Encrypt.Vector)));
    }

    /// <summary>Cliente sin facturas previas, con dos correos y uso de CFDI; dos productos del catalogo.</summary>
    private async Task<T_Clientes> Datos(string Rfc)
    {
        using var db = Fabrica.Db();
        // UsoCfdi G03 comes back as the invoice's Uso in FacturaLaVenta.
        var Cliente = new T_Clientes { Nombre = Marca, RazonSocial = $"Ferreteria {Marca}", Rfc = Rfc, UsoCfdi = "G03", RegimenFiscal = 1, Codigo_Postal = "44100" };
        db.T_Clientes.Add(Cliente);
        // Tornillo has 16% tax and nothing retained; Martillo has 16% and 10 retained. Both prices
        // include IVA: 116 is 100 before tax and 232 is 200.
        db.T_Productos.AddRange(
            new T_Productos { Nombre = $"Tornillo {Marca}", Precio = 116, Impuesto = 16, Retenido = 0, Unidad = 0, Categoria_Id = 1 },
            new T_Productos { Nombre = $"Martillo {Marca}", Precio = 232, Impuesto = 16, Retenido = 10, Unidad = 1, Categoria_Id = 1 });
        await db.SaveChangesAsync();
        db.T_Clientes_Correos.AddRange(new T_Clientes_Correos { Cliente_Id = Cliente.Id, Correo = $"a{Marca}@cliente.example" }, new T_Clientes_Correos { Cliente_Id = Cliente.Id, Correo = $"b{Marca}@cliente.example" });
        await db.SaveChangesAsync();
        return Cliente;
    }

    private async Task<(HttpStatusCode, JsonElement)> Facturar(string Rfc, object Identidad, string Producto = "Martillo")
    {
        var Respuesta = await Servicio.Cliente.PostAsync("api/Facturas/Crear", System.Net.Http.Json.JsonContent.Create(new
        {
            Encrypt = Sesion(Identidad),
            Data = new { Cliente = new { RFC = Rfc }, Articulos = new[] { new { Nombre = $"Tornillo {Marca}", Cantidad = 2 }, new { Nombre = $"{Producto} {Marca}", Cantidad = 1 } } }
        }, options: JsonSerializerOptions.Default));
        return (Respuesta.StatusCode, JsonDocument.Parse(await Respuesta.Content.ReadAsStringAsync()).RootElement);
    }

    private static List<JsonElement> De(JsonElement Registro, string Lista, Func<JsonElement, bool> Filtro) => Registro.GetProperty(Lista).EnumerateArray().Where(Filtro).ToList();

    [Fact]
    public async Task FacturaLaVenta()
    {
        var Cliente = await Datos($"FAC{Marca}AB1");

        var (Codigo, Respuesta) = await Facturar(Cliente.Rfc, new { IdSesion = (string)null });

        Assert.Equal(HttpStatusCode.OK, Codigo);
        // 40000 is 400 × 100, where 400 = 2 × 100 + 200, the prices with IVA taken out. 6400 is
        // 16% of 400 scaled the same way, and 46400 = 40000 + 6400, so the 320 entry is not added
        // into the total.
        Assert.Equal(40000, Respuesta.GetProperty("subtotal").GetProperty("value").GetInt32());
        Assert.Equal([6400, 320], Respuesta.GetProperty("taxes").EnumerateArray().Select(u => u.GetProperty("value").GetInt32()));
        Assert.Equal(46400, Respuesta.GetProperty("total").GetProperty("value").GetInt32());
        // The Keys Id is the T_Facturas row id. It finds the row, the file links and the
        // notification below.
        var Claves = Respuesta.GetProperty("invoice")[0].GetProperty("Keys");
        var Id = Claves.GetProperty("Id").GetInt32();
        // SubtotaPesos 464 is 2 × 116 + 232, the prices with IVA, and Total 538.24 is 464 × 1.16.
        Assert.Equal((464m, 538.24m), (Claves.GetProperty("SubtotaPesos").GetDecimal(), Claves.GetProperty("Total").GetDecimal()));
        // G03 is the client's UsoCfdi from Datos.
        Assert.Equal(("PUE", "99", "G03"), (Claves.GetProperty("Metodo de pago").GetString(), Claves.GetProperty("Forma de pago").GetString(), Claves.GetProperty("Uso").GetString()));

        using var db = Fabrica.Db();
        var Factura = await db.T_Facturas.Include(u => u.Facturas_Articulos).SingleAsync(u => u.Id == Id);
        // With a null IdSesion, the cashier, user and branch are these fixed values.
        Assert.Equal((Cliente.Id, 2, 1012, 91), (Factura.IdCliente, Factura.IdCajero, Factura.IdUsuario, Factura.IdSucursal));
        Assert.Equal((464m, 538.24m), (Factura.Subtotal, Factura.Total));
        // Ordered by Id, the lines keep the request's order: 2 Tornillo, then 1 Martillo.
        Assert.Equal([2m, 1m], Factura.Facturas_Articulos.OrderBy(u => u.Id).Select(u => u.Cantidad));

        var Registro = await Fabrica.Registro();
        Assert.Single(De(Registro, "customers", u => u.GetProperty("tax_id").GetString() == Cliente.Rfc));
        var Factura_ = De(Registro, "invoices", u => u.GetProperty("customer").GetProperty("tax_id").GetString() == Cliente.Rfc).Single();
        Assert.Equal([$"Tornillo {Marca}", $"Martillo {Marca}"], Factura_.GetProperty("items").EnumerateArray().Select(u => u.GetProperty("description").GetString()));
        // One mail goes to both of the client's addresses created in Datos.
        var Correo = De(Registro, "mails", u => u.GetProperty("to").EnumerateArray().Any(c => c.GetString().Contains(Marca))).Single();
        Assert.Equal(2, Correo.GetProperty("to").GetArrayLength());
        Assert.Equal([1, 2], De(Registro, "links", u => u.GetProperty("idFactura").GetInt32() == Id).Select(u => u.GetProperty("tipoArchivo").GetInt32()));
        // The company API was notified exactly once, with the invoice Id in its route.
        Assert.Single(De(Registro, "notifications", u => u.GetProperty("id").GetString() == Id.ToString()));
    }

    [Fact]
    public async Task SesionUsaElUsuarioSuSucursalYSuCajero()
    {
        var Cliente = await Datos($"SES{Marca}AB1");
        var IdSesion = $"sesion-{Marca}";
        using var db = Fabrica.Db();
        var Usuario = new T_Usuarios { IdSucursal = 7, Estatus = 1 };
        var Cajero = new T_Cajeros { IdSucursal = 7, EstatusValue = 1, Estatus = 1 };
        db.AddRange(Usuario, Cajero);
        await db.SaveChangesAsync();
        db.T_Usuarios_Sesiones.Add(new T_Usuarios_Sesiones { IdSesion = IdSesion, IdUsuario = Usuario.Id, Estatus = 1 });
        await db.SaveChangesAsync();

        // The payload's IdUsuario 5 must end up only as CreatedUser. The user comes from the
        // session row, the branch 7 from that user, and the cashier from branch 7.
        var (Codigo, Respuesta) = await Facturar(Cliente.Rfc, new { IdSesion, IdUsuario = 5 });

        Assert.Equal(HttpStatusCode.OK, Codigo);
        var Id = Respuesta.GetProperty("invoice")[0].GetProperty("Keys").GetProperty("Id").GetInt32();
        var Factura = await db.T_Facturas.SingleAsync(u => u.Id == Id);
        Assert.Equal((Usuario.Id, 7, Cajero.Id, 5), (Factura.IdUsuario, Factura.IdSucursal, Factura.IdCajero, Factura.CreatedUser));
        var Aviso = De(await Fabrica.Registro(), "notifications", u => u.GetProperty("id").GetString() == Id.ToString()).Single();
        // The session id reaches the company API as a Bearer token.
        Assert.Equal($"Bearer {IdSesion}", Aviso.GetProperty("token").GetString());
    }

    [Fact]
    public async Task ProductoFueraDelCatalogoRegresaLosConceptosFaltantes()
    {
        var Cliente = await Datos($"PRO{Marca}AB1");
        using var db = Fabrica.Db();
        // Tests in the Servicio collection run one at a time, so no other test inserts between the
        // two counts.
        var Facturas = await db.T_Facturas.CountAsync();

        // Serrucho with this mark was never created, so the second article is not in the
        // catalogue.
        var (Codigo, Respuesta) = await Facturar(Cliente.Rfc, new { IdSesion = (string)null }, "Serrucho");

        Assert.Equal(HttpStatusCode.InternalServerError, Codigo);
        Assert.Contains($"No se encontró el producto: Serrucho {Marca}", Respuesta.GetProperty("Answers")[0].GetProperty("Text").GetProperty("Text").GetString());
        // The error comes back as a chat answer whose single option has the payload Producto.
        Assert.Equal(["Producto"], Respuesta.GetProperty("Question").GetProperty("List").GetProperty("Options").EnumerateArray().Select(u => u.GetProperty("Payload").GetString()));
        Assert.Equal(Facturas, await db.T_Facturas.CountAsync());
        // No Facturapi customer was created for this RFC.
        Assert.False(De(await Fabrica.Registro(), "customers", u => u.GetProperty("tax_id").GetString() == Cliente.Rfc).Any());
    }

    [Fact]
    public async Task ClienteDesconocidoNoGuardaNiFactura()
    {
        var Rfc = $"XXX{Marca}ZZZ";
        using var db = Fabrica.Db();
        var Facturas = await db.T_Facturas.CountAsync();

        var (Codigo, Respuesta) = await Facturar(Rfc, new { IdSesion = (string)null });

        Assert.Equal(HttpStatusCode.InternalServerError, Codigo);
        Assert.Equal($"No se encontró el cliente: {Rfc}", Respuesta.GetProperty("Error").GetString());
        Assert.Equal(Facturas, await db.T_Facturas.CountAsync());
        Assert.False(De(await Fabrica.Registro(), "customers", u => u.GetProperty("tax_id").GetString() == Rfc).Any());
    }

    [Fact]
    public async Task ErrorDelServicioDeFacturacion()
    {
        var Cliente = await Datos($"MAL{Marca}");

        var (Codigo, Respuesta) = await Facturar(Cliente.Rfc, new { IdSesion = (string)null });

        Assert.Equal(HttpStatusCode.InternalServerError, Codigo);
        Assert.Equal("Facturapi", Respuesta.GetProperty("Titulo").GetString());
        Assert.False(De(await Fabrica.Registro(), "invoices", u => u.GetProperty("customer").GetProperty("tax_id").GetString() == Cliente.Rfc).Any());
    }
}
