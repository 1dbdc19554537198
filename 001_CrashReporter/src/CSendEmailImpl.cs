/*
 * Exposes one COM-visible method that emails a crash report over SMTP with SSL, attaching a file
 * and using the sender, recipient and login the caller passes in. Failures are printed to the
 * console rather than thrown back to the caller.
 */
using System.Net.Mail;

namespace CrashReporter
{
    
    using System;
    using System.Net;
    using System.Runtime.InteropServices;

    [ComSourceInterfaces(typeof(ISendEmail))]
    [Guid("DFC2EA8A-30C6-4796-84EB-843786F00B9E")]
    [ComVisible(true)]
    public class CSendEmailImpl : ISendEmail
    {
        const string server = "mail.example";

        const int port = 2525;

        /// <summary>
        /// The subject is a fixed prefix followed by strVer. If filename cannot be opened, the
        /// Attachment constructor throws and nothing is sent.
        /// </summary>
        public void Email(string to, string from, string login, string body, string password, string filename, string strVer)
        {
            try
            {
                MailMessage message = new MailMessage(from, to, "Windows Media Pro Crash Report version " + strVer, body);
                Attachment attachment = new Attachment(filename, "application/octet-stream");
                message.Attachments.Add(attachment);

                SmtpClient smtp = new SmtpClient(server, port);

                smtp.EnableSsl = true;

                NetworkCredential loginInfo = new NetworkCredential(login, password);

                smtp.Credentials = loginInfo;

                Console.WriteLine(body);

                smtp.Send(message);

                attachment.Dispose();

            }
            catch (Exception e)
            {
                // Every exception stops here, including send and authentication failures, so the
                // COM caller never sees an error.
                Console.WriteLine(e.Message);
            }
        }
    }
    
    /// <summary>
    /// Created the interface for the C# library
    /// </summary>
    [Guid("8539BF20-F922-4796-8313-7D211EEAA8EC")]
    [ComVisible(true)]
    public interface ISendEmail
    {
        void Email(string to, string from, string login, string body, string password, string filename, string strVer);
    }
}
