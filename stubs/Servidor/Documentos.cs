// Stand-in for the documents the outside services give: an invoice's PDF and CFDI-like XML (Facturapi)
// and the chat-bot's product images (a plain PNG square).
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

/// <summary>
/// Builds fixed-layout files from an invoice JSON that Program.cs has stored: a plain PDF table and
/// an XML shaped like a CFDI. Neither is signed or stamped, and the PNG ignores which product is
/// asked for.
/// </summary>
static class Documentos
{
	record Concepto(string Sku, string Descripcion, decimal Cantidad, decimal Precio)
	{
		public decimal Importe => Cantidad * Precio;
	}

	static List<Concepto> Conceptos(JsonObject f) =>
		f["items"]!.AsArray().Select(i => new Concepto(S(i?["sku"]), S(i?["description"]),
			(decimal?)i?["quantity"] ?? 0, (decimal?)i?["price"] ?? 0)).ToList();

	static string S(JsonNode n) => n?.ToString() ?? "";

	static string N(decimal d) => d.ToString("0.00", CultureInfo.InvariantCulture);

	public static byte[] Pdf(JsonObject f)
	{
		var cliente = f["customer"] as JsonObject;
		var conceptos = Conceptos(f);
		using var ms = new MemoryStream();
		var doc = new Document(PageSize.Letter);
		PdfWriter.GetInstance(doc, ms);
		doc.Open();
		doc.Add(new Paragraph($"Factura {f["series"]}{f["folio_number"]}", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 16)));
		doc.Add(new Paragraph($"UUID: {f["uuid"]}   Fecha: {f["date"]}"));
		doc.Add(new Paragraph($"Cliente: {cliente?["legal_name"]}   RFC: {cliente?["tax_id"]}\n\n"));
		var tabla = new PdfPTable([1, 4, 1, 1.5f, 1.5f]) { WidthPercentage = 100 };
		foreach (var t in new[] { "SKU", "Concepto", "Cantidad", "Precio", "Importe" }) tabla.AddCell(t);
		foreach (var c in conceptos)
			foreach (var t in new[] { c.Sku, c.Descripcion, c.Cantidad.ToString(CultureInfo.InvariantCulture), N(c.Precio), N(c.Importe) })
				tabla.AddCell(t);
		doc.Add(tabla);
		doc.Add(new Paragraph($"\nTotal: {N(conceptos.Sum(c => c.Importe))} MXN"));
		doc.Close();
		return ms.ToArray();
	}

	public static string Xml(JsonObject f)
	{
		XNamespace cfdi = "http://www.sat.gob.mx/cfd/4", tfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
		var cliente = f["customer"] as JsonObject;
		var conceptos = Conceptos(f);
		// There is no Version, SubTotal, Sello, NoCertificado or Certificado attribute, and the
		// TimbreFiscalDigital holds only UUID and FechaTimbrado, so this would not validate as a
		// stamped CFDI 4.0.
		var xml = new XDocument(new XDeclaration("1.0", "utf-8", null),
			new XElement(cfdi + "Comprobante",
				new XAttribute(XNamespace.Xmlns + "cfdi", cfdi), new XAttribute(XNamespace.Xmlns + "tfd", tfd),
				new XAttribute("Serie", S(f["series"])), new XAttribute("Folio", S(f["folio_number"])),
				new XAttribute("Fecha", S(f["date"])), new XAttribute("FormaPago", S(f["payment_form"])),
				new XAttribute("MetodoPago", S(f["payment_method"])), new XAttribute("Total", N(conceptos.Sum(c => c.Importe))),
				new XElement(cfdi + "Receptor", new XAttribute("Rfc", S(cliente?["tax_id"])),
					new XAttribute("Nombre", S(cliente?["legal_name"])), new XAttribute("UsoCFDI", S(f["us_cfdi_use"]))),
				new XElement(cfdi + "Conceptos", conceptos.Select(c => new XElement(cfdi + "Concepto",
					new XAttribute("NoIdentificacion", c.Sku), new XAttribute("Descripcion", c.Descripcion),
					new XAttribute("Cantidad", c.Cantidad), new XAttribute("ValorUnitario", N(c.Precio)), new XAttribute("Importe", N(c.Importe))))),
				new XElement(cfdi + "Complemento", new XElement(tfd + "TimbreFiscalDigital",
					new XAttribute("UUID", S(f["uuid"])), new XAttribute("FechaTimbrado", S(f["stamp"]?["date"]))))));
		return xml.Declaration + "\n" + xml;
	}

	/// <summary>A size×size PNG of one colour: signature, IHDR, zlib IDAT, IEND.</summary>
	public static byte[] Png(int size, byte r, byte g, byte b)
	{
		var filas = new byte[size * (1 + 3 * size)];
		for (int i = 0; i < filas.Length; i += 1 + 3 * size)
			for (int x = 0; x < size; x++) (filas[i + 1 + 3 * x], filas[i + 2 + 3 * x], filas[i + 3 + 3 * x]) = (r, g, b);
		var z = new MemoryStream();
		using (var zs = new ZLibStream(z, CompressionLevel.Optimal)) zs.Write(filas);
		var ihdr = new byte[13];
		BinaryPrimitives.WriteInt32BigEndian(ihdr, size);
		BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), size);
		ihdr[8] = 8; ihdr[9] = 2; // 8 bits, RGB
		var png = new MemoryStream();
		png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
		Bloque(png, "IHDR", ihdr);
		Bloque(png, "IDAT", z.ToArray());
		Bloque(png, "IEND", []);
		return png.ToArray();
	}

	static void Bloque(Stream png, string tipo, byte[] datos)
	{
		var b = new byte[datos.Length + 12];
		BinaryPrimitives.WriteInt32BigEndian(b, datos.Length);
		Encoding.ASCII.GetBytes(tipo).CopyTo(b, 4);
		datos.CopyTo(b, 8);
		uint crc = 0xFFFFFFFF; // CRC-32 over type and data
		for (int i = 4; i < b.Length - 4; i++)
		{
			crc ^= b[i];
			for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
		}
		BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(b.Length - 4), ~crc);
		png.Write(b);
	}
}
