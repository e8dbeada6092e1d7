/*
 * Usage catalog; Semilla seeds the names G01, G03 and S01.
 */
namespace Facturas.Models;

public class T_Usos
{
    public int Id { get; set; }
    public string Nombre { get; set; }
}
