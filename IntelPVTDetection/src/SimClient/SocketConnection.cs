/*
 * Holds two TCP connections to the loopback address, one to the server port and one to the module
 * port, and passes raw byte arrays over each with blocking Send and Receive calls. Each
 * connection's sockets are created only in its Connect method, so ConnectServer or ConnectClient
 * must run before that connection's send, receive or disconnect methods. The shared _remoteEP
 * field holds whichever endpoint was connected last.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace SimClient
{
    public class SocketConnection
    {
        private const string HOST_ADDR = "127.0.0.1";   
        private const int SERVER_PORT = 2322;   
        private const int TPM_PORT = 2321;
        private readonly IPAddress _ipAddress = IPAddress.Parse(HOST_ADDR);
        private Socket _serverSender;
        private Socket _tpmSender; 
        private IPEndPoint _remoteEP;

        public void ConnectServer()
        {
            _remoteEP = new IPEndPoint(_ipAddress, SERVER_PORT);
            if (_serverSender != null) _serverSender.Close();
            _serverSender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try { _serverSender.Connect(_remoteEP); }
            catch { _serverSender.Close(); throw; }
        }

        public void ConnectClient()
        {
            _remoteEP = new IPEndPoint(_ipAddress, TPM_PORT);
            if (_tpmSender != null) _tpmSender.Close();
            _tpmSender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try { _tpmSender.Connect(_remoteEP); }
            catch { _tpmSender.Close(); throw; }
        }

        public int SendData(byte[] data)
        {
            return _tpmSender.Send(data);
        }

        public int SendServerData(byte[] data)
        {
            return _serverSender.Send(data);
        }

        /// <summary>
        /// Receive fills the caller's buffer from index 0 and returns the number of bytes read,
        /// which can be fewer than the buffer length; the ref array itself is never reassigned.
        /// </summary>
        public int GetServerResponse(ref byte[] response)
        {
            return _serverSender.Receive(response);
        }

        public int GetResponse(ref byte[] response)
        {
            return _tpmSender.Receive(response);
        }

        public void DisconnectServer()
        {
            _serverSender.Close();
        }

        public void DisconnectTPM ()
        {
            _tpmSender.Close();
        } 
    }
}
