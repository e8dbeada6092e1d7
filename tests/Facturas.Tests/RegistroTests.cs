/*
 * Walks the customer and product registration flows one step at a time through Servicio.Paso. Each
 * call sends one answer for a chat and step number, and the tests expect the reply's Status to be
 * the next step, or -1 when the flow ends or fails. Helpers run a whole flow up to the
 * confirmation, and each test then checks what was or was not saved. Fixed chat names, RFCs and
 * product codes keep the tests apart.
 */
using Microsoft.EntityFrameworkCore;

namespace Facturas.Tests;

/// <summary>
/// Flujos de registro de clientes (api/Clientes/Crear) y productos (api/Productos/Crear).
/// </summary>
[Collection("Servicio")]
public class RegistroTests(Fabrica Servicio)
{
    /// <summary>
    /// Steps 0 to 6 each answer one field and must move to the next step. The e-mail answer holds
    /// two addresses separated by a newline, which are stored as two rows.
    /// </summary>
    private async Task Cliente(string Chat, string Rfc, string Confirmacion)
    {
        const string Url = "api/Clientes/Crear";
        string[] Valores = ["", "Comercializadora Los Pinos", "contacto@lospinos.example\nventas@lospinos.example", Rfc, "3300000000", "45765", "Av circuito sur 25"];
        for (int i = 0; i < Valores.Length; i++)
            Assert.Equal(i + 1, (await Servicio.Paso(Url, Chat, i, Valores[i])).Status());

        // Step 7 picks regime option 1, which the summary shows as 601 and the customer row stores
        // as 1. Step 8 reaches status 9 whether or not the answer confirms.
        var Resumen = await Servicio.Paso(Url, Chat, 7, "1");
        Assert.Contains($"Rfc: {Rfc}", Resumen.Texto());
        Assert.Contains("Regimen: 601 (General de Ley Personas Morales)", Resumen.Texto());
        Assert.Equal(9, (await Servicio.Paso(Url, Chat, 8, Confirmacion)).Status());
    }

    [Fact]
    public async Task RegistraClienteConSusCorreos()
    {
        await Cliente("cliente-si", "LPI010101AB1", "Si");

        using var db = Fabrica.Db();
        var Cliente_ = await db.T_Clientes.SingleAsync(u => u.Rfc == "LPI010101AB1");
        Assert.Equal(("Comercializadora Los Pinos", "3300000000", "45765", "Av circuito sur 25", 1), (Cliente_.Nombre, Cliente_.Telefono, Cliente_.Codigo_Postal, Cliente_.Domicilio, Cliente_.RegimenFiscal));
        Assert.NotNull(Cliente_.Registro);
        var Correos = await db.T_Clientes_Correos.Where(u => u.Cliente_Id == Cliente_.Id).Select(u => u.Correo).OrderBy(u => u).ToListAsync();
        Assert.Equal(["contacto@lospinos.example", "ventas@lospinos.example"], Correos);

        // At step 9, 'Si' restarts the flow at the name question and 'No' ends it with -1.
        var Otro = await Servicio.Paso("api/Clientes/Crear", "cliente-si", 9, "Si");
        Assert.Equal((1, "¿Cual es el nombre del cliente?"), (Otro.Status(), Otro.Texto()));
        Assert.Equal(-1, (await Servicio.Paso("api/Clientes/Crear", "cliente-si", 9, "No")).Status());
    }

    [Fact]
    public async Task ClienteNoConfirmadoNoSeGuarda()
    {
        await Cliente("cliente-no", "NOG010101AB1", "No");

        using var db = Fabrica.Db();
        Assert.False(await db.T_Clientes.AnyAsync(u => u.Rfc == "NOG010101AB1"));
    }

    /// <summary>
    /// Step 0 lists the categories, and the first option value is chosen. The loop sends fields
    /// through step 7, which is the price. 'Activo' is sent at step 8 on its own because its reply
    /// is the summary being checked.
    /// </summary>
    private async Task<System.Text.Json.JsonElement> Producto(string Chat, string Codigo, string Precio)
    {
        const string Url = "api/Productos/Crear";
        var Categorias = await Servicio.Paso(Url, Chat, 0, "");
        Assert.Contains("General", Categorias.Opciones("Text"));
        string[] Valores = [Categorias.Opciones()[0], "Tornillo", "Tornillo de acero", "31161500", "H87", Codigo, Precio, "Activo"];
        for (int i = 0; i < Valores.Length - 1; i++)
            Assert.Equal(i + 2, (await Servicio.Paso(Url, Chat, i + 1, Valores[i])).Status());
        Assert.Contains($"Codigo: {Codigo}", (await Servicio.Paso(Url, Chat, 8, "Activo")).Texto());
        return await Servicio.Paso(Url, Chat, 9, "Si");
    }

    [Fact]
    public async Task RegistraProducto()
    {
        Assert.Equal(10, (await Producto("producto-si", "TOR-REG", "116.50")).Status());

        using var db = Fabrica.Db();
        var Producto_ = await db.T_Productos.SingleAsync(u => u.Codigo == "TOR-REG");
        var Categoria = await db.T_Productos_Categorias.SingleAsync(u => u.Nombre == "General");
        // 'Activo' is stored as Estatus 1 and the price text 116.50 as a decimal.
        Assert.Equal((Categoria.Id, "Tornillo", "31161500", "H87", 116.50m, 1), (Producto_.Categoria_Id, Producto_.Nombre, Producto_.Codigo_Sat, Producto_.Unidad_Sat, Producto_.Precio, Producto_.Estatus));
    }

    [Fact]
    public async Task PrecioQueNoEsNumeroTerminaEnError()
    {
        // A non-numeric price still advances at step 7, since the helper's loop asserts status 8
        // there. The failure only shows at the step 9 confirmation, which returns -1 with a
        // warning and saves nothing.
        var Respuesta = await Producto("producto-error", "TOR-ERR", "ciento diez");

        Assert.Equal(-1, Respuesta.Status());
        Assert.StartsWith("⚠️Ocurrio un error en el flujo⚠️", Respuesta.Texto());
        using var db = Fabrica.Db();
        Assert.False(await db.T_Productos.AnyAsync(u => u.Codigo == "TOR-ERR"));
    }
}
