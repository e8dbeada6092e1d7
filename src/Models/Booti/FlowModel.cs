namespace Facturas.Models.Booti;

/// <summary>
/// Cuerpo que envia la plataforma de chat en los flujos de prueba: el paso y la respuesta del usuario.
/// </summary>
public class FlowModel
{
    public int Status { get; set; }
    public Classes.Booti.ChatBody Body { get; set; }
}
