/*
 * Invoice line, tied to its invoice by IdFactura as declared in OnModelCreating.
 */
namespace Facturas.Models;

public class T_Facturas_Articulos
{
    public int Id { get; set; }
    public int? IdFactura { get; set; }
    /// <summary>
    /// IdProducto and IdArchivo are plain ids with no declared navigation.
    /// </summary>
    public int? IdProducto { get; set; }
    public int? IdArchivo { get; set; }
    public decimal? Cantidad { get; set; }
    public decimal? Precio { get; set; }
    public decimal? Subtotal { get; set; }
    public decimal? Total { get; set; }
    public string Observaciones { get; set; }
    public int? CreatedUser { get; set; }
    public DateTime? FechaCreacion { get; set; }
}
