/*
 * Builds and checks the frames of a byte-level request and reply protocol covering file transfer,
 * process control, a DS2431 ID read and EEPROM reads and writes. Each Create method writes one
 * frame into a buffer the caller supplies and reports the frame length through an out parameter.
 * Every frame has the same layout: start byte 2, the total length as two big-endian bytes, a type
 * byte, the payload, and terminator 3. Each Handle method checks a received frame field by field
 * against the expected reply type and returns 0 on success or a code for the first mismatch; a few
 * also decode a number or copy out a payload. The class keeps no state besides constants, so its
 * methods can be called in any order.
 */
using System.IO;

namespace WeldeTor.Synchronisation.Base.Messages
{
    class Messages
    {
        /// <summary>
        /// Type codes for the EEPROM and DS2431 exchanges. Each reply code is its request code plus
        /// one (96/97, 98/99, 112/113, 114/115, 116/117). The literal type bytes elsewhere in the
        /// class pair up the same way, such as 32 and 33.
        /// </summary>
        private const byte TYPE_EEPROMREADREQUEST = 96;
        private const byte TYPE_EEPROMREADREQUESTACK = 97;
        private const byte TYPE_EEPROMREADDATA = 98;
        private const byte TYPE_EEPROMREADDATAREPLY = 99;
        private const byte TYPE_EEPROMWRITEREQUEST = 112;
        private const byte TYPE_EEPROMWRITEREQUESTACK = 113;
        private const byte TYPE_EEPROMWRITEDATA = 114;
        private const byte TYPE_EEPROMWRITEDATAREPLY = 115;
        private const byte TYPE_DS2431IDREADREQUEST = 116;
        private const byte TYPE_DS2431IDREADREPLY = 117;

        /// <summary>
        /// Writes a fixed six-byte frame of type 32 with one zero payload byte: 2, 0, 6, 32, 0, 3.
        /// The buffer must already hold at least six bytes, because it is written in place and
        /// never reallocated.
        /// </summary>
        public void CreateCopyCmdMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            // The length is split into a high byte and a low byte, big-endian; a length of 6 gives
            // 0 then 6.
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 32;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Checks the six-byte reply of type 33. A failure returns the code for the first wrong
        /// field, in this order: -1 size, -2 start byte, -3 length high, -4 length low, -5 type, -7
        /// terminator. A nonzero status byte is instead returned as its own positive value (1 to
        /// 255), so the sign of the result tells a reported status apart from a framing error.
        /// </summary>
        public int HandleCopyCmdAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 33)
            {
                return -5;
            }

            // The status byte is checked before the terminator, so a frame with both wrong reports
            // the status.
            if (data[4] != 0)
            {
                return data[4];
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Same six-byte frame as CreateCopyCmdMessage, with type 48.
        /// </summary>
        public void CreateProcessRequestMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 48;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Same checks as HandleCopyCmdAckMessage, for reply type 49, including returning a nonzero
        /// status byte as a positive result.
        /// </summary>
        public int HandleProcessRequestAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 49)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return data[4];
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Frames a file name as type 16: four header bytes, one byte per character, then the
        /// terminator, so the length is the name length plus 5. For "a.txt" that gives 10 bytes: 2,
        /// 0, 10, 16, 'a', '.', 't', 'x', 't', 3. The buffer must hold at least the name length
        /// plus 5 bytes.
        /// </summary>
        public void CreateFileNameAckMessage(string filename, ref byte[] message, out int length)
        {
            char[] cData = new char[filename.Length];
            length = filename.Length + 5;

            cData = filename.ToCharArray();

            message[0] = 2;
            // The two header bytes hold only 16 bits, so a length above 65535 keeps only its low
            // 16 bits.
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 16;
            for (int i = 0; i < filename.Length; i++)
            {
                // The cast keeps only the low eight bits of each UTF-16 char, so characters above
                // 255 do not arrive intact.
                message[4 + i] = (byte)cData[i];
            }
            message[4 + filename.Length] = 3;

        }

