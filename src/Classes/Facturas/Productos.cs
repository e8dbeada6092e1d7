/*
 * Describes a product line twice: nullable decimal quantity with product text, and an article with
 * double quantity.
 */
namespace Facturas.Classes.Facturas;


public class Productos
{
    public decimal? quantity { get; set; }

    public string product { get; set; }

    public Response.Articulos Producto { get; set; }
    public double Cantidad { get; set; }
    public string Sustituto { get; set; }
    public string Observaciones { get; set; }

    public Productos()
    {
    }

}
