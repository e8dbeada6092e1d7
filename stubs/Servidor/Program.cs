// Stand-in for the project's outside services: Facturapi (/v2), the company API (/api), the file API
// (/ejemplo/api), the chat-bot messaging API (/mensajes, /imagenes) and a mail server (Correo.cs).
// All it receives is kept in memory and shown at GET /registro.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Npgsql;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var reg = new Registro();
Correo.Iniciar(app, reg);

// Facturapi: snake_case JSON, Bearer key required.
var v2 = app.MapGroup("/v2").AddEndpointFilter(async (c, next) =>
	c.HttpContext.Request.Headers.Authorization.ToString().StartsWith("Bearer ")
		? await next(c) : Results.Json(new { message = "Falta la llave: Authorization: Bearer ..." }, statusCode: 401));

// The group filter checks only for the "Bearer " prefix, so any key passes. Facturapi rejects an
// unknown key.
v2.MapPost("/customers", (JsonObject c) =>
{
	if (string.IsNullOrWhiteSpace(c["legal_name"]?.ToString())) return Error("legal_name es obligatorio");
	if (!Regex.IsMatch(c["tax_id"]?.ToString() ?? "", @"^[A-ZÑ&]{3,4}\d{6}[A-Z\d]{3}$", RegexOptions.IgnoreCase))
		return Error("tax_id no es un RFC válido (12 o 13 caracteres)");
	c["id"] = Guid.NewGuid().ToString("N");
	reg.Add(reg.Customers, c);
	return Results.Json(c);
});

v2.MapPost("/invoices", (JsonObject f) =>
{
	if (f["customer"] is null) return Error("customer es obligatorio");
	if (f["items"] is not JsonArray { Count: > 0 }) return Error("items debe tener al menos un concepto");
	lock (reg)
	{
		f["id"] = Guid.NewGuid().ToString("N");
		f["uuid"] = Guid.NewGuid().ToString().ToUpperInvariant();
		f["series"] = "A";
		// The folio is the stored invoice count plus one, taken under the lock, and the series is
		// always A. No totals or taxes are computed, unlike Facturapi's invoice.
		f["folio_number"] = reg.Invoices.Count + 1;
		f["date"] = DateTime.Now.ToString("o");
		f["stamp"] = new JsonObject { ["date"] = DateTime.Now.ToString("o") };
		reg.Invoices.Add(f);
	}
	return Results.Json(f);
});

v2.MapGet("/invoices/{id}/pdf", (string id) =>
	Factura(id) is { } f ? Results.File(Documentos.Pdf(f), "application/pdf", $"{id}.pdf") : NoExiste(id));
v2.MapGet("/invoices/{id}/xml", (string id) =>
	Factura(id) is { } f ? Results.Text(Documentos.Xml(f), "application/xml") : NoExiste(id));

// Company API: PascalCase JSON.
app.MapPost("/api/Producto/Lista", async (IConfiguration cfg) =>
{
	await using var db = new NpgsqlConnection(cfg.GetConnectionString("Facturas"));
	await db.OpenAsync();
	await using var cmd = new NpgsqlCommand("""SELECT "Id", "Nombre", "Precio", "Impuesto", "Unidad_Sat" FROM "T_Productos" ORDER BY "Id" """, db);
	await using var r = await cmd.ExecuteReaderAsync();
	var lista = new List<object>();
	while (await r.ReadAsync())
		lista.Add(new { Id = r.GetInt32(0), Nombre = r[1] as string, Precio = r[2] as decimal?, Impuesto = r[3] as decimal?, PrecioCosto = r[2] as decimal?, Unidad = new { Nombre = r[4] as string } });
	return lista;
});

app.MapPost("/api/Factura/{id}/Editar/Token", async (string id, HttpRequest q) =>
{
	var body = await new StreamReader(q.Body).ReadToEndAsync();
	reg.Add(reg.Notifications, new { id, body, token = q.Headers.Authorization.FirstOrDefault() ?? q.Headers["token"].FirstOrDefault() });
	return Results.Ok();
});

// File API.
app.MapPost("/ejemplo/api/Archivo/SubirArchivo", async (IFormFile file) =>
{
	using var ms = new MemoryStream();
	await file.CopyToAsync(ms);
	lock (reg)
	{
		reg.Files.Add(new Archivo(file.FileName, ms.Length, ms.ToArray()));
		return Results.Json(new { idArchivos = reg.Files.Count });
	}
}).DisableAntiforgery();

app.MapPost("/ejemplo/api/Factura/GuardarArchivo", (JsonObject link) =>
{
	reg.Add(reg.Links, link);
	return Results.Ok();
});

// Messaging API of the chat-bot.
app.MapPost("/mensajes", (JsonNode m) =>
{
	reg.Add(reg.Messages, m);
	return Results.Ok();
});
app.MapGet("/mensajes", () => { lock (reg) return Results.Text(reg.Messages.ToJsonString(), "application/json"); });
// The name is ignored: every request gets the same 64×64 square of one colour.
app.MapGet("/imagenes/{nombre}", (string nombre) => Results.File(Documentos.Png(64, 0x2E, 0x7D, 0x32), "image/png"));

var opciones = new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
app.MapGet("/registro", () => { lock (reg) return Results.Text(JsonSerializer.Serialize(reg, opciones), "application/json"); });

app.Run();

IResult Error(string message) => Results.Json(new { message }, statusCode: 400);
IResult NoExiste(string id) => Results.Json(new { message = $"No existe la factura {id}" }, statusCode: 404);
JsonObject Factura(string id) { lock (reg) return reg.Invoices.FirstOrDefault(f => f["id"]?.ToString() == id); }

record Archivo(string Name, long Size, [property: System.Text.Json.Serialization.JsonIgnore] byte[] Data);

class Registro
{
	public List<JsonObject> Customers { get; } = [];
	public List<JsonObject> Invoices { get; } = [];
	public List<object> Mails { get; } = [];
	public List<Archivo> Files { get; } = [];
	public List<JsonObject> Links { get; } = [];
	public List<object> Notifications { get; } = [];
	public JsonArray Messages { get; } = [];

	public void Add<T>(ICollection<T> lista, T x) { lock (this) lista.Add(x); }
}
