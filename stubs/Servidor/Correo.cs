// Stand-in for the mail server the project sends invoices through: SMTP on Smtp:Puerto with STARTTLS
// (certificate Smtp:Certificado, made by ../certificado.sh) and AUTH (any user and password).
using System.Buffers;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;

/// <summary>
/// Keeps each accepted message in the shared Registro as sender, recipients, subject and plain-text
/// body instead of delivering it, so HTML parts and attachments are not kept.
/// </summary>
class Correo(Registro reg) : MessageStore
{
	public static void Iniciar(WebApplication app, Registro reg)
	{
		var cfg = app.Configuration.GetSection("Smtp");
		var pfx = Path.Combine(app.Environment.ContentRootPath, cfg["Certificado"]!);
		var certificado = X509CertificateLoader.LoadPkcs12FromFile(pfx, "");
		var opciones = new SmtpServerOptionsBuilder().ServerName("localhost")
			.Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, cfg.GetValue<int>("Puerto")))
				.Certificate(certificado).AllowUnsecureAuthentication(false))
			.Build();
		var servicios = new SmtpServer.ComponentModel.ServiceProvider();
		servicios.Add(new Correo(reg));
		servicios.Add(new DelegatingUserAuthenticator((usuario, clave) => true));
		var smtp = new SmtpServer.SmtpServer(opciones, servicios).StartAsync(app.Lifetime.ApplicationStopping);
		if (smtp.IsFaulted) smtp.GetAwaiter().GetResult(); // e.g. port in use: fail at start-up
		smtp.ContinueWith(t => app.Logger.LogCritical(t.Exception, "El servidor SMTP se detuvo"), TaskContinuationOptions.OnlyOnFaulted);
	}

	public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction,
		ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
	{
		var m = await MimeMessage.LoadAsync(new MemoryStream(buffer.ToArray()), cancellationToken);
		reg.Add(reg.Mails, new
		{
			from = transaction.From.AsAddress(),
			to = transaction.To.Select(t => t.AsAddress()).ToArray(),
			subject = m.Subject,
			body = m.TextBody
		});
		return SmtpResponse.Ok;
	}
}
