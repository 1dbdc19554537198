/*
 * Sends crash report mails through CSendEmailImpl to a local test mail server. Results are checked
 * by polling the folder where that server writes each received message as a JSON file. One test
 * checks the subject, body and base64 attachment; the other checks that a missing attachment is
 * printed to the console and no mail arrives. A fresh GUID marker in each body keeps messages from
 * other runs from matching.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CrashReporter;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ALLATO.Tests.CrashReporter
{
    /// <summary>
    /// Sends crash reports through the real class to the local mail server that tests/MailServer/start.sh
    /// runs for mail.example:2525 (login reporter/secret), which writes each message it receives as JSON.
    /// </summary>
    public class CrashReportTests
    {
        /// <summary>
        /// The drop folder comes from the MAIL_DROP environment variable, with a fixed temporary
        /// path used when it is unset.
        /// </summary>
        private static readonly string Drop = Environment.GetEnvironmentVariable("MAIL_DROP") ?? "/tmp/allato-mail/drop";

        [Fact]
        public void ReportWithAttachmentArrivesAtTheServer()
        {
            string marker = Guid.NewGuid().ToString("N");
            string attachment = Path.GetTempFileName();
            // These bytes are compared exactly after base64 decoding from the message JSON.
            byte[] bytes = { 1, 2, 3, 0, 255, 42 };
            File.WriteAllBytes(attachment, bytes);

            ISendEmail sender = new CSendEmailImpl();
            sender.Email("dev@example.org", "reporter@example.org", "reporter", "crash " + marker + "\nsecond line", "secret", attachment, "7.1");

            JObject message = WaitForMessage(marker, TimeSpan.FromSeconds(20));
            Assert.NotNull(message);
            // Only the end of the subject is checked, and it must carry the version argument
            // passed to Email.
            Assert.EndsWith("Crash Report version 7.1", (string)message["subject"]);
            // Trailing newlines are trimmed before comparing, but the line break inside the body
            // must survive.
            Assert.Equal("crash " + marker + "\nsecond line", ((string)message["text"]).TrimEnd('\n'));
            var attached = message["attachments"].Single();
            Assert.Equal(Path.GetFileName(attachment), (string)attached["name"]);
            Assert.Equal(bytes, Convert.FromBase64String((string)attached["data"]));
        }

        [Fact]
        public void MissingAttachmentPrintsTheErrorAndSendsNothing()
        {
            string marker = Guid.NewGuid().ToString("N");
            string missing = Path.Combine(Path.GetTempPath(), marker + ".dmp");
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured during the call and restored in finally, even if Email
            // throws.
            Console.SetOut(output);
            try
            {
                new CSendEmailImpl().Email("dev@example.org", "reporter@example.org", "reporter", marker, "secret", missing, "7.1");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains(marker + ".dmp", output.ToString());
            // A short two-second poll is enough here, because no message with this marker may
            // appear at all.
            Assert.Null(WaitForMessage(marker, TimeSpan.FromSeconds(2)));
        }

        /// <summary>
        /// Polls the drop folder every 200 ms until the timeout ends. It returns the first JSON
        /// message whose text contains the marker, or null. The loop body runs at least once, even
        /// for a zero timeout.
        /// </summary>
        private static JObject WaitForMessage(string marker, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            do
            {
                if (Directory.Exists(Drop))
                {
                    foreach (string file in Directory.GetFiles(Drop, "*.json"))
                    {
                        JObject message = JObject.Parse(File.ReadAllText(file));
                        // A message with no text field is treated as empty text, so it never
                        // matches.
                        if (((string)message["text"] ?? "").Contains(marker))
                            return message;
                    }
                }
                Thread.Sleep(200);
            }
            while (DateTime.UtcNow < end);
            return null;
        }
    }

    /// <summary>
    /// Defines the Mail test collection, whose tests xUnit does not run in parallel.
    /// </summary>
    [CollectionDefinition("Mail", DisableParallelization = true)]
    public class MailCollection
    {
    }
}
