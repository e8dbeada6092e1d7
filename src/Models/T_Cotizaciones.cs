namespace Facturas.Models;

public class T_Cotizaciones
{
    public int Id { get; set; }
    public int? Cliente_Id { get; set; }
    public T_Clientes T_Clientes { get; set; }
    public DateTime? Registro { get; set; }
    public int? Estatus { get; set; }
    public decimal? Subtotal { get; set; }
    public decimal? Iva { get; set; }
    public decimal? Total { get; set; }
    public string Comentarios { get; set; }
    public string RemitenteChatbot { get; set; }
    public DateTime? FechaCotizacion { get; set; }
    public decimal? SubtotalAntesDescuento { get; set; }
    /// <summary>
    /// Impuestos is a double, unlike the other decimal amounts. The quote image prints it as 0.00
    /// when null.
    /// </summary>
    public double? Impuestos { get; set; }
    public decimal? IvaTotal { get; set; }
    public bool ConDescuento { get; set; }
}
