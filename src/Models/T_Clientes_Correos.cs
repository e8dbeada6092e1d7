/*
 * Extra email of a customer, linked by Cliente_Id without navigation.
 */
namespace Facturas.Models;

public class T_Clientes_Correos
{
    public int Id { get; set; }
    public int? Cliente_Id { get; set; }
    public string Correo { get; set; }
    public DateTime? Fecha_Registro { get; set; }
}
