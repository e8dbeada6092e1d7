namespace Facturas.Classes.Booti;

/// <summary>
/// Cuerpo que envia la plataforma de chat a cada endpoint de un flujo.
/// </summary>
public class ChatBody
{
    public int Status { get; set; }
    public string Chatusername { get; set; }
    public string Username { get; set; }
    public string Value { get; set; }
    public string Encrypt { get; set; }
    public _Data Data { get; set; }
    public List<_Entry> entry { get; set; }

    public class _Data
    {
        public _Cliente Cliente { get; set; }
        public List<_Articulo> Articulos { get; set; }

        public class _Cliente
        {
            public string RFC { get; set; }
        }

        public class _Articulo
        {
            public string Nombre { get; set; }
            public double? Cantidad { get; set; }
            public string Sustituto { get; set; }
            public string Observaciones { get; set; }
        }
    }

    /// <summary>
    /// Mensaje recibido por el canal de mensajeria.
    /// </summary>
    public class _Entry
    {
        public string Message { get; set; }
        public string From { get; set; }
        public string MessageID { get; set; }
    }
}
