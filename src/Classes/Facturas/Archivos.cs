/*
 * Holds one named file as raw bytes; both properties start null.
 */
using System.IO.Compression;

namespace Facturas.Classes.Facturas;
public class Archivos
{
    public string Nombre { get; set; }
    public byte[] Contenido { get; set; }

    public Archivos() { }
}
