using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace LorroZo.Sockets.Tests
{
    public class ClientTests : GlobalStateTest
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly List<QSSTCPClient> _clients = new List<QSSTCPClient>();
        private readonly BlockingCollection<GlobalObjects.TCPSocketKeys> _connected = new BlockingCollection<GlobalObjects.TCPSocketKeys>();
        private readonly BlockingCollection<TELTANORCommandPacket> _sent = new BlockingCollection<TELTANORCommandPacket>();
        private readonly BlockingCollection<TELTANORCommandPacket> _received = new BlockingCollection<TELTANORCommandPacket>();
        private readonly BlockingCollection<Exception> _errors = new BlockingCollection<Exception>();
        private readonly BlockingCollection<string> _disconnected = new BlockingCollection<string>();
        private readonly BlockingCollection<string> _status = new BlockingCollection<string>();

        private QSSTCPClient NewClient()
        {
            var client = new QSSTCPClient();
            client.ClientConnected += (sender, keys) => _connected.Add(keys);
            client.ClientSocketError += (sender, error) => _errors.Add(error);
            client.ClientDisconnected += (sender, msg) => _disconnected.Add(msg);
            client.ClientStatusUpdate += (sender, msg) => _status.Add(msg);
            _clients.Add(client);
            return client;
        }

        private static T Next<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T item, Wait), "no event came");
            return item;
        }

        // Connects to the stand-in server, waits until the key exchange has ended, and from then on collects the data sent and received.
        private QSSTCPClient ConnectWithKeys(StandInServer server)
        {
            QSSTCPClient client = NewClient();
            client.Connect("127.0.0.1", server.Port, null);
            Next(_connected);
            Next(_connected);
            client.DataSent += (sender, packet) => _sent.Add(packet);
            client.DataReceived += (sender, packet) => _received.Add(packet);
            return client;
        }

        // Connects the client to a fake server and hands back the server's end of the connection.
        private static TcpClient Accept(QSSTCPClient client)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                client.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, null);
                return listener.AcceptTcpClient();
            }
            finally
            {
                listener.Stop();
            }
        }

        // Plays a server's version step and acknowledgement, announcing numKeys keys, and hands back the server's end of the connection.
        private TcpClient Handshake(QSSTCPClient client, int numKeys)
        {
            TcpClient peer = Accept(client);
            peer.GetStream().ReadTimeout = (int)Wait.TotalMilliseconds;
            Write(peer, new TELTANORCommandInfo("QCC", "CALVELIX", "VERSION", "01", "01", "00", "0100Fake server", false, false).ToString());
            Read(peer);
            Write(peer, new TELTANORCommandInfo("QCC", "CALVELIX", "VERSION", "01", "01", "01", "{-#-S-#-#-E-#-}-000001" + numKeys.ToString("0000"), false, false).ToString());
            Next(_connected);
            return peer;
        }

        private static void Write(TcpClient peer, string text)
        {
            byte[] bytes = modGlobal.StringToByteArrayASCII(text);
            peer.GetStream().Write(bytes, 0, bytes.Length);
        }

        private static TELTANORCommandInfo Read(TcpClient peer)
        {
            byte[] buffer = new byte[TELTANORDataPacketBase.DEFAULT_PACKET_SIZE];
            int count = peer.GetStream().Read(buffer, 0, buffer.Length);
            return new TELTANORCommandInfo(modGlobal.ByteArrayToString(buffer[..count]));
        }

        public override void Dispose()
        {
            foreach (QSSTCPClient client in _clients)
            {
                client.StopListening();
                client.StopProcessing();
                client.ClientSocket?.Close();
            }
            base.Dispose();
        }

        [Fact]
        public void ConnectTakesServerVersionSentinelsAndKeyCount()
        {
            using var server = new StandInServer();
            QSSTCPClient client = NewClient();

            Assert.NotEqual(string.Empty, client.Connect("127.0.0.1", server.Port, null));

            GlobalObjects.TCPSocketKeys keys = Next(_connected);
            Assert.Equal("0100", keys.SERVER_VERSION);
            Assert.StartsWith("CALVELIX", keys.SERVER_VERSION_INFO);
            Assert.Equal("{#S#", keys.StartSentinel);
            Assert.Equal("#E#}", keys.EndSentinel);
            Assert.Equal(StandInServer.Keys.Length, keys.NumKeys);
        }

        [Fact]
        public void KeyExchangePicksTwoKeysOfTheServerFile()
        {
            using var server = new StandInServer();
            QSSTCPClient client = NewClient();
            client.Connect("127.0.0.1", server.Port, null);
            Next(_connected);

            GlobalObjects.TCPSocketKeys keys = Next(_connected);
            Assert.Contains(keys.KeyString1.TrimEnd(), StandInServer.Keys);
            Assert.Contains(keys.KeyString2.TrimEnd(), StandInServer.Keys);
            Assert.False(client.ProcessEncryptionKeys);
        }

        [Fact]
        public void KeyExchangeWithOneKeyRequestsThatKey()
        {
            using TcpClient peer = Handshake(NewClient(), 1);
            TELTANORCommandInfo keyFileRequest = Read(peer);
            Assert.Equal("0201", keyFileRequest.Cmd + keyFileRequest.OPT);
            Write(peer, new TELTANORCommandInfo("QCC", "QCC", "GENERAL", "02", "01", "00", "ONLYKEY001", false, false).ToString()
                + new TELTANORCommandInfo("QCC", "QCC", "GENERAL", "02", "03", "00", " ", false, false).ToString());

            TELTANORCommandInfo request = Read(peer);
            Assert.Equal(new[] { "02", "02", "00010001" }, new[] { request.Cmd, request.OPT, request.Message });
        }

        [Fact]
        public void EncryptedCommandIsSentAndAnsweredInClear()
        {
            using var server = new StandInServer();
            QSSTCPClient client = ConnectWithKeys(server);

            Assert.True(client.SendToServer(new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.ApplicationCommand,
                "QCC", "QCC", "GENERAL", "05", "01", "", "Hello encrypted world", true, false)));

            Assert.Equal("05", Next(_sent).Cmd);
            TELTANORCommandPacket answer = Next(_received);
            Assert.Equal(new[] { "05", "01", "00", "Y" }, new[] { answer.Cmd, answer.Opt, answer.Status, answer.CommandInfo.Encrypt });
            Assert.Equal("Hello encrypted world", answer.Message);
        }

        [Fact]
        public void LongMessageWithRunsComesBackCompressedAndWhole()
        {
            using var server = new StandInServer();
            QSSTCPClient client = ConnectWithKeys(server);
            string text = "Totals" + new string('-', 300) + "end" + new string('=', 40) + "!";

            client.SendToServer(new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.ApplicationCommand,
                "QCC", "QCC", "GENERAL", "06", "01", "", text, true, false));

            TELTANORCommandPacket answer = Next(_received);
            Assert.Equal(text, answer.Message);
            Assert.True(int.Parse(answer.CommandInfo.CompressedLength) < text.Length);
        }

        [Fact]
        public void PacketsBehindOneWhoseHandlerThrowsStillArrive()
        {
            QSSTCPClient client = NewClient();
            client.ProcessEncryptionKeys = false;
            client.DataReceived += (sender, packet) =>
            {
                _received.Add(packet);
                throw new InvalidOperationException("handler failed");
            };
            using TcpClient peer = Handshake(client, 16);

            Write(peer, new TELTANORCommandInfo("QCC", "QCC", "GENERAL", "05", "01", "00", "first", false, false).ToString()
                + new TELTANORCommandInfo("QCC", "QCC", "GENERAL", "05", "01", "00", "second", false, false).ToString());

            Assert.Equal("first", Next(_received).Message);
            Assert.Equal("second", Next(_received).Message);
        }

        [Fact]
        public void ServerStopRaisesClientDisconnected()
        {
            var server = new StandInServer();
            ConnectWithKeys(server);

            server.Dispose();

            Assert.NotNull(Next(_disconnected));
        }

        [Fact]
        public void ConnectWithoutListenerReportsSocketException()
        {
            QSSTCPClient client = NewClient();

            Assert.Equal(string.Empty, client.Connect("127.0.0.1", StandInServer.FreePort(), null));
            Assert.StartsWith("SocketException: ", Next(_status));
        }

        [Fact]
        public void OtherStatusAtVersionStepRaisesSocketError()
        {
            using TcpClient peer = Accept(NewClient());
            byte[] busy = new TELTANORCommandInfo("QCC", "CALVELIX", "VERSION", "01", "01", "09", "Server busy", false, false).GetBytes();
            peer.GetStream().Write(busy, 0, busy.Length);

            Exception error = Next(_errors);
            Assert.IsType<ApplicationException>(error);
            Assert.Equal("Server busy", error.Message);
        }

        [Fact]
        public void ClientsAreEqualOnlyWithTheSameHandle()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                QSSTCPClient first = NewClient();
                QSSTCPClient second = NewClient();
                first.Connect("127.0.0.1", port, null);
                second.Connect("127.0.0.1", port, null);

                Assert.True(first.Equals(first));
                Assert.False(first.Equals(second));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
