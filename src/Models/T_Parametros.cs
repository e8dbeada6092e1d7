/*
 * Settings row. Semilla fills each row's service and mail fields, a Numero, or a Variable and
 * Valor pair, leaving the other columns null.
 */
namespace Facturas.Models;

public class T_Parametros
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    public decimal? Numero { get; set; }
    public string Variable { get; set; }
    public string Valor { get; set; }
    public string Token { get; set; }
    public string Correo { get; set; }
    public string ClaveCorreo { get; set; }
    public string Host { get; set; }
    public int? Puerto { get; set; }
    public string Api { get; set; }
    public int? SucursalConvenio { get; set; }
}
