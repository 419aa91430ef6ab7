/*
 * Runs a TCP listener that accepts many clients and keys them by remote IP address without the
 * port. OpenTcpListen binds the socket and starts a background accept loop, and each accepted
 * socket gets its own background receive thread that raises TcpReceiveEvent with the raw bytes.
 * dictSocket and dictThread are shared by the accept thread, the receive threads and callers, and
 * dictSocket is the lock object for both. TcpConnectEvent reports true when the listener starts
 * (with an empty IP) and for each new client, and false when a client's receive loop ends.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace DrariRia
{
   public class Tcp_Server
    {
        Thread threadWatch = null;
        Socket socketWatch = null;
        public Action<string,bool> TcpConnectEvent;
        public Action<string, byte[]> TcpReceiveEvent;
        public Dictionary<string, Socket> dictSocket = new Dictionary<string, Socket>();
        public Dictionary<string, Thread> dictThread = new Dictionary<string, Thread>();

        private string _serverIp = "127.0.0.1";
        public string ServerIp
        {
            get
            {
                return _serverIp;
            }
            set
            {
                _serverIp = value;
            }
        }

        private int _serverPort = 1234;
        public int ServerPort
        {
            get
            {
                return _serverPort;
            }

            set
            {
                _serverPort = value;
            }
        }



        public bool OpenTcpListen()
        {

            try
            {
                socketWatch = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IPAddress ip = IPAddress.Parse(_serverIp);
                IPEndPoint endPoint = new IPEndPoint(ip, _serverPort);
                // ReuseAddress has to be set before Bind to affect it, and it lets the port be
                // bound again while an earlier socket on it is still closing.
                socketWatch.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                socketWatch.Bind(endPoint);

                // Up to 16 pending connections can queue before Accept takes them.
                socketWatch.Listen(16);
                threadWatch = new Thread(WatchConnecting)
                {
                    IsBackground = true
                };
                threadWatch.Start();
                TcpConnectEvent?.Invoke("", true);
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("异常：" + e.Message, "服务器侦听", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return false;
            }
        }

        void WatchConnecting()
        {
            while (true)
            {
                Socket sokConnection = socketWatch.Accept();
                // Only the address part is kept, so a second connection from the same machine
                // replaces the first in both dictionaries, while the first connection's receive
                // thread keeps running on its own socket.
                string remoteIp = sokConnection.RemoteEndPoint.ToString().Split(':')[0];
                lock (dictSocket)
                {
                    if (!dictSocket.ContainsKey(remoteIp))
                        dictSocket.Add(remoteIp, sokConnection);
                    else
                        dictSocket[remoteIp] = sokConnection;

                    Thread threadClient = new Thread(ReceiveMsg)
                    {
                        IsBackground = true
                    };
                    // The thread starts inside the lock, so even an immediate disconnect cannot
                    // run its cleanup until this entry is stored in dictThread.
                    threadClient.Start(sokConnection);
                    if (!dictThread.ContainsKey(remoteIp))
                        dictThread.Add(remoteIp, threadClient);
                    else
                        dictThread[remoteIp] = threadClient;
                }


                TcpConnectEvent?.Invoke(remoteIp, true);

            }
        }


        void ReceiveMsg(object sokConnectionParam)
        {
            Socket sokConnection = sokConnectionParam as Socket;
            string remoteIp = sokConnection.RemoteEndPoint.ToString().Split(':')[0];
            try
            {
                while (true)
                {
                    byte[] recBuffer = new byte[1024];
                    int length = sokConnection.Receive(recBuffer);
                    if (length > 0)
                    {
                        byte[] contain = new byte[length];
                        Array.Copy(recBuffer, contain, length);
                        TcpReceiveEvent?.Invoke(remoteIp, contain);
                    }
                    else
                        Thread.CurrentThread.Abort();
                }
            }
            catch (Exception)
            {
                //线程被Abort时，lock结束处的finally会提前结束catch，故用Monitor.Enter/Exit
                Monitor.Enter(dictSocket);
                // Entries are removed only if they still hold this socket and this thread, so when
                // an older, replaced connection ends, the newer connection with the same IP stays
                // registered.
                if (dictSocket.ContainsKey(remoteIp) && dictSocket[remoteIp] == sokConnection)
                    dictSocket.Remove(remoteIp);
                if (dictThread.ContainsKey(remoteIp) && dictThread[remoteIp] == Thread.CurrentThread)
                    dictThread.Remove(remoteIp);
                Monitor.Exit(dictSocket);
                sokConnection.Close();
                TcpConnectEvent?.Invoke(remoteIp, false);
            }
        }
        public void CloseTcpConnect(string ip)
        {
            Socket sokConnection = null;
            Thread threadClient = null;
            // Entries are only read here; removing them and raising the false event is left to the
            // aborted thread's catch block in ReceiveMsg.
            lock (dictSocket)
            {
                if (dictSocket.ContainsKey(ip))
                {
                    sokConnection = dictSocket[ip];
                    threadClient = dictThread[ip];
                }
            }
            if (sokConnection != null)
            {
                threadClient.Abort();
                sokConnection.Close();
            }
        }
        public void CloseTcpListen()
        {
            // Only the accept thread and the listening socket are stopped, so clients that are
            // already connected stay connected.
            threadWatch?.Abort();
            socketWatch?.Close();
        }
        public bool SendServerMsg(string IP, string SendData)
        {
            try
            {
                // Encoding.ASCII turns any character outside ASCII into '?'.
                byte[] sendData = System.Text.Encoding.ASCII.GetBytes(SendData);
                Socket sokConnection;
                lock (dictSocket)
                {
                    if (!dictSocket.TryGetValue(IP, out sokConnection))
                        return false;
                }
                // The socket is looked up under the lock but used for sending outside it; errors
                // from a closed or reset socket are caught and returned as false.
                sokConnection.Send(sendData);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool SendServerMsg(string IP, byte[] SendData)
        {
            try
            {
                Socket sokConnection;
                lock (dictSocket)
                {
                    if (!dictSocket.TryGetValue(IP, out sokConnection))
                        return false;
                }
                sokConnection.Send(SendData);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
