/*
 * Cashier row with an optional branch and two status columns.
 */
namespace Facturas.Models;

public class T_Cajeros
{
    public int Id { get; set; }
    public int? IdSucursal { get; set; }
    public int? EstatusValue { get; set; }
    public int? Estatus { get; set; }
}
