/*
 * Product category; T_Productos lists the products whose Categoria_Id matches its Id.
 */
namespace Facturas.Models;

public class T_Productos_Categorias
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    public string Clave { get; set; }
    public bool Eliminado { get; set; }
    public List<T_Productos> T_Productos { get; set; }
}
