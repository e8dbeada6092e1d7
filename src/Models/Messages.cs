namespace Facturas.Models;

/// <summary>
/// Mensajes de resultado que se regresan en las respuestas.
/// </summary>
public static class Messages
{
    public const string Successfull = "Operacion exitosa";
}
