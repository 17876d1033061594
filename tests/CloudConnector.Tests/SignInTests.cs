/*
 * Checks that certificate file names yield a branch user name and a cloud server: an instance
 * number of 0 gives the demo server, 1 gives the main one, and other names throw
 * InvalidOperationException.
 */
using System;
using CloudConnector.Utilities;
using Xunit;

namespace CloudConnector.Tests
{
    public class SignInTests
    {
        [Fact]
        public void CertificateFileNameGivesTheUserNameAndTheCloudServerOfItsInstance()
        {
            // Both a full path and a bare file name are accepted.
            var demo = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(@"C:\QuataRenCertificate\CloudClientCertificate_branch-10-10001-0.pfx");
            var other = FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl("CloudClientCertificate_branch-10-10001-1.pfx");

            Assert.Equal(Tuple.Create("branch-10-10001-0", "demo-cloud.cloudhost.example"), demo);
            Assert.Equal(Tuple.Create("branch-10-10001-1", "cloud.cloudhost.example"), other);
            Assert.Equal("branch", FindUpdateServiceUtility.GetBranchNameFromUserName(other.Item1));
        }

        [Theory]
        [InlineData("CloudClientCertificate.pfx")]
        [InlineData("CloudClientCertificate_branch.pfx")]
        [InlineData("CloudClientCertificate_branch-10-10001-x.pfx")]
        [InlineData("CloudClientCertificate_branch-10-10001-2.pfx")]
        public void CertificateFileNameWithoutAUserNameOrAValidInstanceIsRefused(string certificateFileName)
        {
            // Each case either lacks a user name, has a non-numeric instance, or has an instance
            // other than 0 or 1.
            Assert.Throws<InvalidOperationException>(() => FindUpdateServiceUtility.GetBranchUserNameAndCloudServerUrl(certificateFileName));
        }
    }
}
