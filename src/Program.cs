using Facturas.Models;

var builder = WebApplication.CreateBuilder(args);
var Configuracion = builder.Configuration;

// Las clases que se abren sin inyeccion toman sus direcciones de la configuracion.
FacturasContext.Conexion = Configuracion.GetConnectionString("Facturas");
Facturas.Classes.Api.Link = Configuracion["Api:Link"];
Facturas.Classes.Api.Archivos = Configuracion["Api:Archivos"];
Facturas.Classes.Booti.Chatbot.Url = Configuracion["Chatbot:Url"];
Facturapi.FacturapiClient.Url = Configuracion["Facturapi:Url"];
Facturas.Security.Encrypt.Clave = Configuracion["Seguridad:Clave"];
Facturas.Security.Encrypt.Vector = Configuracion["Seguridad:Vector"];

// Los nombres de los miembros se conservan como estan escritos (Options tiene title y Title).
builder.Services.AddControllers().AddJsonOptions(o =>
{
    o.JsonSerializerOptions.PropertyNamingPolicy = null;
    o.JsonSerializerOptions.PropertyNameCaseInsensitive = false;
});

var app = builder.Build();

using (var db = new FacturasContext())
    if (db.Database.EnsureCreated())
        Semilla.Sembrar(db, Configuracion);

app.MapControllers();
app.Run();
