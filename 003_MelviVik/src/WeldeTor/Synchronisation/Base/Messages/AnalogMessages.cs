using MisaRel.Communication.TALLALIN.Messages;
using System;

namespace WeldeTor.Synchronisation.Base.Messages
{
    /// <summary>
    /// Every frame is [0x02][length high][length low][type]...[0x03]. The length counts the whole
    /// frame including both markers and is stored big-endian. Builders write into the caller's
    /// array, which must hold at least length bytes or indexing throws; the array reference itself
    /// is never replaced.
    /// </summary>
    class AnalogMessages
    {
        #region Constants
        /// <summary>
        /// [2][Length bytes:2][Analog Mode Request bytes:1][Mode 0:1][3]
        /// </summary>
        const byte TYPE_ANALOGMODEREQUEST = 128;

        /// <summary>
        /// [2][Length bytes:2][Analog Mode Request bytes:1][Error:1][3]
        /// </summary>
        const byte TYPE_ANALOGMODEREQUESTACK = 129;

        /// <summary>
        /// [2][Length bytes:2][Sensor Setup bytes:1][Mux:1][Amplification:1][Mixer:3][Bypass:1][3]
        /// 
        /// Sensor Setup Data
        ///     _mux: 0x01..0x06
        ///     _amplification: 0x01, 0x02, 0x04, 0x08
        ///     _mixer: 0
        ///     _bypass: 0/1
        ///     _filter: 0, 1, 8
        /// </summary>
        const byte TYPE_SENSORSETUPREQUEST = 130;

        /// <summary>
        /// [2][Length bytes:2][Sensor Setup Ack bytes:1][Error:1][3]
        /// </summary>
        const byte TYPE_SENSORSETUPREPLY = 131;

        /// <summary>
        /// [2][Length bytes:2][Sensor ACRMS Setup bytes:1][Mode:1][Subsamples:4][3]
        /// </summary>
        const byte TYPE_ACRMSSETUPREQUEST = 132;

        /// <summary>
        /// [2][Length bytes:2][Sensor ACRMS Setup Ack bytes:1][Error:1][3]
        /// </summary>
        const byte TYPE_ACRMSSETUPREPLY = 133;

        /// <summary>
        /// [2][Length bytes:2][Sensor ACRMS Read bytes:1][Error:1][3]
        /// </summary>
        const byte TYPE_ACRMSREADREQUEST = 134;

        /// <summary>
        /// [2][Length bytes:2][Sensor ACRMS Read Ack bytes:1][Rms Value:4][3]
        /// </summary>
        const byte TYPE_ACRMSREADREPLY = 135;

        /// <summary>
        /// [2][Length bytes:2][DC ADC Read bytes:1][Channel:1][3]
        /// </summary>
        const byte TYPE_DCADCREADREQUEST = 136;

        /// <summary>
        /// [2][Length bytes:2][DC ADC Read Ack bytes:1][Rms Value:4][3]
        /// </summary>
        const byte TYPE_DCADCREADREPLY = 137;

        /// <summary>
        /// [2][Length bytes:2][Potentiometer Setup bytes:1][Signature:1][Pot1:2][Pot2:2][3]
        /// </summary>
        const byte TYPE_POTSETUPDREQUEST = 138;

        /// <summary>
        /// [2][Length bytes:2][Potentiometer Setup Reply bytes:1][Err:1][3]
        /// </summary>
        const byte TYPE_POTSETUPREPLY = 139;

        /// <summary>
        /// [2][Length bytes:2][I2C bytes:1][Sensor:1][Input Data:1][3]
        /// </summary>
        const byte TYPE_I2CREQUEST = 148;

        /// <summary>
        /// [2][Length bytes:2][I2C Reply bytes:1][Sensor:1][Input Data:1][Err:1][3]
        /// </summary>
        const byte TYPE_I2CREPLY = 149;

        /// <summary>
        /// [2][Length bytes:2][TEDS bytes:1][Read/Write:1][3]
        /// </summary>
        const byte TYPE_TEDSREQUEST = 150;

        /// <summary>
        /// [2][Length bytes:2][TEDS Reply bytes:1][Ok:1][OpenTeds:1][3]
        /// </summary>
        const byte TYPE_TEDSREPLY = 151;

        /// <summary>
        /// [2][Length bytes:2][TYPE_5VSTATUSREQUEST Request bytes:1][3]
        /// </summary>
        const byte TYPE_5VSTATUSREQUEST = 0x0A;

        /// <summary>
        /// [2][Length bytes:2][Status 5V Request bytes:1][Status 5V:1][3]
        /// </summary>
        const byte TYPE_5VSTATUSREPLY = 169;

