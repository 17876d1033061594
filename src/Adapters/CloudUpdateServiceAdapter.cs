/*
 * WCF client for the update service, plus the binding and serializer helpers that the
 * first-authentication client also uses. The constructor builds an HTTPS endpoint on port 8009 and
 * lifts the object-graph item limit on every operation. When a client certificate file is present,
 * it also attaches that certificate so the transport can authenticate with it. The three service
 * calls pass their arguments straight to the channel.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;

namespace CloudConnector.Adapters
{
    public class CloudUpdateServiceAdapter : ClientBase<ICloudUpdateServiceAdapter>, ICloudUpdateServiceAdapter
    {
        private const string CloudUpdateServicePort = "8009";

        private CloudUpdateServiceAdapter(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        { }

        public CloudUpdateServiceAdapter(string cloudServerUrl)
            : this(GetBinding(true), GetEndPointAddress(cloudServerUrl))
        {
            SetMaxObjectItems(Endpoint);
            // Runs after the base constructor so that ClientCredentials exists. Credentials must
            // be in place before the first call opens the channel.
            SetCertificate(ClientCredentials);
        }

        private static EndpointAddress GetEndPointAddress(string cloudServerUrl)
        {
            var address = string.Format("https://{0}:{1}/CloudUpdateService", cloudServerUrl, CloudUpdateServicePort);
            return new EndpointAddress(address);
        }

        private void SetCertificate(ClientCredentials credentials)
        {
            // Searches only the certificate subfolder of the folder MainViewModel reports, for
            // names matching CloudClientCertificate*.pfx. Directory.GetFiles throws if that folder
            // does not exist.
            var clientCertificateFilepaths = Directory.GetFiles(Path.Combine(MainViewModel.GetPathToQuataRenCloudFolder(), "QuataRenCertificate"), "CloudClientCertificate*.pfx");
            // With no matching file, the credentials are left unset and the method returns without
            // error.
            if (!clientCertificateFilepaths.Any())
                return;

            // When several files match, the first one returned is used, and it is loaded without a
            // password.
            X509Certificate2 clientCertificate = new X509Certificate2(File.ReadAllBytes(clientCertificateFilepaths.First()));

            credentials.ClientCertificate.Certificate = clientCertificate;
            // The server certificate is accepted if it is in the trusted people store or if its
            // chain builds to a trusted root, both looked up in the LocalMachine stores.
            credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
            credentials.ServiceCertificate.Authentication.TrustedStoreLocation = StoreLocation.LocalMachine;
        }

        public static Binding GetBinding(bool setClientCertificate)
        {
            // Transport security means HTTPS, and the client credential type switches between
            // certificate and none. Message size and reader quotas are raised to Int32.MaxValue so
            // that large byte arrays and strings are not rejected. Send and receive each time out
            // after one minute.
            return new WSHttpBinding(SecurityMode.Transport)
                {
                    MaxReceivedMessageSize = Int32.MaxValue,
                    SendTimeout = new TimeSpan(0,1,0),
                    ReceiveTimeout = new TimeSpan(0, 1, 0),
                    Security =
                    {
                        Transport =
                        {
                            ClientCredentialType = setClientCertificate ? HttpClientCredentialType.Certificate : HttpClientCredentialType.None
                        }
                    },
                    ReaderQuotas =
                    {
                        MaxBytesPerRead = Int32.MaxValue,
                        MaxArrayLength = Int32.MaxValue,
                        MaxStringContentLength = Int32.MaxValue
                    }
                };
        }

        public static void SetMaxObjectItems(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription op in endpoint.Contract.Operations)
            {
                // Operations without a DataContractSerializerOperationBehavior are left unchanged.
                DataContractSerializerOperationBehavior dataContractBehavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (dataContractBehavior != null)
                {
                    dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }
        }

        public Tuple<byte[], string> DownloadLatestVersion(string branchUserName, string moduleIdentifier, string clientVersionNumber, bool isClientX64)
        {
            return Channel.DownloadLatestVersion(branchUserName, moduleIdentifier, clientVersionNumber, isClientX64);
        }

        public Tuple<byte[], bool> RenewCertificateIfNecessary(string branchUserName, byte[] currentCertificateBytes)
        {
            return Channel.RenewCertificateIfNecessary(branchUserName, currentCertificateBytes);
        }

        public Tuple<int, int> GetMiddlewarePorts(string branchUserName)
        {
            return Channel.GetMiddlewarePorts(branchUserName);
        }

    }
}
