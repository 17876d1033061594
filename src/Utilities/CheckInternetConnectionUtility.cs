/*
 * Decides whether the internet is reachable, running cheap local checks before network probes. No
 * network at all, or no suitable adapter that is up, gives false at once. A successful ping gives
 * true, and otherwise an HTTP request decides. Every exception along the way is traced and
 * reported as false.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using IPStatus = System.Net.NetworkInformation.IPStatus;

namespace CloudConnector.Utilities
{
    public static class CheckInternetConnectionUtility
    {
        #region Public methods

        public static bool IsInternetConnectionAvailable()
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }
                // An adapter counts only if it is up, is neither tunnel nor loopback, and has
                // "virtual" in neither its name nor its description in any letter case, so a
                // machine with only virtual adapters is treated as offline.
                if (!NetworkInterface.GetAllNetworkInterfaces().Any(
                    i => i.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                         && i.NetworkInterfaceType != NetworkInterfaceType.Loopback
                         && !i.Name.ToLower().Contains("virtual")
                         && !i.Description.ToLower().Contains("virtual")
                         && i.OperationalStatus == OperationalStatus.Up))
                {
                    return false;
                }

                if (CanPingGoogle())
                {
                    return true;
                }

                // Reached when the ping fails; the web request is the fallback check.
                EDTracing.TraceInformation("Check internet connection by webclient.");

                // KeepAlive is off so the probe connection is not kept open, and the timeout of
                // 10*1000 ms limits the wait to 10 seconds. GetResponse throws on timeouts and
                // error status codes, which the catch turns into false, so any response that
                // arrives counts as connected.
                var httpWebRequest = (HttpWebRequest) WebRequest.Create("http://www.google.com");
                httpWebRequest.KeepAlive = false;
                httpWebRequest.Timeout = 10*1000;
                using (var httpWebResponse = (HttpWebResponse) httpWebRequest.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Error while checking internet connection: {0}", exception);
                return false;
            }
        }

        /// <summary>
        /// Sends one ping to a fixed address with a 2*1000 ms (2-second) timeout. It returns true
        /// only for IPStatus.Success; a timeout or any other status gives false, and exceptions
        /// from Ping are traced and give false.
        /// </summary>
        private static bool CanPingGoogle()
        {
            try
            {
                using (var ping = new Ping())
                {
                    var pingReply = ping.Send(new IPAddress(new byte[] {8, 8, 8, 8}), 2*1000);
                    if (pingReply == null)
                    {
                        return false;
                    }
                    return pingReply.Status == IPStatus.Success;
                }
            }
            catch (Exception exception)
            {
                EDTracing.TraceError("Error while pinging google server: {0}", exception);
                return false;
            }
        }

        #endregion
    }
}
