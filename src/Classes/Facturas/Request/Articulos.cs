namespace Facturas.Classes.Facturas.Request;

/// <summary>
/// Peticion de la lista de productos a la API de la empresa.
/// </summary>
public class Articulos
{
}
