using System.Net.Http.Json;
using System.Text.Json;
using Facturas.Models;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Facturas.Tests;

/// <summary>
/// El servicio real (Program) sobre PostgreSQL, compartido por todas las pruebas.
/// </summary>
public class Fabrica : WebApplicationFactory<Program>
{
    public HttpClient Cliente { get; }

    /// <summary>Arranca el servicio antes de cualquier prueba: Db() usa la cadena de conexion que deja Program.</summary>
    public Fabrica() => Cliente = CreateClient();

    /// <summary>Publica el cuerpo en el endpoint y regresa la respuesta como JSON.</summary>
    public async Task<JsonElement> Post(string Url, object Cuerpo)
    {
        var Respuesta = await Cliente.PostAsJsonAsync(Url, Cuerpo, JsonSerializerOptions.Default);
        var Texto = await Respuesta.Content.ReadAsStringAsync();
        return Texto.Length == 0 ? default : JsonDocument.Parse(Texto).RootElement;
    }

    /// <summary>Paso de un flujo de chat: Status y Value del usuario en su chat.</summary>
    public Task<JsonElement> Paso(string Url, string Chat, int Status, string Value) =>
        Post(Url, new { Status, Chatusername = Chat, Username = "prueba", Value });

    public static FacturasContext Db() => new();

    /// <summary>Lo que ha recibido el servidor de stand-ins (stubs/Servidor).</summary>
    public static async Task<JsonElement> Registro(string Ruta = "registro")
    {
        using var Http = new HttpClient();
        return await Http.GetFromJsonAsync<JsonElement>(new Uri(new Uri(Classes.Booti.Chatbot.Url), "/" + Ruta));
    }
}

[CollectionDefinition("Servicio")]
public class Servicio : ICollectionFixture<Fabrica>;

public static class Json
{
    public static string Texto(this JsonElement Respuesta, int i = 0) => Respuesta.GetProperty("Answers")[i].GetProperty("Text").GetProperty("Text").GetString();
    public static int Status(this JsonElement Respuesta) => Respuesta.GetProperty("Parameters").GetProperty("Status").GetInt32();
    public static List<string> Opciones(this JsonElement Respuesta, string Campo = "Value") =>
        Respuesta.GetProperty("Question").GetProperty("List").GetProperty("Options").EnumerateArray().Select(u => u.GetProperty(Campo).GetString()).ToList();
}
