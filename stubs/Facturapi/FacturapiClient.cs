// Stand-in for the Facturapi client library (not served): posts snake_case JSON to FacturapiClient.Url.
using System.Net.Http.Headers;
using System.Text;
using Facturas.Models.Facturas;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Facturapi
{
	public class FacturapiClient
	{
		/// <summary>Base address, e.g. http://127.0.0.1:5080/v2; set by the program from its settings.</summary>
		public static string Url;

		static readonly JsonSerializerSettings Json = new()
		{
			ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
			NullValueHandling = NullValueHandling.Ignore
		};

		public HttpClient HttpClient { get; } = new();

		public FacturapiClient(string apiKey) =>
			HttpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

		public Task<Customer> CreateCustomerAsync(Customer customer) => Post("customers", customer);

		public Task<Invoice> CreateInvoiceAsync(Invoice invoice) => Post("invoices", invoice);

		async Task<T> Post<T>(string path, T body)
		{
			using var content = new StringContent(JsonConvert.SerializeObject(body, Json), Encoding.UTF8, "application/json");
			using var res = await HttpClient.PostAsync($"{Url}/{path}", content);
			var text = await res.Content.ReadAsStringAsync();
			if (res.IsSuccessStatusCode) return JsonConvert.DeserializeObject<T>(text, Json);
			string message = null;
			try { message = JObject.Parse(text)["message"]?.ToString(); } catch (JsonException) { }
			throw new FacturapiException(message ?? $"{(int)res.StatusCode} {text}");
		}
	}

	public class FacturapiException(string message) : Exception(message) { }

	public class Address
	{
		public string Street { get; set; }
		public string ExteriorNumber { get; set; }
		public string InteriorNumber { get; set; }
		public string Neighborhood { get; set; }
		public string City { get; set; }
		public string Municipality { get; set; }
		public string State { get; set; }
		public string Country { get; set; }
		public string ZipCode { get; set; }
	}

	public class Customer
	{
		public string Id { get; set; }
		public Address Address { get; set; }
		public string[] Email { get; set; }
		public string LegalName { get; set; }
		public string Phone { get; set; }
		public string TaxId { get; set; }
		public int? TaxSystem { get; set; }
		public string Type { get; set; }
	}

	public class Invoice
	{
		public string Id { get; set; }
		public Customer Customer { get; set; }
		public Item[] Items { get; set; }
		public string UsCfdiUse { get; set; }
		public string PaymentForm { get; set; }
		public string PaymentMethod { get; set; }
		public string ExternalId { get; set; }
		public string Uuid { get; set; }
		public string Series { get; set; }
		public int? FolioNumber { get; set; }
		public DateTime? Date { get; set; }
		public Stamp Stamp { get; set; }
	}

	public class Stamp
	{
		public DateTime? Date { get; set; }
	}
}