        #endregion

        /// <summary>
        /// With explicit layout, byte1..byte4 share the same four bytes as myFloat, with byte1 at
        /// the lowest address. The bytes therefore follow the host's float layout.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        internal struct Union
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            internal byte byte1;
            [System.Runtime.InteropServices.FieldOffset(1)]
            internal byte byte2;
            [System.Runtime.InteropServices.FieldOffset(2)]
            internal byte byte3;
            [System.Runtime.InteropServices.FieldOffset(3)]
            internal byte byte4;
            [System.Runtime.InteropServices.FieldOffset(0)]
            internal float myFloat;
        }

        /// <summary>
        /// Create a analog mode request message.
        /// </summary>
        /// <param name="on"></param>
        /// <param name="message"></param>
        /// <param name="length"></param>
        public void CreateAnalogModeRequestMessage(bool on, ref byte[] message, out int length)
        {
            // 6 = header 4 + mode 1 + end marker 1, written as message[1] = 0 and message[2] = 6.
            length = 6;
            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_ANALOGMODEREQUEST;
            if (on)
                message[4] = 1;
            else
                message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Handle the analog mode ack message.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="size"></param>
        public int HandleAnalogModeAckMessage(byte[] data, int size)
        {
            // Each code names the first check that fails: -1 size, -2 start marker, -3 and -4
            // length, -5 type, -6 error byte, -7 end marker. Size is tested first so the index
            // reads stay within size bytes. 0 means the device reported no error.
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_ANALOGMODEREQUESTACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        /// <summary>
        /// Create a sensor setup message.
        /// </summary>
        /// <param name="ssd"></param>
        /// <param name="message"></param>
        /// <param name="length"></param>
        public void CreateSensorSetupMessage(SensorSetupData ssd, ref byte[] message, out int length)
        {
            // 13 = header 4 + mux 1 + amplification 2 + mixer 3 + bypass 1 + filter 1 + end marker
            // 1. Multi-byte fields are written big-endian and higher bits are dropped; for
            // example, amplification 0x0104 gives the bytes 0x01, 0x04.
            length = 13;
            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_SENSORSETUPREQUEST;
            message[4] = (byte)(ssd.p_mux & 0xff);
            message[5] = (byte)((ssd.p_amplification >> 8) & 0xff);
            message[6] = (byte)(ssd.p_amplification & 0xff);
            message[7] = (byte)((ssd.p_mixer >> 16) & 0xff);
            message[8] = (byte)((ssd.p_mixer >> 8) & 0xff);
            message[9] = (byte)(ssd.p_mixer & 0xff);
            message[10] = (byte)(ssd.p_bypass & 0xff);
            message[11] = (byte)(ssd.p_filter & 0xff);
            message[12] = 3;
        }

        /// <summary>
        /// Handle the sensor setup reply.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public int HandleSensorSetupReplyMessage(byte[] data, int size)
        {
            // This reply has the same six-byte shape and return codes as the analog mode ack; only
            // the type byte differs.
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_SENSORSETUPREPLY)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        /// <summary>
        /// Create a new sensor ACRMS setup message.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="subsamples"></param>
        /// <param name="message"></param>
        /// <param name="length"></param>
        public void CreateSensorACRMSSetupMessage(int mode, int subsamples, ref byte[] message, out int length)
        {
            // 10 = header 4 + mode 1 + subsamples 4 + end marker 1. Subsamples is written
            // big-endian; for example, 1000 gives 00 00 03 E8.
            length = 10;
            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_ACRMSSETUPREQUEST;
            message[4] = (byte)(mode & 0xff);
            message[5] = (byte)((subsamples >> 24) & 0xff);
            message[6] = (byte)((subsamples >> 16) & 0xff);
            message[7] = (byte)((subsamples >> 8) & 0xff);
            message[8] = (byte)(subsamples & 0xff);
            message[9] = 3;
        }

        /// <summary>
        /// Handle a sensor ACRMS setup reply.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public int HandleSensorACRMSSetupReplyMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_ACRMSSETUPREPLY)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        /// <summary>
        /// Create a new sensor ACRMS read message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="length"></param>
        public void CreateSensorACRMSReadRequestMessage(ref byte[] message, out int length)
        {
            length = 6;
            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_ACRMSREADREQUEST;
            message[4] = 0x00;
            message[5] = 3;
        }

        /// <summary>
        /// Handle a sensor ACRMS read message.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public int HandleSensorACRMSReadReplyMessage(byte[] data, int size, ref float rms)
        {
            // Nine bytes: header 4, float 4, end marker 1. There is no error byte, so -6 is never
            // returned.
            if (size != 9)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 9)
                return -4;
            if (data[3] != TYPE_ACRMSREADREPLY)
                return -5;

            // BitConverter reads these four bytes in host byte order, not in the big-endian order
            // used for the length. The value is decoded before the end marker is checked, but it
            // is stored in rms only after that check passes, so rms is untouched on any failure.
            float retRms = BitConverter.ToSingle(data, 4);
            if (data[8] != 3)
                return -7;
            rms = retRms;

            return 0;
        }

        /// <summary>
        /// Create a sensor dc adc read message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="length"></param>
        public void CreateDCADCReadRequestMessage(ref byte[] message, out int length, int channel)
        {
            length = 6;
            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_DCADCREADREQUEST;
            // The cast keeps only the low 8 bits of channel, so 256 would go out as 0.
            message[4] = (byte)channel;
            message[5] = 3;
        }

        public int HandleDCADCReadReplyMessage(byte[] data, int size, ref float dcvalue)
        {
            if (size != 9)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 9)
                return -4;
            if (data[3] != TYPE_DCADCREADREPLY)
                return -5;

            // This decodes the same way as the ACRMS reply: host byte order, and dcvalue changes
            // only on full success.
            float dcretvalue = BitConverter.ToSingle(data, 4);
            if (data[8] != 3)
                return -7;
            dcvalue = dcretvalue;
            return 0;
        }

