using Facturas.Models;
using Microsoft.EntityFrameworkCore;
using QRCoder;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace Facturas;

/// <summary>
/// Funciones comunes de los controladores.
/// </summary>
public static partial class Functions
{
    /// <summary>
    /// Elimina las cotizaciones de mas de 30 minutos junto con sus articulos.
    /// </summary>
    public static async Task EliminarCotizacion(FacturasContext db)
    {
        var Limite = DateTime.Now.AddMinutes(-30);
        var Vencidas = db.T_Cotizaciones.Where(u => u.FechaCotizacion <= Limite);
        await db.T_Cotizaciones_Articulos.Where(u => Vencidas.Any(c => c.Id == u.Cotizacion_Id)).ExecuteDeleteAsync();
        await Vencidas.ExecuteDeleteAsync();
    }

    /// <summary>
    /// Genera el codigo QR del texto como PNG en un archivo temporal y regresa su ruta.
    /// </summary>
    public static string GenerarQR(string Texto)
    {
        using var Generador = new QRCodeGenerator();
        var Png = new PngByteQRCode(Generador.CreateQrCode(Texto, QRCodeGenerator.ECCLevel.Q)).GetGraphic(10);
        var Ruta = Path.Combine(Path.GetTempPath(), $"qr_{Guid.NewGuid():N}.png");
        File.WriteAllBytes(Ruta, Png);
        return Ruta;
    }

    /// <summary>
    /// Peticiones a la API de la empresa con el token de la sesion.
    /// </summary>
    public static class ApiExterna
    {
        public static async Task<TResult> Post<TBody, TResult>(string Url, TBody Body, string Token)
        {
            var Respuesta = await Enviar(Url, Body, Token);
            return await Respuesta.Content.ReadFromJsonAsync<TResult>();
        }

        public static async Task Post(object Body, string Url, string Token) => await Enviar(Url, Body, Token);

        private static async Task<HttpResponseMessage> Enviar<TBody>(string Url, TBody Body, string Token)
        {
            using var Cliente = new HttpClient();
            if (!string.IsNullOrEmpty(Token))
                Cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            var Respuesta = await Cliente.PostAsJsonAsync(Url, Body);
            return Respuesta.EnsureSuccessStatusCode();
        }
    }
}
