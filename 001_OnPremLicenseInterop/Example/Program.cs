/*
 * Takes a command word from the first argument, case-insensitively, and calls the matching
 * ComClass method only when the argument count fits that command exactly. It prints the method's
 * result and returns 0. Any other command or count prints the usage lines and returns 2.
 */
using System;
using WeldaDor.OnPremLicenseInterop;

namespace WeldaDor.OnPremLicenseInterop.Example
{
    /// <summary>
    /// Example host: does what the COM program does with ComClass, one call per run.
    /// The portal is the one ONPREM_LICENSE_PORTAL_URL names.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            ComClass comClass = new ComClass();
            // Lowercasing with the invariant culture lets "Status" or "UPLOAD" match. With no
            // arguments the command is empty and falls through to the usage text.
            string command = args.Length > 0 ? args[0].ToLowerInvariant() : string.Empty;

            if (command == "status" && args.Length == 2)
            {
                Console.WriteLine(comClass.GetStatusFromLicense(args[1]));
            }
            else if (command == "upload" && args.Length == 5)
            {
                Console.WriteLine(comClass.UploadLicenseFile(args[1], args[2], args[3], args[4]));
            }
            else if (command == "download" && args.Length == 3)
            {
                Console.WriteLine(comClass.GetDownloadLicenseFile(args[1], args[2]));
            }
            else if (command == "delivered" && args.Length == 2)
            {
                Console.WriteLine(comClass.UpdateDeliveredStatus(args[1]));
            }
            else
            {
                Console.WriteLine("Aufruf: status <Lizenznummer>");
                Console.WriteLine("        upload <Datei> <Lizenznummer> <LizenzId> <Debitornummer>");
                Console.WriteLine("        download <Lizenznummer> <Zielordner>");
                Console.WriteLine("        delivered <Lizenznummer>");
                // Exit code 2 marks a wrong call. A call that reached ComClass returns 0 even when
                // the method printed False or an empty path.
                return 2;
            }
            return 0;
        }
    }
}
