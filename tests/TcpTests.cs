/*
 * Drives Tcp_Server and Tcp_Client over loopback at ports from FreePort. Their connect and receive
 * callbacks turn events into strings in one BlockingCollection per side, and Expect takes the next
 * with a 5-second limit, so each test asserts the exact sequence seen on each side. Each test
 * opens a server, connects clients, exchanges data and closes from one side, checking what both
 * sides report. Settle is called before every close and at disposal, as its comment requires.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DrariRia;
using Xunit;

namespace HM.Tests
{
    // Tcp_Server and Tcp_Client on 127.0.0.1 at a free port.
    public class TcpTests : IDisposable
    {
        /// <summary>
        /// The callbacks add from whatever thread raises them while the test thread takes, which
        /// BlockingCollection handles without further locking.
        /// </summary>
        private readonly BlockingCollection<string> serverEvents = new BlockingCollection<string>();
        private readonly BlockingCollection<string> clientEvents = new BlockingCollection<string>();

        // Under Mono 6.8 a thread aborted while it is busy (not waiting on its socket) can keep its
        // own lock, and the process aborts when that thread is finalized: the tests close
        // connections once their threads wait again, and let aborted threads end.
        private static void Settle()
        {
            Thread.Sleep(200);
        }

        public void Dispose()
        {
            // Lets threads ended by the test's last close finish before the next test starts.
            Settle();
        }

        private static int FreePort()
        {
            // Port 0 makes the system choose a free port; the listener is stopped at once and the
            // number handed to the test.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Expect(BlockingCollection<string> events, string expected)
        {
            // On a timeout the assertion names the event that never came, instead of failing on a
            // comparison with a missing value.
            Assert.True(events.TryTake(out string item, 5000), "no \"" + expected + "\" within 5 s");
            Assert.Equal(expected, item);
        }

        private Tcp_Server OpenServer(int port)
        {
            Tcp_Server server = new Tcp_Server { ServerIp = "127.0.0.1", ServerPort = port };
            // Server events carry the peer IP and decode data as ASCII; opening the listener
            // raises a connect event with an empty IP, hence the double space in the Expect below.
            server.TcpConnectEvent = (ip, connected) => serverEvents.Add("connect " + ip + " " + connected);
            server.TcpReceiveEvent = (ip, bytes) => serverEvents.Add("receive " + ip + " " + Encoding.ASCII.GetString(bytes));
            Assert.True(server.OpenTcpListen());
            Expect(serverEvents, "connect  True");
            return server;
        }

        private Tcp_Client NewClient(int port)
        {
            Tcp_Client client = new Tcp_Client { IP = "127.0.0.1", Port = port };
            // Client events carry no address, and received data arrives already as text.
            client.TcpConnectEvent += connected => clientEvents.Add("connect " + connected);
            client.TcpReceiveEvent += text => clientEvents.Add("receive " + text);
            return client;
        }

        // A client connected to the server at the port, both sides having seen the connection.
        private Tcp_Client ConnectClient(int port)
        {
            Tcp_Client client = NewClient(port);
            Assert.True(client.OpenTcpConnect());
            // Waiting for both sides ensures the server has registered the client before anything
            // is sent; each side has its own queue, so the two events are not ordered against each
            // other.
            Expect(clientEvents, "connect True");
            Expect(serverEvents, "connect 127.0.0.1 True");
            return client;
        }

        [Fact]
        public void ServerAndClient_ExchangeDataAndSeeConnectionsClose()
        {
            int port = FreePort();
            Tcp_Server server = OpenServer(port);

            Tcp_Client client = ConnectClient(port);

            // The byte and string SendMsg overloads reach the server as the same text, and both
            // server overloads address the client by IP.
            client.SendMsg(Encoding.ASCII.GetBytes("T1,OK"));
            Expect(serverEvents, "receive 127.0.0.1 T1,OK");
            client.SendMsg("T2,NG");
            Expect(serverEvents, "receive 127.0.0.1 T2,NG");
            Assert.True(server.SendServerMsg("127.0.0.1", "START"));
            Expect(clientEvents, "receive START");
            Assert.True(server.SendServerMsg("127.0.0.1", Encoding.ASCII.GetBytes("STOP")));
            Expect(clientEvents, "receive STOP");

            // Settle before a close so the threads on both ends are waiting on their sockets
            // again.
            Settle();
            client.CloseTcpConnect();
            Expect(serverEvents, "connect 127.0.0.1 False");
            // After the client closes, the server drops its entry for that IP.
            Assert.False(server.dictSocket.ContainsKey("127.0.0.1"));

            // Empties what is left in the client queue so the next Expect sees only the new
            // client's events.
            while (clientEvents.TryTake(out string stale, 200)) { }
            Tcp_Client second = ConnectClient(port);
            second.SendMsg("T3,OK");
            Expect(serverEvents, "receive 127.0.0.1 T3,OK");
            Settle();
            // A close from the server side is reported by both ends: a server disconnect event and
            // the client's connect False.
            server.CloseTcpConnect("127.0.0.1");
            Expect(serverEvents, "connect 127.0.0.1 False");
            Expect(clientEvents, "connect False");

            server.CloseTcpListen();
        }

        [Fact]
        public void TwoClientsFromOneAddress_TheNewerStaysAddressableWhenTheOlderCloses()
        {
            int port = FreePort();
            Tcp_Server server = OpenServer(port);
            Tcp_Client older = ConnectClient(port);
            Tcp_Client newer = ConnectClient(port);

            Settle();
            older.CloseTcpConnect();
            Expect(serverEvents, "connect 127.0.0.1 False");
            // dictSocket is keyed by the IP string, so both clients share one key; after the older
            // closes, the entry remains and reaches the newer connection, which receives NEXT.
            Assert.True(server.dictSocket.ContainsKey("127.0.0.1"));
            while (clientEvents.TryTake(out string stale, 200)) { }
            Assert.True(server.SendServerMsg("127.0.0.1", "NEXT"));
            Expect(clientEvents, "receive NEXT");
            newer.SendMsg("T5,OK");
            Expect(serverEvents, "receive 127.0.0.1 T5,OK");
            // An address with no connection makes SendServerMsg return false.
            Assert.False(server.SendServerMsg("127.0.0.2", "NEXT"));

            Settle();
            newer.CloseTcpConnect();
            Expect(serverEvents, "connect 127.0.0.1 False");
            server.CloseTcpListen();
        }

        [Fact]
        public void ClientWhereNobodyListens_GetsFalse()
        {
            Tcp_Client client = NewClient(FreePort());

            // With nothing listening the connect returns false and still raises connect False.
            Assert.False(client.OpenTcpConnect());
            Expect(clientEvents, "connect False");
        }

        [Fact]
        public void CloseTcpListen_RefusesNewClientsAndTheProcessLivesOn()
        {
            int port = FreePort();
            Tcp_Server server = OpenServer(port);
            Tcp_Client client = ConnectClient(port);

            Settle();
            // Stopping the listener refuses new clients, while the connection accepted earlier
            // still sends, is received and is seen closing.
            server.CloseTcpListen();
            Settle();

            Assert.False(NewClient(port).OpenTcpConnect());
            Expect(clientEvents, "connect False");
            client.SendMsg("T4,OK");
            Expect(serverEvents, "receive 127.0.0.1 T4,OK");
            Settle();
            client.CloseTcpConnect();
            Expect(serverEvents, "connect 127.0.0.1 False");
        }
    }
}
