// Stands in for the Fiberizer cloud server on this machine: `mono FiberizerCloud.exe http://127.0.0.1:PORT/` serves
// the REST API (/v1/), the WCF services (/services/) and SignalR 2's long-polling transport (/signalr) until Enter.
using System;
using System.Net;
using System.Threading.Tasks;

namespace FiberizerCloud
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var site = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            var listener = new HttpListener();
            listener.Prefixes.Add(site.EndsWith("/") ? site : site + "/");
            listener.Start();
            Console.WriteLine("Fiberizer cloud stand-in at " + site);
            Task.Run(() => Serve(listener));
            Console.ReadLine();
            listener.Stop();
        }

        private static async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                if (!SignalRServer.TryHandle(context) && !RestApi.TryHandle(context))
                    context.Response.StatusCode = 404;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }
}
