// Local SMTP server for the crash report job: port 2525, STARTTLS with the given certificate, a
// login that must match, and every accepted message written as <n>.json (subject, from, to, text,
// attachments as base64) into the drop folder.
// Usage: MailServer <drop folder> <certificate.pfx> <login> <password>
using System.Buffers;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using MimeKit;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

var drop = args[0];
Directory.CreateDirectory(drop);
// The PKCS#12 file is loaded with a null password.
var certificate = X509CertificateLoader.LoadPkcs12FromFile(args[1], null);
var login = args[2];
var password = args[3];

#pragma warning disable SYSLIB0039 // Mono's SmtpClient offers TLS 1.0 only
const System.Security.Authentication.SslProtocols AllTls = System.Security.Authentication.SslProtocols.Tls | System.Security.Authentication.SslProtocols.Tls11 | System.Security.Authentication.SslProtocols.Tls12 | System.Security.Authentication.SslProtocols.Tls13;
#pragma warning restore SYSLIB0039

// Requiring authentication and disallowing it before TLS means a client must issue STARTTLS before
// it can log in.
var options = new SmtpServerOptionsBuilder()
    .ServerName("mail.example")
    .Endpoint(e => e.Port(2525).Certificate(certificate).SupportedSslProtocols(AllTls).AuthenticationRequired().AllowUnsecureAuthentication(false))
    .Build();

var services = new SmtpServer.ComponentModel.ServiceProvider();
// Both login and password must equal the command-line values exactly, with case-sensitive string
// comparison.
services.Add(new DelegatingUserAuthenticator((user, pass) => user == login && pass == password));
services.Add(new DropFolderStore(drop));

Console.WriteLine("listening on 2525");
// With no cancellation token, the server runs until the process is stopped.
await new SmtpServer.SmtpServer(options, services).StartAsync(CancellationToken.None);

sealed class DropFolderStore(string folder) : MessageStore
{
    /// <summary>
    /// The counter is shared by all sessions, and it restarts at 0 each time the program runs.
    /// </summary>
    int count;

    public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        // The byte sequence is copied into one array so that MimeKit can parse it from a stream.
        using var stream = new MemoryStream(buffer.ToArray());
        var message = await MimeMessage.LoadAsync(stream, cancellationToken);
        var record = new
        {
            subject = message.Subject,
            from = message.From.ToString(),
            to = message.To.ToString(),
            text = message.TextBody,
            attachments = message.Attachments.OfType<MimePart>().Select(part =>
            {
                using var content = new MemoryStream();
                // DecodeTo removes the transfer encoding, so the base64 in the record holds the
                // attachment's original bytes.
                part.Content.DecodeTo(content);
                return new { name = part.FileName, data = Convert.ToBase64String(content.ToArray()) };
            }).ToArray(),
        };
        // Interlocked keeps numbers unique when messages arrive at the same time; the first file
        // is named something like "1-" followed by 32 hex digits.
        var name = Path.Combine(folder, Interlocked.Increment(ref count) + "-" + Guid.NewGuid().ToString("N"));
        // The JSON is written under .tmp and renamed afterwards, so anything watching for .json
        // files only sees finished records.
        await File.WriteAllTextAsync(name + ".tmp", JsonSerializer.Serialize(record), cancellationToken);
        File.Move(name + ".tmp", name + ".json");
        return SmtpResponse.Ok;
    }
}
