using Facturapi;

namespace Facturas.Classes.Facturas;

public static class Errores
{
    /// <summary>
    /// Respuesta de error cuando el servicio de facturacion rechaza la peticion.
    /// </summary>
    public static Models.Response ErroresFacturapi(FacturapiException Excepcion) => new()
    {
        Titulo = "Facturapi",
        Error = Excepcion.Message,
        State = 500
    };
}
