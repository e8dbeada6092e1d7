/*
 * Invoice header; its lines load into Facturas_Articulos, keyed by each line's IdFactura.
 */
namespace Facturas.Models;

public class T_Facturas
{
    public int Id { get; set; }
    public string Folio { get; set; }
    public int? IdCliente { get; set; }
    public int? IdCajero { get; set; }
    public int? IdUsuario { get; set; }
    public int? IdSucursal { get; set; }
    public int? IdSucursalConvenio { get; set; }
    public decimal? Subtotal { get; set; }
    public decimal? Total { get; set; }
    /// <summary>
    /// Pago, Forma_Pago and Uso are plain ints with no relation declared to T_Tipos_Pago or T_Usos.
    /// </summary>
    public int? Pago { get; set; }
    public int? Forma_Pago { get; set; }
    public int? Uso { get; set; }
    public int? CreatedUser { get; set; }
    public DateTime? FechaCreacion { get; set; }
    public List<T_Facturas_Articulos> Facturas_Articulos { get; set; }
}
