/*
 * Decides whether the web server port and the database port are free by looking for active TCP
 * listeners on this machine, then reports the outcome only through the two delegates given to the
 * constructor. The chained path runs CheckApachePorts, CheckMySQLPorts, CheckSSLPorts and
 * CheckSMTPPorts in that order, each calling the next. It stops at the first busy port with
 * portCheckFailedHandler(name, port), and reaching the end calls portCheckOKHandler.
 * StartBasicCheckingPorts tests the same two ports directly with if/else.
 */
using System;
using System.Collections.Generic;

using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace BRADEZO.Utility
{
    public class CheckAllPorts
    {
        NetworkHelper.HandleRequest portCheckOKHandler;
        NetworkHelper.HandleError portCheckFailedHandler;

        int webserverport;
        int mysql;
        string webServerName;

        /// <summary>
        /// Chooses between the chained and the direct check in StartBasicCheckingPorts; the
        /// constructor sets it to true.
        /// </summary>
        Boolean IsThisFree = false;

        // Constructor for the CheckAllPorts class. Takes functions as parameters.
        public CheckAllPorts(NetworkHelper.HandleRequest portCheckOKHandler, NetworkHelper.HandleError portCheckFailedHandler,
            int webserverport, int mysql, string webServerName) // The delegates for success and failure are passed in the constructor
        {
            this.portCheckOKHandler = portCheckOKHandler;
            this.portCheckFailedHandler = portCheckFailedHandler;
            this.webserverport = webserverport;
            this.mysql = mysql;
            IsThisFree = true;
            this.webServerName = webServerName;
        }

        public void StartCheckingPorts()
        {
            CheckApachePorts();
        }

        // Checks all related ports for normal operations of Apache in MAMP.
        // Calls the success handler if no errors occur otherwise calls the failure handler
        public void CheckApachePorts()
        {
            // The loop returns at the first busy port, so once a failure is reported the database
            // check and the success handler are never reached.
            List<int> lst_web = new List<int>();

            lst_web.Add(webserverport);

            foreach (int web_port in lst_web)
            {
                if (!CheckSinglePort(web_port))
                {
                    portCheckFailedHandler(webServerName, web_port);
                    return;
                }
            }

            CheckMySQLPorts();
        }

        public void CheckMySQLPorts()
        {
            List<int> lst_mysql = new List<int>();

            lst_mysql.Add(mysql);

            foreach (int mysql_port in lst_mysql)
            {
                if (!CheckSinglePort(mysql_port))
                {
                    portCheckFailedHandler(Constants.APP_MYSQL, mysql_port);
                    return;
                }
            }

            CheckSSLPorts();
        }

        public void CheckSSLPorts()
        {
            CheckSMTPPorts();
        }

        public void CheckSMTPPorts()
        {
            portCheckOKHandler();
        }

        public static bool CheckSinglePort(int port)
        {
            try
            {
                bool isPortFree = true;
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();
                foreach (IPEndPoint endPoint in ipEndPoints)
                {
                    if (endPoint.Port == port)
                    {
                        isPortFree = false;
                        return (isPortFree);
                    }
                }
                return (true);
            }
            catch (SocketException se)
            {
                Debug.WriteLine(se.Message.ToString());
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message.ToString());
            }
            return (false);

        }

        public void StartBasicCheckingPorts()
        {
            if (IsThisFree == false)
            {
                StartCheckingPorts();
                return;
            }

            // The web server port is tested first, and if it is busy the database port is not
            // tested; exactly one handler is called per run.
            if (!CheckSinglePort(webserverport))
            {
                portCheckFailedHandler(webServerName, webserverport);
            }
            else
                if (!CheckSinglePort(mysql))
            {
                portCheckFailedHandler(Constants.APP_MYSQL, mysql);
            }
            else
            {
                portCheckOKHandler();
            }
        }
    }
}
