using Sydalix.Util.TrakerLibrary.TLink;

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
    /// <summary>
    /// Specifies the Tx direction.
    /// </summary>
    public enum Tx
    {
        StayInOutbox = 0,
        Send = 1
    }

    /// <summary>
    /// Wrapper over PortEngine that turns the public enums into the byte codes PortEngine takes.
    /// Command results come back through the registered handlers.
    /// </summary>
    public class TrakerCOM
    {
        public delegate void OnReceive(ResponseArgs resp);

        public delegate void OnBTCommandReceive(BTCommandArgs resp);

        PortEngine portEngine;
        /// <summary>
        /// Create a TrakerCOM instance to communicate and control between Traker and TLinkII.
        /// </summary>
        /// <param name="portName">
        /// The port name to observe changes in.
        /// If ConnnectionType is network it is the IP of the Traker BLE
        /// </param>
        /// <param name="baudRate">
        /// The port baud rate 
        /// </param>
        /// <param name="connType">
        /// The type of connection, either a network connection or a COM(serial) connection
        /// </param>
        public TrakerCOM(string portName, int baudRate, int id = -1, PortEngine.ConnectionType connType = PortEngine.ConnectionType.COM)
        {
            portEngine = new PortEngine(portName, baudRate, id, connType);
        }

        /// <summary>
        /// Close the port.
        /// </summary>
        public void close()
        {
            portEngine.close();
        }

        /// <summary>
        /// Open the port.
        /// </summary>
        /// <param name="portName">
        /// The port name to observe changes in.
        /// If ConnectionType is network it is the IP of the Traker BLE
        /// </param>
        /// <param name="baudRate">
        /// The port baud rate 
        /// </param>
        /// <param name="connType">
        /// The type of connection, either a network connection or a COM(serial) connection
        /// </param>
        /// <returns>
        /// True, if the port number is opend.
        /// </returns>
        public bool open(string portName, int baudRate, int id = -1, PortEngine.ConnectionType connType = PortEngine.ConnectionType.COM)
        {
            // Reopens on the same PortEngine, so handlers registered earlier stay attached.
            return portEngine.open(portName, baudRate, id, connType);
        }

        public bool isOpen()
        {
            return portEngine.isOpen();
        }

        public bool send(byte[] payload)
        {
            return portEngine.send(payload, false, 0);
        }

        /// <summary>
        /// Registers the one receive event.
        /// </summary>
        /// <param name="target">The callback handle.</param>
        public void addOnReceiveEvent(OnReceive target)
        {
            portEngine.OnReceive += target;
        }

        /// <summary>
        /// Removes the one receive event.
        /// </summary>
        /// <param name="target">The callback.</param>
        public void removeOnReceiveEvent(OnReceive target)
        {
            portEngine.OnReceive -= target;
        }

        public void addOnReceiveRebootReponse(PortEngine.OnReceiveRebootReponse handler)
        {
            portEngine.ReceiveRebootReponse += handler;
        }

        public void removeOnReceiveRebootReponse(PortEngine.OnReceiveRebootReponse handler)
        {
            portEngine.ReceiveRebootReponse -= handler;
        }

        /// <summary>
        /// Registers the one receive event.
        /// </summary>
        /// <param name="target">The callback.</param>
        public void addOnBTCommandReceiveEvent(OnBTCommandReceive target)
        {
            portEngine.OnBTCommandReceive += target;
        }

        /// <summary>
        /// Removes the one receive event.
        /// </summary>
        /// <param name="target">The callback.</param>
        public void removeOnBTCommandReceiveEvent(OnBTCommandReceive target)
        {
            portEngine.OnBTCommandReceive -= target;
        }

        /// <summary>
        /// Gets the last error.
        /// </summary>
        /// <returns>Last error</returns>
        public string getLastError()
        {
            return portEngine.getLastError();
        }

        /// <summary>
        /// In seconds; PortEngine keeps it as value × 1000. Negative values are ignored.
        /// </summary>
        public int Timeout
        {
            get
            {
                return portEngine.Timeout / 1000;
            }
            set
            {
                if (value >= 0)
                {
                    portEngine.Timeout = value * 1000;
                }
            }
        }

        public bool downloadFile(ulong key, string fileName, string filePath, DirectoryType directory, ushort fileSize)
        {
            // Inbox maps to 1, and every other DirectoryType, Unknown included, maps to 2. The
            // other directory-taking methods below use the same mapping.
            return portEngine.downloadFile(key, fileName, filePath, (directory == DirectoryType.Inbox) ? (byte)1 : (byte)2, fileSize);
        }

        public bool uploadFile(string fileName, string filePath, string recipient, string subject, uint protocol)
        {
            return portEngine.uploadFile(fileName, filePath, recipient, subject, protocol);
        }

        public bool findAllFiles(DirectoryType directory)
        {
            return portEngine.findAllFiles((directory == DirectoryType.Inbox) ? (byte)1 : (byte)2);
        }

        public bool findFile(short index, DirectoryType directory)
        {
            return portEngine.findFile(index, (directory == DirectoryType.Inbox) ? (byte)1 : (byte)2);
        }

        public bool deleteFile(ulong key, DirectoryType directory)
        {
            return portEngine.deleteFile(key, (directory == DirectoryType.Inbox) ? (byte)1 : (byte)2);
        }

        public bool sendFile(ulong key, Tx tx, ushort fileSize)
        {
            // StayInOutbox maps to 0 and Send maps to 1.
            return portEngine.sendFile(key, tx == Tx.StayInOutbox ? (byte)0 : (byte)1, fileSize);
        }

        public bool clearMemory(DirectoryType directory)
        {
            return portEngine.clearMemory((directory == DirectoryType.Inbox) ? (byte)1 : (byte)2);
        }

        public bool getVesselStatus()
        {
            return portEngine.getVesselStatus();
        }

        public PortEngine.ConnectionType getCurrentConnection()
        {
            return portEngine.CurrentConnection;
        }

        public bool getTrakerStatus()
        {
            return portEngine.getTrakerStatus();
        }

        public bool getCommunicationStatus(ulong key, DirectoryType directory)
        {
            return portEngine.getCommunicationStatus(key, (directory == DirectoryType.Inbox) ? (byte)1 : (byte)2);
        }
    }
}
