/*
 * Customer row holding tax identity, contact data and an address stored both whole and split.
 */
namespace Facturas.Models;

public class T_Clientes
{
    public int Id { get; set; }
    public string Nombre { get; set; }
    public string Rfc { get; set; }
    public string Telefono { get; set; }
    public string Codigo_Postal { get; set; }
    /// <summary>
    /// Domicilio keeps a one-field address beside the split columns Calle through Estado.
    /// </summary>
    public string Domicilio { get; set; }
    /// <summary>
    /// This is a nullable int, while T_Regimenes_Fiscales.Clave stores text such as 601.
    /// </summary>
    public int? RegimenFiscal { get; set; }
    public DateTime? Registro { get; set; }
    public bool Eliminado { get; set; }
    public string Ciudad { get; set; }
    public string RazonSocial { get; set; }
    public string NombreComercial { get; set; }
    public string Email { get; set; }
    public string UsoCfdi { get; set; }
    public string Calle { get; set; }
    public string NumeroExterior { get; set; }
    public string NumeroInterior { get; set; }
    public string Colonia { get; set; }
    public string Municipio { get; set; }
    public string Estado { get; set; }
}
