namespace Facturas.Models.Facturas;

/// <summary>
/// Concepto de la factura que se envia al servicio de facturacion.
/// </summary>
public class Item
{
    public string ProductKey { get; set; }
    public string Description { get; set; }
    public string UnitKey { get; set; }
    public decimal Price { get; set; }
    public decimal Quantity { get; set; }
    public List<Tax> Taxes { get; set; }
    public string Sku { get; set; }
}

/// <summary>
/// Impuesto de un concepto de la factura.
/// </summary>
public class Tax
{
    public decimal Rate { get; set; }
    public bool Inclusive { get; set; }
    public string Type { get; set; }
    public string Factor { get; set; }
}
