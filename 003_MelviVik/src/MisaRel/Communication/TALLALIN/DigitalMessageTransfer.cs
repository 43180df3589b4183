/*
 * Reads and writes blocks of device parameter memory over TCP, and also fetches the device's ID
 * code, a temperature reading and the replies to a key upload. Each public operation opens a new
 * connection to port 3491, runs one or more request/reply exchanges, and then closes the
 * connection. The frames for these exchanges are built and checked by m_tm. All operations share
 * the socket in client and the 1024-byte data receive buffer, so calls on one instance must not
 * overlap. ReadParameters and WriteParameters carry out the common two-step exchange: a request
 * and its ack, then a data message and its reply. The typed methods wrap them, mapping fixed
 * address ranges onto device, calibration, statistics and key-bit fields. They pack integers as
 * big- or little-endian bytes and floats through CnvtFloat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using GARRALIA.SharedClasses;
using WeldeTor.Synchronisation.Base.Messages;

namespace MisaRel.Communication.TALLALIN
{
    internal class DigitalMessageTransfer
    {
        /// <summary>
        /// Socket for the current connection. OpenConnection replaces it on every call and
        /// CloseConnection closes it, so every exchange method must run between those two calls.
        /// </summary>
        private Socket client;

        /// <summary>
        /// When the timeout expires, Receive throws SocketException, which the exchange methods
        /// rethrow as an Exception carrying their own message.
        /// </summary>
        private const int TIMEOUT = 1000; // socket receive timeout (milliseconds)

        /// <summary>
        /// TCP port that OpenConnection pairs with m_ipAddress to build the endpoint.
        /// </summary>
        private const int m_REMOTEPORT = 3491;

        /// <summary>
        /// Builds outgoing request frames and checks incoming replies. Its Handle methods return 0
        /// on success, and any other value makes the calling method throw.
        /// </summary>
        private DigitalMessages m_tm;
        private string m_ipAddress;

        /// <summary>
        /// Holds ParameterInfo entries that the Add methods fill and that ReadParameterQueue runs
        /// in order. Nothing removes entries, so running the queue again repeats them.
        /// </summary>
        private ArrayList m_paramlist;

        /// <summary>
        /// Shared receive buffer for every reply. Each reply is taken from a single Receive call of
        /// at most 1024 bytes, and the handlers get only the count that one call returned.
        /// </summary>
        private byte[] data = new byte[1024];

        // start adress for calibration structure
        private const int ADDR_CALIBRATION_START = 48;
        // length for calibration structure
        private const int ADDR_CALIBRATION_SIZE = 72;
        // start adress for statistics
        private const int ADDR_STATISTICS_START = 32;
        // lengh for statistics
        private const int ADDR_STATISTICS_SIZE = 16;

        // start adress for calibration structure
        private const int ADDR_CALIBRATION_PART2_START = 287;
        // length for calibration structure
        private const int ADDR_CALIBRATION_PART2_SIZE = 16;

        // start adress for calibration structure baseband
        private const int ADDR_CALIBRATION_BASEBAND_START = 303;
        // length for calibration structure baseband
        private const int ADDR_CALIBRATION_BASEBAND_SIZE = 112;


        /// <summary>
        /// Overlays a float and its four bytes at the same address. Writing fvalue exposes the raw
        /// IEEE 754 bytes, and writing the bytes rebuilds the float without BitConverter. byte0 is
        /// the lowest-addressed byte: on a little-endian host, 1.0f (0x3F800000) reads as byte0
        /// 0x00, byte1 0x00, byte2 0x80, byte3 0x3F. That is the order in which the code stores and
        /// reads floats.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct CnvtFloat
        {
            /// <summary>
            /// All five fields start at or within offset 0, so the four bytes share the float's
            /// storage rather than following it.
            /// </summary>
            [FieldOffset(0)]
            public float fvalue;
            [FieldOffset(0)]
            public byte byte0;
            [FieldOffset(1)]
            public byte byte1;
            [FieldOffset(2)]
            public byte byte2;
            [FieldOffset(3)]
            public byte byte3;
        }

        /// <summary>
        /// Only stores the address and creates the message helper and an empty queue; no connection
        /// is made here. IPAddress.Parse runs later in OpenConnection, so an invalid address string
        /// only fails on first use.
        /// </summary>
        public DigitalMessageTransfer(string ipAddress)
        {
            m_tm = new DigitalMessages();
            m_ipAddress = ipAddress;
            m_paramlist = new ArrayList();
        }

        // initialise parameter queue
        public void AddReadParameterRequest(int address, int length)
        {
            // Queues a read of length bytes at address. Nothing is sent until ReadParameterQueue
            // runs, and that run's ReadParameters call stores the reply bytes in the entry.
            var pi = new Messages.ParameterInfo(address, length, true);
            m_paramlist.Add(pi);
        }

        // initialise parameter queue
        public void AddWriteParameterRequest(int address, int length, byte[] parameters)
        {
            // Copies parameters into a new array so that later changes to the caller's array do
            // not alter the queued write. length is passed to the device as given and is not
            // compared with parameters.Length.
            var pi = new Messages.ParameterInfo(address, length, false);
            pi.p_data = new byte[parameters.Length];
            int i = 0;
            foreach (byte data in parameters)
            {
                pi.p_data[i] = data;
                i++;
            }
            m_paramlist.Add(pi);
        }

        // start transmission
        public void ReadParameterQueue()
        {
            // Each entry gets its own connection: open, one read or write exchange, then close. A
            // failure on one entry ends the loop, and later entries are not attempted.
            try
            {
                for (int i = 0; i < m_paramlist.Count; i++)
                {
                    OpenConnection(m_ipAddress);
                    var pi = (Messages.ParameterInfo) m_paramlist[i];
                    // p_readAction is true for entries from AddReadParameterRequest and false for
                    // those from AddWriteParameterRequest.
                    if (pi.p_readAction)
                    {
                        ReadParameters(ref pi);
                        foreach (byte b in pi.p_data)
                        {
                        }
                    }
                    else
                    {
                        foreach (byte b in pi.p_data)
                        {
                        }
                        WriteParameters(ref pi);
                    }
                    // Closing per entry means the next iteration's OpenConnection starts from a
                    // closed socket.
                    CloseConnection();
                    ReportProcessInfo("User request to cancel transfer.");
                }
            }
            catch (Exception ex)
            {
                ReportProcessInfo(ex.Message);
                // Any failure is rethrown as a plain Exception carrying only the message. Callers
                // therefore cannot tell a socket error from a rejected reply by its exception
                // type.
                throw new Exception(ex.Message);
            }
            finally
            {
                try
                {
                    // Runs CloseConnection once more on the last socket on both the normal and the
                    // error path, so a connection left open by a failed exchange still gets
                    // closed.
                    CloseConnection();
                }
                catch (Exception ex)
                {
                    ReportProcessInfo(ex.Message);
                    throw new Exception(ex.Message);
                }
            }
        }

        // open connection to the device
        private void OpenConnection(string ipAddress)
        {
            // A new IPv4 TCP socket is created on every call. Callers pair each open with a
            // CloseConnection before the next one.
            client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            ReportProcessInfo("Connecting..");

            try
            {
                // IPAddress.Parse throws FormatException for a malformed string; this is not a
                // SocketException, so it passes through the catch below unchanged.
                var ep = new IPEndPoint(IPAddress.Parse(ipAddress), m_REMOTEPORT);
                client.Connect(ep);
                ReportProcessInfo("Connected to GARRALIA.");
            }
            catch (SocketException ex)
            {
                // The new socket is closed before rethrowing, and the socket error text is
                // appended to the message.
                client.Close();
                throw new Exception("Could not connect to GARRALIA:\r\n" + ex.Message);
            }
        }

        private void CloseConnection()
        {
            try
            {
                // Disconnect(false) is only attempted while the socket reports Connected. A socket
                // whose peer has closed goes straight to Close.
                if (client.Connected)
                {
                    client.Disconnect(false);
                }
                client.Close();
            }
            catch (SocketException ex)
            {
                throw new Exception("Could close connection:\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Runs on a connection that the caller already opened; ReadDeviceInformation calls it
        /// right after ReadParameters on the same socket. There is one request and one reply, and
        /// id is set by the reply handler.
        /// </summary>
        private void ReadIDCode(out long id)
        {
            var buffer = new byte[100];

            // Set in every exchange method because each socket from OpenConnection starts with the
            // default ReceiveTimeout of 0, which waits without limit.
            client.ReceiveTimeout = TIMEOUT;

            try
            {
                ReportProcessInfo("Sending read DS2431 read request");
                int msglen;
                m_tm.CreateDS2431IDReadMessage(ref buffer, out msglen);
                // msglen from the builder limits Send to the frame itself rather than the whole
                // 100-byte buffer.
                client.Send(buffer, msglen, SocketFlags.None);
                int rxlen;
                string msg;
                try
                {
                    // The inner try lets a receive timeout produce a message naming the missing
                    // reply before it propagates.
                    rxlen = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    msg = "No DS2431 read ack message received ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg + e.Message);
                }
                if (m_tm.HandleDS2431IDReadMessage(data, rxlen, out id) != 0)
                {
                    msg = "No read DS2431 id message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                msg = "DS2431 ID read completed.";
                ReportProcessInfo(msg);
            }
            catch (SocketException e)
            {
                // Send failures and other SocketExceptions from outside the inner try arrive here
                // and are rethrown with only their message.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Performs two exchanges on an open connection. First comes a read request that the device
        /// must acknowledge. Then comes a data request for pi.p_address and pi.p_length, whose
        /// reply is decoded into a new buffer. pi is updated only when both handlers return 0; any
        /// failure throws first.
        /// </summary>
        private void ReadParameters(ref Messages.ParameterInfo pi)
        {
            var buffer = new byte[100];

            client.ReceiveTimeout = TIMEOUT;

            try
            {
                ReportProcessInfo("Sending read parameter request");
                int msglen;
                m_tm.CreateEepromReadMessage(ref buffer, out msglen);
                client.Send(buffer, msglen, SocketFlags.None);
                int rxlen;
                string msg;
                try
                {
                    rxlen = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    msg = "No read eeprom ack message received ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg + e.Message);
                }
                if (m_tm.HandleEepromReadAckMessage(data, rxlen) != 0)
                {
                    msg = "No read eeprom ack message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                // The data request carries the address and length; the earlier request and ack
                // carry neither.
                m_tm.CreateEepromReadDataMessage(pi.p_address, pi.p_length, ref buffer, out msglen);
                client.Send(buffer, msglen, SocketFlags.None);
                // This Receive has no inner try, so a timeout here reaches the outer catch. A
                // return value of 0 means the peer closed the connection, and the check below
                // turns that into an error.
                rxlen = client.Receive(data, SocketFlags.None);
                if (rxlen < 1)
                {
                    msg = "socket error/closed when waiting for CreateEepromReadDataMessage ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                // The buffer is 10 bytes longer than the requested length, and the handler fills
                // it from the reply. For example, the 22-byte device-info read yields a 32-byte
                // p_data. The typed readers index this array from 0.
                var paramData = new byte[pi.p_length + 10];
                if (m_tm.HandleEepromReadDataReplyMessage(data, rxlen, ref paramData) != 0)
                {
                    msg = "No correct eeprom data reply message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                // Stored only after the data reply passed its handler, so p_valid marks a
                // completed read.
                pi.p_data = paramData;
                pi.p_valid = true;
                msg = "Parameter synchronisation completed.";
                ReportProcessInfo(msg);
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Mirrors ReadParameters: a write request and its ack, then a data message with
        /// pi.p_address, pi.p_length and pi.p_data, followed by a reply check. No field of pi is
        /// changed.
        /// </summary>
        private void WriteParameters(ref Messages.ParameterInfo pi)
        {
            var buffer = new byte[200];

            client.ReceiveTimeout = TIMEOUT;

            try
            {
                ReportProcessInfo("Sending write parameter request");
                int msglen;
                m_tm.CreateEepromWriteMessage(ref buffer, out msglen);
                client.Send(buffer, msglen, SocketFlags.None);
                int rxlen;
                string msg;
                try
                {
                    rxlen = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    msg = "No write eeprom ack message received ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg + e.Message);
                }
                if (m_tm.HandleEepromWriteAckMessage(data, rxlen) != 0)
                {
                    msg = "No write eeprom ack message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                m_tm.CreateEepromWriteDataMessage(pi.p_address, pi.p_length, pi.p_data, ref buffer, out msglen);
                client.Send(buffer, msglen, SocketFlags.None);
                // As in ReadParameters, 0 bytes means the peer closed, and a timeout on this
                // Receive goes to the outer catch.
                rxlen = client.Receive(data, SocketFlags.None);
                if (rxlen < 1)
                {
                    msg = "socket error/closed when waiting for CreateEepromWriteDataMessage ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                if (m_tm.HandleEepromWriteDataReplyMessage(data, rxlen) != 0)
                {
                    msg = "No correct eeprom write data reply message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                msg = "Parameter write synchronisation completed.";
                ReportProcessInfo(msg);
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
        }

        private void LoadKeyBitInformation(Messages.KeyBitInfo ki)
        {
            // key bit eeprom setup
            var piKey = new Messages.ParameterInfo(143, 15, true);
            // The key bits are a normal 15-byte parameter read at address 143. A null ki is
            // replaced by a fresh local instance; a non-null ki is the object that receives the
            // bits.
            if (ki == null)
            {
                ki = new Messages.KeyBitInfo();
            }

            // fetch key bit info from device
            OpenConnection(m_ipAddress);
            // Uses its own connection, opened and closed around this single read.
            ReadParameters(ref piKey);
            CloseConnection();

            // process key bit info
            ki.p_KeyBit = new bool[16 * 8];
            // Byte 0 of the reply is skipped. Bytes 1 to 15 each fill eight flags starting at (i -
            // 1) * 8, so flags 0 to 119 are written and flags 120 to 127 stay false. BitArray puts
            // the least significant bit first: byte 0x05 at i = 1 sets flags 0 and 2.
            for (int i = 1; i < 16; i++)
            {
                BitArray tmp = new BitArray(new byte[] {piKey.p_data[i]});
                tmp.CopyTo(ki.p_KeyBit, (i - 1)*8);
            }
        }

        // message reporting
        private void ReportProcessInfo(string s)
        {
        }

        // functions to handle files containing information about a device
        public void ReadDeviceInformation(ref GARRALIADeviceInfo devInfo)
        {
            // Reads the 22-byte block at address 0 and the device ID code over one connection,
            // then checks and decodes the block after closing it. A null devInfo is replaced by a
            // new object that reaches the caller through ref.
            long id;
            var pi = new Messages.ParameterInfo(0, 22, true);
            if (devInfo == null)
            {
                devInfo = new GARRALIADeviceInfo();
            }

            OpenConnection(m_ipAddress);
            ReadParameters(ref pi);
            ReadIDCode(out id);
            CloseConnection();

            // Byte 0 must be 0x51 or 0x52, otherwise the block is rejected after the connection is
            // already closed. Byte 1 is not read.
            if(pi.p_data[0] != 0x51 && pi.p_data[0] != 0x52)
            {
                throw new Exception(string.Format("Invalid eeprom signature (id = {0})",pi.p_data[0]));
            }
            // device information
            devInfo.p_PcbNr = pi.p_data[2];
            // Bytes 2 to 5 form a big-endian number, shifted in one byte at a time: 0x00, 0x01,
            // 0x02, 0x03 gives 0x00010203 = 66051. Bytes 6 to 9 build p_DeviceNr the same way.
            devInfo.p_PcbNr = (devInfo.p_PcbNr << 8) | pi.p_data[3];
            devInfo.p_PcbNr = (devInfo.p_PcbNr << 8) | pi.p_data[4];
            devInfo.p_PcbNr = (devInfo.p_PcbNr << 8) | pi.p_data[5];
            devInfo.p_DeviceNr = pi.p_data[6];
            devInfo.p_DeviceNr = (devInfo.p_DeviceNr << 8) | pi.p_data[7];
            devInfo.p_DeviceNr = (devInfo.p_DeviceNr << 8) | pi.p_data[8];
            devInfo.p_DeviceNr = (devInfo.p_DeviceNr << 8) | pi.p_data[9];
            // p_PcbId comes from the ID code read over the connection, not from the block. The low
            // byte is dropped and the next 32 bits kept, so an id of 0x0000001234567890 gives
            // 0x12345678.
            devInfo.p_PcbId = (id >> 8) & 0xffffffff;
            // Bytes 18 to 21 are single-byte fields copied as they are.
            devInfo.p_PcbIssue = pi.p_data[18];
            devInfo.p_BatchNr = pi.p_data[19];
            devInfo.p_BatchMonth = pi.p_data[20];
            devInfo.p_BatchYear = pi.p_data[21];
        }

        /// <summary>
        /// Builds the 22-byte layout that ReadDeviceInformation decodes and writes it at address 0
        /// over its own connection.
        /// </summary>
        public void WriteDeviceInformation(GARRALIADeviceInfo devInfo)
        {
            var pi = new Messages.ParameterInfo(0, 22, false);

            pi.p_data = new byte[pi.p_length];
            // Byte 0 is set to one of the two values the reader accepts, and byte 1 is set to a
            // fixed 0x01.
            pi.p_data[0] = 0x52;
            pi.p_data[1] = 0x01;
            // Big-endian, highest byte first: a p_PcbNr of 66051 is stored as 0x00, 0x01, 0x02,
            // 0x03. p_DeviceNr uses bytes 6 to 9 the same way.
            pi.p_data[2] = (byte) ((devInfo.p_PcbNr >> 24) & 0xff);
            pi.p_data[3] = (byte) ((devInfo.p_PcbNr >> 16) & 0xff);
            pi.p_data[4] = (byte) ((devInfo.p_PcbNr >> 8) & 0xff);
            pi.p_data[5] = (byte) (devInfo.p_PcbNr & 0xff);
            pi.p_data[6] = (byte) ((devInfo.p_DeviceNr >> 24) & 0xff);
            pi.p_data[7] = (byte) ((devInfo.p_DeviceNr >> 16) & 0xff);
            pi.p_data[8] = (byte) ((devInfo.p_DeviceNr >> 8) & 0xff);
            pi.p_data[9] = (byte) (devInfo.p_DeviceNr & 0xff);
            // p_PcbId fills eight bytes, 10 to 17, also highest byte first.
            pi.p_data[10] = (byte) ((devInfo.p_PcbId >> 56) & 0xff);
            pi.p_data[11] = (byte) ((devInfo.p_PcbId >> 48) & 0xff);
            pi.p_data[12] = (byte) ((devInfo.p_PcbId >> 40) & 0xff);
            pi.p_data[13] = (byte) ((devInfo.p_PcbId >> 32) & 0xff);
            pi.p_data[14] = (byte) ((devInfo.p_PcbId >> 24) & 0xff);
            pi.p_data[15] = (byte) ((devInfo.p_PcbId >> 16) & 0xff);
            pi.p_data[16] = (byte) ((devInfo.p_PcbId >> 8) & 0xff);
            pi.p_data[17] = (byte) (devInfo.p_PcbId & 0xff);
            // Only the low byte of each of these four values is kept; 300 would be stored as 0x2C.
            pi.p_data[18] = (byte) (devInfo.p_PcbIssue & 0xff);
            pi.p_data[19] = (byte) (devInfo.p_BatchNr & 0xff);
            pi.p_data[20] = (byte) (devInfo.p_BatchMonth & 0xff);
            pi.p_data[21] = (byte) (devInfo.p_BatchYear & 0xff);

            OpenConnection(m_ipAddress);
            WriteParameters(ref pi);
            CloseConnection();
        }

        /// <summary>
        /// The bits are written into keyInfo's p_KeyBit array.
        /// </summary>
        public void ReadKeyBitInformation(Messages.KeyBitInfo keyInfo)
        {
            // LoadKeyBitInformation opens and closes its own connection
            LoadKeyBitInformation(keyInfo);
        }

        /// <summary>
        /// p_upperFrequency selects the layout. A value of 0 reads the amplifier block at 303 (112
        /// bytes). Any other value reads the block at 48 (72 bytes) and then the block at 287 (16
        /// bytes), each over its own connection. Part 2 assigns p_signature again, so after that
        /// branch it holds the byte read at 287.
        /// </summary>
        public void ReadCompensationInformation(ref CalibrationData comInfo)
        {
            if (comInfo.p_upperFrequency == 0)
            {
                ReadCompensationInformationAmplifiers(ref comInfo);
            }
            else
            {
                ReadCompensationInformationStandardBandPart1(ref comInfo);
                ReadCompensationInformationStandardBandPart2(ref comInfo);
            }
        }

        /// <summary>
        /// Decodes one signature byte followed by thirteen floats, each four bytes in
        /// byte0-to-byte3 order, so only bytes 0 to 52 of the block are used. p_mixer is cleared at
        /// the end.
        /// </summary>
        public void ReadCompensationInformationAmplifiers(ref CalibrationData comInfo)
        {
            var pi = new Messages.ParameterInfo(ADDR_CALIBRATION_BASEBAND_START,
                                                ADDR_CALIBRATION_BASEBAND_SIZE, true);
            CnvtFloat cf;
            
            int idx = 0;
            // The compiler tracks explicit-layout fields separately, so assigning fvalue here
            // makes cf.fvalue definitely assigned before it is read below.
            cf.fvalue = 0;
            OpenConnection(m_ipAddress);
            ReadParameters(ref pi);
            CloseConnection();

            comInfo.p_signature = pi.p_data[idx++];

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            // Example: p_data bytes 0x00, 0x00, 0x80, 0x3F give 1.0f on a little-endian host.
            comInfo.p_stage1Ch1Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch1Amp30dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch2Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch2Amp30dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch3Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch3Amp30dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage2Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage2Amp10dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage2Amp20dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage2Amp30dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage3Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage3Amp10dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage3Amp20dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage3Amp30dB = cf.fvalue;
            comInfo.p_mixer = 0;
        }

        /// <summary>
        /// Uses the same thirteen floats as the amplifier block in bytes 1 to 52. It then reads two
        /// 16-bit values from bytes 53 to 56 and two timestamps from bytes 57 to 64, using 65 of
        /// the 72 bytes.
        /// </summary>
        public void ReadCompensationInformationStandardBandPart1(ref CalibrationData comInfo)
        {
            var pi = new Messages.ParameterInfo(ADDR_CALIBRATION_START, ADDR_CALIBRATION_SIZE, true);
            CnvtFloat cf;
            
            int idx = 0;
            cf.fvalue = 0;
            OpenConnection(m_ipAddress);
            ReadParameters(ref pi);
            CloseConnection();

            comInfo.p_signature = pi.p_data[idx++];

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch1Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch1Amp30dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch2Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch2Amp30dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch3Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage1Ch3Amp30dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage2Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage2Amp10dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage2Amp20dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage2Amp30dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage3Amp0dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage3Amp10dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage3Amp20dB = cf.fvalue;

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_stage3Amp30dB = cf.fvalue;

            // p_pot1 and p_pot2 are big-endian: bytes 0x01, 0x2C give 300.
            comInfo.p_pot1 = pi.p_data[idx++];
            comInfo.p_pot1 = comInfo.p_pot1 << 8 | pi.p_data[idx++];

            comInfo.p_pot2 = pi.p_data[idx++];
            comInfo.p_pot2 = comInfo.p_pot2 << 8 | pi.p_data[idx++];

            // Timestamps are little-endian seconds counted from startTime, the opposite byte order
            // to the pot values. Bytes 0x80, 0x51, 0x01, 0x00 give 0x00015180 = 86400, one day
            // after startTime. A top byte of 0x80 or more makes the int negative, and the date
            // then falls before startTime.
            int timeStampSeconds = 0;
            timeStampSeconds = pi.p_data[idx++];
            timeStampSeconds |= pi.p_data[idx++] << 8;
            timeStampSeconds |= pi.p_data[idx++] << 16;
            timeStampSeconds |= pi.p_data[idx++] << 24;

            // startTime has DateTimeKind.Unspecified, so the resulting dates carry no time zone.
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            comInfo.p_current_calibration = startTime.AddSeconds(timeStampSeconds);

            timeStampSeconds = 0;
            timeStampSeconds = pi.p_data[idx++];
            timeStampSeconds |= pi.p_data[idx++] << 8;
            timeStampSeconds |= pi.p_data[idx++] << 16;
            timeStampSeconds |= pi.p_data[idx++] << 24;

            comInfo.p_next_calibration = startTime.AddSeconds(timeStampSeconds);
        }

        /// <summary>
        /// Uses bytes 0 to 4 of the 16-byte block at 287: a signature byte, which replaces the one
        /// part 1 stored, followed by the mixer float.
        /// </summary>
        public void ReadCompensationInformationStandardBandPart2(ref CalibrationData comInfo)
        {
            var pi = new Messages.ParameterInfo(ADDR_CALIBRATION_PART2_START, ADDR_CALIBRATION_PART2_SIZE, true);
            CnvtFloat cf;
            
            int idx = 0;
            cf.fvalue = 0;
            OpenConnection(m_ipAddress);
            ReadParameters(ref pi);
            CloseConnection();

            comInfo.p_signature = pi.p_data[idx++];

            cf.byte0 = pi.p_data[idx++];
            cf.byte1 = pi.p_data[idx++];
            cf.byte2 = pi.p_data[idx++];
            cf.byte3 = pi.p_data[idx++];
            comInfo.p_mixer = cf.fvalue;
        }

        // compensation data
        public void WriteCompensationInformation(CalibrationData comInfo)
        {
            // Makes the same choice as ReadCompensationInformation. Part 1 and part 2 each run
            // over their own connection, so if part 2 fails, part 1 has already been written.
            if (comInfo.p_upperFrequency == 0)
            {
                WriteCompensationInformationAmplifiers(comInfo);
            }
            else
            {
                WriteCompensationInformationStandardBandPart1(comInfo);
                WriteCompensationInformationStandardBandPart2(comInfo);
            }
        }

        /// <summary>
        /// Writes the signature and the mixer float into bytes 0 to 4; bytes 5 to 15 of p_data stay
        /// zero.
        /// </summary>
        public void WriteCompensationInformationStandardBandPart2(CompensationInfo comInfo)
        {
            var pi = new Messages.ParameterInfo(ADDR_CALIBRATION_PART2_START, ADDR_CALIBRATION_PART2_SIZE, false);
            CnvtFloat cf;
            
            int idx = 0;
            pi.p_data = new byte[ADDR_CALIBRATION_PART2_SIZE];
            // Whatever signature the caller had is replaced by 0x11, both in comInfo and in the
            // block.
            if (comInfo.p_signature != 0x11)
            {
                comInfo.p_signature = 0x11;
            }
            pi.p_data[idx++]=comInfo.p_signature;

            // The byte fields are assigned so that cf counts as assigned; each fvalue write below
            // overwrites them before they are copied.
            cf.byte0 = 0;
            cf.byte1 = 0;
            cf.byte2 = 0;
            cf.byte3 = 0;

            cf.fvalue = comInfo.p_mixer;
            // byte0 goes first, matching the order in which the read methods rebuild floats.
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            
            OpenConnection(m_ipAddress);
            WriteParameters(ref pi);
            CloseConnection();
        }

        /// <summary>
        /// Packs the layout that ReadCompensationInformationStandardBandPart1 decodes: signature,
        /// thirteen floats, the two pot values and the two timestamps. Bytes 65 to 71 stay zero.
        /// </summary>
        public void WriteCompensationInformationStandardBandPart1(CompensationInfo comInfo)
        {
            var pi = new Messages.ParameterInfo(ADDR_CALIBRATION_START, ADDR_CALIBRATION_SIZE, false);
            CnvtFloat cf;
            
            int idx = 0;
            pi.p_data = new byte[ADDR_CALIBRATION_SIZE];
            if (comInfo.p_signature != 0x11)
            {
                comInfo.p_signature = 0x11;
            }
            pi.p_data[idx++]=comInfo.p_signature;

            cf.byte0 = 0;
            cf.byte1 = 0;
            cf.byte2 = 0;
            cf.byte3 = 0;

            cf.fvalue = comInfo.p_stage1Ch1Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage1Ch1Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage1Ch2Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage1Ch2Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage1Ch3Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage1Ch3Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage2Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage2Amp10dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage2Amp20dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            
            cf.fvalue = comInfo.p_stage2Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage3Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage3Amp10dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage3Amp20dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage3Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            // Pot values go high byte first, and only their low 16 bits survive: 300 is written as
            // 0x01, 0x2C.
            pi.p_data[idx++] = (byte)((comInfo.p_pot1 >> 8) & 0xff);
            pi.p_data[idx++] = (byte)((comInfo.p_pot1) & 0xff);
            pi.p_data[idx++] = (byte)((comInfo.p_pot2 >> 8) & 0xff);
            pi.p_data[idx++] = (byte)((comInfo.p_pot2) & 0xff);

            // Seconds since the same start time the reader uses, truncated to an int and stored
            // low byte first. A date one day after it gives 86400, which is written as 0x80, 0x51,
            // 0x01, 0x00. The subtraction ignores DateTimeKind.
            TimeSpan t = comInfo.p_current_calibration - new DateTime(1970, 1, 1);
            int secondsSince1970 = (int)t.TotalSeconds;
            pi.p_data[idx++] = (byte)((secondsSince1970) & 0xff);
            pi.p_data[idx++] = (byte)((secondsSince1970 >> 8) & 0xff);
            pi.p_data[idx++] = (byte)((secondsSince1970 >> 16) & 0xff);
            pi.p_data[idx++] = (byte)((secondsSince1970 >> 24) & 0xff);

            t = comInfo.p_next_calibration - new DateTime(1970, 1, 1);
            secondsSince1970 = (int)t.TotalSeconds;
            pi.p_data[idx++] = (byte)((secondsSince1970) & 0xff);
            pi.p_data[idx++] = (byte)((secondsSince1970 >> 8) & 0xff);
            pi.p_data[idx++] = (byte)((secondsSince1970 >> 16) & 0xff);
            pi.p_data[idx++] = (byte)((secondsSince1970 >> 24) & 0xff);

            OpenConnection(m_ipAddress);
            WriteParameters(ref pi);
            CloseConnection();
        }

        /// <summary>
        /// Writes the 0x11 signature, the thirteen floats and the two big-endian pot values to the
        /// block at 303 over its own connection.
        /// </summary>
        public void WriteCompensationInformationAmplifiers(CompensationInfo comInfo)
        {
            var pi = new Messages.ParameterInfo(ADDR_CALIBRATION_BASEBAND_START, ADDR_CALIBRATION_BASEBAND_SIZE, false);
            CnvtFloat cf;
            
            int idx = 0;
            pi.p_data = new byte[ADDR_CALIBRATION_SIZE];
            if (comInfo.p_signature != 0x11)
            {
                comInfo.p_signature = 0x11;
            }
            pi.p_data[idx++]=comInfo.p_signature;

            cf.byte0 = 0;
            cf.byte1 = 0;
            cf.byte2 = 0;
            cf.byte3 = 0;

            cf.fvalue = comInfo.p_stage1Ch1Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage1Ch1Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage1Ch2Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage1Ch2Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage1Ch3Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage1Ch3Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage2Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage2Amp10dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage2Amp20dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            
            cf.fvalue = comInfo.p_stage2Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            cf.fvalue = comInfo.p_stage3Amp0dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage3Amp10dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage3Amp20dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;
            cf.fvalue = comInfo.p_stage3Amp30dB;
            pi.p_data[idx++] = cf.byte0;
            pi.p_data[idx++] = cf.byte1;
            pi.p_data[idx++] = cf.byte2;
            pi.p_data[idx++] = cf.byte3;

            pi.p_data[idx++] = (byte)((comInfo.p_pot1 >> 8) & 0xff);
            pi.p_data[idx++] = (byte)((comInfo.p_pot1) & 0xff);
            pi.p_data[idx++] = (byte)((comInfo.p_pot2 >> 8) & 0xff);
            pi.p_data[idx++] = (byte)((comInfo.p_pot2) & 0xff);

            OpenConnection(m_ipAddress);
            WriteParameters(ref pi);
            CloseConnection();

        }

        // statistics data
        public void ReadStatisticsInformation(ref Messages.StatisticsInfo statInfo)
        {
            // Reads the 16-byte block at 32: a signature byte, stored without a check, followed by
            // three 24-bit little-endian counters in bytes 1 to 9. Bytes 0x10, 0x27, 0x00 give
            // 10000, and bytes 10 to 15 are not decoded.
            var pi = new Messages.ParameterInfo(ADDR_STATISTICS_START, ADDR_STATISTICS_SIZE, true);
            
            OpenConnection(m_ipAddress);
            ReadParameters(ref pi);
            CloseConnection();

            int offset = 0;

            statInfo.p_signature = pi.p_data[offset++];
            statInfo.p_bootup = pi.p_data[offset++];
            statInfo.p_bootup = statInfo.p_bootup | (pi.p_data[offset++] << 8);
            statInfo.p_bootup = statInfo.p_bootup | (pi.p_data[offset++] << 16);
            statInfo.p_uptime = pi.p_data[offset++];
            statInfo.p_uptime = statInfo.p_uptime | (pi.p_data[offset++] << 8);
            statInfo.p_uptime = statInfo.p_uptime | (pi.p_data[offset++] << 16);
            statInfo.p_nrMeasurements = pi.p_data[offset++];
            statInfo.p_nrMeasurements = statInfo.p_nrMeasurements | (pi.p_data[offset++] << 8);
            statInfo.p_nrMeasurements = statInfo.p_nrMeasurements | (pi.p_data[offset++] << 16);
        }

        public void WriteStatisticsInformation(Messages.StatisticsInfo statInfo)
        {
            // Writes signature 0x10 and the three counters low byte first, keeping only their low
            // 24 bits. 10000 is written as 0x10, 0x27, 0x00, and 16777216 would become 0. Bytes 10
            // to 15 stay zero.
            var pi = new Messages.ParameterInfo(ADDR_STATISTICS_START, ADDR_STATISTICS_SIZE, false);

            int offset = 0;
            pi.p_data = new byte[ADDR_STATISTICS_SIZE];
            pi.p_data[offset++] = 0x10;
            pi.p_data[offset++] = (byte) (statInfo.p_bootup & 0xff);
            pi.p_data[offset++] = (byte) ((statInfo.p_bootup >> 8) & 0xff);
            pi.p_data[offset++] = (byte) ((statInfo.p_bootup >> 16) & 0xff);
            pi.p_data[offset++] = (byte) (statInfo.p_uptime & 0xff);
            pi.p_data[offset++] = (byte) ((statInfo.p_uptime >> 8) & 0xff);
            pi.p_data[offset++] = (byte) ((statInfo.p_uptime >> 16) & 0xff);
            pi.p_data[offset++] = (byte) (statInfo.p_nrMeasurements & 0xff);
            pi.p_data[offset++] = (byte) ((statInfo.p_nrMeasurements >> 8) & 0xff);
            pi.p_data[offset++] = (byte) ((statInfo.p_nrMeasurements >> 16) & 0xff);

            OpenConnection(m_ipAddress);
            WriteParameters(ref pi);
            CloseConnection();
        }

        // key related service requests
        public void UploadKey(byte[] key, ref string replyMsg, ref int replyCode)
        {
            // Opens its own connection and runs two exchanges: first the key length, which the
            // device must accept, then the key bytes. The finally block closes the connection on
            // every outcome once the try is entered; a failed connect throws before the try.
            var buffer = new byte[100];

            OpenConnection(m_ipAddress);

            client.ReceiveTimeout = TIMEOUT;

            try
            {
                ReportProcessInfo("Sending key to device");
                int msglen;
                // Only the key's length goes in this first message.
                m_tm.CreateKeySizeUploadMessage(key.Length, ref buffer, out msglen);
                client.Send(buffer, msglen, SocketFlags.None);
                int rxlen;
                string msg;
                try
                {
                    rxlen = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    msg = "No key size reply message received ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg + e.Message);
                }
                if (m_tm.HandleKeySizeUploadReply(data, rxlen) != 0)
                {
                    msg = "No correct key size reply message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                msg = "Key reply size message successful.";
                ReportProcessInfo(msg);

                ReportProcessInfo("Sending key to device");
                m_tm.CreateKeyUploadMessage(key, ref buffer, out msglen);
                client.Send(buffer, msglen, SocketFlags.None);
                try
                {
                    rxlen = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    msg = "No key reply message received ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg + e.Message);
                }
                // The device's reply text and code come back through replyMsg and replyCode. The
                // upload counts as failed only when the handler returns non-zero.
                if (m_tm.HandleKeyReplyMessage(ref replyMsg, ref replyCode, data, rxlen) != 0)
                {
                    msg = "No correct key reply message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                msg = "Key reply message successful.";
                ReportProcessInfo(msg);
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                CloseConnection();
            }
        }

        // temperature
        public void ReadTemperature(out float temperature)
        {
            // Performs one exchange over its own connection: a temperature read request and a
            // reply from which the handler takes the value. As in UploadKey, the finally block
            // closes the connection whether the exchange succeeds or throws.
            var buffer = new byte[100];

            OpenConnection(m_ipAddress);

            client.ReceiveTimeout = TIMEOUT;

            try
            {
                ReportProcessInfo("Sending read DS18B20 request");
                int msglen;
                m_tm.CreateDS18B20ReadMessage(ref buffer, out msglen);
                client.Send(buffer, msglen, SocketFlags.None);
                int rxlen;
                string msg;
                try
                {
                    rxlen = client.Receive(data, SocketFlags.None);
                }
                catch (SocketException e)
                {
                    msg = "No DS18B20 reply message received ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg + e.Message);
                }
                // temperature is assigned only by this handler call. On any failure the method
                // throws and the caller receives no value.
                if (m_tm.HandleDS18B20ReplyMessage(data, rxlen, out temperature) != 0)
                {
                    msg = "No read DS18B20 message ";
                    ReportProcessInfo(msg);
                    throw new Exception(msg);
                }
                msg = "DS18B20 read completed.";
                ReportProcessInfo(msg);
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
            finally
            {
                CloseConnection();
            }
        }
    }
}
