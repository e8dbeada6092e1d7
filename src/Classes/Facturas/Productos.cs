namespace Facturas.Classes.Facturas;


public class Productos
{
    /// <summary>
    /// Nullable, so an invoice line may omit the quantity.
    /// </summary>
    public decimal? quantity { get; set; }

    public string product { get; set; }

    public Productos()
    {
    }

}
