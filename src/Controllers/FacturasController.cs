/*
 * Creates an invoice from a chat request whose session data arrives encrypted in the body. Crear
 * decrypts the session, looks up the customer and each requested article, and throws a
 * CrearFactura exception listing every customer or product it could not match. Otherwise it saves
 * a T_Facturas row with its lines, creates the customer and invoice in Facturapi, calls an
 * external token endpoint, emails the customer, uploads the PDF and XML, and answers with amounts
 * in cents. One FacturasContext serves every step, and factura.Id is only read after
 * SaveChangesAsync.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Facturas.Models;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Facturapi;
using Newtonsoft.Json;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Web;

namespace Facturas.Controllers
{
	[Route("api/[controller]")]
	[ApiController]
	public partial class FacturasController : ControllerBase
	{
		/// <summary>
		/// Crear factura
		/// </summary>
		/// <param name="Body"></param>
		/// <returns></returns>
		[HttpPost("[action]")]
		public async Task<IActionResult> Crear([FromBody] Classes.Booti.ChatBody Body)
		{
			// FacturapiException is caught before the general Exception so Facturapi errors get
			// their own mapping; every other failure, the CrearFactura exception included, goes to
			// ManejoDeErrores.Error.
			try
			{
				#region Datos de la sesión
				// DeserializeAnonymousType takes names and types from the template. A field
				// missing from the JSON keeps its default, which is why zero ids are treated below
				// as not supplied.
				var datosSesion = Security.Encrypt.Decryption(Body.Encrypt);
				var sesion = JsonConvert.DeserializeAnonymousType(datosSesion, new
				{
					IdSesion = "",
					TeamId = 0,
					IdSucursal = 0,
					IdCajero = 0,
					IdCliente = 0,
					TeamTipo = 0,
					TeamNombre = "",
					TeamLogo = "",
					TeamTelefono = "",
					JsonApi = "",
					Master = false,
					TipoSesion = 0,
					NumeroAleatorio = 0,
					IdUsuario = 0,
					TipoTrabajo = 0
				});

				string? clave = sesion?.IdSesion;
				#endregion

				#region Buscador de los productos
				// Sends an empty request to load the whole product catalog. Requested articles are
				// matched against this list by exact name.
				var catalogo = await Functions.ApiExterna.Post<Classes.Facturas.Request.Articulos, List<Classes.Facturas.Response.Articulos>>($"{Classes.Api.Link}/Producto/Lista", new Classes.Facturas.Request.Articulos(), clave);

				foreach (var producto in catalogo)
				{
					// Only PrecioCosto is divided, case-insensitively for COSTAL, e.g. 500 becomes
					// 10; the invoice lines use Precio, which is left as it is.
					if (producto.Unidad.Nombre?.ToUpper() == "COSTAL")
						producto.PrecioCosto = producto.PrecioCosto / 50;
				}
				#endregion

				#region Contextos de la base de datos
				using FacturasContext _context = new();
				#endregion

				#region Lista de conceptos que no se encuentran en la base de datos
				List<Classes.Booti.ChatReturn.Entry._List._Options> Options = [];
				#endregion

				#region Datos del cliente y su direccion
				// Substring match of the RFC value against four columns. A null RFC becomes "",
				// which every non-null column contains, so the match is then very broad.
				var clientes = await _context.T_Clientes.Where(u =>
				(u.RazonSocial.Contains(Body.Data.Cliente.RFC ?? ""))
				||
				(u.NombreComercial.Contains(Body.Data.Cliente.RFC ?? ""))
				||
				(u.Rfc.Contains(Body.Data.Cliente.RFC ?? ""))
				||
				(u.Email.Contains(Body.Data.Cliente.RFC ?? ""))
				).ToListAsync();

				var VariableCliente = await _context.T_Variables.FirstOrDefaultAsync(u => u.Descripcion == "Cliente") ?? throw new Exception("No existe el concepto: Cliente");

				// With zero or one match that result is used. With several, an exact match on any
				// of the four fields is required, e.g. RFC "ABC" matching "ABC" and "ABCD" picks
				// "ABC"; with no exact match the customer is null.
				var Cliente = clientes.Count <= 1
					? clientes.FirstOrDefault()
					: clientes.FirstOrDefault(u => u.RazonSocial == Body.Data.Cliente.RFC
					|| u.NombreComercial == Body.Data.Cliente.RFC
					|| u.Rfc == Body.Data.Cliente.RFC
					|| u.Email == Body.Data.Cliente.RFC);

				if (Cliente == null)
				{
					Options.Add(new Classes.Booti.ChatReturn.Entry._List._Options()
					{
						Content = $"No se encontró el cliente: {Body.Data.Cliente.RFC}",
						Title = VariableCliente.Descripcion,
						Description = "Crear el cliente",
						Payload = VariableCliente.Descripcion
					});
				}

				// Loads the customer's latest invoice with its lines, newest first. With no
				// customer it filters on IdCliente 0 and throws when nothing is found, so the
				// exception handler answers before the collected options are returned.
				var Consulta = await _context.T_Facturas.Where(u => u.IdCliente == (Cliente == null ? 0 : Cliente.Id)).Select(u => new Models.T_Facturas()
				{
					Id = u.Id,
					Folio = u.Folio,
					Facturas_Articulos = u.Facturas_Articulos.OrderByDescending(u => u.Id).Select(u => new T_Facturas_Articulos
					{
						Id = u.Id,
						Cantidad = u.Cantidad,
						Precio = u.Precio,
						Subtotal = u.Subtotal,
						Total = u.Total,
						Observaciones = u.Observaciones,
						IdProducto = u.IdProducto,
						IdFactura = u.IdFactura,
						IdArchivo = u.IdArchivo
					}).ToList()
				}).OrderByDescending(u => u.Id).FirstOrDefaultAsync() ?? (Cliente != null ? default(Models.T_Facturas) : throw new Exception($"No se encontró el cliente: {Body.Data.Cliente.RFC}"));
				#endregion

				#region Correos del cliente
				// Cliente is dereferenced here, so every later step relies on a customer having
				// been found. These addresses feed both the Facturapi customer and the mail
				// recipients.
				var correos = await _context.T_Clientes_Correos.Where(u => u.Cliente_Id == Cliente.Id).ToListAsync() ?? throw new Exception("Correos no encontrados");
				#endregion

				#region Facturas dependiendo si sea de productos o artículos

				#region Concepto de factura
				var VariableFactura = await _context.T_Variables.FirstOrDefaultAsync(u => u.Descripcion == "Factura") ?? throw new Exception("No existe el concepto: Factura");
				#endregion

				#region Lista de los productos
				var productos = new List<Classes.Facturas.Productos>();
				#endregion

				#region Motor de busqueda de productos
				// Each article is matched by exact name; a missing one adds an option, and a null
				// quantity becomes 0.
				foreach (var item in Body.Data.Articulos)
				{
					var Producto = catalogo.FirstOrDefault(u => u.Nombre == item.Nombre);
					if (Producto == null)
					{
						// Looked up inside the loop, so it is only queried when an article is
						// missing, once for each missing article.
						var VariableProducto = await _context.T_Variables.FirstOrDefaultAsync(u => u.Descripcion == "Producto") ?? throw new Exception("No existe el concepto: Producto");
						Options.Add(new Classes.Booti.ChatReturn.Entry._List._Options()
						{
							Content = $"No se encontró el producto: {item.Nombre}",
							Title = VariableProducto.Descripcion,
							Description = "Generar el producto",
							Payload = VariableProducto.Descripcion
						});
					}
					else productos.Add(new Classes.Facturas.Productos
					{
						Producto = Producto,
						Cantidad = item.Cantidad ?? 0,
						Sustituto = item.Sustituto ?? "",
						Observaciones = item.Observaciones ?? ""
					});
				}
				#endregion

				#region Concepto de uso
				var VariableUso = await _context.T_Variables.FirstOrDefaultAsync(u => u.Descripcion == "Uso") ?? throw new Exception("No existe el concepto: Uso");
				#endregion

				#region Concepto de método de pago
				var VariableTipo = await _context.T_Variables.FirstOrDefaultAsync(u => u.Descripcion == "Pago") ?? throw new Exception("No existe el concepto: Método de pago");
				#endregion

				#region Folio de la factura
				// The folio variable must belong to the Factura variable through Entidad. Its
				// Valor becomes the invoice ExternalId and the Folio key of the response.
				var VariableFolio = await _context.T_Variables.FirstOrDefaultAsync(u => u.Descripcion == "Folio" && u.Entidad == VariableFactura.Id) ?? throw new Exception("No existe el concepto: Folio de la factura");
				#endregion

				#region Administración
				// Loaded whole so that names and ids can be resolved in memory when the invoice is
				// built and when the response is assembled.
				var usos = await _context.T_Usos.ToListAsync() ?? throw new Exception("Usos de CFDI no encontrados");
				var tipos = await _context.T_Tipos_Pago.ToListAsync() ?? throw new Exception("Tipos de pago no encontrados");
				var categorias = await _context.T_Productos_Categorias.ToListAsync() ?? throw new Exception("Categorias de producto no encontradas");
				#endregion

				#region Datos que se despliegan en la caja
				// These totals use the database price from T_Productos, not the catalog price.
				// They are stored on the invoice row and reported in the toolkit.
				double Subtotal = 0;
				double Total = 0;

				foreach (var item in productos)
				{
					// A product missing from the database is skipped here without error.
					var producto = await _context.T_Productos.FindAsync(item.Producto.Id);

					if (producto != null)
					{
						Subtotal += item.Cantidad * (double)producto.Precio;
						Total += item.Cantidad * (double)producto.Precio * (double)(1 + (producto.Impuesto ?? 0) / 100);
					}
				}
				#endregion

				// The first parameter row supplies the Facturapi token, the SMTP settings, the
				// convenio branch and the API base address.
				var parametro = await _context.T_Parametros.FirstOrDefaultAsync() ?? throw new Exception("No existen parametros en la base de datos");

				// Checked only after every lookup, so a single reply lists all missing concepts at
				// once.
				if (Options != null && Options.Count > 0)
					throw new Models.Facturas.Exceptions.CrearFactura(Classes.Booti.ChatReturn.GetSync(
						new() { Content = $"Espera, estoy teniendo un problema al buscar los siguientes conceptos" },
						Options,
						".\nDime, podrías ayudarme con ello"));

				Models.T_Facturas factura;

				// Without a session the cashier, user, branch and creator come from fixed ids.
				if (clave == null)
				{
					factura = new Models.T_Facturas()
					{
						IdCliente = Cliente.Id,
						IdCajero = 2,
						IdUsuario = 1012,
						IdSucursal = 91,
						Subtotal = (decimal)Subtotal,
						Total = (decimal)Total,
						Pago = tipos.FirstOrDefault(u => u.Nombre == "PUE").Id,
						Forma_Pago = tipos.FirstOrDefault(u => u.Nombre == "99").Id,
						Uso = usos.FirstOrDefault(u => u.Nombre == Cliente.UsoCfdi).Id,
						IdSucursalConvenio = parametro.SucursalConvenio,
						CreatedUser = 1012,
						FechaCreacion = DateTime.Now,
						Facturas_Articulos = productos.Select(u => new T_Facturas_Articulos
						{
							Cantidad = (decimal)u.Cantidad,
							Precio = u.Producto.Precio,
							Subtotal = u.Producto.Precio * (decimal)u.Cantidad,
							Total = u.Producto.Precio * (decimal)u.Cantidad * (1 + (u.Producto.Impuesto ?? 0) / 100),
							Observaciones = u.Observaciones,
							IdProducto = u.Producto.Id,
							CreatedUser = 1012,
							FechaCreacion = DateTime.Now
						}).ToList()
					};

					_context.T_Facturas.Add(factura);
					// After the save, factura.Id is used for the toolkit, the token endpoint and
					// the file records.
					await _context.SaveChangesAsync();
				}
				else
				{
					// A zero IdUsuario falls back to a fixed id. Otherwise the user comes from the
					// session's row whose Estatus is not 99, not from IdUsuario itself.
					// SingleOrDefault returns 0 when there is no row and throws when there is more
					// than one.
					var Usuario = sesion.IdUsuario == 0 ? 1012 : await _context.T_Usuarios_Sesiones.Where(u =>
					u.IdSesion == sesion.IdSesion
					&&
					u.Estatus != 99
					).Select(u => u.IdUsuario).SingleOrDefaultAsync();
					// The user's branch, then the first active cashier of that branch. Non-zero
					// session values for IdCajero and IdSucursal take precedence over both.
					var Sucursal = await _context.T_Usuarios.Where(u =>
					u.Id == Usuario
					&&
					u.Estatus != 99
					).Select(u => u.IdSucursal).SingleOrDefaultAsync();
					var Cajero = await _context.T_Cajeros.Where(u =>
					u.IdSucursal == Sucursal
					&&
					u.EstatusValue == 1
					&&
					u.Estatus != 99
					).Select(u => u.Id).FirstOrDefaultAsync();
					factura = new Models.T_Facturas()
					{
						IdCliente = Cliente.Id,
						IdCajero = sesion.IdCajero == 0 ? Cajero : sesion.IdCajero,
						IdUsuario = Usuario,
						IdSucursal = sesion.IdSucursal == 0 ? Sucursal : sesion.IdSucursal,
						Subtotal = (decimal)Subtotal,
						Total = (decimal)Total,
						Pago = tipos.FirstOrDefault(u => u.Nombre == "PUE").Id,
						Forma_Pago = tipos.FirstOrDefault(u => u.Nombre == "99").Id,
						Uso = usos.FirstOrDefault(u => u.Nombre == Cliente.UsoCfdi).Id,
						IdSucursalConvenio = parametro.SucursalConvenio,
						CreatedUser = sesion.IdUsuario == 0 ? 1012 : sesion.IdUsuario,
						FechaCreacion = DateTime.Now,
						Facturas_Articulos = productos.Select(u => new T_Facturas_Articulos
						{
							Cantidad = (decimal)u.Cantidad,
							Precio = u.Producto.Precio,
							Subtotal = (decimal)(u.Producto.Precio * (decimal)u.Cantidad),
							Total = (decimal)(u.Producto.Precio * (decimal)u.Cantidad * (1 + (u.Producto.Impuesto ?? 0) / 100)),
							Observaciones = u.Observaciones,
							IdProducto = u.Producto.Id,
							CreatedUser = sesion.IdUsuario == 0 ? 1012 : sesion.IdUsuario,
							FechaCreacion = DateTime.Now
						}).ToList()
					};

					_context.T_Facturas.Add(factura);
					await _context.SaveChangesAsync();
				}

				#region Crear factura

				// Every Facturapi call below, and the PDF and XML downloads, go through this
				// client built from the stored token.
				FacturapiClient FacturapiClient = new(parametro.Token);

				List<Models.Facturas.Item> Datos = [];

				Facturapi.Address Direccion = new()
				{
					Street = Cliente.Calle,
					ExteriorNumber = Cliente.NumeroExterior,
					InteriorNumber = Cliente.NumeroInterior,
					Neighborhood = Cliente.Colonia,
					City = Cliente.Municipio,
					Municipality = Cliente.Municipio,
					State = Cliente.Estado,
					Country = "Mexico",
					ZipCode = Cliente.Codigo_Postal
				};

				Facturapi.Customer Receptor = new()
				{
					Address = Direccion,
					Email = correos.Select(u => u.Correo).ToArray(),
					LegalName = Cliente.RazonSocial,
					Phone = Cliente.Telefono,
					TaxId = Cliente.Rfc,
					TaxSystem = Cliente.RegimenFiscal,
					Type = "I"
				};

				Receptor = await FacturapiClient.CreateCustomerAsync(Receptor);

				decimal subtotal = 0, total = 0;

				// A second pass over the same articles; here a product missing from the database
				// throws instead of being skipped.
				foreach (var item in productos)
				{
					var producto = await _context.T_Productos.FindAsync(item.Producto.Id) ?? throw new Exception($"No se encontró el producto con el id: {item.Producto.Id}");

					string unidadProducto = producto.Unidad == null ? "H87" : producto.Unidad == 0 ? "H87" : "E48";

					Models.Facturas.Item productoSat = new()
					{
						Sku = producto.Id.ToString(),
						ProductKey = categorias.FirstOrDefault(u => u.Id == producto.Categoria_Id).Clave,
						Description = producto.Nombre.Trim(),
						UnitKey = unidadProducto,
						Price = (decimal)item.Producto.Precio,
						Quantity = (decimal)item.Cantidad
					};

					// Every item gets a 16% IVA marked inclusive, so the price already contains
					// the tax; a product whose Impuesto is 10 also gets an IEPS tax by quota.
					if (producto.Impuesto == 10)
						productoSat.Taxes = [new Models.Facturas.Tax() { Rate = 0.16m, Inclusive = true, Type = "IVA", Factor = "Tasa" }, new Models.Facturas.Tax() { Factor = "Cuota", Rate = 8, Type = "IEPS" }];
					else
						productoSat.Taxes = [new Models.Facturas.Tax() { Rate = 0.16m, Inclusive = true, Type = "IVA", Factor = "Tasa" }];

					Datos.Add(productoSat);

					decimal isr = 0;

					// For regimes outside this list, 1.25% ISR is withheld on the amount before
					// IVA. E.g. price 116, quantity 1: 116 / 1.16 * 0.0125 = 1.25.
					if (Cliente.RegimenFiscal != 1 && Cliente.RegimenFiscal != 3 && Cliente.RegimenFiscal != 4 && Cliente.RegimenFiscal != 5 && Cliente.RegimenFiscal != 6 && Cliente.RegimenFiscal != 7 && Cliente.RegimenFiscal != 9 && Cliente.RegimenFiscal != 10 && Cliente.RegimenFiscal != 11 && Cliente.RegimenFiscal != 13 && Cliente.RegimenFiscal != 22 && Cliente.RegimenFiscal != 26 && Cliente.RegimenFiscal != 30)
						isr = (decimal)((double)productoSat.Price * (double)productoSat.Quantity / 1.16 * 0.0125);

					// Continuing that example: subtotal (116 - 1.25) / 1.16 ≈ 98.92 and total
					// 114.75. These figures go into the response, while the toolkit keeps the
					// stored double-based values.
					subtotal += ((productoSat.Price * productoSat.Quantity) - isr) / 1.16m;
					total += (productoSat.Price * productoSat.Quantity) - isr;
				}

				List<Classes.Booti.ChatReturn.Tools.Toolkit> Toolkits =
				[
					new()
					{
						Tool = "Factura",
						Keys = new()
						{
							{ "Id", factura.Id },
							{ "Folio", VariableFolio.Valor },
							{ "SubtotaPesos", factura.Subtotal ?? 0 },
							{ "Total", factura.Total ?? 0 },
							{ "Metodo de pago", tipos.FirstOrDefault(u => u.Id == factura.Pago).Nombre ?? "" },
							{ "Forma de pago", tipos.FirstOrDefault(u => u.Id == factura.Forma_Pago).Nombre ?? "" },
							{ "Uso", usos.FirstOrDefault(u => u.Id == factura.Uso).Nombre ?? "" },
							{ "Result", Messages.Successfull }
						}
					}
				];

				// The payment strings are the same ones used to resolve Pago and Forma_Pago on the
				// stored row, and ExternalId is FAC followed by the folio value.
				Facturapi.Invoice invoice = new()
				{
					Customer = Receptor,
					Items = [.. Datos],
					UsCfdiUse = Cliente.UsoCfdi,
					PaymentForm = "99",
					PaymentMethod = "PUE",
					ExternalId = $"FAC{VariableFolio.Valor}"
				};

				// An exception thrown here leaves the invoice row already saved and skips the
				// token call, the mail and the uploads.
				invoice = await FacturapiClient.CreateInvoiceAsync(invoice);

				if (invoice != null)
				{
					// Sends the saved invoice id to the external token endpoint together with the
					// session id.
					await Functions.ApiExterna.Post(new
					{
						IdFactura = factura.Id
					}, $"{Classes.Api.Link}/Factura/{factura.Id}/Editar/Token", clave);

					#region Correo
					using MailMessage message = new();

					// The sender comes from parametro.Correo, with "" when it is null; each
					// customer address is added as a recipient.
					message.From = new MailAddress(parametro.Correo ?? "", "Servicios Ejemplo", System.Text.Encoding.UTF8);
					foreach (var item in correos)
					{
						message.To.Add(item.Correo ?? "");
					}
					message.Subject = "Asunto: Facturas - Servicios Ejemplo";
					message.SubjectEncoding = System.Text.Encoding.UTF8;
					// The body reads invoice.Stamp.Date, so the returned invoice must carry a
					// stamp, and the invoice id appears on both the Pdf and Xml lines.
					message.Body = $@"
					Buenas tardes,
					Facturas de $ con IVA$ Total $
					Concepto: {productos.Select(u => u.Producto.Nombre).FirstOrDefault()}
					UUID: {invoice.Uuid}
					Serie: {invoice.Series}
					Emisión: {invoice.Date}
					Timbrado: {invoice.Stamp.Date}
					Pdf: {invoice.Id}
					Xml: {invoice.Id}
					";
					message.BodyEncoding = System.Text.Encoding.UTF8;
					message.IsBodyHtml = false;

					// Sent synchronously over SSL with the stored credentials; a null Puerto
					// becomes port 0.
					using (SmtpClient smtp = new(parametro.Host, parametro.Puerto ?? 0))
					{
						smtp.Credentials = new NetworkCredential(parametro.Correo, parametro.ClaveCorreo);
						smtp.EnableSsl = true;

						smtp.Send(message);
					}
					#endregion

					string Url = Classes.Api.Archivos;

					#region Guardar PDF
					// Both files are downloaded from the configured API base through the Facturapi
					// client's HttpClient before either upload starts.
					var Uri = $"{parametro.Api}/invoices";
					var UriPdf = $"{Uri}/{invoice.Id}/pdf";
					var UriXml = $"{Uri}/{invoice.Id}/xml";
					Stream streamPdf = await FacturapiClient.HttpClient.GetStreamAsync(UriPdf);
					Stream streamXml = await FacturapiClient.HttpClient.GetStreamAsync(UriXml);
					using (HttpClient httpClient = new HttpClient())
					{
						using MultipartFormDataContent content = new MultipartFormDataContent();
						// The file is named from the series and folio number. The reply's
						// idArchivos is then registered against the invoice, with TipoArchivo 1
						// for the PDF and 2 for the XML.
						content.Add(new StreamContent(streamPdf), "file", $"{invoice.Series}{invoice.FolioNumber}.pdf");

						HttpResponseMessage response = await httpClient.PostAsync($"{Url}/ejemplo/api/Archivo/SubirArchivo", content);
						var result = await response.Content.ReadAsStringAsync();
						dynamic? json = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(result) ?? throw new Exception("No se pudo desearilizar el json");
						using (HttpClient ht = new())
						{
							var data = new
							{
								IdArchivo = json.idArchivos,
								TipoArchivo = 1,
								IdFactura = factura.Id
							};
							// Blocks on .Result, and EnsureSuccessStatusCode throws when the
							// registration call does not succeed.
							var respuestaGuardado = ht.PostAsJsonAsync($"{Url}/ejemplo/api/Factura/GuardarArchivo", data);
							var Result = respuestaGuardado.Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
							if (Result.Status == TaskStatus.Faulted)
								throw new Exception(Result.Exception.InnerException?.ToString());
						}
					}

					using (HttpClient httpClient = new HttpClient())
					{
						using MultipartFormDataContent content = new MultipartFormDataContent();
						// The same upload and registration as the PDF, using the XML stream and
						// TipoArchivo 2.
						content.Add(new StreamContent(streamXml), "file", $"{invoice.Series}{invoice.FolioNumber}.xml");

						HttpResponseMessage response = await httpClient.PostAsync($"{Url}/ejemplo/api/Archivo/SubirArchivo", content);
						var result = await response.Content.ReadAsStringAsync();
						dynamic? json = JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(result) ?? throw new Exception("No se pudo desearilizar el json");
						using (HttpClient ht = new())
						{
							var data = new
							{
								IdArchivo = json.idArchivos,
								TipoArchivo = 2,
								IdFactura = factura.Id
							};
							var respuestaGuardado = ht.PostAsJsonAsync($"{Url}/ejemplo/api/Factura/GuardarArchivo", data);
							var Result = respuestaGuardado.Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
							if (Result.Status == TaskStatus.Faulted)
								throw new Exception(Result.Exception.InnerException?.ToString());
						}
					}
					#endregion

					// Reloads tax data for the products of the saved lines so each returned
					// Facturapi item can be matched by its Sku.
					var productosIds = factura.Facturas_Articulos.Select(u => u.IdProducto).ToList();
					var impuestos = await _context.T_Productos.Where(u => productosIds.Contains(u.Id)).ToListAsync();

					decimal traslados = 0, retenidos = 0;

					foreach (var item in invoice.Items)
					{
						var impuesto = impuestos.Where(u => u.Id == int.Parse(item.Sku)).Select(u => new { u.Retenido, u.Impuesto }).FirstOrDefault();
						// Withheld share of the tax inside the price. E.g. price 116, Impuesto 16,
						// Retenido 10, quantity 2: 116 / 1.16 = 100, tax 16, times 0.10 times 2 =
						// 3.2.
						retenidos += ((decimal)impuesto.Retenido / 100) * (item.Price - (item.Price / (decimal)(1 + ((double)impuesto.Impuesto / 100)))) * item.Quantity;
						traslados += (decimal)((item.Price * (impuesto.Impuesto / 100) / (1 + (impuesto.Impuesto / 100))) * item.Quantity);
					}

					// Money goes out as integer cents with exponent 2; the int cast truncates, so
					// 98.9224 becomes 9892.
					var Response = new
					{
						subtotal = new
						{
							currency_code = "MXN",
							exponent = 2,
							value = (int)(subtotal * 100)
						},
						taxes = new dynamic[]
						{
							new
							{
								category = "TAX",
								currency_code = "MXN",
								exponent = 2,
								name = "IVA",
								type = "IVA_16",
								value = (int)(traslados * 100),
								tax = "002",
								flag_tax = "I",
								is_withholding = false
							},
							new
							{
								category = "TAX",
								currency_code = "MXN",
								exponent = 2,
								name = "ISR",
								type = "ISR_25",
								value = (int)(retenidos * 100),
								tax = "001",
								flag_tax = "R",
								is_withholding = true
							}
						},
						invoice = Toolkits,
						total = new
						{
							currency_code = "MXN",
							exponent = 2,
							value = (int)(total * 100)
						}
					};

					return Ok(Response);
				}

				// Reached only when CreateInvoiceAsync returns null; the invoice row stays saved.
				return StatusCode(500, new Response { Titulo = "Factura", Error = "La factura no se creó correctamente", State = 500 });
				#endregion
				#endregion
			}
			catch (FacturapiException Excepcion)
			{
				// Builds the error response from the Facturapi exception.
				return StatusCode(500, Classes.Facturas.Errores.ErroresFacturapi(Excepcion));
			}
			catch (Exception Excepcion)
			{
				return StatusCode(500, Classes.ManejoDeErrores.Error(Excepcion));
			}
		}
	}
}
