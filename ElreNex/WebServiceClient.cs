/*
 * Asks a remote service over basic HTTP whether a product and licence pair is supported, creating
 * a new client for every call. The three-argument overload forwards to the four-argument one with
 * no dealer. Results come back as a bool, with error text left in LastError. Timeout, fault and
 * communication errors return false, and any other exception is recorded and rethrown.
 */
namespace ElreNex
{
    using ElreNex.CallarexService;
    using System;
    using System.Data.OleDb;
    using System.Runtime.InteropServices;
    using System.ServiceModel;

    [Guid("48C3CAB9-57FD-3A77-9A14-79FA4E22F5A6")]
    internal  class WebServiceClient
    {
        public string LastError { get; set; }

        private static CallarexServiceClient GetClient()
        {
            // Turns off Expect: 100-continue for the whole process, so later HTTP requests send
            // their body at once instead of first waiting for the server's 100 response.
            System.Net.ServicePointManager.Expect100Continue = false;
            // The host is chosen from the current Windows domain and user name. The first host is
            // used only when the domain matches and the user is not the excluded one; every other
            // case uses the second host.
            string endpoint = $"http://{(System.Environment.UserDomainName.EqualsIgnoreCase("DEVDOMAIN") && !System.Environment.UserName.EqualsIgnoreCase("DevUser") ? "devserver.example:4633" : "service.example")}/CallarexWebService/CallarexService.svc";
            BasicHttpBinding binding = new BasicHttpBinding();
            EndpointAddress endpointAddress = new EndpointAddress(endpoint);
            return new CallarexServiceClient(binding, endpointAddress);
        }

        public bool IsProductSupported(string productCode, string licenceNumber, string platform)
        {
            return this.IsProductSupported(productCode, licenceNumber, null, platform);
        }

        /// <summary>
        /// LastError is cleared on entry, so afterwards it describes only this call. It stays empty
        /// when the service answers with a non-success status.
        /// </summary>
        public bool IsProductSupported(string productCode, string licenceNumber, string dealerId, string platform)
        {
            bool isSupported = false;
            this.LastError = "";
            CallarexServiceClient client = GetClient();
            try
            {
                ProductVersion request = new ProductVersion
                {
                    company = "C",
                    productCode = productCode,
                    licence = licenceNumber,
                    DealerId = dealerId,
                    platform = platform
                };
                // The request always sends company "C" along with the caller's product, licence,
                // dealer and platform values.
                IsProductSupportedResponse response = client.IsProductSupported(request);
                // A non-success status counts as unsupported, whatever the response's isSupported
                // field says.
                if (response.status == status.success)
                {
                    isSupported = response.isSupported;
                }
                else
                {
                    isSupported = false;
                }
                // Close is called only after a successful exchange. Every failure path calls Abort
                // instead, because closing a faulted channel can itself throw.
                client.Close();
                return isSupported;
            }
            catch (TimeoutException exception)
            {
                // FaultException derives from CommunicationException, so the more specific handler
                // has to come before the general one.
                this.LastError = exception.Message;
                client.Abort();
                return isSupported;
            }
            catch (FaultException exception2)
            {
                this.LastError = exception2.Message;
                client.Abort();
                return isSupported;
            }
            catch (CommunicationException exception3)
            {
                this.LastError = exception3.Message;
                client.Abort();
                return isSupported;
            }
            catch (Exception exception4)
            {
                // Unexpected exceptions are recorded and the channel is aborted, then the bare
                // throw rethrows the exception with its original stack trace.
                this.LastError = exception4.Message;
                client.Abort();
                throw;
            }
        }
    }
}
