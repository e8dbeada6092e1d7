namespace Facturas.Classes;

/// <summary>
/// Direcciones de las APIs externas, tomadas de la configuracion (seccion Api) al arrancar.
/// </summary>
public static class Api
{
    /// <summary>API de la empresa (productos, facturas).</summary>
    public static string Link { get; set; }

    /// <summary>API de archivos donde se suben el PDF y el XML de la factura.</summary>
    public static string Archivos { get; set; }
}
