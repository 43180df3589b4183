/*
 * Wraps a SerialPort with fixed 9600-baud, 8-data-bit, one-stop-bit, no-parity settings and
 * reports most outcomes as small integer codes instead of exceptions: 0 for success, 1 for a port
 * that is not open or could not be opened, and 2 for an operation that threw. A caller opens a
 * port by name and baud rate, writes text or bytes, reads text or raw bytes, and closes the port.
 * The static port list returns system port names in numeric order when they are all COM names.
 */
using System;
using System.IO.Ports;

namespace MelviVik
{
    class RS232
    {
        SerialPort _serial;

        /// <summary>
        /// Set by openPort when the last open attempt failed because access was denied. It is
        /// cleared at the start of each openPort call.
        /// </summary>
        public bool unAuthorizedAccess;

        public string PortName
        {
            get { return _serial.PortName; }

            set { _serial.PortName = value; }
        }

        public static string[] ListComPort
        {
            get
            {
                return getPortsName_Sort();
            }
        }
 
        public RS232()
        {
            _serial = new SerialPort();
            _serial.PortName = "COM1";
            _serial.StopBits = StopBits.One;
            _serial.BaudRate = 9600;
            _serial.Parity = Parity.None;
            _serial.DataBits = 8;
            _serial.Handshake = Handshake.None;
            _serial.ReadBufferSize = 8 * 1000 + 10; // 8k + 10 
            _serial.ReadTimeout = 1000; // 1 sek.
            _serial.WriteTimeout = 1000; // 1 sek.
        }

        public int openPort(string portName,int baudRate)
        {
            int ret = 0; 

            unAuthorizedAccess = false;
            try
            {
                // The port is closed first because PortName cannot be changed while it is open,
                // which lets the same instance move to another port.
                _serial.Close();
                _serial.PortName = portName;
                _serial.BaudRate = baudRate;
                _serial.Open();
               
            } 
            catch (Exception ex)
            {
                // Only an exact UnauthorizedAccessException sets the flag. Every failure,
                // including that one, returns 1.
                if (ex.GetType() == typeof(UnauthorizedAccessException))
                {
                    unAuthorizedAccess = true;
                }
                
                ret = 1;
            }
            return ret;
        }

        public int closePort()
        {
            int ret = 0;

            // Closing a port that is not open returns 1 without touching it.
            if (!_serial.IsOpen)
            {
                ret = 1;
            }
            else
            {
                try
                {
                    _serial.Close();
                   
                }
                catch (Exception )
                {
                    ret = 2; 
                }
            }
            return ret; 
        }

        public int sendText(string text)
        {
            int ret = 0;

            if (_serial.IsOpen)
            {
                // Write exceptions, such as a timeout after 1000 ms, are not caught here and reach
                // the caller.
                _serial.Write(text);
            }
            else
            {
                ret = 1;
            }
            return ret;
        }

        public int sendChars(byte[] b,int count)
        {
            int ret = 0;
            try
            {
                if (_serial.IsOpen)
                {
                    // Sends the first count bytes of b. A count past the array length or a write
                    // timeout is caught and returns 2.
                    _serial.Write(b, 0, count);
                }
                else
                {
                    ret = 1;
                }
            }
            catch (Exception ) { ret = 2; }

            return ret; 
        }
        
        public string readText()
        {
            string ret = "";

            try
            {
                if (_serial.IsOpen)
                {
                    // Returns whatever is buffered without waiting. An empty string means nothing
                    // arrived, the port is closed, or reading threw.
                    ret = _serial.ReadExisting(); ;
                }
            }
            catch (Exception ) { /* nix für Catch */ }
            return ret; 
        }

        public void readData(ref byte[] data)
        {
            if (_serial.IsOpen)
            {
                // Loops until exactly three bytes fill data[0..2], since Read may return fewer
                // than asked. A timeout after 1000 ms is not caught, and data must hold at least
                // three bytes.
                for (int read = 0; read < 3; )
                    read += _serial.Read(data, read, 3 - read);

            }
            
        }

        public int readByte(ref byte[] data)
        {
            int read = 0;
            try
            {
                if (_serial.IsOpen)
                {
                    // Reads up to 256 bytes into data from index 0, so data must hold at least 256
                    // bytes. It returns the count read, or 0 when the port is closed or reading
                    // threw, including on timeout.
                    read = _serial.Read(data, 0, 256);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Error : " + ex.Message);
            }
            return read;
        }

        public static string[] getPortsName()
        {
            return SerialPort.GetPortNames();
        }

        private static string[] getPortsName_Sort()
        {
            string[] ret = getPortsName();
            // Sorting applies only when every name starts with COM, because the rest of each name
            // is parsed as a number.
            if (Array.Exists(ret, name => !name.StartsWith("COM")))
            {
                return ret; // device names such as /dev/ttyUSB0 are kept as they are
            }
            try
            {
                int[] arr = new int[ret.Length];

                for (int i = 0; i < ret.Length; i++)
                {
                    // A suffix that does not parse leaves 0 in arr, so that name comes back as
                    // COM0.
                    int.TryParse(ret[i].Substring(3), out arr[i]);
                }

                // A numeric sort gives COM1, COM3, COM10, where a string sort would put COM10
                // before COM3. The names are then rebuilt from the sorted numbers.
                Array.Sort(arr);

                for (int i = 0; i < arr.Length; i++)
                {
                    ret[i] = "COM" + arr[i];
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"Error : " + ex.Message);
            }         

            return ret;
        }


        public void Close_()
        {
            _serial.Close();
        }

        public bool ISOpen()
        {
            return _serial.IsOpen;
        }
    }
}
