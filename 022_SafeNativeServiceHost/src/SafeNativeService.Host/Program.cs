/*
 * Hosts the SafeNativeService WCF service over named pipes from a console process. The address
 * comes from the first argument, or a default pipe address when none is given. It is split into a
 * base address and a relative endpoint address, and the host opens a streamed named-pipe endpoint
 * there. The service runs until Enter is pressed, and any exception is written to the console.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace SafeNativeService.Host
{
    class Program
    {
        private static void Main(string[] args)
        {
            try
            {
                Console.WriteLine($"Command line arguments: [{string.Join(", ", args)}]");

                var wholeAddress = new Uri(args.Length == 0 ? "net.pipe://localhost/SafeNativeService" : args[0]);

                var authority = wholeAddress.GetLeftPart(UriPartial.Authority);
                var segments = wholeAddress.Segments.ToArray();

                var baseAddress = authority + string.Join(string.Empty, segments.Take(segments.Length - 1));
                var endPointRelativeAddress = segments.Last();

                Console.WriteLine($"baseAddress = {baseAddress}");
                Console.WriteLine($"endPointRelativeAddress = {endPointRelativeAddress}\n");

                Console.WriteLine($"Starting service host...");

                using (ServiceHost host = new ServiceHost(typeof(SafeNativeService), new[] { new Uri(baseAddress) }))
                {
                    // Streamed transfer caps each message at 12,000,000 bytes. The string and
                    // array reader quotas sit just under int.MaxValue, so the message size limit
                    // is what binds.
                    var binding = new NetNamedPipeBinding()
                    {
                        TransferMode = TransferMode.Streamed,
                        MaxBufferSize = 12000000,
                        MaxReceivedMessageSize = 12000000,
                        ReaderQuotas =
                        {
                            MaxStringContentLength = 2147483646,
                            MaxArrayLength = 2147483646
                        },
                        OpenTimeout = TimeSpan.FromSeconds(30),
                        CloseTimeout = TimeSpan.FromSeconds(30),
                        SendTimeout = TimeSpan.FromSeconds(30),
                        ReceiveTimeout = TimeSpan.FromSeconds(30)
                    };

                    // Add new endpoints
                    host.AddServiceEndpoint(typeof(ISafeNativeService), binding, endPointRelativeAddress);

                    // The endpoint must be added before Open, since the description listed below
                    // is read after opening.
                    host.Open();

                    Console.WriteLine($"Service host started\n");

                    foreach (var endpoint in host.Description.Endpoints)
                    {
                        Console.WriteLine($"Address: {endpoint.Address}," +
                                          $"\nBinding: {endpoint.Binding.Name}," +
                                          $"\nContract: {endpoint.Contract.Name}\n");
                    }

                    Console.WriteLine("Press <Enter> to stop the service.");
                    Console.ReadLine();

                    host.Close();
                }
            }
            catch (Exception exception)
            {
                // A malformed address or a failed Open lands here, so Main returns without
                // throwing.
                Console.WriteLine(exception);
            }
        }
    }
}
