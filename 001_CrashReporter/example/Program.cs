using System;
using CrashReporter;

namespace CrashReporterExample
{
    /// <summary>
    /// Plays the native crash handler: hands the seven values it was given to ISendEmail.Email.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 7)
            {
                Console.Error.WriteLine("usage: CrashReporterExample <to> <from> <login> <body> <password> <attachment file> <version>");
                return 2;
            }

            ISendEmail sender = new CSendEmailImpl();
            sender.Email(args[0], args[1], args[2], args[3], args[4], args[5], args[6]);
            return 0;
        }
    }
}
