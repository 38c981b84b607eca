using System;
using System.IO.Ports;
using System.Diagnostics;

namespace PrisaZa.GPS
{
    public class GPS : IGPS
    {
        /// <summary>
        /// SerialPort class to handle the GPS
        /// </summary>
        protected SerialPort _serialPort;
        /// <summary>
        /// GPS_NMEA parser
        /// </summary>
        protected GPSParser _parser;

        /// <summary>
        /// Raised when the current GGA has changed
        /// </summary>
        public event EventHandler<GGAEventArgs> GGAChanged;
        /// <summary>
        /// Raised when received data has been processed
        /// </summary>
        public event EventHandler GGAMessageReceived;
        /// <summary>
        /// Raised when the connection has been closed
        /// </summary>
        public event EventHandler CommunicationChanged;

        /// <summary>
        /// Gets the current GGA
        /// </summary>
        public GGA CurrentGGA
        {
            get
            {
                // This is null until the parser has produced a GGA.
                return _parser.CurrentGGA;
            }
        }
        /// <summary>
        /// incomming data.
        /// </summary>
        protected String _dataReceived = String.Empty;
        //should we check if we are fixed then.
        protected bool onlyWhenFix = true;

        public GPS()
        {
            _parser = new GPSParser();

            _serialPort = new SerialPort();
            // The port uses software flow control. RTS and DTR are also raised in Open.
            _serialPort.Handshake = Handshake.XOnXOff;
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(this.serialPort_DataReceived);
            _serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(this.serialPort_ErrorReceived);
            _serialPort.PinChanged += new SerialPinChangedEventHandler(serialPort_PinChanged);
        }

        public bool getUseOnlyWithFix()
        {
            return onlyWhenFix;
        }

        public void setUseOnlyWihtFix(bool value)
        {
            onlyWhenFix = value;
        }

        /// <summary>
        /// Open the GPSClass serial connection
        /// </summary>
        /// <param name="GPSPortName">GPS Port name</param>
        /// <param name="GPSBaudRate">GPS Baud rate</param>
        /// <param name="GPSParity">GPS Parity</param>
        /// <param name="GPSDataBits">GPS Data bits</param>
        /// <param name="GPSStopBit">GPS Stop bits</param>
        public void Open(string GPSPortName, int GPSBaudRate, Parity GPSParity, int GPSDataBits, StopBits GPSStopBit)
        {
            try
            {
                Trace.WriteLine("GPS trying to communicatie with the GPS mouse");
                // Initialization SerialPort
                _serialPort.PortName = GPSPortName;
                _serialPort.BaudRate = GPSBaudRate;
                _serialPort.Parity = GPSParity;
                _serialPort.DataBits = GPSDataBits;
                _serialPort.StopBits = GPSStopBit;
                _serialPort.RtsEnable = true;
                _serialPort.DtrEnable = true;
                _serialPort.Open();
                Trace.WriteLine("GPS mouse open on port " + _serialPort.PortName);
            }
            catch(Exception  e) {
                // Only the exceptions SerialPort raises for bad settings or an unavailable port
                // are wrapped in a general Exception with a Dutch message. Everything else is
                // rethrown unchanged.
                if(e is InvalidOperationException || e is ArgumentOutOfRangeException || e is ArgumentException || e is System.IO.IOException || e is UnauthorizedAccessException) {
                    Trace.WriteLine(e.ToString(), "GPS_Open");
                    throw new Exception("Er is een fout ontstaan bij het verbinden met de GPS. De onderliggende error is: " + e.ToString());
                } else throw;
            }
        }

        /// <summary>
        /// Closes the serialport connection
        /// </summary>
        public void Close()
        {
            // CommunicationChanged is raised only when a port that was actually open gets closed.
            // Calling Close again does nothing.
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
                if (this.CommunicationChanged != null)
                {
                    this.CommunicationChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Gets if fixed when UseOnlyWhenFix is true
        /// </summary>
        public bool IsFixed
        {
            get
            {
                // When fix checking is turned off, this always reports true, even before any GGA
                // exists.
                if (this.onlyWhenFix)
                {
                    return _parser.CurrentGGA != null && _parser.CurrentGGA.Fix != GGA_Fix.None;
                }
                return true;
            }
        }

        public string getNumberOfSatelites() {
            // Throws if no GGA has been parsed yet.
            return _parser.CurrentGGA.NOS;
        }

        public bool IsOpen { get { return _serialPort.IsOpen; } }
        #region SerialPort Event Handlers

        /// <summary>
        /// Write possible pin changed exeption to debug
        /// </summary>
        /// <param name="sender">SerialPort</param>
        /// <param name="e">SerialPinChangedEventArgs</param>
        private void serialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            Trace.WriteLine(e.EventType.ToString(), "GPS_PinChanged");
        }
        /// <summary>
        /// Write possible data receive errors to debug
        /// </summary>
        /// <param name="sender">SerialPort</param>
        /// <param name="e">SerialErrorReceivedEventArgs</param>
        private void serialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Trace.WriteLine(e.EventType.ToString(), "GPS_ErrorReceived");
        }

        /// <summary>
        /// eventhandler, called when new data has been received through serial port
        /// processes NMEA sentences
        /// </summary>
        /// <param name="sender">SerialPort</param>
        /// <param name="e">SerialDataReceivedEventArgs</param>
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (e.EventType == SerialData.Chars)
            { //received new chars from the port
                // Snapshot taken before parsing so the result can be compared afterwards to detect
                // a change.
                GGA oldGga = this.CurrentGGA;
                String read = _serialPort.ReadExisting();
                // Text left unparsed by the previous call is put in front of the new text, so a
                // sentence split across reads is completed.
                String data = _dataReceived + read;
                try {
                    //let the parser do his thang
                    _dataReceived = _parser.Parse(data);
                    // Raw input is written to the log only if the file already exists. The text
                    // is parsed first, so a failure here loses nothing.
                    if (System.IO.File.Exists("c:\\gpslog.txt")) {
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter("c:\\gpslog.txt", true))
                        {
                            sw.Write(read);
                        }
                    }


                } catch (Exception ex) {
                    Trace.WriteLine(ex.ToString(), "GPS_ParseException");
                }

                // GGAChanged fires when fix or position differs, or on the first GGA, but not when
                // only the time changes.
                if (CurrentGGA != null && CurrentGGA.CompareTo(oldGga) != 0) {
                    if (this.GGAChanged != null) {
                        GGAChanged(this, new GGAEventArgs(this.CurrentGGA));
                    }
                }

                // If the buffer changed, the parser consumed something.
                if (data != _dataReceived) {
                    //there was something to process, which has been processed now.
                    if (this.GGAMessageReceived != null) {
                        //only when a message has been successfully processed
                        this.GGAMessageReceived(this, new EventArgs());
                        Trace.WriteLine("GPS GGAMessageReceived processed");
                    }
                }
            }
            else
            {//data is an event
                Trace.WriteLine(e.EventType.ToString(), "GPS_DataReceived");
            }
        }
        #endregion
    }
}
