/*
 * Quote line, tied to its quote by Cotizacion_Id and to T_Productos through Producto_Id.
 */
namespace Facturas.Models;

public class T_Cotizaciones_Articulos
{
    public int Id { get; set; }
    public int? Cotizacion_Id { get; set; }
    /// <summary>
    /// The quote image prints the product name when T_Productos is loaded and falls back to this id
    /// otherwise.
    /// </summary>
    public int? Producto_Id { get; set; }
    public T_Productos T_Productos { get; set; }
    public int? Cantidad { get; set; }
    public decimal? Precio { get; set; }
    public decimal? Subtotal { get; set; }
    /// <summary>
    /// Total is the amount printed for each line in the quote image.
    /// </summary>
    public decimal? Total { get; set; }
    public decimal? PrecioUnitario { get; set; }
    public bool? AplicaCalculoImpuestosSistema { get; set; }
    public bool? PrecioIvaCondicion { get; set; }
    public bool Eliminado { get; set; }
    public string PrcAplicado { get; set; }
    public DateTime? PrcFecha { get; set; }
    public decimal? PrcPrecio { get; set; }
    public decimal? PrcImpuesto { get; set; }
    public string PrcLista { get; set; }
    public string PrcOrigen { get; set; }
}
