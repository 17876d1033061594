/*
 * WCF client for the first-authentication service. It builds an HTTPS endpoint from a host name
 * and passes SendSmsCode and DownloadCertificate unchanged to the channel. The binding and the
 * serializer limits come from the static helpers on CloudUpdateServiceAdapter, called here with no
 * client certificate.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace CloudConnector.Adapters
{
    public class CloudFirstAuthenticationAdapter : ClientBase<ICloudFirstAuthenticationAdapter>, ICloudFirstAuthenticationAdapter
    {
        private const string CloudFirstAuthenticationPort = "8008"; 

        private CloudFirstAuthenticationAdapter(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        { }

        public CloudFirstAuthenticationAdapter(string cloudServerUrl)
            : this(CloudUpdateServiceAdapter.GetBinding(false), GetEndPointAddress(cloudServerUrl))
        {
            // Raises MaxItemsInObjectGraph on each operation of this contract. The base
            // constructor has already built Endpoint at this point.
            CloudUpdateServiceAdapter.SetMaxObjectItems(Endpoint);
        }

        private static EndpointAddress GetEndPointAddress(string cloudServerUrl)
        {
            // cloudServerUrl must be a bare host name, because the scheme, port 8008 and path are
            // added here.
            var address = string.Format("https://{0}:{1}/CloudFirstAuthentication", cloudServerUrl, CloudFirstAuthenticationPort);
            return new EndpointAddress(address);
        }

        public Tuple<Guid, Guid, string> SendSmsCode(string branchName, string threeFactorUserName, string threeFactorObfuscatedPassword)
        {
            return Channel.SendSmsCode(branchName, threeFactorUserName, threeFactorObfuscatedPassword);
        }

        public Tuple<byte[], string> DownloadCertificate(Guid branchId, string threeFactorUserName, string threeFactorObfuscatedPassword, Guid smsCodeId, string obfuscatedSmsCode)
        {
            return Channel.DownloadCertificate(branchId, threeFactorUserName, threeFactorObfuscatedPassword,smsCodeId,obfuscatedSmsCode);
        }

    }
}
