/*
 * Wraps a single outbound TCP connection. OpenTcpConnect connects to IP and Port and starts a
 * background thread running ReceiveMsg, which decodes each chunk of up to 1024 bytes as ASCII and
 * raises TcpReceiveEvent. TcpConnectEvent reports true on a successful connect, and false when
 * connecting fails or the receive loop ends. Set IP and Port before opening; SendMsg does nothing
 * until a socket exists.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DrariRia
{
    public class Tcp_Client
    {
        private Socket tcpClient;//创建一个客户端套接字
        private Thread receiveThread;

        public event Action<string> TcpReceiveEvent;
        public event Action<bool> TcpConnectEvent;
        private string _ip = "127.0.0.1";
        public string IP
        {
            get
            {
                return _ip;
            }
            set
            {
                _ip = value;
            }
        }

        private int _port = 8500;
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        public bool OpenTcpConnect()
        {
            // IPAddress.Parse runs before the try block, so a malformed IP throws to the caller
            // instead of returning false.
            IPEndPoint point = new IPEndPoint(IPAddress.Parse(_ip), _port);//此IP端口的一个网络节点
            tcpClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                tcpClient.Connect(point);//与Socket建立连接
                receiveThread = new Thread(ReceiveMsg)
                {
                    IsBackground = true
                };
                receiveThread.Start();
                TcpConnectEvent?.Invoke(true);
                return true;
            }
            catch
            {
                tcpClient.Close();
                TcpConnectEvent?.Invoke(false);
                return false;
            }
        }

        public void CloseTcpConnect()
        {
            if (tcpClient == null)//连接为空直接跳出
                return;
            // The receive thread calls this from its own catch block, so it must not abort itself;
            // in that case only the socket is closed.
            if (receiveThread != null && receiveThread != Thread.CurrentThread)
            {
                receiveThread.Abort();
            }
            tcpClient.Close();
        }

        public void ReceiveMsg()//接收消息
        {
            try
            {
                while (true)
                {
                    byte[] result = new byte[1024];//接收数据
                    int receiveLength = tcpClient.Receive(result, result.Length, SocketFlags.None);

                    // Receive returns 0 when the peer closes the connection; aborting the current
                    // thread then jumps to the catch below, which reports false and closes the
                    // socket.
                    if (receiveLength > 0)
                    {
                        byte[] contain = new byte[receiveLength];
                        Array.Copy(result, contain, receiveLength);
                        // Each chunk is decoded on its own, so one message may arrive split over
                        // several events, or several messages may arrive in one.
                        string strResult = System.Text.Encoding.ASCII.GetString(contain);
                        TcpReceiveEvent?.Invoke(strResult);
                    }
                    else
                        receiveThread.Abort();
                    
                }
            }
            catch
            {
                TcpConnectEvent?.Invoke(false);
                CloseTcpConnect();
            }
        }

        public void SendMsg(string msg)//发送消息
        {
            if (tcpClient == null)//连接不存在，直接跳出
                return;
            byte[] sendData = System.Text.Encoding.ASCII.GetBytes(msg);//字符串进行编码
            tcpClient.Send(sendData, sendData.Length, SocketFlags.None);//发送数据
        }

        public void SendMsg(byte[] msg)
        {
            if (tcpClient == null)//连接不存在，直接跳出
                return;
            tcpClient.Send(msg);//发送数据
        }
    }
}
