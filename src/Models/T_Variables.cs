/*
 * General-purpose row. Semilla fills Descripcion alone, a Variable and Valor pair, or Entidad with
 * Valor.
 */
namespace Facturas.Models;

public class T_Variables
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    public string Chat { get; set; }
    public string Flow { get; set; }
    public string User { get; set; }
    public string Texto { get; set; }
    public decimal? Numero { get; set; }
    public string Variable { get; set; }
    public string Valor { get; set; }
    public string Descripcion { get; set; }
    /// <summary>
    /// Entidad is a plain int; the seeded Folio row stores Factura's Id here.
    /// </summary>
    public int? Entidad { get; set; }
}
