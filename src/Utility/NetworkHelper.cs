/*
 * Reports network availability as a bool and declares callback delegate types; the check turns any
 * exception from the interface query into false.
 */
using System;
using System.Net.NetworkInformation;

namespace BRADEZO.Utility
{
    public class NetworkHelper
    {
        public delegate void HandleRequest();
        public delegate void HandleError(string app, int port);
        public delegate void HandleRequestWithStringParam(string param);
        public delegate void HandleRequestInBoolOutVoid(bool condition);

        /// <summary>True when the machine has a network connection that is up.</summary>
        public static bool CheckInternetPing()
        {
            try
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception)
            {
                // A failed query counts as no connection, so callers get false rather than an
                // exception.
                return false;
            }
        }
    }
}
