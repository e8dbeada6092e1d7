// Stand-in for the Facturapi.Net client library (not served): only DownloadFile.
namespace Facturapi.Net
{
	public class Facturapi
	{
		static readonly HttpClient Http = new();

		public Facturapi(string key) { }

		/// <summary>Bytes at an http(s) address, or of a local file.</summary>
		public async Task<byte[]> DownloadFile(string type, string path) =>
			Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https"
				? await Http.GetByteArrayAsync(uri)
				: await File.ReadAllBytesAsync(path);
	}
}
