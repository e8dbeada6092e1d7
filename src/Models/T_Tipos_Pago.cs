/*
 * Payment type catalog; Semilla seeds the names PUE and 99.
 */
namespace Facturas.Models;

public class T_Tipos_Pago
{
    public int Id { get; set; }
    public string Nombre { get; set; }
}
