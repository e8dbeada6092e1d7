/*
 * Product price entry keyed by IdProducto and Codigo, with a tax percentage, tax flags and
 * quantity-range columns.
 */
namespace Facturas.Models;

public class T_Precios_Productos
{
    public int Id { get; set; }
    public int? IdProducto { get; set; }
    public string Codigo { get; set; }
    public decimal? Precio { get; set; }
    public decimal? PorcentajeImpuesto { get; set; }
    public bool? PrecioIva { get; set; }
    public bool? AplicaCalculoImpuestosSistema { get; set; }
    public bool? RangoInicialCantidades { get; set; }
    public int? RangoFinalCantidades { get; set; }
    public DateTime? FechaModificacion { get; set; }
}
