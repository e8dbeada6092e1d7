namespace Facturas.Models;

/// <summary>
/// Respuesta de error de la API.
/// </summary>
public class Response
{
    public string Titulo { get; set; }
    public string Error { get; set; }
    public int State { get; set; }
}
