using Facturas.Classes.Booti;

namespace Facturas.Models.Facturas.Exceptions;

/// <summary>
/// La factura no se pudo crear; lleva la respuesta para el chat con los conceptos faltantes.
/// </summary>
public class CrearFactura(ChatReturn Respuesta) : Exception(Respuesta.Answers[0].Text.Text)
{
    public ChatReturn Respuesta { get; } = Respuesta;
}
