// Stands in for the Fiberizer cloud server on this machine: `mono FiberizerCloud.exe http://127.0.0.1:PORT/
// [email:password ...]` serves the REST API (/v1/), the WCF services (/services/) and SignalR 2's long-polling transport
// (/signalr) to the users given (none given: user@example.com:password) until Enter or the end of its input; what it
// keeps stays in memory.
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace FiberizerCloud
{
    public static class Program
    {
        // The site's address, ending with '/'.
        public static string Site { get; private set; }

        public static void Main(string[] args)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (_, e) =>
            {
                var shell = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wpf", new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(shell) ? Assembly.LoadFrom(shell) : null;
            };
            var site = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            Site = site.EndsWith("/") ? site : site + "/";
            var users = args.Skip(1).Select(a => a.Split(new[] { ':' }, 2)).Where(a => a.Length == 2).ToList();
            if (users.Count == 0)
                users.Add(new[] { "user@example.com", "password" });
            foreach (var user in users)
                CloudData.AddUser(user[0], user[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add(Site);
            listener.Start();
            Console.WriteLine("Fiberizer cloud stand-in at " + Site);
            Task.Run(() => Serve(listener));
            Console.ReadLine();
            LocalMirror.Stop();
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
                if (!SignalRServer.TryHandle(context) && !WcfServices.TryHandle(context) && !RestApi.TryHandle(context))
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
