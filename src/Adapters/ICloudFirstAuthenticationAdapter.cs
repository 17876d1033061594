/*
 * Service contract for the first-authentication calls. ConfigurationName gives the name
 * configuration uses for this contract, and CloudFirstAuthenticationAdapter forwards each
 * operation unchanged.
 */
using System;
using System.ServiceModel;

namespace CloudConnector.Adapters
{
    [ServiceContract(ConfigurationName = "CloudFirstAuthenticationAdapter")]
    public interface ICloudFirstAuthenticationAdapter
    {
        [OperationContract]
        Tuple<Guid, Guid, string> SendSmsCode(string branchName, string threeFactorUserName, string threeFactorObfuscatedPassword);

        [OperationContract]
        Tuple<byte[], string> DownloadCertificate(Guid branchId, string threeFactorUserName, string threeFactorObfuscatedPassword, Guid smsCodeId, string obfuscatedSmsCode);
    }
}
