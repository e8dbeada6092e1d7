/*
 * Shapes the reply that a flow step returns to the chat platform. Answers holds the messages to
 * show, and Question holds the next input offered to the user: free text, a text area or an option
 * list. Parameters carries a Status, and Hint and Helper carry an extra tip and tools. GetSync
 * builds the common case, putting the header and the option contents into one message and sending
 * the same options back as the list question. For example, header "Productos", options "A" and
 * "B", and question "?" give "Productos: A, B?"; the question is appended with no separator.
 */
namespace Facturas.Classes.Booti;

/// <summary>
/// Respuesta de un paso del flujo: los mensajes, la siguiente pregunta y el siguiente Status.
/// </summary>
public class ChatReturn
{
    public List<Message> Answers { get; set; }
    public Entry Question { get; set; }
    public Options Parameters { get; set; }
    public Tooltip Hint { get; set; }
    public Tools Helper { get; set; }

    /// <summary>
    /// Arma la respuesta con un encabezado, la lista de opciones y la pregunta final.
    /// </summary>
    public static ChatReturn GetSync(Entry._List._Options Encabezado, List<Entry._List._Options> Opciones, string Pregunta) => new()
    {
        Answers = [new Message { Text = new Message._Text { Text = $"{Encabezado.Content}: {string.Join(", ", Opciones.Select(u => u.Content))}{Pregunta}" } }],
        Question = new Entry { List = new Entry._List { Options = Opciones } }
    };

    public class Message
    {
        public _Text Text { get; set; }
        public _Pdf Pdf { get; set; }

        public class _Text
        {
            public string Text { get; set; }
        }

        public class _Pdf
        {
            /// <summary>
            /// As a byte array, System.Text.Json writes the PDF content as a base64 string.
            /// </summary>
            public byte[] Content { get; set; }
            public string FileName { get; set; }
        }
    }

    public class Entry
    {
        public _Input Input { get; set; }
        public _Area Area { get; set; }
        public _List List { get; set; }

        public class _Input
        {
            public _Text Text { get; set; }

            public class _Text
            {
                public string Placeholder { get; set; }
            }
        }

        public class _Area
        {
            public string Placeholder { get; set; }
        }

        public class _List
        {
            public List<_Options> Options { get; set; }

            public class _Options
            {
                public string Value { get; set; }
                public string Text { get; set; }
                /// <summary>
                /// The lower-case title, subTitle and payload sit beside Title, Description and
                /// Payload. Program turns off the naming policy and case-insensitive matching, so
                /// each spelling is its own JSON key and both can be sent.
                /// </summary>
                public string title { get; set; }
                public string subTitle { get; set; }
                public string payload { get; set; }
                public string Title { get; set; }
                public string Description { get; set; }
                public string Payload { get; set; }
                public string Content { get; set; }
            }
        }
    }

    public class Options
    {
        public int Status { get; set; }
    }

    public class Tooltip
    {
        public _Text Text { get; set; }

        public class _Text
        {
            public string Text { get; set; }
        }
    }

    public class Tools
    {
        public List<Toolkit> Toolkits { get; set; }
        public bool Remove { get; set; }

        public class Toolkit
        {
            public _Text Text { get; set; }
            public string name { get; set; }
            public string description { get; set; }
            public string[] extras { get; set; }
            public bool requireConfirmation { get; set; }
            public string[] required { get; set; }
            public string Tool { get; set; }
            /// <summary>
            /// Each value is written by System.Text.Json according to its runtime type.
            /// </summary>
            public Dictionary<string, object> Keys { get; set; }

            public class _Text
            {
                public string Text { get; set; }
            }
        }
    }
}
