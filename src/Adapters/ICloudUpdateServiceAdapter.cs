/*
 * Service contract for downloading a module version, renewing a certificate when needed and
 * reading two port numbers. ConfigurationName names the contract in configuration.
 */
using System;
using System.ServiceModel;

namespace CloudConnector.Adapters
{
    [ServiceContract(ConfigurationName = "CloudUpdateServiceContract")]
    public interface ICloudUpdateServiceAdapter
    {
        [OperationContract]
        Tuple<byte[], string> DownloadLatestVersion(string branchUserName, string moduleIdentifier, string clientVersionNumber, bool isClientX64);

        [OperationContract]
        Tuple<byte[], bool> RenewCertificateIfNecessary(string branchUserName, byte[] currentCertificateBytes);

        [OperationContract]
        Tuple<int, int> GetMiddlewarePorts(string branchUserName);
    }
}
