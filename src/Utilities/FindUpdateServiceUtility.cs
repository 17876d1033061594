namespace CloudConnector.Utilities
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Utility Class that calculates the cloud segment.
    /// </summary>
    public static class FindUpdateServiceUtility
    {
        /// <summary>
        /// The array index is the cloud instance number: 0 selects the first host and 1 the second.
        /// IsValidCloudInstanceNumber follows the array length.
        /// </summary>
        private static readonly string[] CloudServerUrls = { "demo-cloud.cloudhost.example", "cloud.cloudhost.example" };

        /// <summary>
        /// Determines the cloud segment number based on the three factor user name.
        /// The last number part of the username indicates segment number.
        /// </summary>
        /// <param name="threeFactorUserName">
        /// The three factor user name.
        /// </param>
        /// <returns>
        /// The cloud segment number. If username has no segment format returns null.
        /// </returns>
        public static int? GetCloudInstanceNumberFromUserName(string threeFactorUserName)
        {
            string[] splittedUserName = threeFactorUserName.Split(new char[] { '-' });
            if (splittedUserName.Length < 2)
            {
                return null;
            }

            int instanceNumber;
            // Only the text after the last '-' is parsed: "cloud-10-10001-1" gives 1.
            // NumberStyles.Any also accepts forms like "(1)", which parses as -1, so the result
            // can be negative. A null user name throws NullReferenceException.
            bool converted = int.TryParse(splittedUserName.Last(), NumberStyles.Any, CultureInfo.InvariantCulture, out instanceNumber);
            if (!converted)
            {
                return null;
            }

            return instanceNumber;
        }

        /// <summary>
        /// Gets the branch part from a user name.
        /// e.g cloud-10-10001-1 returns cloud.
        /// </summary>
        /// <param name="threeFactorUserName">The three factor user name.</param>
        /// <returns>The branch name of a three factor user name.</returns>
        public static string GetBranchNameFromUserName(string threeFactorUserName)
        {
            string[] splittedUserName = threeFactorUserName.Split(new char[] { '-' });
            if (splittedUserName.Length < 2)
            {
                return null;
            }

            // Returns the text before the first '-'. A leading '-' gives an empty string.
            return splittedUserName[0];
        }

        /// <summary>
        /// Gets the user name and the correct update service url depending on the branch.
        /// </summary>
        /// <param name="pathToClientCertificateFile">The path to client certificate file.</param>
        /// <returns>
        /// A tuple containing the user name and the update service url.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// If the file path is incorrect.
        /// </exception>
        public static Tuple<string, string> GetBranchUserNameAndCloudServerUrl(string pathToClientCertificateFile)
        {
            string branchUserName = GetCloudBranchUserName(pathToClientCertificateFile);
            if (string.IsNullOrEmpty(branchUserName))
            {
                throw new InvalidOperationException(string.Format("Invalid file path of client certificate {0}. Could not get branch user name.", pathToClientCertificateFile));
            }

            int? cloudInstanceNumber = FindUpdateServiceUtility.GetCloudInstanceNumberFromUserName(branchUserName);
            // The range check must come before GetCloudServerUrl, which indexes the array
            // directly.
            if (!cloudInstanceNumber.HasValue || !FindUpdateServiceUtility.IsValidCloudInstanceNumber(cloudInstanceNumber.Value))
            {
                throw new InvalidOperationException(string.Format("Could not get cloud instance number from branch user name: {0}", branchUserName));
            }

            string url = FindUpdateServiceUtility.GetCloudServerUrl(cloudInstanceNumber.Value);

            return new Tuple<string, string>(branchUserName, url);
        }

        /// <summary>
        /// Gets the cloud server url depending on the instance number.
        /// </summary>
        /// <param name="cloudInstanceNumber">The cloud instance number.</param>
        /// <returns>
        /// The cloud server url as a string.
        /// </returns>
        public static string GetCloudServerUrl(int cloudInstanceNumber)
        {
            // There is no bounds check here. Any number outside 0 to 1 throws
            // IndexOutOfRangeException, so callers validate first with IsValidCloudInstanceNumber.
            return CloudServerUrls[cloudInstanceNumber];
        }

        /// <summary>
        /// Gets the branch username from the path of the client certificate file.
        /// Example: if file path: "X:\folder\subfolder\prefix_branch-user-name-1.pfx"
        /// the returned value has to be: "branch-user-name-1".
        /// </summary>
        /// <param name="certificateFilePath">The certificate file path.</param>
        /// <returns>The branch username for selecting the correct update service endpoint.</returns>
        private static string GetCloudBranchUserName(string certificateFilePath)
        {
            string[] parts = Path.GetFileNameWithoutExtension(certificateFilePath).Split(new char[] { '_' });
            if (parts.Length < 2)
            {
                return null;
            }

            // Only the text before the first '_' is dropped and later underscores are kept:
            // "prefix_a_b-1.pfx" gives "a_b-1". A name without '_' gives null, and "prefix_.pfx"
            // gives an empty string. The caller rejects both.
            return string.Join("_", parts.Skip(1).ToArray());
        }

        /// <summary>
        /// Determines whether [is valid cloud instance number] [the specified instance number].
        /// </summary>
        /// <param name="instanceNumber">The instance number.</param>
        /// <returns>
        ///   <c>true</c> if [is valid cloud instance number] [the specified instance number];
        ///   otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidCloudInstanceNumber(int instanceNumber)
        {
            // Valid numbers are 0 to CloudServerUrls.Length - 1, currently 0 or 1.
            return instanceNumber > -1 && instanceNumber < CloudServerUrls.Length;
        }
    }
}
