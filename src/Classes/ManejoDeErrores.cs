using Facturas.Models;
using Facturas.Models.Facturas.Exceptions;

namespace Facturas.Classes;

public static class ManejoDeErrores
{
    /// <summary>
    /// Convierte la excepcion en la respuesta de error; la de CrearFactura ya trae la respuesta para el chat.
    /// </summary>
    public static object Error(Exception Excepcion) => Excepcion is CrearFactura Factura
        ? Factura.Respuesta
        : new Response { Titulo = "Error", Error = Excepcion.Message, State = 500 };
}
