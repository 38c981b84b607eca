using Peak.Can.Basic;
using System;
using System.Threading;

namespace Sydalix.Util.TrakerLibrary.BTLibrary
{
    /// <summary>
    /// CAN interface.
    /// </summary>
    public class CANport
    {
        public delegate void CANDataReceivedEventHandler();

        private static int[] kBaudRates = new int[] { 5, 10, 20, 50, 100, 125, 250, 500, 800, 1000 };
        private static int defaultBaudRate = 500;
        private static int defaultID = 0x18;
        /// <summary>
        /// A CAN frame carries at most 8 data bytes, so Write splits payloads into frames of this
        /// size.
        /// </summary>
        private const byte MAXpackageLength = 8;

        private byte cANhandle;
        private string portName = "";
        private int baudRate;
        private int id;

        public byte CANhandle
        {
            get
            {
                return cANhandle;
            }
        }
        /// <summary>
        /// The name of the CAN Channel.
        /// </summary>
        public string PortName
        {
            get
            {
                return portName;
            }
            set
            {
                portName = value;
            }
        }

        /// <summary>
        /// The CAB channel's Baud Rate.
        /// </summary>
        public int BaudRate
        {
            get
            {
                return baudRate;
            }
            set
            {
                baudRate = value;
            }
        }

        /// <summary>
        /// Gets the CAN Channel's default Baud Rate.
        /// </summary>
        public static int DefaultBaudRate
        {
            get
            {
                return defaultBaudRate;
            }
        }

        /// <summary>
        /// Gets the CAN Channel's default ID.
        /// </summary>
        public static int DefaultID
        {
            get
            {
                return defaultID;
            }
        }

        /// <summary>
        /// The CAN Channel's ID.
        /// </summary>
        public int ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        /// <summary>
        /// Gets the list of supported Baud Rates.
        /// </summary>
        public static int[] BaudRates
        {
            get
            {
                return kBaudRates;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
		public CANport()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
		public CANport(string _portName, int _baudRate, int _portID)
        {
            PortName = _portName;
            BaudRate = _baudRate;
            ID = _portID;
            // The name must contain '(' followed by two hex digits, as FormatChannelName produces;
            // for example, "... (51h)" gives handle 0x51. Without '(', IndexOf returns -1 and the
            // first two characters are parsed instead. Non-hex text makes Convert.ToByte throw.
            _portName = _portName.Substring(_portName.IndexOf('(') + 1, 2);
            cANhandle = Convert.ToByte(_portName, 16);
        }

        /// <summary>
        /// A function for returning the readable name of a channel handle.
        /// </summary>
        /// <param name="handle">The handle of CAN channel.</param>
        /// <returns>The representation of the readable channel name.</returns>
        private static string FormatChannelName(byte handle)
        {
            TPCANDevice devDevice;
            byte byChannel;
            // Gets the owner device and channel for a PCAN-Basic handle
            devDevice = (TPCANDevice)(byte)(handle >> 4);
            // For example, handle 0x51 gives device value 5 and channel 1.
            byChannel = (byte)(handle & 0xF);

            // Constructs the PCAN-Basic Channel name and return it
            return string.Format("{0} {1} ({2:X2}h)", devDevice, byChannel, handle);
        }

        /// <summary>
        /// Gets the formatted names of the available PCAN-Basic channels.
        /// </summary>
        public static string[] getCANadapters()
        {
            // Represents all PCAN-Basic handles to be checked
            byte[] CHANNEL_HANDLES = new byte[] { 
            PCANBasic.PCAN_ISABUS1, 
            PCANBasic.PCAN_ISABUS2, 
            PCANBasic.PCAN_ISABUS3, 
            PCANBasic.PCAN_ISABUS4, 
            PCANBasic.PCAN_ISABUS5, 
            PCANBasic.PCAN_ISABUS6, 
            PCANBasic.PCAN_ISABUS7, 
            PCANBasic.PCAN_ISABUS8, 
            PCANBasic.PCAN_DNGBUS1, 
            PCANBasic.PCAN_PCIBUS1, 
            PCANBasic.PCAN_PCIBUS2, 
            PCANBasic.PCAN_PCIBUS3, 
            PCANBasic.PCAN_PCIBUS4, 
            PCANBasic.PCAN_PCIBUS5, 
            PCANBasic.PCAN_PCIBUS6, 
            PCANBasic.PCAN_PCIBUS7, 
            PCANBasic.PCAN_PCIBUS8, 
            PCANBasic.PCAN_USBBUS1, 
            PCANBasic.PCAN_USBBUS2, 
            PCANBasic.PCAN_USBBUS3,
            PCANBasic.PCAN_USBBUS4, 
            PCANBasic.PCAN_USBBUS5, 
            PCANBasic.PCAN_USBBUS6, 
            PCANBasic.PCAN_USBBUS7, 
            PCANBasic.PCAN_USBBUS8, 
            PCANBasic.PCAN_PCCBUS1, 
            PCANBasic.PCAN_PCCBUS2 };

            // All channels will be checked
            uint iBuffer;
            TPCANStatus stsResult;
            string[] adapters = new string[CHANNEL_HANDLES.Length];
            // Every available channel is listed from index 0 on; the remaining slots stay null.
            int item = 0;

            try
            {

                for (int i = 0; i < CHANNEL_HANDLES.Length; i++)
                {

                    // Checks if it is a plug and play channel
                    if (CHANNEL_HANDLES[i] > PCANBasic.PCAN_DNGBUS1)
                    {

                        // Includes the channel only if is available to connect.
                        stsResult = PCANBasic.GetValue(CHANNEL_HANDLES[i], TPCANParameter.PCAN_CHANNEL_CONDITION, out iBuffer, sizeof(UInt32));
                        if ((stsResult == TPCANStatus.PCAN_ERROR_OK) && ((iBuffer == PCANBasic.PCAN_CHANNEL_AVAILABLE) || (iBuffer == PCANBasic.PCAN_CHANNEL_OCCUPIED)))
                        {
                            adapters[item++] = FormatChannelName(CHANNEL_HANDLES[i]);
                        }
                    }
                }
            }
            catch (DllNotFoundException ex)
            {
                throw ex;
            }



            return adapters;
        }

        /// <summary>
        /// Close an opend can channel.
        /// </summary>
        public TPCANStatus Close()
        {
            return PCANBasic.Uninitialize(CANhandle);
        }

        /// <summary>
        /// Check if the can channel is opened.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // Reflects only the handle parsed from the name, not the driver's state, so the
                // value does not change after Close.
                return (CANhandle > 0);
            }
        }

