using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Net.Sockets;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace LorroZo.Sockets
{
    public partial class QSSTCPClient : IEquatable<QSSTCPClient>
    {

        // This class defines TCP Client class that is used to connect to a CALVELIX Block TCP Socket Service
        // • The class implements methods for connecting, reading, and writing over a TCP Client Socket.
        // • The class encapsulates the encrypted output of data to TCP Socket
        // • The object also maintains a PropertyBag for storing parameters related to the Socket connection, i.e. ServerIP, Port
        // • The object implements internal Delegate functions that allow a Client application to register event handlers for the following events:
        // (ClientStatusUpdates, DataSent, DataReceived, SocketError, ClientConnected, ClientDisconnected)

        #region "Class Variables"

        // Client Socket Variables
        private TcpClient _clientSocket;
        private Thread _listenerThread;
        private Thread _processorThread;

        private Boolean _stopListening = false;
        private Boolean _stopProcessing = false;

        private String _server;
        private Int32 _port;

        private object _bufferLock = new object();
        private object _listenLock = new object();
        private object _disconnectLock = new object();

        private ConcurrentQueue<string> _dataBuffer = new ConcurrentQueue<string>();
        private Int32 _packetsReceivedCount = 0;

        private object _dataQueueLock = new object();
        private String _ServerVersion;
        private String _ServerVersionInfo;
        private Boolean _ProcessSentinels;
        private Boolean _ProcessEncryptionKeys;

        // True until the server version exchange after connecting has completed
        private Boolean _initializing = true;

        #endregion

        #region "Class Properties"

        public String ServerVersion
        {
            get
            {
                return _ServerVersion;
            }
            set
            {
                _ServerVersion = value;
            }
        }

        public String ServerVersionInfo
        {
            get
            {
                return _ServerVersionInfo;
            }
            set
            {
                _ServerVersionInfo = value;
            }
        }

        public Boolean ProcessSentinels
        {
            get
            {
                return _ProcessSentinels;
            }
            set
            {
                _ProcessSentinels = value;
            }
        }

        public Boolean ProcessEncryptionKeys
        {
            get
            {
                return _ProcessEncryptionKeys;
            }
            set
            {
                _ProcessEncryptionKeys = value;
            }
        }

        public String StartSentinel
        {
            get
            {
                return modGlobal.GlobalSocketKeys.StartSentinel;
            }
            set
            {
                modGlobal.GlobalSocketKeys.StartSentinel = value;
            }
        }
        public String EndSentinel
        {
            get
            {
                return modGlobal.GlobalSocketKeys.EndSentinel;
            }
            set
            {
                modGlobal.GlobalSocketKeys.EndSentinel = value;
            }
        }

        public TcpClient ClientSocket
        {
            get
            {
                return this._clientSocket;
            }
        }

        public Int32 SentinelLength
        {
            get
            {
                //returns the length of the start sentinel, or 0 if none is specified
                int sentinel_len = 0;
                if (!(String.IsNullOrEmpty(StartSentinel)))
                {
                    sentinel_len = StartSentinel.Length;
                }
                return sentinel_len;
            }
        }

        public String Handle
        {
            get
            {
                String h;
                if (this._clientSocket != null)
                {
                    h = _clientSocket.Client.Handle.ToString();
                }
                else
                {
                    h = string.Empty;
                }

                return h;
            }
        }
        public String Server
        {
            get
            {
                return this._server;
            }
        }

        public Int32 Port
        {
            get
            {
                return this._port;
            }
        }
        #endregion

        public QSSTCPClient() : base()
        {
            ProcessSentinels = true;
            this.ProcessEncryptionKeys = true;
        }

        public delegate void ClientStatusUpdateEventHandler(QSSTCPClient sender, String msg);

        public delegate void DataSentEventHandler(QSSTCPClient sender, TELTANORCommandPacket msg);

        public delegate void DataReceivedEventHandler(QSSTCPClient sender, TELTANORCommandPacket msg);

        public delegate void ClientSocketErrorEventHandler(QSSTCPClient sender, Exception info);

        public delegate void ClientConnectedEventHandler(QSSTCPClient sender, GlobalObjects.TCPSocketKeys socketInfo);

        public delegate void ClientDisconnectedEventHandler(QSSTCPClient sender, String msg);

        private ClientStatusUpdateEventHandler ClientStatusUpdateEvent;

        public event ClientStatusUpdateEventHandler ClientStatusUpdate
        {
            add
            {
                ClientStatusUpdateEventHandler ClientStatusUpdateEventHandler_Old = ClientStatusUpdateEvent;
                ClientStatusUpdateEventHandler ClientStatusUpdateEventHandler_Tmp;
                do
                {
                    ClientStatusUpdateEventHandler_Tmp = ClientStatusUpdateEventHandler_Old;
                    ClientStatusUpdateEventHandler ClientStatusUpdateEventHandler_New = (ClientStatusUpdateEventHandler)Delegate.Combine(ClientStatusUpdateEventHandler_Tmp, value);
                    ClientStatusUpdateEventHandler_Old = Interlocked.CompareExchange(ref ClientStatusUpdateEvent, ClientStatusUpdateEventHandler_New, ClientStatusUpdateEventHandler_Tmp);
                }
                while (ClientStatusUpdateEventHandler_Old != ClientStatusUpdateEventHandler_Tmp);
            }
            remove
            {
                ClientStatusUpdateEventHandler ClientStatusUpdateEventHandler_Old = ClientStatusUpdateEvent;
                ClientStatusUpdateEventHandler ClientStatusUpdateEventHandler_Tmp;
                do
                {
                    ClientStatusUpdateEventHandler_Tmp = ClientStatusUpdateEventHandler_Old;
                    ClientStatusUpdateEventHandler ClientStatusUpdateEventHandler_New = (ClientStatusUpdateEventHandler)Delegate.Remove(ClientStatusUpdateEventHandler_Tmp, value);
                    ClientStatusUpdateEventHandler_Old = Interlocked.CompareExchange(ref ClientStatusUpdateEvent, ClientStatusUpdateEventHandler_New, ClientStatusUpdateEventHandler_Tmp);
                }
                while (ClientStatusUpdateEventHandler_Old != ClientStatusUpdateEventHandler_Tmp);
            }
        }

        private DataSentEventHandler DataSentEvent;

        public event DataSentEventHandler DataSent
        {
            add
            {
                DataSentEventHandler DataSentEventHandler_Old = DataSentEvent;
                DataSentEventHandler DataSentEventHandler_Tmp;
                do
                {
                    DataSentEventHandler_Tmp = DataSentEventHandler_Old;
                    DataSentEventHandler DataSentEventHandler_New = (DataSentEventHandler)Delegate.Combine(DataSentEventHandler_Tmp, value);
                    DataSentEventHandler_Old = Interlocked.CompareExchange(ref DataSentEvent, DataSentEventHandler_New, DataSentEventHandler_Tmp);
                }
                while (DataSentEventHandler_Old != DataSentEventHandler_Tmp);
            }
            remove
            {
                DataSentEventHandler DataSentEventHandler_Old = DataSentEvent;
                DataSentEventHandler DataSentEventHandler_Tmp;
                do
                {
                    DataSentEventHandler_Tmp = DataSentEventHandler_Old;
                    DataSentEventHandler DataSentEventHandler_New = (DataSentEventHandler)Delegate.Remove(DataSentEventHandler_Tmp, value);
                    DataSentEventHandler_Old = Interlocked.CompareExchange(ref DataSentEvent, DataSentEventHandler_New, DataSentEventHandler_Tmp);
                }
                while (DataSentEventHandler_Old != DataSentEventHandler_Tmp);
            }
        }

        private DataReceivedEventHandler DataReceivedEvent;

        public event DataReceivedEventHandler DataReceived
        {
            add
            {
                DataReceivedEventHandler DataReceivedEventHandler_Old = DataReceivedEvent;
                DataReceivedEventHandler DataReceivedEventHandler_Tmp;
                do
                {
                    DataReceivedEventHandler_Tmp = DataReceivedEventHandler_Old;
                    DataReceivedEventHandler DataReceivedEventHandler_New = (DataReceivedEventHandler)Delegate.Combine(DataReceivedEventHandler_Tmp, value);
                    DataReceivedEventHandler_Old = Interlocked.CompareExchange(ref DataReceivedEvent, DataReceivedEventHandler_New, DataReceivedEventHandler_Tmp);
                }
                while (DataReceivedEventHandler_Old != DataReceivedEventHandler_Tmp);
            }
            remove
            {
                DataReceivedEventHandler DataReceivedEventHandler_Old = DataReceivedEvent;
                DataReceivedEventHandler DataReceivedEventHandler_Tmp;
                do
                {
                    DataReceivedEventHandler_Tmp = DataReceivedEventHandler_Old;
                    DataReceivedEventHandler DataReceivedEventHandler_New = (DataReceivedEventHandler)Delegate.Remove(DataReceivedEventHandler_Tmp, value);
                    DataReceivedEventHandler_Old = Interlocked.CompareExchange(ref DataReceivedEvent, DataReceivedEventHandler_New, DataReceivedEventHandler_Tmp);
                }
                while (DataReceivedEventHandler_Old != DataReceivedEventHandler_Tmp);
            }
        }

        private ClientSocketErrorEventHandler ClientSocketErrorEvent;

        public event ClientSocketErrorEventHandler ClientSocketError
        {
            add
            {
                ClientSocketErrorEventHandler ClientSocketErrorEventHandler_Old = ClientSocketErrorEvent;
                ClientSocketErrorEventHandler ClientSocketErrorEventHandler_Tmp;
                do
                {
                    ClientSocketErrorEventHandler_Tmp = ClientSocketErrorEventHandler_Old;
                    ClientSocketErrorEventHandler ClientSocketErrorEventHandler_New = (ClientSocketErrorEventHandler)Delegate.Combine(ClientSocketErrorEventHandler_Tmp, value);
                    ClientSocketErrorEventHandler_Old = Interlocked.CompareExchange(ref ClientSocketErrorEvent, ClientSocketErrorEventHandler_New, ClientSocketErrorEventHandler_Tmp);
                }
                while (ClientSocketErrorEventHandler_Old != ClientSocketErrorEventHandler_Tmp);
            }
            remove
            {
                ClientSocketErrorEventHandler ClientSocketErrorEventHandler_Old = ClientSocketErrorEvent;
                ClientSocketErrorEventHandler ClientSocketErrorEventHandler_Tmp;
                do
                {
                    ClientSocketErrorEventHandler_Tmp = ClientSocketErrorEventHandler_Old;
                    ClientSocketErrorEventHandler ClientSocketErrorEventHandler_New = (ClientSocketErrorEventHandler)Delegate.Remove(ClientSocketErrorEventHandler_Tmp, value);
                    ClientSocketErrorEventHandler_Old = Interlocked.CompareExchange(ref ClientSocketErrorEvent, ClientSocketErrorEventHandler_New, ClientSocketErrorEventHandler_Tmp);
                }
                while (ClientSocketErrorEventHandler_Old != ClientSocketErrorEventHandler_Tmp);
            }
        }

        private ClientConnectedEventHandler ClientConnectedEvent;

        public event ClientConnectedEventHandler ClientConnected
        {
            add
            {
                ClientConnectedEventHandler ClientConnectedEventHandler_Old = ClientConnectedEvent;
                ClientConnectedEventHandler ClientConnectedEventHandler_Tmp;
                do
                {
                    ClientConnectedEventHandler_Tmp = ClientConnectedEventHandler_Old;
                    ClientConnectedEventHandler ClientConnectedEventHandler_New = (ClientConnectedEventHandler)Delegate.Combine(ClientConnectedEventHandler_Tmp, value);
                    ClientConnectedEventHandler_Old = Interlocked.CompareExchange(ref ClientConnectedEvent, ClientConnectedEventHandler_New, ClientConnectedEventHandler_Tmp);
                }
                while (ClientConnectedEventHandler_Old != ClientConnectedEventHandler_Tmp);
            }
            remove
            {
                ClientConnectedEventHandler ClientConnectedEventHandler_Old = ClientConnectedEvent;
                ClientConnectedEventHandler ClientConnectedEventHandler_Tmp;
                do
                {
                    ClientConnectedEventHandler_Tmp = ClientConnectedEventHandler_Old;
                    ClientConnectedEventHandler ClientConnectedEventHandler_New = (ClientConnectedEventHandler)Delegate.Remove(ClientConnectedEventHandler_Tmp, value);
                    ClientConnectedEventHandler_Old = Interlocked.CompareExchange(ref ClientConnectedEvent, ClientConnectedEventHandler_New, ClientConnectedEventHandler_Tmp);
                }
                while (ClientConnectedEventHandler_Old != ClientConnectedEventHandler_Tmp);
            }
        }

        private ClientDisconnectedEventHandler ClientDisconnectedEvent;

        public event ClientDisconnectedEventHandler ClientDisconnected
        {
            add
            {
                ClientDisconnectedEventHandler ClientDisconnectedEventHandler_Old = ClientDisconnectedEvent;
                ClientDisconnectedEventHandler ClientDisconnectedEventHandler_Tmp;
                do
                {
                    ClientDisconnectedEventHandler_Tmp = ClientDisconnectedEventHandler_Old;
                    ClientDisconnectedEventHandler ClientDisconnectedEventHandler_New = (ClientDisconnectedEventHandler)Delegate.Combine(ClientDisconnectedEventHandler_Tmp, value);
                    ClientDisconnectedEventHandler_Old = Interlocked.CompareExchange(ref ClientDisconnectedEvent, ClientDisconnectedEventHandler_New, ClientDisconnectedEventHandler_Tmp);
                }
                while (ClientDisconnectedEventHandler_Old != ClientDisconnectedEventHandler_Tmp);
            }
            remove
            {
                ClientDisconnectedEventHandler ClientDisconnectedEventHandler_Old = ClientDisconnectedEvent;
                ClientDisconnectedEventHandler ClientDisconnectedEventHandler_Tmp;
                do
                {
                    ClientDisconnectedEventHandler_Tmp = ClientDisconnectedEventHandler_Old;
                    ClientDisconnectedEventHandler ClientDisconnectedEventHandler_New = (ClientDisconnectedEventHandler)Delegate.Remove(ClientDisconnectedEventHandler_Tmp, value);
                    ClientDisconnectedEventHandler_Old = Interlocked.CompareExchange(ref ClientDisconnectedEvent, ClientDisconnectedEventHandler_New, ClientDisconnectedEventHandler_Tmp);
                }
                while (ClientDisconnectedEventHandler_Old != ClientDisconnectedEventHandler_Tmp);
            }
        }

        #region  "Public and Private Methods"

        private void StartListening()
        {

            // This subroutine starts listening on the socket only if it is not already listening.
            // Note: One socket can have only one listening thread

            this._stopListening = false;

            if (this._listenerThread == null)
            {
                this._listenerThread = new Thread(Listen);
                this._listenerThread.Name = "TELTANORSocketListener";
                this._listenerThread.IsBackground = true;
                this._listenerThread.Start();
            }
        }

        private void Listen()
        {
            // This thread listens on the open network socket.
            // The first responses after connecting are used to exchange the server version.
            // After that, received data is read and pushed onto the processing buffer
            // until it can be processed by the buffer processor thread.

            string responseText = string.Empty;
            int recvQueueLen = 0;
            byte[] recvBytes = new byte[TELTANORDataPacketBase.DEFAULT_PACKET_SIZE];

            while (!this._stopListening)
            {
                try
                {

                    recvQueueLen = this._clientSocket.GetStream().Read(recvBytes, 0, recvBytes.Length);

                    byte[] recvBuffer = new byte[recvQueueLen];

                    Array.Copy(recvBytes, recvBuffer, recvQueueLen);

                    if (_initializing)
                    {
                        //This section tests server version for after initial connection

                        responseText = modGlobal.ByteArrayToString(recvBuffer);
                        var response = new TELTANORCommandInfo(responseText);

                        switch (response.Status)
                        {
                            case "00":

                                //This section stores the server version and replies
                                //with the session id.

                                string sessionid = modGlobal.GlobalSocketKeys.SessionID + "WCF is great";
                                this.ServerVersion = response.Message.Substring(0, 4);
                                this.ServerVersionInfo = response.Message.Substring(4);
                                var p = new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.Command, "QQCC", "QCC", "XDS", response.Cmd, response.OPT, response.Status, sessionid);
                                this.SendToServer(p);

                                break;

                            case "01":

                                // This section is the acknowledgement from the above

                                _initializing = false;

                                var sk = ProcessFirstResponse(responseText);
                                sk.SERVER_VERSION = this.ServerVersion;
                                sk.SERVER_VERSION_INFO = this.ServerVersionInfo;

                                var ccea = this.ClientConnectedEvent;
                                if (ccea != null)
                                {
                                    ccea(this, sk);
                                }

                                if (this.ProcessEncryptionKeys)
                                {
                                    CheckKeyFile();
                                }
                                break;

                            default:

                                //This section is the catch-all when for errors from above

                                this._stopListening = true;

                                var csa = this.ClientStatusUpdateEvent;
                                if (csa != null)
                                {
                                    csa(this, "Connection problem: {" + Strings.Trim(response.Message));
                                }

                                //This subroutine initializes the event to notify delegated subscribers that
                                //an error occurred with the client socket.
                                var cea = this.ClientSocketErrorEvent;
                                if (cea != null)
                                {
                                    cea(this, new ApplicationException(Strings.Trim(response.Message)));
                                }

                                break;
                        }

                    }
                    else
                    {
                        if (recvQueueLen == 0)
                        {
                            // The remote side closed the connection
                            this._stopListening = true;
                            var cdz = this.ClientDisconnectedEvent;
                            if (cdz != null)
                            {
                                cdz(this, "Socket disconnected");
                            }
                            break;
                        }

                        // This section pushes the received bytes onto the process queue.
                        PushBytesToBuffer(recvBuffer);
                    }
                }
                //Begin error handling section

                catch (ArgumentNullException e)
                {
                    ProjectData.SetProjectError(e);
                    this._stopListening = true;
                    var csa1 = this.ClientStatusUpdateEvent;
                    if (csa1 != null)
                    {
                        csa1(this, "ArgumentNullException: {" + e.Message);
                    }

                    //This subroutine initializes the event to notify delegated subscribers that
                    // an error occurred with the client socket.
                    var cea1 = this.ClientSocketErrorEvent;
                    if (cea1 != null)
                    {
                        cea1(this, e);
                    }

                    ProjectData.ClearProjectError();
                }
                catch (SocketException e)
                {
                    ProjectData.SetProjectError(e);
                    this._stopListening = true;
                    var csa2 = this.ClientStatusUpdateEvent;
                    if (csa2 != null)
                    {
                        csa2(this, "SocketException: " + e.Message);
                    }

                    //This subroutine initializes the event to notify delegated subscribers that
                    // an error occurred with the client socket.
                    var cea2 = this.ClientSocketErrorEvent;
                    if (cea2 != null)
                    {
                        cea2(this, e);
                    }

                    ProjectData.ClearProjectError();
                }
                catch (Exception e)
                {
                    ProjectData.SetProjectError(e);
                    this._stopListening = true;
                    var csa3 = this.ClientStatusUpdateEvent;
                    if (csa3 != null)
                    {
                        csa3(this, "Exception: {Socket disconnected}");
                    }

                    //This subroutine initializes the event to notify delegated subscribers that
                    // an error occurred with the client socket.
                    var cea3 = this.ClientSocketErrorEvent;
                    if (cea3 != null)
                    {
                        cea3(this, e);
                    }

                    //This subroutine initializes the event to notify delegated subscribers that
                    // the client socket has been disconnected.
                    var cda = this.ClientDisconnectedEvent;
                    if (cda != null)
                    {
                        cda(this, e.Message);
                    }

                    ProjectData.ClearProjectError();
                }
                //End error handling section

            }

        }

        public void StopListening()
        {
            try
            {
                Monitor.Enter(this._listenLock);
                this._stopListening = true;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
            finally
            {
                Monitor.Exit(this._listenLock);
            }
        }

        private void PushBytesToBuffer(byte[] dataBytes)
        {

            // This message is the boundry for the processing queue.  It accepts a byte buffer
            // and pushes it onto the process queue for removal and processing during next interval.

            // PARAMETERS
            // • dataBytes() - This parameter is an array of bytes representing the byte buffer to
            // enqueue.

            // REMARKS
            // • This message is called by the Listen thread to push data onto the processing queue.

            // Example producer/consumer queue implemented using concurrent queue
            try
            {
                if (dataBytes == null)
                {
                    return;
                }

                int dataBytesLength = dataBytes.Length;
                if (dataBytesLength <= 0)
                {
                    return;
                }

                var byteBlockCopy = new byte[dataBytesLength];

                Array.Copy(dataBytes, byteBlockCopy, dataBytesLength);

                string strDataBytes = modGlobal.ByteArrayToString(byteBlockCopy);

                this._dataBuffer.Enqueue(strDataBytes);

                StartBufferProcessor();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        private void StartBufferProcessor()
        {

            // This subroutine starts the buffer processor only if it is not already running.

            // <b>Note</b> - One socket can have only one processing thread

            this._stopProcessing = false;

            if (this._processorThread == null || !this._processorThread.IsAlive)
            {
                this._processorThread = new Thread(ProcessSocketBuffer);
                this._processorThread.Name = "TELTANORSocketProcessor";
                this._processorThread.IsBackground = true;
                this._processorThread.Start();
            }
        }

        private void ProcessSocketBuffer()
        {
            // This thread listens checks the global queue for unprocessed buffers.
            // It reads the inbound buffers and if needed checks if the buffer is a fragment.
            // Fragmented buffers are stored locally until the network command packet has
            // all of the bytes from the socket.  Complete packets are then delegated up for
            // processing if a handler has been registered.

            try
            {

                string recvBuffer = string.Empty; //Incomplete Inbound Buffer
                TELTANORCommandPacket cpacket;
                int termPos = -1;

                while (!this._stopProcessing)
                {

                    while (this._dataBuffer.Count > 0)
                    {

                        string rData = string.Empty;
                        this._dataBuffer.TryDequeue(out rData);

                        recvBuffer += rData;

                        termPos = recvBuffer.IndexOf(this.EndSentinel);
                        while (termPos >= 0)
                        {

                            termPos += this.EndSentinel.Length; //includes the ending sentinel size

                            string packetBuffer = recvBuffer.Substring(0, termPos);

                            cpacket = new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.Data, packetBuffer);

                            this._packetsReceivedCount += 1;

                            try
                            {
                                var csa = this.ClientStatusUpdateEvent;
                                if (csa != null)
                                {
                                    csa(this, "Dispatching Packet #" + Conversions.ToString(_packetsReceivedCount) + " (" + Conversions.ToString(packetBuffer.Length) + " bytes)");
                                }
                            }
                            catch (Exception ex)
                            {
                                ProjectData.SetProjectError(ex);
                                ProjectData.ClearProjectError();
                            }

                            try
                            {
                                var dre = this.DataReceivedEvent;
                                if (dre != null)
                                {
                                    dre(this, cpacket);
                                }

                                if (this.ProcessEncryptionKeys)
                                {
                                    var csa1 = this.ClientStatusUpdateEvent;
                                    if (csa1 != null)
                                    {
                                        csa1(this, "Encryption Cmd: " + cpacket.Cmd + " Opt: " + cpacket.Opt + " status: " + cpacket.Status);
                                    }

                                    if (string.Compare(cpacket.Cmd, "02") == 0)
                                    {
                                        if ("01020304".Contains(cpacket.Opt))
                                        {
                                            ProcessEncryptionPackets(cpacket);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A subscriber's failure must not end the processor and lose the buffered packets
                                ProjectData.SetProjectError(ex);
                                ProjectData.ClearProjectError();
                            }

                            recvBuffer = recvBuffer.Substring(termPos);

                            try
                            {
                                termPos = recvBuffer.IndexOf(this.EndSentinel);
                            }
                            catch (Exception ex)
                            {
                                ProjectData.SetProjectError(ex);
                                ProjectData.ClearProjectError();
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        public void StopProcessing()
        {
            try
            {

                Monitor.Enter(this._bufferLock);

                this._stopProcessing = true;

            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);

                ProjectData.ClearProjectError();
            }
            finally
            {
                Monitor.Exit(this._bufferLock);
            }
        }

        public string Connect(string serverIP, int serverPort, TELTANORCommandPacket packet)
        {

            // This subroutine initializes the client and connects the socket to the server.
            // Parameters:
            // • serverIP As String - The IP Address to connect
            // • serverPort As Long - The TCP/IP Port Number
            // Remarks:
            // To use this functionality, another computer running a network listener service must be
            // available on the network.
            // This application is designed to assist developers with building TCP Socket applications
            // and therefore, does not contain the listener application.

            string hnd = string.Empty;

            try
            {

                // Store global settings needed for connection


                this._server = serverIP;

                this._port = serverPort;

                // Note: Your client application needs to reference this class and implement the
                // event handler.
                if (this._clientSocket == null)
                {
                    this._clientSocket = new TcpClient(serverIP, serverPort);
                }

                var csue = this.ClientStatusUpdateEvent;
                if (csue != null)
                {
                    csue(this, "Connected to " + serverIP + " on Port: " + Conversions.ToString(serverPort));
                }

                try
                {
                    hnd = this._clientSocket.Client.Handle.ToString();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }

                this.StartListening();

            }

            catch (ArgumentNullException ex)
            {
                ProjectData.SetProjectError(ex);
                var csue1 = this.ClientStatusUpdateEvent;
                if (csue1 != null)
                {
                    csue1(this, "ArgumentNullException: {" + ex.Message);
                }

                ProjectData.ClearProjectError();
            }
            catch (SocketException ex)
            {
                ProjectData.SetProjectError(ex);
                var csue2 = this.ClientStatusUpdateEvent;
                if (csue2 != null)
                {
                    csue2(this, "SocketException: " + ex.Message);
                }

                ProjectData.ClearProjectError();
            }

            return hnd;

        }

        public bool SendToServer(TELTANORCommandPacket packet)
        {

            // This subroutine writes a byte buffer to the socket.

            // Parameters

            // • packet - This is a TELTANOR Network Command packet
            // Remarks
            // If a delegate to the DataSent Event has been registered, the event will be triggered
            // when the write operation successfully completes.

            // The containing packet is enveloped with Start and End sentinels and encrypted at this
            // point.

            // Exceptions are delegated up for handling thru the event handler

            bool retVal = false;

            if (this._clientSocket == null)
            {
                throw new ApplicationException("Client socket not initialized");
            }

            try
            {

                byte[] dataPacket = packet.ReadPacketBytes();

                var netStream = this._clientSocket.GetStream();

                this._packetsReceivedCount = 0;

                netStream.Write(dataPacket, 0, dataPacket.Length);

                var dsea = this.DataSentEvent;
                if (dsea != null)
                {
                    dsea(this, packet);
                }

                retVal = true;

            }
            catch (ArgumentNullException e)
            {
                ProjectData.SetProjectError(e);
                var csu = this.ClientStatusUpdateEvent;
                if (csu != null)
                {
                    csu(this, "ArgumentNullException: {" + e.Message);
                }

                ProjectData.ClearProjectError();
            }
            catch (SocketException e)
            {
                ProjectData.SetProjectError(e);
                var csu1 = this.ClientStatusUpdateEvent;
                if (csu1 != null)
                {
                    csu1(this, "SocketException: " + e.Message);
                }

                ProjectData.ClearProjectError();
            }
            catch (Exception e)
            {
                ProjectData.SetProjectError(e);
                var csu2 = this.ClientStatusUpdateEvent;
                if (csu2 != null)
                {
                    csu2(this, "ArgumentNullException: {" + e.Message);
                }

                ProjectData.ClearProjectError();
            }

            return retVal;

        }

        private GlobalObjects.TCPSocketKeys ProcessFirstResponse(string info)
        {
            try
            {
                string stripped = modGlobal.StripSentinels(info);

                info = Strings.Mid(stripped, 107, stripped.Length);

                modGlobal.GlobalSocketKeys.StartSentinel = Strings.Mid(info, 1, 1) + Strings.Mid(info, 3, 1) + Strings.Mid(info, 5, 1) + Strings.Mid(info, 7, 1);
                modGlobal.GlobalSocketKeys.EndSentinel = Strings.Mid(info, 9, 1) + Strings.Mid(info, 11, 1) + Strings.Mid(info, 13, 1) + Strings.Mid(info, 15, 1);
                modGlobal.GlobalSocketKeys.KeyVersion = Strings.Mid(info, 17, 6);
                int.TryParse(Strings.Mid(info, 23, 4), out modGlobal.GlobalSocketKeys.NumKeys);
                modGlobal.GlobalSocketKeys.TELTANORMode = Strings.Mid(info, 27, 16);
                modGlobal.GlobalSocketKeys.SERVER_VERSION = Strings.Mid(info, 43, 4);
                modGlobal.GlobalSocketKeys.SERVER_VERSION_INFO = Strings.Mid(info, 47, 47);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
            return modGlobal.GlobalSocketKeys;
        }

        private void ProcessEncryptionPackets(TELTANORCommandPacket packet)
        {

            // This procedure processes keys in a network command packet

            try
            {
                if (string.Compare(packet.Cmd, "02") == 0)
                {

                    switch (packet.Opt)
                    {
                        case "01":
                            {

                                // Process Response Keys from a key index ******

                                modGlobal.GlobalSocketKeys.KeyIndex1 = 1;
                                string t = "";
                                try
                                {
                                    t = Strings.Mid(packet.Message, 1, 10);
                                }
                                catch (Exception ex)
                                {
                                    ProjectData.SetProjectError(ex);
                                    ProjectData.ClearProjectError();
                                }
                                modGlobal.EncryptionKeys.Add(modGlobal.GlobalSocketKeys.KeyIndex1, t);

                                break;
                            }

                        case "02":
                            {
                                // Process Response Keys from a key index (Fixed Length) ******

                                modGlobal.GlobalSocketKeys.KeyIndex1 += 1;
                                string t = "";
                                try
                                {
                                    t = Strings.Mid(packet.Message, 1, 8) + "  ";
                                }
                                catch (Exception ex)
                                {
                                    ProjectData.SetProjectError(ex);
                                    ProjectData.ClearProjectError();
                                }
                                modGlobal.EncryptionKeys.Add(modGlobal.GlobalSocketKeys.KeyIndex1, t);

                                break;
                            }

                        case "03":
                            {
                                // Key Loading Completed ******

                                // Compare all keys
                                RequestKeyIndexes();

                                break;
                            }

                        case "04":
                            {

                                modGlobal.SetKey(Conversions.ToInteger(Strings.Mid(packet.Message, 1, 4)), Conversions.ToInteger(Strings.Mid(packet.Message, 5, 4)));

                                ProcessEncryptionKeys = false; //Turn off key processing

                                //This procedure initializes the event to notify delegated
                                // subscribers that the client is connected.
                                var ccea = this.ClientConnectedEvent;
                                if (ccea != null)
                                {
                                    ccea(this, modGlobal.GlobalSocketKeys);
                                }

                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        private void CheckKeyFile()
        {

            // This subroutine is the TELTANOR Encryption Handler.
            // It requests the key index information from the server.

            try
            {

                //This function should only be run one time

                var p = new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.Data, "QCC", "QCC", "GENERAL", "02", "01", "", "");
                this.SendToServer(p);


            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        private void RequestKeyIndexes()
        {
            try
            {

                // Send a key index request to make sure key files match
                // Get random key indexes

                VBMath.Randomize();
                VBMath.Rnd();

                modGlobal.GlobalSocketKeys.KeyIndex1 = (int)Math.Floor((VBMath.Rnd() * modGlobal.GlobalSocketKeys.NumKeys)) + 1;

                do
                {
                    VBMath.Randomize();
                    VBMath.Rnd();

                    modGlobal.GlobalSocketKeys.KeyIndex2 = (int)Math.Floor((VBMath.Rnd() * modGlobal.GlobalSocketKeys.NumKeys)) + 1;
                }
                while (modGlobal.GlobalSocketKeys.KeyIndex2 == modGlobal.GlobalSocketKeys.KeyIndex1 && modGlobal.GlobalSocketKeys.NumKeys > 1);

                var p = new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.Data, "QCC", "QCC", "GENERAL", "02", "02", "", modGlobal.GlobalSocketKeys.KeyIndex1.ToString().PadLeft(4, '0') + modGlobal.GlobalSocketKeys.KeyIndex2.ToString().PadLeft(4, '0'));
                this.SendToServer(p);


            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }

        #endregion

        public override bool Equals(object obj) // overriden equals from Object implementation
        {
            return EqualTo(obj as QSSTCPClient); // returns Boolean
        }

        private bool EqualTo(QSSTCPClient other)
        {
            return ((IEquatable<QSSTCPClient>)this).Equals(other);
        }

        bool IEquatable<QSSTCPClient>.Equals(QSSTCPClient other)
        {
            bool r = false;
            try
            {
                r = string.Compare(this.Handle, other.Handle) == 0;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);

                ProjectData.ClearProjectError();
            }

            return r;
        }

    }


}