        /// <summary>
        /// Reply type 17. Unlike the copy and process acks, a nonzero status byte here returns the
        /// fixed code -6 rather than the byte itself.
        /// </summary>
        public int HandleFileNameAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 17)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Same layout as CreateFileNameAckMessage, with type 24 instead of 16.
        /// </summary>
        public void CreateSourceFileMessage(string filename, ref byte[] message, out int length)
        {
            char[] cData = new char[filename.Length];
            length = filename.Length + 5;

            cData = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 24;
            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cData[i];
            }
            message[4 + filename.Length] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 25, using the fixed codes -1 to -7.
        /// </summary>
        public int HandleSourceFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 25)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /*
            Create Stop Message
        */
        public void CreateProcessStopMessage(string filename, ref byte[] message, out int length)
        {
            // Sends the stop request as type 50 with the file name as payload, laid out like the
            // other frames that carry a name.
            char[] cData = new char[filename.Length];
            length = filename.Length + 5;

            cData = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 50;
            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cData[i];
            }
            message[4 + filename.Length] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 51, with a nonzero status mapped to -6.
        /// </summary>
        public int HandleProcessStopAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 51)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Name-carrying frame of type 22, with the same layout and buffer requirement as
        /// CreateFileNameAckMessage.
        /// </summary>
        public void CreateTargetFileMessage(string filename, ref byte[] message, out int length)
        {
            char[] cData = new char[filename.Length];
            length = filename.Length + 5;

            cData = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 22;
            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cData[i];
            }
            message[4 + filename.Length] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 23.
        /// </summary>
        public int HandleTargetFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 23)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Builds a 13-byte frame of type 18 carrying the on-disk size of the named file: four
        /// header bytes, eight size bytes and the terminator. If the file does not exist,
        /// FileInfo.Length throws FileNotFoundException; by then the header bytes are already in
        /// the buffer.
        /// </summary>
        public void CreateFileSizeMessage(string filename, ref byte[] message, out int length, out long filesize)
        {
            FileInfo fp = new FileInfo(filename);


            length = 8 + 4 + 1;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 18;

            filesize = fp.Length;
          
            int i = 0;
            // The size goes out least significant byte first, unlike the big-endian length field.
            // A 300-byte file gives 44, 1, then six zeros. Eight bytes cover the whole long.
            for (; i < 8; i++)
            {
                message[4 + i] = (byte)(filesize & 0xFF);
                filesize = filesize / 256;
            }

            // The loop divided filesize down to zero, so the size is read again to hand the real
            // value back to the caller.
            filesize = fp.Length;

            // After the loop i is 8, so the terminator lands at index 12.
            message[4 + i] = 3;
        }

        /// <summary>
        /// Six-byte frame of type 8 with a zero payload byte.
        /// </summary>
        public void CreateFileUploadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 8;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 9.
        /// </summary>
        public int HandleFileUploadAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 9)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Six-byte frame of type 6 with a zero payload byte.
        /// </summary>
        public void CreateFileCopyMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 6;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 7.
        /// </summary>
        public int HandleFileCopyAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 7)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /*
            
            File ACK Message.
        */
        public int HandleFileSizeAckMessage(byte[] data, int size)
        {
            // Checks the reply to the type-18 size frame. It expects type 19 and uses the same
            // fixed codes as the other six-byte acks.
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 19)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Six-byte frame of type 64 with a zero payload byte.
        /// </summary>
        public void CreateDownloadFileMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 64;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 65.
        /// </summary>
        public int HandleDownloadFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 65)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Name-carrying frame of type 66, with the name length plus 5 as the frame length.
        /// </summary>
        public void CreateDownloadFileNameMessage(string filename, ref byte[] message, out int length)
        {
            char[] cData = new char[filename.Length];
            length = filename.Length + 5;

            cData = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 66;
            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)cData[i];
            }
            message[4 + filename.Length] = 3;
        }

        /// <summary>
        /// Reply type 67. This reply passes only when its status byte is 1, not 0 as in the other
        /// acks, so a 0 there returns -6.
        /// </summary>
        public int HandleDownloadFileNameReplyMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != 67)
            {
                return -5;
            }

            if (data[4] != 1)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Six-byte frame of type 68. It always returns 0, while the other Create methods return
        /// nothing.
        /// </summary>
        public int CreateDownloadFileSizeRequestMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 68;
            message[4] = 0;
            message[5] = 3;

            return 0;
        }

        /// <summary>
        /// Checks a ten-byte reply of type 69 and decodes a 32-bit file length from data[4] to
        /// data[7], most significant byte first.
        /// </summary>
        public int HandleDownloadFileSizeReplyMessage(byte[] data, int size, out int filelength)
        {
            filelength = 0;
            if (size != 10)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 10)
            {
                return -4;
            }

            if (data[3] != 69)
            {
                return -5;
            }




            // Each step shifts the total left by eight bits and adds the next byte, so bytes 0, 0,
            // 1, 44 give 300. A first byte of 128 or more makes the signed int negative.
            filelength = 0;

            filelength = filelength + (int)data[4];
            filelength = filelength << 8;
            filelength = filelength + (int)data[5];
            filelength = filelength << 8;
            filelength = filelength + (int)data[6];
            filelength = filelength << 8;
            filelength = filelength + (int)data[7];

            // The length is decoded before the status and terminator checks, so on -6 or -7
            // filelength still holds the decoded value. Failures from -1 to -5 leave it 0.
            if (data[8] != 0)
            {
                return -6;
            }

            if (data[9] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Six-byte frame of type 70 with a zero payload byte.
        /// </summary>
        public void CreateDownloadStartTransferMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 70;
            message[4] = 0;
            message[5] = 3;
        }


       

        /// <summary>
        /// Six-byte request frame using the DS2431 ID read type, 116.
        /// </summary>
        public void CreateDS2431IDReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_DS2431IDREADREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Checks a 14-byte reply of type 117 and decodes the eight ID bytes data[5] to data[12]
        /// into a long, most significant first; a first byte of 128 or more gives a negative value.
        /// a_id is set before the terminator check, so a -7 result still carries the decoded ID,
        /// while codes -1 to -6 leave it 0.
        /// </summary>
        public int HandleDS2431IDReadMessage(byte[] data, int size, out long a_id)
        {
            long temp = 0;
          
            a_id = 0;
            if (size != 14)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 14)
            {
                return -4;
            }

            if (data[3] != TYPE_DS2431IDREADREPLY)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            temp = 0;
            temp += (long)data[5];
            temp <<= 8;
            temp += (long)data[6];
            temp <<= 8;
            temp += (long)data[7];
            temp <<= 8;
            temp += (long)data[8];
            temp <<= 8;
            temp += (long)data[9];
            temp <<= 8;
            temp += (long)data[10];
            temp <<= 8;
            temp += (long)data[11];
            temp <<= 8;
            temp += (long)data[12];

            a_id = temp;

            if (data[13] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Six-byte request frame of type 96, which opens an EEPROM read.
        /// </summary>
        public void CreateEepromReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_EEPROMREADREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 97, with the fixed codes -1 to -7.
        /// </summary>
        public int HandleEepromReadAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != TYPE_EEPROMREADREQUESTACK)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Builds a ten-byte request of type 98: the address and the byte count, each as 16-bit
        /// big-endian, then a zero byte and the terminator. Address 0x0120 with count 16 gives 2,
        /// 0, 10, 98, 1, 32, 0, 16, 0, 3. Values above 65535 keep only their low 16 bits.
        /// </summary>
        public void CreateEepromReadDataMessage(int a_address, int a_length, ref byte[] message, out int length)
        {
            length = 10;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_EEPROMREADDATA;
            message[4] = (byte)((a_address >> 8) & 0xFF);
            message[5] = (byte)((a_address) & 0xFF);
            message[6] = (byte)((a_length >> 8) & 0xFF);
            message[7] = (byte)((a_length) & 0xFF);
            message[8] = 0;
            message[9] = 3;
        }

        /// <summary>
        /// Accepts a reply of type 99 of any length. It checks only that size is at least 6, the
        /// start byte, the type and the last byte; the two length bytes are not compared. size must
        /// not exceed data.Length, because data[size - 1] is read.
        /// </summary>
        public int HandleEepromReadDataReplyMessage(byte[] data, int size, ref byte[] parameters)
        {
            int cnt = 0;
            if (size < 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[3] != TYPE_EEPROMREADDATAREPLY)
            {
                return -5;
            }

            if (data[size - 1] != 3)
            {
                return -7;
            }

            // Replaces the caller's array with a new one holding every byte between the type byte
            // and the terminator; for size 8 that is data[4] to data[6]. The minimum size of 6
            // guarantees at least one byte.
            parameters = new byte[size - 5];
            for (cnt = 0; cnt < size - 5; cnt++)
            {
                parameters[cnt] = data[4 + cnt];
            }

            return 0;
        }

        /// <summary>
        /// Six-byte request frame of type 112, which opens an EEPROM write.
        /// </summary>
        public void CreateEepromWriteMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_EEPROMWRITEREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 113.
        /// </summary>
        public int HandleEepromWriteAckMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != TYPE_EEPROMWRITEREQUESTACK)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }

        /// <summary>
        /// Builds a frame of type 114: the address and count as 16-bit big-endian, the parameter
        /// bytes, then a zero and the terminator, so the length is parameters.Length + 10. With
        /// four parameters they sit at indices 8 to 11, the zero at 12 and the terminator at 13.
        /// a_length is sent as given and is not compared with parameters.Length.
        /// </summary>
        public void CreateEepromWriteDataMessage(int a_address,int a_length, byte[] parameters, ref byte[] message, out int length)
        {
            length = 8 + 2 + (parameters.Length);

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_EEPROMWRITEDATA;
            message[4] = (byte)((a_address >> 8) & 0xFF);
            message[5] = (byte)((a_address) & 0xFF);

            message[6] = (byte)((a_length >> 8) & 0xFF);
            message[7] = (byte)((a_length) & 0xFF);

            int cnt = 0;
            for (; cnt < parameters.Length; cnt++)
            {
                message[8 + cnt] = parameters[cnt];
            }

            // After the copy loop cnt equals parameters.Length, which places the closing two bytes
            // right after the data.
            message[8 + cnt] = 0;
            message[9 + cnt] = 3;
        }

        /// <summary>
        /// Six-byte reply check for type 115, with a nonzero status mapped to -6.
        /// </summary>
        public int HandleEepromWriteDataReplyMessage(byte[] data, int size)
        {
            if (size != 6)
            {
                return -1;
            }

            if (data[0] != 2)
            {
                return -2;
            }

            if (data[1] != 0)
            {
                return -3;
            }

            if (data[2] != 6)
            {
                return -4;
            }

            if (data[3] != TYPE_EEPROMWRITEDATAREPLY)
            {
                return -5;
            }

            if (data[4] != 0)
            {
                return -6;
            }

            if (data[5] != 3)
            {
                return -7;
            }

            return 0;
        }
    }
}