        /// <summary>
        /// Reads messages from CAN channel.
        /// </summary>
        public void Read(ref byte[] data, ref int data_msg_lenght)
        {
            TPCANStatus stsResult;
            TPCANMsg CANMsg;

            CANMsg.LEN = MAXpackageLength;

            // Drains the receive queue, appending each frame at data_msg_lenght and advancing it,
            // until the driver reports an empty queue or another error. data must have room for
            // every queued byte, or Array.Copy throws.
            do
            {
                CANMsg.DATA = new byte[CANMsg.LEN];

                // We execute the "Read" function of the PCANBasic                
                stsResult = PCANBasic.Read(CANhandle, out CANMsg);

                Array.Copy(CANMsg.DATA, 0, data, data_msg_lenght, CANMsg.LEN);
                data_msg_lenght = data_msg_lenght + CANMsg.LEN;

            } while (stsResult == TPCANStatus.PCAN_ERROR_OK);

            // An empty queue is the normal way out of the loop. Any other error status throws.
            if (stsResult != TPCANStatus.PCAN_ERROR_OK)
                if (stsResult != TPCANStatus.PCAN_ERROR_QRCVEMPTY)
                    throw new SystemException("Error reading message");
        }

        /// <summary>
        /// Writes a message to a CAN channel.
        /// </summary>
        /// <param name="payload">Sets the content of the message.</param>
        public void Write(byte[] payload)
        {
            // Sends a CAN message with standard ID, and 8 data bytes
            TPCANMsg CANMsg = new TPCANMsg();
            CANMsg.DATA = new byte[MAXpackageLength];
            // Every frame goes out with this standard ID, so all fragments of one payload share
            // it.
            CANMsg.ID = Convert.ToUInt32(id);
            CANMsg.LEN = MAXpackageLength;
            CANMsg.MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD;

            TPCANStatus stsResult;

            // For example, a 20-byte payload gives 2 full frames and a last frame of 4 bytes.
            Int32 packages_counter = payload.Length / MAXpackageLength;
            Int32 last_package_lenght = payload.Length - (packages_counter * MAXpackageLength);

            for (Int32 counter = 0; counter < packages_counter; counter++)
            {
                CANMsg.DATA = new byte[CANMsg.LEN];

                Array.Copy(payload, (counter * CANMsg.LEN), CANMsg.DATA, 0, CANMsg.LEN);

                // The message is sent using the PCANBasic.Write
                stsResult = PCANBasic.Write(CANhandle, ref CANMsg);
                // If a later frame fails, the frames already written stay sent.
                if (stsResult != TPCANStatus.PCAN_ERROR_OK) { throw new SystemException("Error sending message"); }
            }

            //scrivo gli ultimi bytes da inviare
            if (last_package_lenght > 0)
            {
                CANMsg.LEN = Convert.ToByte(last_package_lenght);
                // The buffer stays 8 bytes long, and LEN tells the driver how many of them to
                // send.
                CANMsg.DATA = new byte[MAXpackageLength];

                Array.Copy(payload, (packages_counter * MAXpackageLength), CANMsg.DATA, 0, CANMsg.LEN);

                stsResult = PCANBasic.Write(CANhandle, ref CANMsg);
                if (stsResult != TPCANStatus.PCAN_ERROR_OK) { throw new SystemException("Error sending message"); }
            }
        }




        /// <summary>
        /// Set the new receive event callback for channel.
        /// </summary>
        public void setReceiveCallBack(CANDataReceivedEventHandler target)
        {
            // Must run before setReceiveEvent, which reads m_ReceiveEvent's handle. target runs
            // once on a background thread, so it does not keep the process alive and has to loop
            // by itself to keep reading.
            m_ReceiveEvent = new AutoResetEvent(false);
            ThreadStart m_ReadThreadDelegate = new ThreadStart(target.Invoke);
            m_ReadThread = new Thread(m_ReadThreadDelegate);
            m_ReadThread.IsBackground = true;
            m_ReadThread.Start();
        }


        /// <summary>
        /// Set the receive event for channel.
        /// </summary>
        public void setReceiveEvent()
        {
            UInt32 iBuffer;
            TPCANStatus stsResult;

            // Sets the handle of an auto reset event.
            iBuffer = Convert.ToUInt32(m_ReceiveEvent.SafeWaitHandle.DangerousGetHandle().ToInt32());
            stsResult = PCANBasic.SetValue(CANhandle, TPCANParameter.PCAN_RECEIVE_EVENT, ref iBuffer, sizeof(UInt32));
        }


        public AutoResetEvent m_ReceiveEvent;    // event receiving data
        public Thread m_ReadThread;              // thread waiting for event
    }
}
