using System.Security.Cryptography;
using System.Text;

namespace Facturas.Security;

/// <summary>
/// Descifrado de los datos de la sesion que envia el chat (AES-256-CBC, PKCS7, en base64).
/// La clave y el vector se toman de la configuracion (seccion Seguridad) al arrancar.
/// </summary>
public static class Encrypt
{
    public static string Clave { get; set; }
    public static string Vector { get; set; }

    public static string Decryption(string Texto)
    {
        using var aes = Aes.Create();
        aes.Key = Encoding.UTF8.GetBytes(Clave);
        aes.IV = Encoding.UTF8.GetBytes(Vector);
        var bytes = aes.DecryptCbc(Convert.FromBase64String(Texto), aes.IV);
        return Encoding.UTF8.GetString(bytes);
    }
}
