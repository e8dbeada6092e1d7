/*
 * User row with an optional branch and status.
 */
namespace Facturas.Models;

public class T_Usuarios
{
    public int Id { get; set; }
    public int? IdSucursal { get; set; }
    public int? Estatus { get; set; }
}
