// Stand-in for the Ixledor NOW service and the analytics server, which can't be had here. It
// hosts IIxledorWCF at the address in GenerateLogs' App.config, where GetDumpLog copies the files
// of the folder named on the command line into the dump folder, and prints each event posted to
// the analytics address of GenerateLogs' settings as one line.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using Ixledor.GenerateLogs.IxledorNOWServiceClient;

namespace Ixledor.Stubs
{
    public class DumpLogService : IIxledorWCF
    {
        public static string sourceDir;

        public void GetDumpLog(string dumpDir)
        {
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, Path.Combine(dumpDir, Path.GetFileName(file)), true);
            }
            Console.WriteLine("GetDumpLog: copied " + sourceDir + " to " + dumpDir);
        }
    }

    public class Program
    {
        public static void Main(string[] args)
        {
            DumpLogService.sourceDir = args[0];

            ServiceHost host = new ServiceHost(typeof(DumpLogService));
            host.AddServiceEndpoint(typeof(IIxledorWCF), new BasicHttpBinding(), "http://localhost:8733/IxledorNOW/");
            host.Open();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:8734/analytics/");
            listener.Start();
            Console.WriteLine("Serving; Ctrl+C ends.");

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    string[] fields = reader.ReadToEnd().Split('&');
                    Console.WriteLine("Event: " + string.Join(", ", fields.Select(field => Uri.UnescapeDataString(field.Replace('+', ' ')))));
                }
                context.Response.Close();
            }
        }
    }
}