        /// <summary>
        /// Create a new sensor potentiometer setup message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="length"></param>
        /// <param name="pot1"></param>
        /// <param name="pot2"></param>
        public void CreatePotentiometerSetupMessage(ref byte[] message, out int length, int pot1, int pot2)
        {
            // The signature byte is always sent as 0.
            int SIGNATURE_INVALIDATE = 0;

            length = 10;
            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_POTSETUPDREQUEST;
            message[4] = (byte)(SIGNATURE_INVALIDATE & 0xff);
            // Each pot value is sent as 16 bits, big-endian, and bits above 0xFFFF are dropped;
            // for example, 0x1234 gives 0x12, 0x34.
            message[5] = (byte)((pot1 >> 8) & 0xff);
            message[6] = (byte)(pot1 & 0xff);
            message[7] = (byte)((pot2 >> 8) & 0xff);
            message[8] = (byte)(pot2 & 0xff);
            message[9] = 3;
        }

        /// <summary>
        /// Handle the potentiometer setup reply.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public int HandlePotentiometerSetupReplyMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_POTSETUPREPLY)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        /// <summary>
        /// Create a TEDS message.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="length"></param>
        public void CreateTedsMessage(ref byte[] message, out int length)
        {
            length = 6;
            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_TEDSREQUEST;
            message[4] = 0; //read
            message[5] = 3;
        }

        /// <summary>
        /// Handle a TEDS ack message.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public int HandleTedsAckMessage(byte[] data, int size)
        {
            // Unlike the other handlers, success does not return 0. Byte 5 must be 0x2d and is
            // then returned, so a valid reply always yields 45. Here -8 marks a bad end marker.
            if (size != 7)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 7)
                return -4;
            if (data[3] != TYPE_TEDSREPLY)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 0x2d)
                return -7;
            if (data[6] != 3)
                return -8;
            else
                return (int)data[5];
        }

        /// <summary>
        /// Create an I2C message.
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="inputData"></param>
        /// <param name="message"></param>
        /// <param name="length"></param>
        public void CreateI2CMessage(int sensor, int inputData, ref byte[] message, out int length)
        {
            // 7 = header 4 + sensor 1 + input data 1 + end marker 1. Both values are cut to their
            // low byte.
            length = 7;
            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xff);
            message[2] = (byte)(length & 0xff);
            message[3] = TYPE_I2CREQUEST;
            message[4] = (byte)(sensor & 0xff);
            message[5] = (byte)(inputData & 0xff);
            message[6] = 3;
        }

        /// <summary>
        /// Handle an I2C reply.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public int HandleI2CAckMessage(int inputData, byte[] data, int size)
        {
            // Byte 4 must echo the low byte of inputData, and byte 5 must be 0. On success byte 4
            // is returned, so a valid reply can yield anything from 0 to 255; only negative values
            // mean failure, and -8 marks a bad end marker.
            if (size != 7)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 7)
                return -4;
            if (data[3] != TYPE_I2CREPLY)
                return -5;
            if (data[4] != (byte)(inputData & 0xff))
                return -6;
            if (data[5] != 0)
                return -7;
            if (data[6] != 3)
                return -8;
            else
                return (int)data[4];
        }
    }
}
