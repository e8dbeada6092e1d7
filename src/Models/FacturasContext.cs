/*
 * Maps the tables for EF Core over Npgsql. Each context is created with new and reads the static
 * Conexion in OnConfiguring, so Program must set Conexion before any context opens.
 * OnModelCreating declares four navigation relations. The remaining sets rely on conventions, so
 * their Id property becomes the key.
 */
using Microsoft.EntityFrameworkCore;

namespace Facturas.Models;

/// <summary>
/// Contexto de la base de datos. Cada archivo lo abre con new FacturasContext(), por eso la cadena
/// de conexion se toma de la configuracion al arrancar (ConnectionStrings:Facturas).
/// </summary>
public class FacturasContext : DbContext
{
    /// <summary>
    /// OnConfiguring reads this when a context instance first needs its options, so a later change
    /// affects only contexts created after it.
    /// </summary>
    public static string Conexion { get; set; }

    // Npgsql acepta asi los DateTime.Now que escriben los controladores.
    static FacturasContext() => AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

    public DbSet<T_Variables> T_Variables { get; set; }
    public DbSet<T_Clientes> T_Clientes { get; set; }
    public DbSet<T_Clientes_Correos> T_Clientes_Correos { get; set; }
    public DbSet<T_Regimenes_Fiscales> T_Regimenes_Fiscales { get; set; }
    public DbSet<T_Cotizaciones> T_Cotizaciones { get; set; }
    public DbSet<T_Cotizaciones_Articulos> T_Cotizaciones_Articulos { get; set; }
    public DbSet<T_Productos> T_Productos { get; set; }
    public DbSet<T_Productos_Categorias> T_Productos_Categorias { get; set; }
    public DbSet<T_Productos_Atributos> T_Productos_Atributos { get; set; }
    public DbSet<T_Precios_Productos> T_Precios_Productos { get; set; }
    public DbSet<T_Parametros> T_Parametros { get; set; }
    public DbSet<T_Facturas> T_Facturas { get; set; }
    public DbSet<T_Facturas_Articulos> T_Facturas_Articulos { get; set; }
    public DbSet<T_Usos> T_Usos { get; set; }
    public DbSet<T_Tipos_Pago> T_Tipos_Pago { get; set; }
    public DbSet<T_Usuarios_Sesiones> T_Usuarios_Sesiones { get; set; }
    public DbSet<T_Usuarios> T_Usuarios { get; set; }
    public DbSet<T_Cajeros> T_Cajeros { get; set; }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseNpgsql(Conexion);

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Cliente_Id is nullable, so the relation is optional and a quote without a client loads
        // T_Clientes as null.
        modelBuilder.Entity<T_Cotizaciones>().HasOne(u => u.T_Clientes).WithMany().HasForeignKey(u => u.Cliente_Id);
        modelBuilder.Entity<T_Cotizaciones_Articulos>().HasOne(u => u.T_Productos).WithMany().HasForeignKey(u => u.Producto_Id);
        modelBuilder.Entity<T_Productos_Categorias>().HasMany(u => u.T_Productos).WithOne().HasForeignKey(u => u.Categoria_Id);
        // Invoice lines point to their invoice only through IdFactura, with no navigation back.
        // Facturas_Articulos fills only when the lines are included in the query or already
        // tracked.
        modelBuilder.Entity<T_Facturas>().HasMany(u => u.Facturas_Articulos).WithOne().HasForeignKey(u => u.IdFactura);
    }
}
