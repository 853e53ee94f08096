/*
 * Makes one TCP connection attempt at a time, driven by a Chore. When the attempt succeeds, it
 * wraps the connected client in a channel. Either way, it dispatches a Connected message to
 * TargetId carrying the channel or the error. While an attempt runs, IsConnecting is true and
 * further attempts are refused.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using UnityEngine;

namespace Melvezo {
    public class PipeChannelConnector {
        /// <summary>
        /// Success is true exactly when Channel is set. ErrorMessage holds the exception message
        /// when connecting failed.
        /// </summary>
        public class Connected : MessageBase {
            public bool Success;
            public TcpChannel Channel;
            public string ErrorMessage;
        }

        public PipeChannelConnector() {
        }

        public bool IsConnecting { get { return connectChore != null; } }
        public TcpChannel Channel { get; private set; }
        public string ServerName;
        public int TargetPort;
        public string TargetId;
        TcpClient tcpClient;
        Chore connectChore;

        public bool InitiateConnect() {
            return InitiateConnect(ServerName, TargetPort, TargetId);
        }

        /// <summary>
        /// Stores the target in the public fields, so the overload without parameters can retry the
        /// same target.
        /// </summary>
        public bool InitiateConnect(string serverName, int port, string id) {
            if (connectChore != null) {
                Debug.LogWarning("TcpChannelConnector.InitiateConnect(): Already trying to connect");
                return false;
            }

            ServerName = serverName;
            TargetPort = port;
            TargetId = id;
            connectChore = Chore.Execute(ConnectChore);
            return true;
        }

        public void Cancel() {
            Cleanup();
        }

        /// <summary>
        /// Acts only while an attempt is running. It stops the chore and closes the unfinished
        /// client, and no Connected message is sent.
        /// </summary>
        public void Cleanup() {
            if (connectChore == null) return;

            connectChore.Reset();
            connectChore = null;

            if(tcpClient != null) {
                tcpClient.Close();
                tcpClient = null;
            }

            Channel = null;
        }

        /// <summary>
        /// Waits on the callback until BeginConnect completes. If BeginConnect threw, it yields
        /// null and skips EndConnect, so the message reports failure.
        /// </summary>
        IEnumerator ConnectChore() {
            tcpClient = new TcpClient();
            Channel = null;
            var wait = WaitFor.AsyncCallback();
            string errorMsg = null;
            try {
                tcpClient.BeginConnect(ServerName, TargetPort, wait, null);
            }
            catch (Exception e) {
                Debug.LogException(e);
                errorMsg = e.Message;
            }
            yield return errorMsg == null ? (object)wait : null;

            try {
                if (errorMsg == null) tcpClient.EndConnect(wait.Result);
            }
            catch (Exception e) {
                errorMsg = e.Message;
            }

            if (tcpClient.Connected) {
                // client is already connected.
                Channel = new TcpChannel();
                Channel.Initialize(TargetId, tcpClient, true);
                tcpClient = null; // transit the ownership
            }

            Cord.Dispatch(new Connected { Success = Channel != null, ErrorMessage = errorMsg, Channel = Channel }, TargetId);
            connectChore = null;
        }
    }
}
