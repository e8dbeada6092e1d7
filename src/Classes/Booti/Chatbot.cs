/*
 * Posts one JSON message per call to the messaging API at Url and returns the HTTP status code.
 * Each payload is tagged with a Tipo of lista, imagen, botones or herramientas. An error status is
 * returned as a number rather than thrown. Url must be set before the first call; Program sets it
 * at startup.
 */
using System.Net.Http.Json;

namespace Facturas.Classes.Booti;

/// <summary>
/// Envia los mensajes del canal de mensajeria: cada metodo publica un mensaje en la API de mensajeria
/// (Chatbot:Url en la configuracion) y regresa el codigo HTTP de su respuesta.
/// </summary>
public static class Chatbot
{
    public static string Url { get; set; }

    public static Task<int> Send5Lists(string Destinatario, string Contexto, string Titulo, string Texto, string Pie, string Boton, List<ChatReturn.Entry._List._Options> Opciones) =>
        Enviar(new { Tipo = "lista", Destinatario, Contexto, Titulo, Texto, Pie, Boton, Opciones });

    public static Task<int> SendImg(string Destinatario, string Texto, string TipoImagen, string Imagen) =>
        Enviar(new { Tipo = "imagen", Destinatario, Texto, TipoImagen, Imagen });

    public static Task<int> Send3Buttons(string Destinatario, string Contexto, string Titulo, string Subtitulo, string Texto, params string[] Botones) =>
        Enviar(new { Tipo = "botones", Destinatario, Contexto, Titulo, Subtitulo, Texto, Botones });

    /// <summary>
    /// Sends the same botones payload as Send3Buttons; the button count depends only on how many
    /// buttons are passed.
    /// </summary>
    public static Task<int> Send4Buttons(string Destinatario, string Contexto, string Titulo, string Subtitulo, string Texto, params string[] Botones) =>
        Send3Buttons(Destinatario, Contexto, Titulo, Subtitulo, Texto, Botones);

    public static Task<int> SendCtaTools(string Destinatario, string Contexto, string Titulo, string Texto, string Pie, string TipoBoton, string Boton, List<ChatReturn.Tools.Toolkit> Herramientas) =>
        Enviar(new { Tipo = "herramientas", Destinatario, Contexto, Titulo, Texto, Pie, TipoBoton, Boton, Herramientas });

    private static async Task<int> Enviar(object Mensaje)
    {
        using var Cliente = new HttpClient();
        // JsonSerializerOptions.Default keeps member names as written, such as Destinatario.
        // Without options, PostAsJsonAsync would use the web defaults and send camelCase names.
        var Respuesta = await Cliente.PostAsJsonAsync(Url, Mensaje, System.Text.Json.JsonSerializerOptions.Default);
        return (int)Respuesta.StatusCode;
    }
}
