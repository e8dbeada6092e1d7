namespace Facturas.Classes.Facturas.Response;

/// <summary>
/// Producto del catalogo de la API de la empresa.
/// </summary>
public class Articulos
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    public decimal? Precio { get; set; }
    public decimal? Impuesto { get; set; }
    public decimal? PrecioCosto { get; set; }
    public _Unidad Unidad { get; set; }

    public class _Unidad
    {
        public string Nombre { get; set; }
    }
}
