/*
 * Builds WCF client proxies for the services under one server's /services/ path. SetRemoteAddress
 * stores the normalized base address. Each Create method appends its .svc name, picks HTTP or
 * HTTPS from the address prefix, builds a binding and an endpoint, and logs the endpoint before
 * returning the client. The data services use binary encoding with raised size limits, the alive
 * check uses short timeouts and may target another server, and authentication uses a
 * BasicHttpBinding.
 */
using Fiberizer.Common;
using FiberizerWeb.AliveService;
using FiberizerWeb.AuthenticationService;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.LorvarelService;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace FiberizerWeb
{
    public class WcfServicesFactory
    {
        private readonly IApplicationLogger _applicationLogger;
        /// <summary>
        /// Base address ending in /services/. It is set by SetRemoteAddress and read by every
        /// Create method (except an Alive call given an override), so SetRemoteAddress must run
        /// first.
        /// </summary>
        private string _remoteAddressPart;

        public WcfServicesFactory(IApplicationLogger applicationLogger)
        {
            _applicationLogger = applicationLogger;
        }

        public void SetRemoteAddress(string address)
        {
            _remoteAddressPart = AddSegment(address);
            _applicationLogger.Information("Setting remote address {@remoteAddress}", _remoteAddressPart);
        }

        private static string AddSegment(string address)
        {
            return new Uri(new Uri(address), "/services/").ToString();
        }

        public AliveServiceClient CreateAliveServiceClient(string overrideAddress = null)
        {
            // An override address is normalized the same way but not stored, so it can probe
            // another server without changing the saved address.
            var host = (overrideAddress == null ? _remoteAddressPart : AddSegment(overrideAddress)) + "AliveService.svc";

            var binding = GetBinding(host);
            // Five-second send and receive timeouts keep the reachability check quick.
            binding.ReceiveTimeout = binding.SendTimeout = TimeSpan.FromSeconds(5);

            return LogEndPoint(new AliveServiceClient(binding, CreateEndpoint(host)));
        }

        private EndpointAddress CreateEndpoint(string address)
        {
            return new EndpointAddress(address);
        }

        private CustomBinding GetBinding(string address, bool setMessageSize = false)
        {
            // Binary message encoding over either HTTP or HTTPS, chosen by the address prefix.
            HttpTransportBindingElement transportBindingElement = IsHttps(address) ? (HttpTransportBindingElement) new HttpsTransportBindingElement() : new HttpTransportBindingElement();
            var encodingBindingElement = new BinaryMessageEncodingBindingElement();
            var result = new CustomBinding(encodingBindingElement, transportBindingElement);

            // Large-payload mode lifts the array-length quota and both message size limits to
            // int.MaxValue. The buffer size and the received size are raised together, since
            // buffered transfer needs them to agree.
            if (setMessageSize)
            {
                encodingBindingElement.ReaderQuotas.MaxArrayLength = int.MaxValue;
                transportBindingElement.MaxReceivedMessageSize = int.MaxValue;
                transportBindingElement.MaxBufferSize = int.MaxValue;
            }

            return result;
        }

        private bool IsHttps(string address)
        {
            // Case-sensitive prefix test; any other address, including plain http, gets the
            // unsecured transport.
            return address.StartsWith("https");
        }

        public LorvarelServiceClient CreateLorvarelServiceClient()
        {
            var url = _remoteAddressPart + "LorvarelService.svc";
            var binding = GetBinding(url, setMessageSize: true);
            return LogEndPoint(new LorvarelServiceClient(binding, CreateEndpoint(url)));
        }

        public FiberizerWebDataOperationsServiceClient CreateFiberizerWebDataOperationsServiceClient()
        {
            var url = _remoteAddressPart + "FiberizerWebDataOperationsService.svc";
            var binding = GetBinding(url, setMessageSize: true);
            return LogEndPoint(new FiberizerWebDataOperationsServiceClient(binding, CreateEndpoint(url)));
        }

        public AuthenticationServiceClient CreateAuthenticationServiceClient()
        {
            var url = _remoteAddressPart + "Authentication.svc";

            // Authentication uses a text SOAP binding instead of the binary custom binding, with
            // transport security only for https addresses.
            var binding = IsHttps(url) ?
                new BasicHttpBinding(BasicHttpSecurityMode.Transport) :
                new BasicHttpBinding();

            return LogEndPoint(new AuthenticationServiceClient(binding, CreateEndpoint(url)));
        }

        private T LogEndPoint<T>(T client)
        {
            // Endpoint is read through dynamic because T is unconstrained; a client type without
            // an Endpoint property would throw at runtime. The same client is returned so calls
            // can be chained.
            _applicationLogger.Information("Created WCF client {@endPoint}", ((dynamic) client).Endpoint.Address.Uri);
            return client;
        }
    }
}
