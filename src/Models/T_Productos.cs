/*
 * Catalog product; Categoria_Id places it in its category's T_Productos list.
 */
namespace Facturas.Models;

public class T_Productos
{
    public int Id { get; set; }
    public int? Categoria_Id { get; set; }
    public string Nombre { get; set; }
    public string Descripcion { get; set; }
    public string Codigo { get; set; }
    public string Codigo_Sat { get; set; }
    public string Unidad_Sat { get; set; }
    public int? Unidad { get; set; }
    public decimal? Precio { get; set; }
    public decimal? Impuesto { get; set; }
    public decimal? Retenido { get; set; }
    public int? Estatus { get; set; }
    public DateTime? Registro { get; set; }
    public bool? HasVariacion { get; set; }
    public string RutaImagen { get; set; }
    public bool? UsarQR { get; set; }
    /// <summary>
    /// Eliminado is a non-nullable bool, so new rows start as false, unlike the nullable flags
    /// above.
    /// </summary>
    public bool Eliminado { get; set; }
}
