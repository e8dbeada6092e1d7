using Facturas.Models;
using SkiaSharp;

namespace Facturas;

public static partial class Functions
{
    /// <summary>
    /// Imagenes que se envian por el canal de mensajeria.
    /// </summary>
    public static class Impresion
    {
        /// <summary>
        /// Dibuja la cotizacion como PNG (numero, fecha, articulos y totales) y la regresa en base64.
        /// Se llama con la lista de articulos, con un articulo o con null (sin articulos).
        /// </summary>
        public static string ImpresionCotizacion(T_Cotizaciones Cotizacion, params IEnumerable<T_Cotizaciones_Articulos> Articulos)
        {
            var Lineas = new List<string> { $"Cotización #{Cotizacion.Id}", $"Fecha: {Cotizacion.FechaCotizacion:dd/MM/yyyy HH:mm}", "" };
            foreach (var Articulo in Articulos?.Where(u => u != null) ?? [])
                Lineas.Add($"{Articulo.Cantidad} x {Articulo.T_Productos?.Nombre ?? Articulo.Producto_Id.ToString()}  ${Articulo.Total:0.00}");
            Lineas.Add("");
            Lineas.Add($"Subtotal: ${Cotizacion.SubtotalAntesDescuento ?? 0:0.00}");
            Lineas.Add($"Impuestos: ${Cotizacion.Impuestos ?? 0:0.00}");
            Lineas.Add($"Total: ${Cotizacion.IvaTotal ?? 0:0.00}");

            using var Imagen = new SKBitmap(600, 40 + Lineas.Count * 30);
            using var Lienzo = new SKCanvas(Imagen);
            using var Fuente = new SKFont(SKTypeface.Default, 22);
            using var Pintura = new SKPaint { Color = SKColors.Black, IsAntialias = true };
            Lienzo.Clear(SKColors.White);
            for (int i = 0; i < Lineas.Count; i++)
                Lienzo.DrawText(Lineas[i], 20, 40 + i * 30, SKTextAlign.Left, Fuente, Pintura);

            using var Datos = Imagen.Encode(SKEncodedImageFormat.Png, 100);
            return Convert.ToBase64String(Datos.ToArray());
        }
    }
}
