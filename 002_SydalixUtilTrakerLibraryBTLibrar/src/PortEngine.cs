using System;
using System.Collections.Generic;
using System.Threading;
using System.IO.Ports;
using System.IO;
using Sydalix.Util.TrakerLibrary.TLink;
using Sydalix.Util.TrakerLibrary.BTLibrary;

/**
 * @file PortEngine.cs
 * @section DESCRIPTION
 * 
 * Service layer to handle implementation of really low level functions dealing directly with
 * ports and configuration of devices.
 */

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
    public class PortEngine
    {
        /* events */
        public event TrakerCOM.OnReceive OnReceive;
        public event TrakerCOM.OnBTCommandReceive OnBTCommandReceive;
        /// <summary>
        /// Static field, so the connection type is shared by every PortEngine in the process, not
        /// kept per instance.
        /// </summary>
        static ConnectionType currentConnection = ConnectionType.COM;
        public enum ConnectionType {COM, CAN};
        public delegate void OnReceiveRebootReponse(FrwVersion e);
        public event OnReceiveRebootReponse ReceiveRebootReponse;
        /// <summary>
        /// Maps a request key (class ID in the low byte, message ID in the high byte) to the timers
        /// of its outstanding requests, oldest first. An entry is removed when its list becomes
        /// empty.
        /// </summary>
        private Dictionary<ushort, List<Timer>> map = new Dictionary<ushort, List<Timer>>();
        private object lockObject = new object();
        private string lastError = "";
        /// <summary>
        /// Timeout for ordinary requests, in milliseconds (300000 ms = 5 minutes).
        /// </summary>
        private int timeout = 300000;
        /// <summary>
        /// Per-packet timeout for file commands, in milliseconds. sendFile may raise it, and
        /// fireOnFileCommandReceive puts it back to 4000.
        /// </summary>
        private int timeoutCommand = 4000;
        /// <summary>
        /// The 8-byte file key is held in wire order, most significant byte first, because it is
        /// copied straight into packets.
        /// </summary>
        private byte[] key = new byte[8];
        private string filePath = "";
        private List<FindFileResponse> listFindAll = new List<FindFileResponse>();
        /* variables for serial port */ 
        static int[] portBaudRates = {75, 110, 134, 150, 300, 600, 1200, 1800, 2400, 4800, 7200, 9600,
                                      14400, 19200, 38400, 57600, 115200, 128000};
        static int portDefaultBaudRate = 115200;

        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public ConnectionType CurrentConnection
        {
            get { return currentConnection; }
            set{currentConnection = value;}
        }

        //---------------------------------
        /**
        * Reterieve serial port names or CAN adapters on the system
        * 
        * @param ConnectionType connectionType - ConnectionType.COM and ConnectionType.CAN
        * @return string[] - string array with port names
        */
        public static string[] getPorts(ConnectionType connType = ConnectionType.COM)
        {
            // Returns null for a connection type that is neither COM nor CAN.
            string[] ports = null;
            switch (connType)
            {
                case ConnectionType.COM:
                    ports = SerialPort.GetPortNames();
                    break;
                case ConnectionType.CAN:
                    ports = CANport.getCANadapters();
                    break;
            }
            return ports;
        }

        /**
        * Reterieve serial port baud rates or CAN adapters baud rates of the system
        * 
        * @param ConnectionType connectionType - ConnectionType.COM and ConnectionType.CAN
        * @return int[] - int array with baud rates
        */
        public static int[] getBaudRates(ConnectionType connType = ConnectionType.COM)
        {
            switch (connType)
            {
                case ConnectionType.COM:
                    return portBaudRates;
                case ConnectionType.CAN:
                default:
                    return CANport.BaudRates;
            }
        }

        /**
        * Reterieve serial port default baud rate or CAN adapters default baud rate of the system
        * 
        * @param ConnectionType connectionType - ConnectionType.COM and ConnectionType.CAN
        * @return int - default baud rate
        */
        public static int DefaultBaudRate(ConnectionType connType = ConnectionType.COM)
        {
            switch (connType)
            {
                case ConnectionType.COM:
                    return portDefaultBaudRate;
                case ConnectionType.CAN:
                default:
                    return CANport.DefaultBaudRate;
            }
        }

        /**
        * Reterieve system (SOURCE) ID.
        * In case of Serial connection impossible - 0 returned
        * 
        * @param ConnectionType connectionType - ConnectionType.COM and ConnectionType.CAN
        * @return int - id number
        */
        public static int DefaultID(ConnectionType connType = ConnectionType.COM)
        {
            switch (connType)
            {
                case ConnectionType.COM:
                    // A serial link carries no source ID, so 0 is returned for COM.
                    return 0;
                case ConnectionType.CAN:
                default:
                    return CANport.DefaultID;
            }
        }

        public PortEngine(string portName, int baudRate, int id, ConnectionType _currentConnection)
        {
            construct(portName, baudRate, id, _currentConnection);
        }

        //---------------------------------
        /**
        * Constructor for the PortEngine class.
        * Used to create PortEngine with either CAN or Serial connections
        * 
        * @param string portName - name of the COM port or CAN adapter to open
        * @param int baudRate - baud rate for Serial connection or baud rate for CAN connection
        * @param int id - source arbitration (identification) number
        * @param ConnectionType connectionType - ConnectionType.COM and ConnectionType.CAN
        */
        private void construct (string portName, int baudRate, int id, ConnectionType _currentConnection)
        {
            // On any construction failure both port objects are left null, so isOpen() returns
            // false and send() refuses to write.
            if (baudRate <= 0)
            {
                lastError = "BaudRate must be positive.";
                port = null;
                canport = null;
                return;
            }

            try
            {
                CurrentConnection = _currentConnection;

                switch (CurrentConnection)
                {
                    case ConnectionType.COM:
                        port = new SerialPort(portName, baudRate);
                        break;
                    case ConnectionType.CAN:
                        canport = new CANport(portName, baudRate, id);
                        break;
                }
            }
            catch (Exception e)
            {
                lastError = e.Message;
                port = null;
                canport = null;
                return;
            }
            switch (CurrentConnection)
            {
                case ConnectionType.COM:
                    // The receive buffers are 50 times the serial driver's read buffer, so several
                    // full driver reads fit before the overflow halving in workBuffer starts.
                    max_buffer_size = port.ReadBufferSize * 50;
                    port.DataReceived += DataReceviedHandler;
                    data = new byte[max_buffer_size];
                    buffer = new byte[max_buffer_size];
                    open();
                    break;
                case ConnectionType.CAN:
                    max_buffer_size = 4096;
                    data = new byte[max_buffer_size];
                    buffer = new byte[max_buffer_size];
                    open();
                    // The CAN receive callback is attached only after open(), so the reader thread
                    // does not start on an adapter that has not been initialised.
                    canport.setReceiveCallBack(CANReadThreadFunc);
                    break;

            }
        }

        Timer CANtimer;

        /// <summary>
        /// Each CAN receive event restarts a 60 ms one-shot timer. Frames are only accumulated here
        /// (mode 0); the buffer is parsed by deleteCANbuffer (mode 1) once no frame has arrived for
        /// 60 ms, so a message split across many CAN frames is handled as one piece.
        /// </summary>
        void CANReadThreadFunc()
        {
            canport.setReceiveEvent();

            // The loop runs as long as the connection type is CAN. The field is static, so
            // switching any PortEngine instance to COM also ends this loop.
            while (CurrentConnection == ConnectionType.CAN)
            {
                // The 50 ms wait lets the loop notice a change of connection type without needing
                // a frame to arrive.
                if (canport.m_ReceiveEvent.WaitOne(50))
                {
                    if (CANtimer != null)
                    {
                        CANtimer.Dispose();
                    }
                    CANtimer = new System.Threading.Timer(deleteCANbuffer, null, 60, 0);
                    DataReceviedHandlerCAN(0);
                }
            }
        }

        void deleteCANbuffer(Object stateInfo)
        {
            DataReceviedHandlerCAN(1);
        }

        /// <summary>
        /// The finalizer closes the port only if it is still open. close() may also be called
        /// directly first.
        /// </summary>
        ~PortEngine()
        {
            close();
        }

        /**
        * Method to close connection if user forgot to call close()
        */
        public void close()
        {
            switch (CurrentConnection)
            {
                case ConnectionType.COM:
                    if (port != null && isOpen())
                        port.Close();
                    break;
                case ConnectionType.CAN:
                    if (canport != null && isOpen())
                        canport.Close();
                    break;
            }
        }

        /**
        * Closes the current connection and opens a new one with the given parameters
        */
        public bool open(string portName, int baudRate, int id, ConnectionType _currentConnection)
        {
            // The old connection is closed before the fields are replaced, so the old port handle
            // is not left open after its reference is overwritten.
            close();
            construct(portName, baudRate, id, _currentConnection);
            return (isOpen());
        }

        /**
        * Gets errors, if any, that is generated; else errors generated by the stream.
        * 
        * @return string - error messages in string format
        */
        public string getLastError()
        {
            return lastError;
        }

        /**
        * Opens the serial port for communication, to send or receieve data
        * 
        * @exception Exception -  permission denied when opening Serial port
        * @exception Exception -  Serial port [portName] doesnt exist
        * @exception Exception -  Serial port [portName] already open in another process
        * @exception Exception -  Parameter baudRate out of range( > 0 )
        * @exception Exception -  given baudRate is invalid
        * @exception Exception -  Serial port [bptName] is invalid
        */
        private void open()
        {
            switch (CurrentConnection)
            {
                case ConnectionType.COM:
                    if (port == null)
                        return;
                    try
                    {
                        port.Open();
                    }
                    catch (Exception e)
                    {
                        lastError = e.Message;
                    }
                    break;
                case ConnectionType.CAN:
                    if (canport == null)
                        return;
                    try
                    {
                        // The adapter must be initialised through PCAN-Basic before any frame can
                        // be read or written.
                        Peak.Can.Basic.TPCANStatus result = Peak.Can.Basic.PCANBasic.Initialize(canport.CANhandle, Peak.Can.Basic.TPCANBaudrate.PCAN_BAUD_500K);
                        if (result != Peak.Can.Basic.TPCANStatus.PCAN_ERROR_OK)
                            lastError = "Error openning CAN";
                    }
                    catch (Exception e)
                    {
                        lastError = e.Message;
                    }
                    break;
            }
        }

        /**
        * Tells about serial port state i.e. open or not
        * 
        * @return bool - state of serial port 
        * @sa
        */
        public bool isOpen()
        {
            bool rt = false;
            // The answer depends on the static connection type, not on which port object exists.
            switch (CurrentConnection)
            {
                case ConnectionType.COM:
                    if (port == null)
                        return false;
                    try
                    {
                        rt = port.IsOpen;
                    }
                    catch (Exception e)
                    {
                        lastError = e.Message;
                        return false;
                    }
                    break;
                case ConnectionType.CAN:
                    if (canport == null)
                        return false;
                    try
                    {
                        rt = canport.IsOpen;
                    }
                    catch (Exception e)
                    {
                        lastError = e.Message;
                        return false;
                    }
                    break;
            }
            return (rt);
        }

        /* 
        Routine which does all processing from reading recieve buffers and buffering incomplitness messages to assembling them befor delivery.
        */

        byte[] data;     /* current recieved data */
        int data_msg_lenght;        /* current recieved data length */
        byte[] buffer;   /* stack in which data that recived in last time stores */
        int buffer_msg_lenght;      /* current length of buffer */
        int max_buffer_size;        /* maximum buffer size defined coefficient */
        SerialPort port;        /* serial port obj */
        CANport canport;        /* CAN port obj */
        /* file stream obj */
        FileStream file;
        BTCommand btCommand;
        ushort uploadMaxPacketSize = 0;
        ushort packetSize = 0;
        ushort fileSize;
        byte[] lastPayload;
        byte directoryID;
        VesselStatus vesselStatus;
        TrakerStatus trakerStatus;
        /* function which check that command is ACK or NACK */
        bool isACKorNACK(byte[] buff, int offset, byte classID, byte msgID)
        {
            // An ACK/NACK frame is always 8 bytes: 0x05, then 0x01 or 0x02, then length 0x0002
            // big-endian, then the class and message ID being acknowledged, then a 2-byte checksum
            // computed over the first 6 bytes.
            if (buff[offset] == 0x05)
            {
                if ((buff[offset + 1] == 0x01 || buff[offset + 1] == 0x02) && buff[offset + 2] == 0x00 && buff[offset + 3] == 0x02 &&
                    buff[offset + 4] == classID && buff[offset + 5] == msgID)
                {
                    byte[] payload = new byte[6];
                    System.Array.Copy(buff, offset, payload, 0, 6);
                    byte[] checksum = PayloadBuilder.GetChecksum(payload);
                    if (checksum[0] == buff[offset + 6] && checksum[1] == buff[offset + 7])
                        return (true);
                }
            }
            return (false);
        }
        /* function which check data packet and is it a response to previously sent request */
        bool checkData()
        {
            if (data != null && data_msg_lenght >= 6)
            {
                // The lookup key is bytes 0 and 1 read little-endian, so the class ID is the low
                // byte and the message ID is the high byte. It must be built the same way as the
                // key send() stores in map, or replies will never match their requests.
                ushort key = BitConverter.ToUInt16(data, 0);/* getting key - classID and MsgID gethered in one __uint16 */
                if (map.ContainsKey(key))   /* searching classID and MsgID into map */
                {
                    byte[] lenght_of_msg = new byte[2];
                    /* geting length of the data in messege */
                    lenght_of_msg[0] = data[3];
                    lenght_of_msg[1] = data[2];

                    ushort value = BitConverter.ToUInt16(lenght_of_msg, 0);

                    // The data is accepted only when it is exactly one whole message. Anything
                    // shorter, longer or with a bad checksum falls through to the ACK/NACK test
                    // and then to the reassembly buffer.
                    if (data_msg_lenght == value + 6)/* two last bytes are a checksum */
                    {
                        byte[] checksum = PayloadBuilder.GetChecksum(data, value + 4, 0);
                        if (checksum[0] == data[data_msg_lenght - 2] && checksum[1] == data[data_msg_lenght - 1])
                        {
                            /* if message is correct remove key from map */
                            removeKey(key);
                            return (true);
                        }

                    }
                }
                /* if it isnot regular massage, the next task is to check for ACK and NACK responses */
                /* getting key - classID and MsgID gethered in one __uint16 */
                key = BitConverter.ToUInt16(data, 4);
                if (data[0] == 0x05 && 8 == data_msg_lenght &&
                    (map.ContainsKey(key) || (key == 0x060A && map.ContainsKey(0x020A))))/* searching classID and MsgID into map */
                {
                    if (isACKorNACK(data, 0, data[4], data[5]))
                    {
                        removeKey(key);
                        return (true);
                    }
                }
            }
            return (false);
        }

        /* In case body of rebooted message if correct - It returns true*/
        bool ValidateRebootResponse()
        {
            // A reboot announcement is recognised only by its fixed header (class 0x04, message
            // 0x03, length 0x0010) and a total length of 16 + 6 = 22 bytes. It is never registered
            // in map, because the unit sends it without a request.
            if (data != null && data_msg_lenght == 22 &&
                data[0] == 0x04 && data[1] == 0x03 && data[2] == 0x00 && data[3] == 0x10)
                return true;
            return false;
        }

        /* searches the buffer stack for a complete response or ACK/NACK; returns its offset and length */
        bool checkBuffer(out int offset, out int msg_lenght)
        {
            // The scan stops 6 bytes before the end so that the key, the length field and the ACK
            // key at i + 4 and i + 5 can always be read inside the filled part of the buffer.
            for (int i = 0; i < buffer_msg_lenght - 6; i++)
            {
                ushort key = BitConverter.ToUInt16(buffer, i);/* getting key - classID and MsgID gethered in one __uint16 */
                if (map.ContainsKey(key))
                {
                    byte[] lenght_of_msg = new byte[2];
                    /* geting length of the data in messege */
                    lenght_of_msg[0] = buffer[i + 3];
                    lenght_of_msg[1] = buffer[i + 2];

                    ushort value = BitConverter.ToUInt16(lenght_of_msg, 0);

                    // A message is taken as soon as enough bytes for the header-declared length
                    // have arrived after offset i and its checksum matches. Bytes before i are
                    // treated as noise and are discarded by the caller.
                    if (buffer_msg_lenght >= value + 6 + i)/* two last bytes are a checksum */
                    {
                        byte[] checksum = PayloadBuilder.GetChecksum(buffer, value + 4, i);
                        if (checksum[0] == buffer[i + value + 4] && checksum[1] == buffer[i + value + 5])
                        {
                            offset = i;
                            msg_lenght = value + 6;
                            // Only one timer is removed for each matched reply, so if the same request
                            // was sent twice, the second reply still finds its own entry.
                            removeKey(key);
                            return (true);
                        }
                    }
                }
                /* if it isnot regular massage, the next task is to check for ACK and NACK responses */
                /* getting key - classID and MsgID gethered in one __uint16 */
                key = BitConverter.ToUInt16(buffer, i + 4);
                if (buffer[i] == 0x05 &&
                    (map.ContainsKey(key) || (key == 0x060A && map.ContainsKey(0x020A))))/* searching classID and MsgID into map */
                {
                    // An ACK/NACK needs 8 bytes from offset i. If fewer have arrived, the scan
                    // goes on and the frame is found again on a later call, once more data is in.
                    if (i + 8 <= buffer_msg_lenght)
                    {
                        if (isACKorNACK(buffer, i, buffer[i + 4], buffer[i + 5]))
                        {
                            offset = i;
                            msg_lenght = 8;
                            removeKey(key);
                            return (true);
                        }
                    }
                }
            }
            offset = -1;
            msg_lenght = -1;
            return (false);
        }

        void fireOnReceiveEvent()
        {
            ResponseArgs e = new ResponseArgs(TLinkMessage.parsePayload(data, data_msg_lenght));
            if (btCommand > 0)
            {
                processFileResponse(e.Response);
                // Every reply is funnelled here first. While a file command is active (btCommand
                // above zero) the reply goes to the file-command state machine and OnReceive is
                // not raised, so ordinary listeners never see replies that belong to a file
                // command.
                return;
            }
            if (OnReceive != null)
                OnReceive(e);

        }

        void OnReboot()
        {
        }

        void fireOnReceiveEventTimeout(byte classId, byte msgId)
        {
            if (OnReceive != null)
            {
                ResponseArgs e = new ResponseArgs(classId, msgId, true);
                OnReceive(e);
            }
        }

        /// <summary>
        /// Ends the current file command: it closes any open file, clears the busy state and
        /// restores the default per-packet timeout before the caller is told, so a handler can
        /// start the next command straight away.
        /// </summary>
        void fireOnFileCommandReceive(BTCommandArgs commandArgs)
        {
            if (file != null)
                file.Close();
            btCommand = BTCommand.None;
            if (timeoutCommand != 4000)
                timeoutCommand = 4000;
            if (OnBTCommandReceive != null)
                OnBTCommandReceive(commandArgs);
        }

        void processUpload(TLinkMessage response)
        {
            switch (response.Name)
            {
                case "FES_FILE":
                case "FES_FILE_REPLY":
                    {
                        // A reply with key 0 and value -1 means the unit has no room for the file,
                        // so the upload stops before any data is sent.
                        if ((UInt64)response.getDataFromMessage("U8,S4,U2".Split(',')) [0] == 0 &&
                            (int)response.getDataFromMessage("U8,S4,U2".Split(',')) [1] == -1)
                        {
                            file.Close();
                            btCommand = BTCommand.None;
                            lastError = "Not enough memory space in BlueTraker.";
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.Upload, BTCommandStatus.Error,
                                                                       null, null, null));
                            return;
                        }
                        // The first 8 bytes of the reply are the file key, which must start every
                        // FES_DATA packet.
                        Array.Copy(response.Message, 0, key, 0, 8);
                        // Bytes 12 and 13 hold the unit's maximum packet size, big-endian. It is
                        // reversed in place to read it, and 8 is subtracted for the key prefix.
                        // For example, 0x01 0x00 gives 256 - 8 = 248 data bytes per packet.
                        Array.Reverse(response.Message, 12, 2);
                        uploadMaxPacketSize = (ushort) (BitConverter.ToUInt16(response.Message, 12) - 8);
                        TLinkMessage frame = TLinkMessage.generateTLinkMessage("FES_DATA", null);
                        /* check last portion of data */
                        if (file.Length - file.Position > uploadMaxPacketSize)
                            packetSize = uploadMaxPacketSize;
                        else
                            packetSize = (ushort)(file.Length - file.Position);
                        byte[] uploadPacket = new byte[8 + packetSize];
                        Array.Copy(key, 0, uploadPacket, 0, 8);
                        file.Read(uploadPacket, 8, packetSize);
                        frame.Message = uploadPacket;
                        send(frame.generatePayload(), true);
                        break;
                    }
                case "FES_DATA": // file sended successfully
                    {
                        if (response.Ack)
                        {
                            // A file whose end has been reached and acknowledged is reported as
                            // complete, with its length and key. The key is reversed to read it as
                            // a number and then reversed back, so key stays in wire order.
                            if (file.Position == file.Length) //last portion of file is sended
                            {
                                btCommand = BTCommand.None;
                                if (OnBTCommandReceive != null)
                                {
                                    BTCommandArgs temp = new BTCommandArgs(BTCommand.Upload, BTCommandStatus.Successful,
                                         null, null, null);
                                    temp.listFindAll = new List<FindFileResponse>();
                                    FindFileResponse findFileResponse = new FindFileResponse();
                                    // The reported size is truncated to 16 bits, in line with the
                                    // ushort length sent in FES_FILE.
                                    findFileResponse.fileSize = (UInt16)(file.Length);

                                    Array.Reverse(key);
                                    findFileResponse.key = BitConverter.ToUInt64(key, 0);
                                    Array.Reverse(key);
                                    temp.listFindAll.Add(findFileResponse);
                                    /* here are follow lines for firing some event */
                                    OnBTCommandReceive(temp);
                                }
                                file.Close();
                                break;
                            }
                            TLinkMessage frame = TLinkMessage.generateTLinkMessage("FES_DATA", null);
                            /* check last portion of data */
                            if (file.Length - file.Position > uploadMaxPacketSize)
                                packetSize = uploadMaxPacketSize;
                            else
                                packetSize = (ushort)(file.Length - file.Position);
                            byte[] uploadPacket = new byte[8 + packetSize];
                            Array.Copy(key, 0, uploadPacket, 0, 8);
                            file.Read(uploadPacket, 8, packetSize);
                            frame.Message = uploadPacket;
                            send(frame.generatePayload(), true);
                        }
                        if (response.NAck)
                        {
                            TLinkMessage frame = TLinkMessage.generateTLinkMessage("FES_DATA", null);
                            // A NACK rewinds the file by the size of the last packet so that the
                            // same bytes are read and sent again.
                            file.Position -= packetSize;
                            /* check last portion of data */
                            if (file.Length - file.Position > uploadMaxPacketSize)
                                packetSize = uploadMaxPacketSize;
                            else
                                packetSize = (ushort)(file.Length - file.Position);
                            byte[] uploadPacket = new byte[8 + packetSize];
                            Array.Copy(key, 0, uploadPacket, 0, 8);
                            file.Read(uploadPacket, 8, packetSize);
                            frame.Message = uploadPacket;
                            send(frame.generatePayload(), true);
                        }
                        break;
                    }
            }                

        }

        void processDownload(TLinkMessage response)
        {
            switch (response.Name)
            {
                case "FES_DATA":
                    {
                        // Packets whose key does not match the requested file are ignored.
                        if (BitConverter.ToUInt64(key, 0) == BitConverter.ToUInt64(response.Message, 0))
                        {
                            // Bytes 8 and 9 hold the packet number, big-endian. The file data
                            // starts at byte 10.
                            Array.Reverse(response.Message, 8, 2);
                            UInt16 packetNumber = BitConverter.ToUInt16(response.Message, 8);
                            file.Write(response.Message, 10, response.Message.Length - 10);
                            // The download ends when the expected size has been written, or when a
                            // packet carries no data after its 10-byte header.
                            if (fileSize == file.Position || response.Message.Length <= 10) // file recieved successfully
                            {
                                file.Close();
                                btCommand = BTCommand.None;
                                if (OnBTCommandReceive != null)
                                {
                                    BTCommandArgs temp = new BTCommandArgs(BTCommand.Download, BTCommandStatus.Successful,
                                        null, null, null);
                                    OnBTCommandReceive(temp);
                                }
                                break;
                            }
                            byte[] responsePayload = new byte[12];
                            Array.Copy(key, 0, responsePayload, 0, 8);
                            responsePayload[8] = directoryID;
                            // The next request asks for packet number + 1, written back big-endian
                            // at bytes 9 and 10.
                            packetNumber++;
                            Array.Copy(BitConverter.GetBytes(packetNumber), 0, responsePayload, 9, 2);
                            Array.Reverse(responsePayload, 9, 2);
                            responsePayload[11] = 0x01;
                            TLinkMessage responseFrame = TLinkMessage.generateTLinkMessage("FES_RX", responsePayload);
                            send(responseFrame.generatePayload(), true);
                        }
                        break;
                    }
                case "FES_RX":
                    {
                        if (response.NAck)
                        {
                            file.Close();
                            btCommand = BTCommand.None;
                            lastError = "File key is wrong.";
                            if (OnBTCommandReceive != null)
                            {
                                BTCommandArgs temp = new BTCommandArgs(BTCommand.Download, BTCommandStatus.Error,
                                     null, null, null);
                                OnBTCommandReceive(temp);
                            }
                        }
                        break;
                    }
            }
        }

        void processFindAll(TLinkMessage response)
        {
            switch (response.Name)
            {
                case "FES_FINDFILE"://Find
                case "FES_FINDFILE_RESPONSE"://Find response
                    {
                        // A NACK marks the end of the directory listing. The collected list is
                        // reported as successful and then cleared for the next enumeration.
                        if (response.NAck)
                        {
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.FindAll,
                                listFindAll, BTCommandStatus.Successful));
                            listFindAll.Clear();
                            break;
                        }
                        FindFileResponse findFileResponse = new FindFileResponse(response);
                        listFindAll.Add(findFileResponse);
                        // The next index is requested from the directory the found file came from:
                        // 1 for the inbox, otherwise 2. find() sends it as a file packet, so the
                        // busy check does not block it.
                        find((short)(findFileResponse.index + 1), (findFileResponse.directoryID == 
                           DirectoryType.Inbox ? (byte)1 : (byte)2));
                        break;
                    }
            }
        }

        void processFind(TLinkMessage response)
        {
            switch (response.Name)
            {
                case "FES_FINDFILE":
                case "FES_FINDFILE_RESPONSE":
                    {
                        if (response.NAck)
                        {
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.Find,
                                BTCommandStatus.NAck));
                            break;
                        }
                        FindFileResponse findFileResponse = new FindFileResponse(response);
                        fireOnFileCommandReceive(new BTCommandArgs(BTCommand.Find,
                            findFileResponse, BTCommandStatus.Ack));
                        break;
                    }
            }
        }

        void processDelete(TLinkMessage response)
        {
            switch (response.Name)
            {
                case "FES_DELETE":
                    {
                        if (response.NAck)
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.Delete,
                                BTCommandStatus.NAck));
                        if (response.Ack)
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.Delete,
                                BTCommandStatus.Ack));
                        break;
                    }
            }
        }

        void processSendFile(TLinkMessage response)
        {
            switch (response.Name)
            {
                case "FES_TX":
                    {
                        if (response.NAck)
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.SendFile,
                                BTCommandStatus.NAck));
                        if (response.Ack)
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.SendFile,
                                BTCommandStatus.Ack));
                        break;
                    }
            }
        }

        void processClearMemory(TLinkMessage response)
        {
            switch (response.Name)
            {
                case "FES_CLEAR_MEM":
                    {
                        if (response.NAck)
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.ClearMemory,
                                BTCommandStatus.NAck));
                        if (response.Ack)
                            fireOnFileCommandReceive(new BTCommandArgs(BTCommand.ClearMemory,
                                BTCommandStatus.Ack)); 
                        break; 
                    }
            }
        }

        void processGetVesselStatus(TLinkMessage response)
        {
            switch (response.Name)
            {
                // Vessel status is collected in two steps: the GPS reply creates the status
                // object, then INF_STATUS1 supplies the power flag before the result is reported.
                case "NAV_GPS":
                    {
                        vesselStatus = new VesselStatus(response);
                        TLinkMessage request = TLinkMessage.generateTLinkMessage("INF_STATUS1", null);
                        send(request.generatePayloadWithoutMessage(), true);
                        break;
                    }
                case "INF_STATUS1":
                case "INF_STATUS2":
                    {
                        // The power state is bit 4 of the first status byte, so the value is 0 or
                        // 1.
                        vesselStatus.power = (short)((response.Message[0] & 0x10) >> 4);
                        fireOnFileCommandReceive(new BTCommandArgs(BTCommand.GetVesselStatus, 
                            BTCommandStatus.Successful, vesselStatus));
                        break;
                    }
            }
        }

        void processGetTrakerStatus(TLinkMessage response)
        {
            switch (response.Name)
            {
                // Unit status is collected in three chained requests (serial number, firmware
                // version, memory info). Only the last reply reports the result.
                case "CFG_SERIAL_NUMBER":
                    {
                        trakerStatus = new TrakerStatus(response);
                        TLinkMessage request = TLinkMessage.generateTLinkMessage("FRW_VERSION", null);
                        send(request.generatePayloadWithoutMessage(), true);
                        break;
                    }
                case "FRW_VERSION":
                    {
                        trakerStatus.setFrwVersion(response);
                        TLinkMessage request = TLinkMessage.generateTLinkMessage("FES_MEMORY_INFO", null);
                        send(request.generatePayloadWithoutMessage(), true);
                        break;
                    }

                case "FES_MEMORY_INFO":
                    {
                        trakerStatus.setMemoryInfo(response);
                        fireOnFileCommandReceive(new BTCommandArgs(BTCommand.GetTrakerStatus,
                            BTCommandStatus.Successful, null, trakerStatus));
                        break;
                    }
            }
        }
        void processGetCommunicationStatus(TLinkMessage response)
        {
            switch (response.Name)
            {
                case "FES_STATUS":
                case "FES_STATUS_REPLY":
                    {
                        fireOnFileCommandReceive(new BTCommandArgs(BTCommand.GetCommunicationStatus,
                            BTCommandStatus.Ack, null, null, new CommunicationStatus(response)));
                        break;
                    }
            }
        }

        void processFileResponse(TLinkMessage response)
        {
            switch (btCommand)
            {
                case BTCommand.Upload: //Upload file
                    processUpload(response);
                    break;
                case BTCommand.Download: //Download file
                    {
                        processDownload(response);
                        break;
                    }

                case BTCommand.Find: //Find file
                    {
                        processFind(response);
                        break;
                    }
                case BTCommand.FindAll: //Find all files
                    {
                        processFindAll(response);
                        break;
                    }
                case BTCommand.Delete: //Delete file
                    {
                        processDelete(response);
                        break;
                    }
                case BTCommand.SendFile: //Send file
                    {
                        processSendFile(response);
                        break;
                    }
                case BTCommand.ClearMemory:
                    {
                        processClearMemory(response);
                        break;
                    }
                case BTCommand.GetVesselStatus:
                    {
                        processGetVesselStatus(response);
                        break;
                    }
                case BTCommand.GetTrakerStatus:
                    {
                        processGetTrakerStatus(response);
                        break;
                    }
                case BTCommand.GetCommunicationStatus:
                    {
                        processGetCommunicationStatus(response);
                        break;
                    }
            }
        }

        void workBuffer()
        {
            /* check if in stack full recieved command */
            if (checkData())
            {
                fireOnReceiveEvent();
                return;
            }
            /* check if in data Reboot response */
            if (ValidateRebootResponse())
            {
                if (ReceiveRebootReponse != null)
                {
                    ResponseArgs e = new ResponseArgs(TLinkMessage.parsePayload(data, data_msg_lenght));
                    ReceiveRebootReponse(new FrwVersion(e.Response));
                }
                return;
            }

            /* if buffer stack is full */
            int buff = 0, lenght = 0;
            // On overflow the oldest half of the stored bytes is dropped before the new data is
            // appended. Partial messages in that half are lost, but the buffer can never be
            // overrun, as long as one read (data_msg_lenght) is no larger than half of
            // max_buffer_size.
            if (buffer_msg_lenght + data_msg_lenght >= max_buffer_size)
            {
                buff = buffer_msg_lenght / 2;

                /* copy second half of buffer stack to the start of buffer stack */
                System.Array.Copy(buffer, buff, buffer, 0, buffer_msg_lenght - buff);
                /* change buffer length */
                buffer_msg_lenght -= buff;
                /* and clear the place in the end of buffer */
                System.Array.Clear(buffer, buffer_msg_lenght, buff);
            }
            /* stores recieved data in buffer stack */
            System.Array.Copy(data, 0, buffer, buffer_msg_lenght, data_msg_lenght);
            buffer_msg_lenght += data_msg_lenght;

            // Several complete replies may sit in the buffer at once, so they are extracted in a
            // loop. Each pass cuts off the reply together with every byte in front of it, then
            // delivers that reply through data.
            while (checkBuffer(out buff, out lenght))
            {
                /* copy found response to data stack */
                System.Array.Copy(buffer, buff, data, 0, lenght);
                data_msg_lenght = lenght;
                /* copy tail of buffer stack to the start of buffer stack */
                System.Array.Copy(buffer, buff + lenght, buffer, 0, buffer_msg_lenght - buff - lenght);
                /* change buffer length */
                buffer_msg_lenght -= buff + lenght;
                /* and clear the place in the end of buffer */
                System.Array.Clear(buffer, buffer_msg_lenght, buff + lenght);
                fireOnReceiveEvent();
            }
        }

        void DataReceviedHandlerCAN(object opt)
        {
            // The lock serialises the CAN reader thread and the 60 ms quiet timer, because both
            // use data, buffer and map.
            lock (lockObject)
            {
                // The opt value 0 appends the frames the adapter has received so far into data.
                // Any other value parses what has accumulated and then starts a fresh, empty data
                // array.
                if (0 == (int)opt)
                {
                    try
                    {
                        canport.Read(ref data, ref data_msg_lenght);
                    }
                    catch (Exception e)
                    {
                        lastError = e.Message;
                        data_msg_lenght = 0;
                        data = new byte[max_buffer_size];
                        return;
                    }
                }
                else
                {
                    workBuffer();
                    data_msg_lenght = 0;
                    data = new byte[max_buffer_size];
                }
            }
        }

        void DataReceviedHandler(Object sender, SerialDataReceivedEventArgs e)
        {
            // Serial events arrive on a thread-pool thread. The lock keeps them from interleaving
            // with send() and the timeout callbacks, which change map.
            lock (lockObject)
            {
                try
                {
                    switch (CurrentConnection)
                    {
                        case ConnectionType.COM:
                            // Only the bytes already waiting are read, so one event may carry a
                            // partial message or several messages. workBuffer reassembles them.
                            data_msg_lenght = port.Read(data, 0, port.BytesToRead);
                            break;
                        case ConnectionType.CAN:
                            break;
                    }
                }
                catch (Exception e2)
                {
                    lastError = e2.Message;
                    data_msg_lenght = 0;
                    return;
                }
                workBuffer();
            }
        }


        //---------------------------------
        /**
        * Sends the payload to VESSEL.
        * After sending, data timeout mechanism is enabled i.e. while recieving data
        * obj. checks for the Ack. if not found within specified time nTAckreciever is executed.
        * A protection against not digging into same port again, while job is going on.
        * This is kind of handshake, but at the time of comminication.
        * Using it this way, a w8(timeout) is adjusted for data transfer.
        * Protection is unblocked in timeout method.
        * 
        * @exception Exception - if payload is empty or not initialized
        * @exception Exception - if incoming data recieved timeout
        * @param Payload p_payload - this obj is a packed byte-stream with header and data 
        * @return bool - true if correct
        * @sa generateTLinkMessage(uint16 p_classID, uint16 p_messageID, byte[] p_value)
        */
        public bool send(byte[] payload, bool isFileTransmission, ushort counter = 0)
        {
            switch(CurrentConnection)
            {
                case ConnectionType.COM:
                    if(port == null)
                    {
                        lastError = "PortEngine is null.";
                        if(btCommand > 0)
                            fireOnFileCommandReceive(new BTCommandArgs(btCommand, BTCommandStatus.Error));
                        return(false);
                    }
                    break;
                case ConnectionType.CAN:
                    break;
            }

            if (!isOpen())
            {
                // A closed port is reopened once before the write. If it is still closed, a
                // running file command is ended with an error.
                open();
                if (!isOpen())
                {
                    if (btCommand > 0)
                        fireOnFileCommandReceive(new BTCommandArgs(btCommand, BTCommandStatus.Error));
                    return (false);
                }
            }
            /* if not file transfer attempt */
            if (!isFileTransmission)
            {
                if (btCommand > 0)
                {
                    lastError = "BlueTraker is busy.";
                    return (false);
                }
            }
            lock (lockObject)
            {
                ushort _key;

                // Class 0x0A, message 0x06 is registered under 0x020A instead of its own key, and
                // removeKey maps its 0x060A acknowledgement back to that entry.
                if (payload[0] == 0x0A && payload[1] == 0x06) //Req
                    _key = 0x020A;
                else
                    _key = BitConverter.ToUInt16(payload, 0); /* getting key - classID and MsgID gethered in one __uint16 */
                /* if the packet is a file transfer - no timer needed - packets retransfer required.
                 * Timer protects other user's request transmission */
                Timer timer;
                // File packets get a short timer that resends lastPayload. Other requests get a
                // long timer whose expiry only reports the timeout to OnReceive.
                if (isFileTransmission)
                {
                    lastPayload = new byte[payload.Length];
                    // The state array holds the key and the retry counter. onTimeoutFileCommand
                    // increments the counter inside this same array before resending.
                    ushort[] par = { _key, counter };
                    System.Array.Copy(payload, 0, lastPayload, 0, payload.Length);
                    timer = new Timer(onTimeoutFileCommand, par, timeoutCommand, 0);
                }
                else
                {
                    timer = new Timer(onTimeout, _key, timeout, 0);
                }

                // A list per key lets several identical requests be outstanding. Replies and
                // timeouts release them oldest first through removeKey.
                if (map.ContainsKey(_key))
                {
                    map[_key].Add(timer);
                }
                else
                {
                    List<Timer> tempList = new List<Timer>();
                    tempList.Add(timer);
                    map.Add(_key, tempList);
                }
            }

            try
            {
                switch (CurrentConnection)
                {
                    case ConnectionType.COM:
                        port.Write(payload, 0, payload.Length);
                        break;
                    case ConnectionType.CAN:
                        canport.Write(payload);
                        break;
                }
            }
            catch (Exception e)
            {
                lastError = e.Message;
                // The error is reported through the file-command event for any failed write, with
                // btCommand as it stands at that moment.
                fireOnFileCommandReceive(new BTCommandArgs(btCommand, BTCommandStatus.Error));
                return(false);
            }
            return(true);
        }

        /* task to prevent locking file engines on timeouts of messages */
        void onTimeout(Object stateInfo)
        {
            // The key is removed under the lock, but the event is raised outside it, so a handler
            // that calls send() does not run while the lock is held.
            lock (lockObject)
            {
                if (stateInfo is ushort)
                    removeKey((ushort)stateInfo);
            }
            if (stateInfo is ushort)
                fireOnReceiveEventTimeout(BitConverter.GetBytes((ushort)stateInfo)[0],
                                          BitConverter.GetBytes((ushort)stateInfo)[1]);
        }

        /// <summary>
        /// The counter starts at 0 for the first send. Each timeout increments it and resends, and
        /// on the third timeout (counter 3) the command ends with an error, so a packet is sent at
        /// most three times.
        /// </summary>
        void onTimeoutFileCommand(Object stateInfo)
        {
            ushort[] key = (ushort[])stateInfo;

            lock (lockObject)
            {
                if (stateInfo is ushort[])
                    removeKey(key[0]);
            }
            key[1]++;
            if (key[1] >= 3)
            {
                if (file != null)
                    file.Close();
                lastError = "Timeout.";
                fireOnFileCommandReceive(new BTCommandArgs(btCommand,
                                          BTCommandStatus.Error));
                return;
            }
            // The resend goes through send() again, so it gets a new timer that carries the
            // updated counter.
            send(lastPayload, true, key[1]);
        }

        /// <summary>
        /// Removes and disposes the oldest timer for the key and drops the entry once its list is
        /// empty. An unknown key is ignored.
        /// </summary>
        void removeKey(ushort key)
        {
            // An acknowledgement of 0x060A releases the request registered under 0x020A.
            if (key == 0x060A)
                key = 0x020A;
            if (map.ContainsKey(key))
            {
                if (map[key].Count == 0)
                {
                    map.Remove(key);
                    return;
                }
                map[key][0].Dispose();
                map[key].RemoveAt(0);

                if (map[key].Count == 0)
                    map.Remove(key);
            }
        }

        //---------------------------------
        /**
        * Uploads the (przlad) file to VESSEL CUs internal memory.
        * 
        * @exception Exception - if incoming data recieved is timeout
        * @param string fileName - name of the file to be uploaded
        * @param string filePath - path of the file to be uploaded
        * @param string recipient - recipients email address
        * @param string subject - subject of the file
        * @param uint16 protocol -file protocol: GPX, KMLGOOGLE, TLINKGOOGLE, TLINK, MAXIMAL; current protocol is static one - GPX
        * @return bool - returns true if everything goes neat
        * @sa send(Payload p_payload)
        */
        public bool uploadFile(string fileName, string filePath, string recipient, string subject, uint protocol)
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }

            if (fileName.Length > 36)
            {
                lastError = "Filename is too long. Maximum length of string is 36 characters.";
                return (false);
            }

            if (recipient.Length > 128)
            {
                lastError = "Recipient is too long. Maximum length of string is 128 characters.";
                return(false);
            }

            if (subject.Length > 36)
            {
                lastError = "Subject is too long. Maximum length of string is 36 characters.";
                return(false);
            }            
            if (!File.Exists(Path.Combine(filePath, fileName)))
            {
                lastError = "File doesn't exists.";
                return (false);
            }
            file = File.OpenRead(Path.Combine(filePath, fileName));
            TLinkMessage uploadMessage = TLinkMessage.generateTLinkMessage("FES_FILE", null);
            // The file length is sent as a ushort, so files over 65535 bytes have their declared
            // size truncated.
            uploadMessage.setMessage(new Object[]{fileName, (ushort)(file.Length), recipient, subject, protocol});
            // btCommand is set before send(), so the first reply is already routed to
            // processUpload.
            btCommand = BTCommand.Upload;
            
            return(send(uploadMessage.generatePayload(), true));
            
        }

        /**
        * Downloads the (przlad) file from VESSEL CUs internal memory.
        * 
        * @exception Exception - if incoming data recieved is timeout
        * @param UInt64 ukey - key of the file to be downloaded
        * @param string fileName - name under which the downloaded file is saved
        * @param string filePath - path where to save the downloaded file
        * @param byte directoryID - directoryID - mail box from which the file will be downloaded
        * @param UInt16 fileSize - size of the file
        * @return bool - true if no exception
        * @sa send(Payload p_payload)
        */
        public bool downloadFile(UInt64 ukey, string fileName,
            string filePath, byte directoryID, UInt16 fileSize)
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            if (!Directory.Exists(filePath))
            {
                lastError = "File path is not correct.";
                return (false);
            }

            btCommand = BTCommand.Download;
            this.filePath = filePath;
            file = File.Create(Path.Combine(filePath, fileName), (int)fileSize);
            this.fileSize = fileSize;
            // The numeric key is reversed into wire order (most significant byte first) to match
            // the key in the FES_DATA packets checked by processDownload.
            Array.Copy(BitConverter.GetBytes(ukey), 0, key, 0, 8);
            Array.Reverse(key);
            this.directoryID = directoryID;
            byte[] downloadPayload = new byte[12];
            Array.Copy(key, 0, downloadPayload, 0, 8);
            downloadPayload[8] = this.directoryID;
            downloadPayload[9] = 0;
            downloadPayload[10] = 0;
            // The request starts at packet 0, with the same trailing 0x01 byte that later FES_RX
            // requests use.
            downloadPayload[11] = 0x01;
            TLinkMessage downloadMessage = TLinkMessage.generateTLinkMessage("FES_RX", downloadPayload);

            return(send(downloadMessage.generatePayload(), true));
        }

        /**
        * Find file in VESSEL CUs internal memory.
        * 
        * @exception Exception - if incoming data recieved is timeout
        * @param short index - index of the file to be found
        * @param byte directoryID - directoryID - mail box where to find the file
        * @return bool - returns true if everything goes neat
        * @sa send(Payload p_payload)
        */
        public bool find(short index, byte directoryID)
        {
            TLinkMessage findMessage = TLinkMessage.generateTLinkMessage("FES_FINDFILE", null);
            findMessage.setMessage(new Object[3] { directoryID, (byte)0x01, index });
            return (send(findMessage.generatePayload(), true));
        }

        /**
        * Deletes file from CUs internal memory.
        * 
        * @exception Exception - if incoming data recieved is timeout
        * @param UInt64 key - key of the file to be deleted
        * @param byte directoryID - directoryID - file will be deleted from this directoryID
        * @return bool - returns true if everything goes neat
        * @sa send(Payload p_payload)
        */
        public bool deleteFile(UInt64 key, byte directoryID)
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            btCommand = BTCommand.Delete;

            TLinkMessage deleteMessage = TLinkMessage.generateTLinkMessage("FES_DELETE", null);
            deleteMessage.setMessage(new Object[2] { key, directoryID });
            return (send(deleteMessage.generatePayload(), true));
        }

        /**
        * Sends file from CUs internal memory.
        * 
        * @exception Exception - if incoming data recieved is timeout
        * @param UInt64 key - key of the file to be sent
        * @param byte tx - protocol type for sending
        * @param UInt16 fileSize - size of the file, used to extend the command timeout
        * @return bool - returns true if everything goes neat
        * @sa send(Payload p_payload)
        */
        public bool sendFile(UInt64 key, byte tx, UInt16 fileSize)
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            btCommand = BTCommand.SendFile;

            TLinkMessage sendFileMessage = TLinkMessage.generateTLinkMessage("FES_TX", null);
            sendFileMessage.setMessage(new Object[2] { key, tx });
            // Large transmissions get 1 second per 50 bytes, using integer division. For example,
            // 1000 bytes give 20000 ms, while 201 to 249 bytes give 4000 ms, the same as the
            // default.
            if (fileSize > 200)
                timeoutCommand = fileSize / 50 * 1000;
            return (send(sendFileMessage.generatePayload(), true));
        }

        /**
        * Clears VESSEL CUs memory.
        * 
        * @exception Exception - if incoming data recieved is timeout
        * @param byte directoryID - directory to clear
        * @return bool - returns true if everything goes neat
        * @sa send(Payload p_payload)
        */
        public bool clearMemory(byte directoryID)
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            btCommand = BTCommand.ClearMemory;
            TLinkMessage clearMemoryMessage = TLinkMessage.generateTLinkMessage("FES_CLEAR_MEM", new byte[2] { directoryID, 0x01 });
            return (send(clearMemoryMessage.generatePayload(), true));
        }

        public bool findAllFiles(byte directoryID)
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            btCommand = BTCommand.FindAll;
            // Enumeration always starts at index 0. processFindAll requests each following index
            // until the unit answers with a NACK.
            return (find(0, directoryID));
        }

        public bool findFile(short index, byte directoryID)
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            btCommand = BTCommand.Find;
            return (find(index, directoryID));
        }

        public bool getVesselStatus()
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            btCommand = BTCommand.GetVesselStatus;
            // The previous result is cleared, so a stale status is never reported for a new
            // request.
            vesselStatus = null;
            TLinkMessage request = TLinkMessage.generateTLinkMessage("NAV_GPS", null);
            return (send(request.generatePayloadWithoutMessage(), true));
        }

        public bool getTrakerStatus()
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            btCommand = BTCommand.GetTrakerStatus;
            trakerStatus = null;
            TLinkMessage request = TLinkMessage.generateTLinkMessage("CFG_SERIAL_NUMBER", null);
            return (send(request.generatePayloadWithoutMessage(), true));
        }

        public bool getCommunicationStatus(UInt64 key, byte directoryID)
        {
            if (btCommand > 0)
            {
                lastError = "BlueTraker is busy.";
                return (false);
            }
            btCommand = BTCommand.GetCommunicationStatus;
            TLinkMessage request = TLinkMessage.generateTLinkMessage("FES_STATUS", null);
            request.setMessage(new Object[2] { key, directoryID });
            return (send(request.generatePayload(), true));
        }
    }

}
