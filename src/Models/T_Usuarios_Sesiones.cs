/*
 * Session row pairing a text IdSesion with a required IdUsuario.
 */
namespace Facturas.Models;

public class T_Usuarios_Sesiones
{
    public int Id { get; set; }
    public string IdSesion { get; set; }
    public int IdUsuario { get; set; }
    public int? Estatus { get; set; }
}
