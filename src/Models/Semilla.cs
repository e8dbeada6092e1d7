/*
 * Fills a newly created schema with the rows the flows look up. These are the Facturacion settings
 * row taken from configuration, the tax rate, fiscal regimes, usage codes, payment types, a
 * general product category and the T_Variables entries. The settings row is saved alone first, so
 * it gets a lower Id than every other parameter row. Factura is saved before Folio so that Folio
 * can store Factura's generated Id.
 */
namespace Facturas.Models;

/// <summary>
/// Datos iniciales que buscan los flujos: catalogos, parametros y conceptos.
/// Se cargan solo cuando se crea el esquema.
/// </summary>
public static class Semilla
{
    /// <summary>
    /// Program calls this only when EnsureCreated has just created the schema. Any second call
    /// would insert every row again.
    /// </summary>
    public static void Sembrar(FacturasContext db, IConfiguration Configuracion)
    {
        // El primer parametro es el que lee la factura.
        db.T_Parametros.Add(new T_Parametros
        {
            Nombre = "Facturacion",
            Token = Configuracion["Facturapi:Token"],
            Api = Configuracion["Facturapi:Url"],
            Correo = Configuracion["Correo:Cuenta"],
            ClaveCorreo = Configuracion["Correo:Clave"],
            Host = Configuracion["Correo:Host"],
            Puerto = Configuracion.GetValue<int>("Correo:Puerto"),
            SucursalConvenio = 1
        });
        db.SaveChanges();

        db.T_Parametros.AddRange(
            new T_Parametros { Nombre = "Iva", Numero = 16 },
            new T_Parametros { Variable = "FACTURAPI_KEY_SECRET", Valor = Configuracion["Facturapi:Token"] });

        db.T_Regimenes_Fiscales.AddRange(
            new T_Regimenes_Fiscales { Clave = "601", Regimen = "General de Ley Personas Morales" },
            new T_Regimenes_Fiscales { Clave = "605", Regimen = "Sueldos y Salarios e Ingresos Asimilados a Salarios" },
            new T_Regimenes_Fiscales { Clave = "612", Regimen = "Personas Fisicas con Actividades Empresariales y Profesionales" },
            new T_Regimenes_Fiscales { Clave = "626", Regimen = "Regimen Simplificado de Confianza" });

        db.T_Usos.AddRange(new T_Usos { Nombre = "G01" }, new T_Usos { Nombre = "G03" }, new T_Usos { Nombre = "S01" });
        db.T_Tipos_Pago.AddRange(new T_Tipos_Pago { Nombre = "PUE" }, new T_Tipos_Pago { Nombre = "99" });
        db.T_Productos_Categorias.Add(new T_Productos_Categorias { Nombre = "General", Clave = "01010101" });

        var Factura = new T_Variables { Descripcion = "Factura" };
        db.T_Variables.AddRange(
            new T_Variables { Descripcion = "Cliente" },
            Factura,
            new T_Variables { Descripcion = "Producto" },
            new T_Variables { Descripcion = "Uso" },
            new T_Variables { Descripcion = "Pago" },
            new T_Variables { Variable = "Clientes", Valor = "Clientes" },
            new T_Variables { Variable = "Cotización", Valor = "Cotización" },
            new T_Variables { Variable = "Producto", Valor = "Producto" });
        db.SaveChanges();

        // The SaveChanges just above has filled Factura.Id; before it, Id would still be 0 and
        // Entidad would point at no row. The counter starts at the text "1".
        db.T_Variables.Add(new T_Variables { Descripcion = "Folio", Entidad = Factura.Id, Valor = "1" });
        db.SaveChanges();
    }
}
