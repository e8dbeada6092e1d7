/*
 * Fiscal regime catalog with a text Clave and a description, seeded by Semilla.
 */
namespace Facturas.Models;

public class T_Regimenes_Fiscales
{
    public int Id { get; set; }
    public string Clave { get; set; }
    public string Regimen { get; set; }
}
