/*
 * Talks to a device over a serial port through the RS232 wrapper created in the constructor and
 * opened by OpenPort. Requests are framed as 0xAA, command, payload length and a 16-bit checksum,
 * then the payload; replies are read into a 256-byte buffer whose payload starts at offset 5. The
 * request methods share one sequence: read and discard pending text, send, sleep a fixed time,
 * then read the reply. EEPROM helpers store identity, batch, device type and calibration fields at
 * addresses that differ between the old and new firmware layouts. Update and LoadFile send the
 * text "boot" and stream image files in 512-byte blocks, waiting for "ACK" text after each step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GARRALIA.SharedClasses.Enums;

namespace MelviVik
{
    public class CheckerCommunication
    {
        #region Enum

        /// <summary>
        /// The state recorded by this class; only OpenPort, ClosePort and ModifyPortState change
        /// it, and none of them query the port to do so.
        /// </summary>
        public enum PortState
        {
            Closed,
            Opened
        };

       
        public enum LockState
        {
            Locked,
            Unlocked,
            Unknown
        };

        public enum TransferState
        {
            InProgress,
            Completed
        };

        #endregion Enum

        /// <summary>
        /// Backs the portName property only; the name of the port actually opened comes from
        /// m_rs232.PortName instead.
        /// </summary>
        private string _portName;
        /// <summary>
        /// Set by IdentifySensor when the device answers the text probe with SUCCESS, and reset to
        /// false at the start of every identification.
        /// </summary>
        private bool m_oldDevice = false;
        /// <summary>
        /// Size of every request and reply buffer allocated for framed commands; the fixed reply
        /// offsets used below (5, 6, 7) all fall inside it.
        /// </summary>
        private const Int32 GARRALIA_SERIAL_DATA_SIZE = 256;
        private RS232 m_rs232;
        private LockState m_LockState;
        private PortState m_PortState;
        /// <summary>
        /// Byte values that WriteDeviceTypeInDevice writes to EEPROM address 128 for one device
        /// type, after a count byte and in insertion order.
        /// </summary>
        private List<byte> m_sensorID;
        /// <summary>
        /// Progress reporter handed to Update; it is kept across calls and used by
        /// UpdateProgressBar and modifyValueProgressbar only when not null.
        /// </summary>
        private UpdateChecker checkerUpdate;
        /// <summary>
        /// Copied from the wrapper's unAuthorizedAccess flag whenever openPort returns a nonzero
        /// status.
        /// </summary>
        private bool unauthorizedAccessPort = false;

        #region Accesseurs

        public string[] ListPortName
        {
            // Read through RS232's static ListComPort, so it needs no open port.
            get { return RS232.ListComPort; }
        }

        public string PortNameRS232
        {
            get { return this.m_rs232.PortName; }
        }

        public bool UnauthorizedAccessPortCom
        {
            get { return this.unauthorizedAccessPort; }
        }

        public bool OldDevice
        {
            get { return this.m_oldDevice; }
            set { this.m_oldDevice = value; }
        }

        #endregion Accesseurs

        #region Constructeurs

        /// <summary>
        /// The sensor ID list is filled once here, so every instance holds the same twelve values.
        /// </summary>
        public CheckerCommunication()
        {
            this.m_rs232 = new RS232();
            m_oldDevice = false;
            m_sensorID = new List<byte>();
            InitSensorID();
        }

        /// <summary>
        /// The order of these calls is the order in which WriteDeviceTypeInDevice sends the bytes
        /// to the device.
        /// </summary>
        private void InitSensorID()
        {
            m_sensorID.Add(0x3F);
            m_sensorID.Add(0x29);
            m_sensorID.Add(0x28);
            m_sensorID.Add(0x27);
            m_sensorID.Add(0x3A);
            m_sensorID.Add(0x3B);
            m_sensorID.Add(0x3C);
            m_sensorID.Add(0x3D);
            m_sensorID.Add(0x3E);
            m_sensorID.Add(0x2A);
            m_sensorID.Add(0x42);
            m_sensorID.Add(0x50);
        }

        #endregion Constructeurs

        #region Méthodes Publiques

        /// <summary>
        /// Returns the wrapper's status unchanged: 0 marks the port Opened, and any other value
        /// leaves the recorded state as it was and records whether the failure was an access
        /// refusal.
        /// </summary>
        public int OpenPort(string port, Int32 baudrate)
        {
            int status = this.m_rs232.openPort(port, baudrate);

            if (status == 0)
            {
                this.m_PortState = PortState.Opened;
                return status;
            }
            else
            {
                this.unauthorizedAccessPort = this.m_rs232.unAuthorizedAccess;
                return status;
            }
        }

        /// <summary>
        /// The recorded state becomes Closed only when closePort returns 0; on any other result it
        /// keeps its previous value.
        /// </summary>
        public void ClosePort()
        {
            if (this.m_rs232.closePort() == 0)
                this.m_PortState = PortState.Closed;
        }

        /// <summary>
        /// Closes through the wrapper's Close_ without touching m_PortState, so p_PortState may
        /// still report Opened afterwards.
        /// </summary>
        public void ClosePort_()
        {
            this.m_rs232.Close_();
        }

        private void delay_ms(int ms)
        {
            Thread.Sleep(ms);
        }

        /// <summary>
        /// Sends command 0x01 with a one-byte zero payload and waits a full second before reading.
        /// ID128 must hold at least four elements; it is filled only when the reply header is 0xAA,
        /// 0x01 and length 0x10 (16 bytes), otherwise false is returned and the array is left as it
        /// was.
        /// </summary>
        public bool readUniqueID(ref UInt32[] ID128)
        {
            byte cmd = 0x01;
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = 0x00;
            // Pending text is read and thrown away before the request, as the other request
            // methods do.
            this.m_rs232.readText();
            send_data(cmd, data, 1);
            delay_ms(1000);
            m_rs232.readByte(ref data);

            // Check if it is a valid frame (sync bytes OK)
            if (data[0] != 0xAA) return false;
            if (data[1] != 0x01) return false;
            if (data[2] != 0x10) return false;

            // The 16 ID bytes start at offset 5 and form four little-endian words: bytes 0x78,
            // 0x56, 0x34, 0x12 at data[5..8] give ID128[0] = 0x12345678.
            ID128[0] = ((UInt32)data[5] | ((UInt32)data[6] << 8) | ((UInt32)data[7] << 16) | ((UInt32)data[8]) << 24);
            ID128[1] = ((UInt32)data[9] | ((UInt32)data[10] << 8) | ((UInt32)data[11] << 16) | ((UInt32)data[12]) << 24);
            ID128[2] = ((UInt32)data[13] | ((UInt32)data[14] << 8) | ((UInt32)data[15] << 16) | ((UInt32)data[16]) << 24);
            ID128[3] = ((UInt32)data[17] | ((UInt32)data[18] << 8) | ((UInt32)data[19] << 16) | ((UInt32)data[20]) << 24);

            return true;
        }

        /// <summary>
        /// The major and minor versions (commands 0xBE and 0xBF) each come back as a single byte at
        /// payload offset 5.
        /// </summary>
        public int readMajorFirmwareVersion()
        {
            byte cmd = 0xBE;
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = 0x00;
            this.m_rs232.readText();
            send_data(cmd, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);

            return data[5];
        }

        public int readMinorFirmwareVersion()
        {
            byte cmd = 0xBF;
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = 0x00;
            this.m_rs232.readText();
            send_data(cmd, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);

            return data[5];
        }

        public int readFirmwareVersion()
        {
            byte cmd = 0x02;
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = 0x00;
            this.m_rs232.readText();
            send_data(cmd, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);

            // The four reply bytes are combined big-endian: data[5..8] = 01 02 03 04 gives
            // 0x01020304.
            return data[8] + (data[7] << 8) + (data[6] << 16) + (data[5] << 24);
        }

        /// <summary>
        /// The issue byte is at EEPROM address 9 in the old layout and 32 in the new one; it is
        /// returned widened to UInt32.
        /// </summary>
        public UInt32 readIssue(bool oldFirmware)
        {
            byte[] data = new byte[1];
            if (oldFirmware)
                readEEPROM(9, ref data, 1);
            else
                readEEPROM(32, ref data, 1);

            return data[0];
        }

        /// <summary>
        /// The request payload is [length, address]. The reply is read back into the same buffer,
        /// and bytes from offset 7 are copied, skipping the 5-byte header and the first two payload
        /// bytes. data must hold at least length bytes; unlike readUniqueID, the reply header is
        /// not checked here.
        /// </summary>
        public void readEEPROM(byte address, ref byte[] data, byte length)
        {
            byte[] send = new byte[GARRALIA_SERIAL_DATA_SIZE];
            send[1] = address;
            send[0] = length;
            this.m_rs232.readText();
            send_data(0x10, send, 2);
            delay_ms(250);
            m_rs232.readByte(ref send);
            for (int i = 0; i < length; i++)
            {
                data[i] = send[i + 7];
            }
        }

        /// <summary>
        /// The payload is [length, address, data bytes], so length must be at most 253 for the
        /// count length + 2 to fit in a byte. No reply is read; the write helpers below sleep 100
        /// ms after each call.
        /// </summary>
        public void WriteEEPROM(byte address, byte[] data, byte length)
        {
            byte[] send = new byte[GARRALIA_SERIAL_DATA_SIZE];
            send[0] = length;
            send[1] = address;
            for (int i = 0; i < length; i++)
            {
                send[i + 2] = data[i];
            }

            this.m_rs232.readText();
            send_data(0x11, send, (byte)(length + 2));
        }

        /// <summary>
        /// Builds the frame that send_data(0x45, {1}, 1) would: 0xAA, 0x45, length 1, checksum high
        /// 0 and low 1, then the payload byte 1. With a one-byte payload the low checksum byte
        /// equals the data value. The final readText discards the answer after 100 ms.
        /// </summary>
        public void Enable_Debug()
        {
            const byte cmd = 0x45;
            const byte type = 1;
            byte[] buffer = new byte[5];

            buffer[0] = 0xAA;
            buffer[1] = cmd;
            buffer[2] = type;
            buffer[3] = 0x00; //checksum
            buffer[4] = 0x01; // data = activate

            this.m_rs232.sendChars(buffer, 5);

            buffer[0] = 1;
            this.m_rs232.sendChars(buffer, 1);

            System.Threading.Thread.Sleep(100);
            this.m_rs232.readText();
        }

        /// <summary>
        /// The same frame as Enable_Debug with payload 0, so both checksum bytes are 0.
        /// </summary>
        public void Disable_Debug()
        {
            const byte cmd = 0x45;
            const byte type = 1;
            byte[] buffer = new byte[5];
            buffer[0] = 0xAA;
            buffer[1] = cmd;
            buffer[2] = type;
            buffer[3] = 0x00; //checksum
            buffer[4] = 0x00; // data = deactivate

            this.m_rs232.sendChars(buffer, 5);

            buffer[0] = 0;
            this.m_rs232.sendChars(buffer, 1);

            System.Threading.Thread.Sleep(100);
            this.m_rs232.readText();
        }

        /// <summary>
        /// Command 0x12 with payload 0; the EEPROM write helpers and both ReadAllData overloads
        /// call this first and then sleep 100 ms.
        /// </summary>
        public void Disable_EXT_EEPROM()
        {
            const byte cmd = 0x12;
            const byte type = 1;
            byte[] buffer = new byte[5];

            buffer[0] = 0xAA;
            buffer[1] = cmd;
            buffer[2] = type;
            buffer[3] = 0x00; //checksum
            buffer[4] = 0x00; // data = deactivate

            this.m_rs232.sendChars(buffer, 5);

            buffer[0] = 0;
            this.m_rs232.sendChars(buffer, 1);

            System.Threading.Thread.Sleep(100);
            this.m_rs232.readText();
        }

        /// <summary>
        /// The frame matches send_data(0x12, {1}, 1).
        /// </summary>
        public void Enable_EXT_EEPROM()
        {
            const byte cmd = 0x12;
            const byte type = 1;
            byte[] buffer = new byte[5];

            buffer[0] = 0xAA;
            buffer[1] = cmd;
            buffer[2] = type;
            buffer[3] = 0x00; //checksum
            buffer[4] = 0x01; // data = activate

            this.m_rs232.sendChars(buffer, 5);

            buffer[0] = 1;
            this.m_rs232.sendChars(buffer, 1);

            System.Threading.Thread.Sleep(100);
            this.m_rs232.readText();
        }

        /// <summary>
        /// The checksum is the 16-bit sum of the first length payload bytes, sent high byte first.
        /// For example, payload {0x05, 0x10} gives 0x0015, so buffer[3] = 0x00 and buffer[4] =
        /// 0x15. With at most 255 bytes the sum peaks at 65025 and fits in 16 bits.
        /// </summary>
        public void send_data(byte cmd, byte[] data, byte length)
        {
            byte[] buffer = new byte[5];
            UInt16 checksum = 0;
            for (int i = 0; i < length; i++) { checksum += data[i]; }
            buffer[0] = 0xAA;
            buffer[1] = cmd;
            buffer[2] = length;
            buffer[3] = (byte)(checksum / 0x100);
            buffer[4] = (byte)(checksum % 0x100);

            this.m_rs232.sendChars(buffer, 5);
            this.m_rs232.sendChars(data, length);
        }

        /// <summary>
        /// Tries the framed ID request first. If that fails, it sends the text "1", waits 500 ms
        /// and reads the text answer: SUCCESS means an old device is present, BOOTLOADER means a
        /// device is present without the old flag, and anything else means absent.
        /// </summary>
        public bool IdentifySensor(ref UInt32[] ID128)
        {
            bool DevicePresent = readUniqueID(ref ID128);
            m_oldDevice = false;

            if (DevicePresent == false)
            {
                this.m_rs232.sendText("1");
                Thread.Sleep(500);
                string result = this.m_rs232.readText();
                if(result.Contains("SUCCESS"))
                {
                    m_oldDevice = true;
                    DevicePresent = true;
                }
                else if(result.Contains("BOOTLOADER"))
                {
                    DevicePresent = true;
                }
                else
                {
                    DevicePresent = false;
                }
            }
            return DevicePresent;
        }

        /// <summary>
        /// Only the low 8 bits of amp are sent (300 becomes 44); the reply is read but not
        /// examined.
        /// </summary>
        public void SetAmplification(int amp)
        {
            byte cmd = 0xB7;
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = (byte)amp;
            this.m_rs232.readText();
            send_data(cmd, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);
        }

        /// <summary>
        /// The PCB number goes as four bytes in the machine's byte order. Batch number, year and
        /// month go as one byte each, so each keeps only its low 8 bits. Old layout uses addresses
        /// 5 and 13; new layout uses 16 and 80.
        /// </summary>
        public void WritePcbInfo(int PCBNbr, int batchNbr, int batchYear, int batchMonth, bool oldFirmware)
        {
            byte[] data = new byte[4];
            Disable_EXT_EEPROM();
            System.Threading.Thread.Sleep(100);

            data = BitConverter.GetBytes(PCBNbr);
            if (oldFirmware)
            {
                this.WriteEEPROM(5, data, 4);
                System.Threading.Thread.Sleep(100);
                // The array from GetBytes is reused: its first three bytes are overwritten and
                // only those three are written.
                data[0] = (byte)batchNbr;
                data[1] = (byte)batchYear;
                data[2] = (byte)batchMonth;
                this.WriteEEPROM(13, data, 3);
            }
            else
            {
                this.WriteEEPROM(16, data, 4);
                System.Threading.Thread.Sleep(100);
                data[0] = (byte)batchNbr;
                data[1] = (byte)batchYear;
                data[2] = (byte)batchMonth;
                this.WriteEEPROM(80, data, 3);
            }
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// BitConverter gives eight bytes. At address 1, the old layout stores only the first four,
        /// which on a little-endian machine are the low 32 bits; the new layout stores all eight.
        /// </summary>
        public void WriteEquipmentNrInDevice(long eqNbr, bool oldFirmware)
        {
            byte[] data = new byte[1];
            this.Disable_EXT_EEPROM();
            System.Threading.Thread.Sleep(100);

            data = BitConverter.GetBytes(eqNbr);
            if (oldFirmware)
                this.WriteEEPROM(1, data, 4);
            else
                this.WriteEEPROM(1, data, 8);

            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Only the first of the two bytes from the Int16 conversion is written, which on a
        /// little-endian machine is deviceType itself; it goes to address 16 (old) or 48 (new).
        /// </summary>
        public void WriteDeviceTypeInDevice(byte deviceType, bool oldFirmware)
        {
            byte[] data = new byte[1];
            this.Disable_EXT_EEPROM();
            System.Threading.Thread.Sleep(100);
            data = BitConverter.GetBytes(Convert.ToInt16(deviceType));
            if (oldFirmware)
                this.WriteEEPROM(16, data, 1);
            else
                this.WriteEEPROM(48, data, 1);
            System.Threading.Thread.Sleep(100);

            // For this device type, the sensor ID list is also written at address 128 in both
            // layouts, as a count byte followed by the IDs: 12 IDs make a 13-byte write.
            if (deviceType == Convert.ToByte(DeviceType.GARRALIA270IDVC))
            {
                int length = m_sensorID.Count;
                int lengthTot = length + 1;
                byte[] dataTot = new byte[lengthTot];
                dataTot[0] = Convert.ToByte(length);
                for (int i = 0; i < length; i++)
                {
                    dataTot[i + 1] = m_sensorID[i];
                }
                this.WriteEEPROM(128, dataTot, Convert.ToByte(lengthTot));
            }
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Year, month and day are stored as one byte each at address 10 (old) or 64 (new); values
        /// above 255 keep only their low byte.
        /// </summary>
        public void WriteCalibrationDateInDevice(int year, int month, int day, bool oldFirmware)
        {
            byte[] data = new byte[3];
            this.Disable_EXT_EEPROM();
            System.Threading.Thread.Sleep(100);
            data[0] = (byte)(year);
            data[1] = (byte)(month);
            data[2] = (byte)(day);
            if (oldFirmware)
                this.WriteEEPROM(10, data, 3);
            else
                this.WriteEEPROM(64, data, 3);
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Writes the four groups in sequence, each preceded by Disable_EXT_EEPROM and followed by
        /// pauses. The calibration date defaults to zeros, so omitting it stores 0, 0, 0 over any
        /// existing date.
        /// </summary>
        public void WriteAllData(long eqNo, int pcbNo, int batchNo, int batchYear, int batchMonth, Byte deviceType, bool oldFirmware, int calibYear = 0, int calibMonth = 0, int calibDay = 0)
        {
            this.WriteEquipmentNrInDevice(eqNo, oldFirmware);
            this.WritePcbInfo(pcbNo, batchNo, batchYear, batchMonth, oldFirmware);
            this.WriteDeviceTypeInDevice(deviceType, oldFirmware);
            this.WriteCalibrationDateInDevice(calibYear, calibMonth, calibDay, oldFirmware);
        }

        /// <summary>
        /// Reads back the fields stored by the write helpers, using the same addresses for the same
        /// flag. In the old layout, four equipment bytes are read into a zeroed eight-byte array,
        /// so FF FF FF FF becomes 4294967295 on a little-endian machine, without sign extension.
        /// </summary>
        public void ReadAllData(ref long eqNbr, ref int pcbNbr, ref int batchNbr, ref int batchYear, ref int batchMonth, ref Byte deviceType, bool oldFirmware)
        {
            byte[] data = new byte[8];
            this.Disable_EXT_EEPROM();
            System.Threading.Thread.Sleep(100);
            if (oldFirmware)
            {
                this.readEEPROM(1, ref data, 4);
                eqNbr = BitConverter.ToInt64(data, 0);
                data[4] = 0x00;
                data[5] = 0x00;
                data[6] = 0x00;
                data[7] = 0x00;
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(5, ref data, 4);
                pcbNbr = BitConverter.ToInt32(data, 0);
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(16, ref data, 1);
                deviceType = data[0];
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(13, ref data, 3);
                batchNbr = data[0];
                batchYear = data[1];
                batchMonth = data[2];
            }
            else
            {

                this.readEEPROM(1, ref data, 8);
                eqNbr = BitConverter.ToInt64(data, 0);
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(16, ref data, 4);
                pcbNbr = BitConverter.ToInt32(data, 0);
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(48, ref data, 1);
                deviceType = data[0];
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(80, ref data, 3);
                batchNbr = data[0];
                batchYear = data[1];
                batchMonth = data[2];
            }
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// The same as the other overload, plus the calibration date read from address 10 (old) or
        /// 64 (new) before the batch fields.
        /// </summary>
        public void ReadAllData(ref long eqNbr, ref int pcbNbr, ref int batchNbr, ref int batchYear, ref int batchMonth, ref Byte deviceType, ref int calibYear, ref int calibMonth, ref int calibDay, bool oldFirmware)
        {
            byte[] data = new byte[8];
            this.Disable_EXT_EEPROM();
            System.Threading.Thread.Sleep(100);
            if (oldFirmware)
            {
                this.readEEPROM(1, ref data, 4);
                eqNbr = BitConverter.ToInt64(data, 0);
                data[4] = 0x00;
                data[5] = 0x00;
                data[6] = 0x00;
                data[7] = 0x00;
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(5, ref data, 4);
                pcbNbr = BitConverter.ToInt32(data, 0);
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(16, ref data, 1);
                deviceType = data[0];
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(10, ref data, 3);
                calibYear = (int)data[0];
                calibMonth = (int)data[1];
                calibDay = (int)data[2];
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(13, ref data, 3);
                batchNbr = data[0];
                batchYear = data[1];
                batchMonth = data[2];
            }
            else
            {

                this.readEEPROM(1, ref data, 8);
                eqNbr = BitConverter.ToInt64(data, 0);
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(16, ref data, 4);
                pcbNbr = BitConverter.ToInt32(data, 0);
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(48, ref data, 1);
                deviceType = data[0];
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(64, ref data, 3);
                calibYear = (int)data[0];
                calibMonth = (int)data[1];
                calibDay = (int)data[2];
                System.Threading.Thread.Sleep(100);

                this.readEEPROM(80, ref data, 3);
                batchNbr = data[0];
                batchYear = data[1];
                batchMonth = data[2];
            }
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Sends "boot", and for old firmware first streams two helper images from a folder under
        /// Resources in the application base directory. It then waits for ACK and streams the given
        /// file with progress reporting. Any exception, such as a missing file, a missed ACK or a
        /// failed block, makes it return false.
        /// </summary>
        public bool Update(string filename, bool oldFirmware, int valueProgressbar = 0, UpdateChecker updateChecker = null)
        {
            string line = "";
            try
            {
                // A null argument keeps the reporter from an earlier call.
                if (updateChecker != null)
                {
                    this.checkerUpdate = updateChecker;
                }

                this.m_rs232.sendText("boot");

                if (oldFirmware)
                {
                    string AssemblyPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "GARRALIAChecker");
                    using (FileStream fs = File.OpenRead(Path.Combine(AssemblyPath, "bootupdate.bin")))
                    {
                        if (!this.LoadFile(fs, valueProgressbar))
                            return false;
                    }

                    using (FileStream fs = File.OpenRead(Path.Combine(AssemblyPath, "bootloader.bin")))
                    {
                        if (!this.LoadFile(fs, valueProgressbar))
                            return false;
                    }
                }

                // ack is a budget in milliseconds: 1000 decremented by 100 per poll allows at most
                // ten polls. Text is accumulated, so an ACK split across two reads is still found.
                int ack = 1000;
                do
                {
                    delay_ms(100);
                    line += this.m_rs232.readText();
                    ack -= 100;
                } while (!line.Contains("ACK") && ack > 0);
                if (!line.Contains("ACK"))
                {
                    return false;
                }
                using (FileStream fs = File.OpenRead(@filename))
                {
                    if (!this.LoadFile(fs, valueProgressbar, true))
                        return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // valueProgressbar here is still the caller's value, because LoadFile received its own
            // copy.
            if (line != null && line.Contains("ACK"))
            {
                UpdateProgressBar("Update in progress... Please wait!", valueProgressbar);
            }
            return true;
        }

        /// <summary>
        /// Forwards to the reporter and swallows any exception it throws, so a reporting failure
        /// never ends a transfer.
        /// </summary>
        private void UpdateProgressBar(string msg, int progressValue)
        {
            try
            {
                if (this.checkerUpdate != null)
                {
                    checkerUpdate.ChangeProgressBar(msg, progressValue);
                }
            }
            catch (Exception)
            {
               
            }
        }

        /// <summary>
        /// For each block of up to 512 bytes: send the count as two bytes, wait for ACK, send the
        /// block, then wait for ACK again. A zero count ends the transfer, so an empty file sends
        /// only that. The method returns false at the first missing ACK.
        /// </summary>
        private bool LoadFile(FileStream fs, int valueProgressbar = 0, bool loadFirmware = false)
        {
            string line = string.Empty;
            int ack = 5000;

            line = string.Empty;
            // Pending text is discarded after 250 ms, so an earlier answer is not taken as the
            // first ACK.
            Thread.Sleep(250);
            this.m_rs232.readText();

            byte[] sending_data = new byte[512];
            byte[] ack_data = new byte[3] { 0, 0, 0 };
            byte[] nbbytes = new byte[2];

            ack_data[0] = 0; ack_data[1] = 0; ack_data[2] = 0;
            int blockCount = 0;

            for (long pos = 0; pos < fs.Length; pos += 512)
            {
                int nb_read = fs.Read(sending_data, 0, 512);
                // The count is sent low byte first: a full block of 512 sends 0x00, 0x02, and a
                // last block of 100 bytes sends 0x64, 0x00.
                nbbytes[0] = (byte)(nb_read % 0x100);
                nbbytes[1] = (byte)(nb_read / 0x100);
                this.m_rs232.sendChars(nbbytes, 2);
                line = "";
                // The count ACK gets a 500 ms budget in 5 ms steps, up to 100 polls; the block ACK
                // below gets 1000 ms, up to 200 polls.
                ack = 500;

                do
                {
                    delay_ms(5);
                    line += this.m_rs232.readText();
                    ack -= 5;
                } while (!line.Contains("ACK") && ack > 0);
                if (!line.Contains("ACK"))
                {
                    return false;
                }

                ack_data[0] = 0; ack_data[1] = 0; ack_data[2] = 0;
                this.m_rs232.sendChars(sending_data, nb_read);

                line = "";
                ack = 1000;
                do
                {
                    delay_ms(5);
                    line += this.m_rs232.readText();
                    ack -= 5;
                } while (!line.Contains("ACK") && ack > 0);
                if (!line.Contains("ACK"))
                {
                    return false;
                }
                ack_data[0] = 0; ack_data[1] = 0; ack_data[2] = 0;

                // Progress moves only for the main image when a nonzero start value was given,
                // once every third block. The value is passed to modifyValueProgressbar,
                // incremented, passed to UpdateProgressBar and incremented again. Starting at 10,
                // the reporter gets 10 then 11, and the next step starts at 12. Once the value
                // exceeds 98 it stops, so 99 is the highest value reported.
                if (valueProgressbar != 0)
                {
                    blockCount++;
                    if (blockCount >= 3)
                    {
                        blockCount = 0;
                        if (loadFirmware)
                        {
                            if (valueProgressbar <= 98)
                            {
                                this.modifyValueProgressbar(valueProgressbar++);
                                this.UpdateProgressBar("Update in progress... Please wait!", valueProgressbar++);
                            }
                        }
                    }
                }
            }

            // A zero count tells the device that the image is complete; no ACK is awaited for it.
            nbbytes[0] = 0x00;
            nbbytes[1] = 0x00;
            this.m_rs232.sendChars(nbbytes, 2);

            return true;
        }

        /// <summary>
        /// Sets the reporter's value field directly and swallows any exception; it does nothing
        /// when no reporter is set.
        /// </summary>
        private void modifyValueProgressbar(int valueProgressbar)
        {
            try
            {
                if (this.checkerUpdate != null)
                {
                    this.checkerUpdate.valueProgressbar = valueProgressbar;
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion Fonctions Publiques

        #region Accesseurs

        /// <summary>
        /// Reflects the last recorded state, not the live port; IsOpen queries the wrapper instead.
        /// </summary>
        public PortState p_PortState
        {
            get { return m_PortState; }
        }

        public LockState p_LockState
        {
            get { return m_LockState; }
            set { m_LockState = value; }
        }

        /// <summary>
        /// Independent of the port actually opened, whose name PortNameRS232 and SerialPortName
        /// return.
        /// </summary>
        public string portName
        {
            get { return _portName; }
            set { _portName = value; }
        }

        public string SerialPortName
        {
            get { return this.m_rs232.PortName; }
        }

       
        #endregion Accesseurs

        #region Méthodes

        /// <summary>
        /// True only when the wrapper reports the port open and its name equals portSelected
        /// exactly, by ordinal comparison.
        /// </summary>
        public bool IsConnected(string portSelected)
        {
            return this.IsOpen() && this.m_rs232.PortName == portSelected;
        }

        public bool IsOpen()
        {
            return this.m_rs232.ISOpen();
        }

        /// <summary>
        /// 0 records Closed and any other value records Opened; the port itself is neither opened
        /// nor closed.
        /// </summary>
        public void ModifyPortState(int openClose)
        {
            if (openClose == 0)
                this.m_PortState = PortState.Closed;
            else
                this.m_PortState = PortState.Opened;
        }

        #endregion Méthodes

        #region TALLALIN

        /// <summary>
        /// This and the next three commands (0xBD, 0xBC, 0xB4, 0xB5) each send one zero payload
        /// byte and read a reply that is not examined.
        /// </summary>
        public void LoadCompensation()
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = 0;
            this.m_rs232.readText();
            send_data(0xBD, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);
        }

        public void WriteCompensation()
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = 0;
            this.m_rs232.readText();
            send_data(0xBC, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);
        }

        public void StartMeasure()
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = 0;
            this.m_rs232.readText();
            send_data(0xB4, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);
        }

        public void StopMeasure()
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = 0;
            this.m_rs232.readText();
            send_data(0xB5, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);
        }

        /// <summary>
        /// The gain is divided by 6 with integer division, so 18 becomes 3 and 5 becomes 0. The
        /// result is the float at reply offset 6, one byte past the payload start, decoded in the
        /// machine's byte order.
        /// </summary>
        public float GetCompensation(int gain)
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = (byte)(gain / 6);	//1 = 6/MAX_GAIN
            this.m_rs232.readText();
            send_data(0xBB, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);

            return BitConverter.ToSingle(data, 6);
        }

        public float GetRMS()
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            data[0] = (byte)2;	//Absolute Value
            this.m_rs232.readText();
            send_data(0xB2, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);

            // The float is read at offset 5, the payload start, in the machine's byte order.
            return BitConverter.ToSingle(data, 5);
        }

        /// <summary>
        /// The payload is five bytes: gain / 6, then the float's four bytes in the machine's byte
        /// order, the same encoding GetCompensation decodes.
        /// </summary>
        public void SetCompensation(int gain, float comp)
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            byte[] mybytes = new byte[4];
            data[0] = (byte)(gain / 6);
            mybytes = BitConverter.GetBytes(comp);
            data[1] = mybytes[0];
            data[2] = mybytes[1];
            data[3] = mybytes[2];
            data[4] = mybytes[3];

            this.m_rs232.readText();
            send_data(0xBA, data, 5);
            delay_ms(100);
            m_rs232.readByte(ref data);
        }

        /// <summary>
        /// The period comes back big-endian at offset 5 and is reversed in place before conversion,
        /// so bytes 00 00 01 F4 give 500 on a little-endian machine.
        /// </summary>
        public int GetPeriod()
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            this.m_rs232.readText();
            send_data(0xB8, data, 1);
            delay_ms(100);
            m_rs232.readByte(ref data);
            Array.Reverse(data, 5, 4);

            return BitConverter.ToInt32(data, 5);
        }

        /// <summary>
        /// The period is sent as its four bytes reversed from the machine's order: on a
        /// little-endian machine 500 goes out as 00 00 01 F4, the order GetPeriod expects back.
        /// </summary>
        public void setPeriod(int period)
        {
            byte[] data = new byte[GARRALIA_SERIAL_DATA_SIZE];
            byte[] mybytes = new byte[4];
            mybytes = BitConverter.GetBytes(period);
            Array.Reverse(mybytes);

            this.m_rs232.readText();
            send_data(0xB9, mybytes, 4);
            delay_ms(100);
            m_rs232.readByte(ref data);
        }

        #endregion TALLALIN
    }
}
