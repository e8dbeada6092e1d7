/*
 * Text attribute of a product, linked by IdProducto without navigation.
 */
namespace Facturas.Models;

public class T_Productos_Atributos
{
    public int Id { get; set; }
    public int? IdProducto { get; set; }
    public string Atributo { get; set; }
}
