/*
 * Builds and checks the byte frames of a device protocol. Every frame starts with 0x02, then gives
 * its total length as two big-endian bytes, then a type byte and a payload, and ends with 0x03.
 * Most Create methods write into a buffer the caller supplies and report the frame length through
 * an out parameter; the two key upload builders allocate a new array instead. Each Handle method
 * checks a received frame byte by byte and returns 0 on success or a code for the first mismatch.
 * Every reply type checked here is the matching request type plus one.
 */
using System;
using System.Text;

namespace MisaRel.Communication.TALLALIN.Base
{
    /// <summary>
    /// The class has no fields besides constants, so each method depends only on its arguments and
    /// one instance can serve any number of calls.
    /// </summary>
    class DigitalMessages
    {
        /// <summary>
        /// Messagetypes for digital messages
        /// </summary>
        #region Members

        #region messagetypes

        private const byte TYPE_DS18B20READREQUEST =    (byte)0x54; // 0x54 
        private const byte TYPE_DS18B20READREPLY = (byte)0x55; // 0x55 

        /// <summary>
        /// EEPROM read takes two exchanges: request 0x60 is answered by 0x61, then data request
        /// 0x62 is answered by 0x63, which carries the bytes.
        /// </summary>
        private const byte TYPE_EEPROMREADREQUEST =     (byte)0x60;
        private const byte TYPE_EEPROMREADREQUESTACK =  (byte)0x61;
        private const byte TYPE_EEPROMREADDATA =        (byte)0x62;
        private const byte TYPE_EEPROMREADDATAREPLY =   (byte)0x63;

        /// <summary>
        /// EEPROM write uses the same pattern as read: 0x70 is answered by 0x71, then data frame
        /// 0x72 is answered by 0x73.
        /// </summary>
        private const byte TYPE_EEPROMWRITEREQUEST =    (byte)0x70;
        private const byte TYPE_EEPROMWRITEREQUESTACK = (byte)0x71;
        private const byte TYPE_EEPROMWRITEDATA =       (byte)0x72;
        private const byte TYPE_EEPROMWRITEDATAREPLY =  (byte)0x73;

        private const byte TYPE_DS2431IDREADREQUEST =   (byte)0x74;
        private const byte TYPE_DS2431IDREADREPLY =     (byte)0x75;

        /// <summary>
        /// Key upload takes two exchanges: a size announcement 0x76 answered by 0x77, then the key
        /// itself 0x78 answered by 0x79.
        /// </summary>
        private const byte TYPE_KEYSIZEUPLOADREQUEST = (byte)0x76;
        private const byte TYPE_KEYSIZEUPLOADREPLY = (byte)0x77;
        private const byte TYPE_KEYUPLOADREQUEST = (byte)0x78;
        private const byte TYPE_KEYUPLOADREPLY = (byte)0x79;
        #endregion
        #endregion

        #region Public methods

        #region startupprocess

        /// <summary>
        /// Copy start/stop file cmdmessage
        /// </summary>
        public void CreateCopyCmdMessage(ref byte[] message, out int length)
        {
            // The length in bytes 1 and 2 counts the whole frame, start and end bytes included, so
            // 6 is written as 0x00, 0x06. The buffer must hold at least 6 bytes; it is filled in
            // place, not resized.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = 0x20;      // 0x20
            message[4] = 0x00;
            message[5] = 0x03;
        }


        /// <summary>
        /// Copy start/stop file cmd ackmessage
        /// </summary>
        public int HandleCopyCmdAckMessage(byte[] data, int size)
        {
            // These result codes are shared by the Handle methods: -1 wrong size, -2 bad start
            // byte, -3 and -4 bad high and low length bytes, -5 wrong type, -6 bad status byte, -7
            // bad end byte, 0 success. Checks run in frame order, so only the first mismatch is
            // reported.
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x21)        // 0x21
                return -5;
            // A nonzero status byte is returned as its own value, 1 to 255, instead of -6. A
            // positive result therefore means the device answered with a status, while a negative
            // one means a malformed frame.
            if (data[4] != 0x00)
                return data[4];
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Create Process Request Message
        /// </summary>
        public void CreateProcessRequestMessage(ref byte[] message, out int length)
        {
            // This frame has the same six-byte shape as the copy command and differs only in type
            // 0x30; HandleProcessRequestAckMessage checks its reply against 0x31.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 0x30;      //0x30
            message[4] = 0x00;
            message[5] = 0x03;
        }

        /// <summary>
        /// Process Request ACK
        /// </summary>
        public int HandleProcessRequestAckMessage(byte[] data, int size)
        {
            // The checks are the same as for the copy acknowledgement, with type 0x31.
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x31)        // 0x31
                return -5;
            // As in the copy acknowledgement, a nonzero status byte comes back as a positive
            // result rather than -6.
            if (data[4] != 0x00)
                return data[4];
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Create Filename Ack Message
        /// </summary>
        public void CreateFileNameAckMessage(string filename, ref byte[] message, out int length)
        {
            // The frame is start byte, two length bytes, type 0x10, one byte per filename
            // character, then the end byte, with no status byte. For "ab" it is 02 00 07 10 61 62
            // 03.
            int i;
            char[] array = new char[filename.Length];

            // The 5 covers start byte, two length bytes, type and end byte. The caller's buffer
            // must hold filename.Length + 5 bytes, and only the low 16 bits of the length are
            // written.
            length = filename.Length + 5;
            array = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 0x10;      //0x10;
            for (i = 0; i < filename.Length; ++i)
            {
                // Casting each char to byte keeps only its low 8 bits, so characters above U+00FF
                // do not survive; plain ASCII names pass through unchanged.
                message[4 + i] = (byte)array[i];
            }
            // After the loop i equals filename.Length, so the end byte lands right after the last
            // character. An empty name yields the five-byte frame 02 00 05 10 03.
            message[4 + i] = 0x03;
        }


        /// <summary>
        /// Filename Acknowledgement
        /// </summary>
        public int HandleFileNameAckMessage(byte[] data, int size)
        {
            // Unlike the copy and process-request acknowledgements, a nonzero status byte here is
            // reported as -6.
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x11)        // 0x11
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }

        /// <summary>
        /// Create SourceFile Message
        /// </summary>
        public void CreateSourceFileMessage(string filename, ref byte[] message, out int length)
        {
            int i;
            char[] array = new char[filename.Length];

            // This is built exactly like CreateFileNameAckMessage but with type 0x18, and needs
            // the same buffer of filename.Length + 5 bytes.
            length = filename.Length + 5;
            array = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 0x18;      //0x18;
            for (i = 0; i < filename.Length; ++i)
            {
                message[4 + i] = (byte)array[i];
            }
            message[4 + i] = 0x03;
        }


        /// <summary>
        /// SourceFile Acknowledgement
        /// </summary>
        public int HandleSourceFileAckMessage(byte[] data, int size)
        {
            // Expects a six-byte frame of type 0x19 with a zero status byte.
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x19)        // 0x19
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Create Process Stop Request Message
        /// </summary>
        public void CreateProcessStopMessage(string filename, ref byte[] message, out int length)
        {
            int i;
            char[] array = new char[filename.Length];

            // Unlike the process request, the stop request carries a filename, so its length grows
            // with the name: a 10-character name gives a 15-byte frame of type 0x32.
            length = filename.Length + 5;

            array = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF) ;
            message[3] = 0x32;      // 0x32
            for (i = 0; i < filename.Length; ++i)
            {
                message[4 + i] = (byte)array[i];
            }
            message[4 + i] = 0x03;
        }

        /// <summary>
        /// Process Stop ACK
        /// </summary>
        public int HandleProcessStopAckMessage(byte[] data, int size)
        {
            // Expects type 0x33, one more than the stop request type, and a zero status byte.
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x33)        // 0x33
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Create TargetFile Message
        /// </summary>
        public void CreateTargetFileMessage(string filename, ref byte[] message, out int length)
        {
            int i;
            char[] array = new char[filename.Length];

            // This frame uses type 0x16 with the same name layout as the other filename messages.
            length = filename.Length + 5;
            array = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 0x16;  //0x16;
            for (i = 0; i < filename.Length; ++i)
            {
                message[4 + i] = (byte)array[i];
            }
            message[4 + i] = 0x03;
        }


        /// <summary>
        /// TargetFile Acknowledgement
        /// </summary>
        public int HandleTargetFileAckMessage(byte[] data, int size)
        {
            // Expects type 0x17; a nonzero status byte yields -6.
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x17)
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }
        #endregion

        #region upload_download_File

        /// <summary>
        /// Create Filesize Message
        /// </summary>
        public void CreateFileSizeMessage(string filename, ref byte[] message, out int length, out long filesize)
        {
            // FileInfo reads the size from the file system, so filename must name an existing
            // file; for a missing file, reading Length throws FileNotFoundException.
            System.IO.FileInfo fi = new System.IO.FileInfo(filename);

            // The frame is a fixed 13 bytes: start, two length bytes, type 0x12, eight size bytes
            // and the end byte, with no status byte.
            length = 13;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 0x12;  // 0x12;

            filesize = fi.Length;
            int i = 0;
            for (i = 0; i < 8; i++)
            { 
                // The size is written least significant byte first by taking the low byte and
                // dividing by 256 eight times. A 300-byte file (0x12C) gives 2C 01 00 00 00 00 00
                // 00 at indexes 4 to 11. This is the reverse of the big-endian length bytes and of
                // the size read by HandleDownloadFileSizeReplyMessage.
                message[4 + i] = (byte)(filesize & 0xFF);
                filesize = filesize / 0x100;
            }
            // The loop used up filesize, so it is reset to the file length before being handed
            // back to the caller.
            filesize = fi.Length;
       
            // i is 8 after the loop, so the end byte goes at index 12.
            message[4 + i] = 0x03;
        }


        /// <summary>
        /// Create FileUpload Message
        /// </summary>
        public void CreateFileUploadMessage(ref byte[] message, out int length)
        {
            // This is a six-byte command frame of type 0x08; HandleFileUploadAckMessage expects
            // 0x09 back.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = 0x08;  // 0x08;
            message[4] = 0x00;
            message[5] = 0x03;
        }


        /// <summary>
        /// FileUpload message Ack
        /// </summary>
        public int HandleFileUploadAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x09)  // 0x09
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Create FileCopy Message
        /// </summary>
        public void CreateFileCopyMessage(ref byte[] message, out int length)
        {
            // This is a six-byte command frame of type 0x06, answered by type 0x07.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = 0x06;  // 0x06;
            message[4] = 0x00;
            message[5] = 0x03;
        }


        /// <summary>
        /// FileCopy message Ack
        /// </summary>
        public int HandleFileCopyAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x07)  // 0x07
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }

        /// <summary>
        /// File size reply ack
        /// </summary>
        public int HandleFileSizeAckMessage(byte[] data, int size)
        {
            // Checks the reply to the type 0x12 file size frame, expecting type 0x13.
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x13)  // 0x13
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }
        #endregion

        #region downloadFile

        /// <summary>
        /// Create Message Download File
        /// </summary>
        public void CreateDownloadFileMessage(ref byte[] message, out int length)
        {
            // Opens the download exchange with type 0x40; the reply type checked is 0x41.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = 0x40;
            message[4] = 0x00;
            message[5] = 0x03;
        }

        /// <summary>
        /// Expects a six-byte frame of type 0x41 with a zero status byte.
        /// </summary>
        public int HandleDownloadFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x41)
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }

        /// <summary>
        /// Create Get File Download File Message
        /// </summary>
        public void CreateDownloadFileNameMessage(string filename, ref byte[] message, out int length)
        {
            int i;
            char[] array = new char[filename.Length];

            // The layout is the same as the other filename frames, with type 0x42 and a buffer of
            // filename.Length + 5 bytes.
            length = filename.Length + 5;
            array = filename.ToCharArray();

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = 0x42;
            for (i = 0; i < filename.Length; ++i)
            {
                message[4 + i] = (byte)array[i];
            }
            message[4 + i] = 0x03;
        }

        public int HandleDownloadFileNameReplyMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != 0x43)
                return -5;
            // This reply is accepted only when the status byte is 1, whereas the other six-byte
            // replies require 0; a status of 0 here returns -6.
            if (data[4] != 0x01)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Always returns 0, so the int result carries no information.
        /// </summary>
        public int CreateDownloadFileSizeRequestMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = 0x44;
            message[4] = 0x00;
            message[5] = 0x03;
            return 0;
        }

        /// <summary>
        /// The reply is 10 bytes: header, type 0x45, a four-byte size, a zero status byte and the
        /// end byte. filelength is zeroed first so it has a defined value on every early return.
        /// </summary>
        public int HandleDownloadFileSizeReplyMessage(byte[] data, int size, out int filelength)
        {
            filelength = 0;
            if (size != 10)
                return -1;
           
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x0a)
                return -4;
            if (data[3] != 0x45)
                return -5;
            // Builds the size most significant byte first, the reverse of CreateFileSizeMessage.
            // Bytes 00 00 01 2C give ((0*256+0)*256+1)*256+44 = 300.
            filelength = 0;
            filelength = filelength + data[4];
            filelength = filelength << 8;
            filelength = filelength + data[5];
            filelength = filelength << 8;
            filelength = filelength + data[6];
            filelength = filelength << 8;
            filelength = filelength + data[7];
            
            // The size is already stored in filelength when these last checks fail, so the return
            // value must be tested before the size is used.
            if (data[8] != 0x00)
                return -6;
            if (data[9] != 0x03)
                return -7;
            return 0;
        }

        /// <summary>
        /// This is a six-byte frame of type 0x46 with a zero status byte.
        /// </summary>
        public void CreateDownloadStartTransferMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = 0x46;
            message[4] = 0x00;
            message[5] = 0x03;

        }
        #endregion

        #region DS2431 Read
        /// <summary> 
        /// Create Message To Read ID DS2431
        /// </summary>
        public void CreateDS2431IDReadMessage(ref byte[] message, out int length)
        {
            // Uses the named constant 0x74; the reply is checked against 0x75.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = TYPE_DS2431IDREADREQUEST;
            message[4] = 0x00;
            message[5] = 0x03;
        }


        /// <summary>
        /// Handle DS2431 ID read reply
        /// </summary>
        public int HandleDS2431IDReadMessage(byte[] data, int size, out Int64 a_id)
        {
            // A valid reply is 14 bytes: header, type, a zero status byte, eight ID bytes at
            // indexes 5 to 12, and the end byte.
            Int64 tempId = 0;
            a_id = 0;

            if (size != 14)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x0e)
                return -4;
            if (data[3] != TYPE_DS2431IDREADREPLY)
                return -5;
            if (data[4] != 0x00)
                return -6;

            // The eight ID bytes are shifted in most significant first, so data[5] ends up as the
            // top byte of the Int64. Bytes 00 00 00 00 00 00 01 02 give 258. A first byte of 0x80
            // or more sets the sign bit and yields a negative ID.
            tempId = 0;
            tempId += data[5];
            tempId <<= 8;
            tempId += data[6];
            tempId <<= 8;
            tempId += data[7];
            tempId <<= 8;
            tempId += data[8];
            tempId <<= 8;
            tempId += data[9];
            tempId <<= 8;
            tempId += data[10];
            tempId <<= 8;
            tempId += data[11];
            tempId <<= 8;
            tempId += data[12];

            a_id = tempId;

            // a_id is assigned before the end byte is checked, so a -7 result still leaves the
            // decoded ID in a_id.
            if (data[13] != 0x03)
                return -7;
            return 0;
        }
        #endregion 

        #region EEPromMessages

        /// <summary>
        /// Create Message ReadEeprom
        /// </summary>
        public void CreateEepromReadMessage(ref byte[] message, out int length)
        {
            // This is the first step of an EEPROM read: the six-byte request of type 0x60,
            // acknowledged by 0x61.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = TYPE_EEPROMREADREQUEST;
            message[4] = 0x00;
            message[5] = 0x03;
        }


        /// <summary>
        /// Handle response
        /// </summary>
        public int HandleEepromReadAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != TYPE_EEPROMREADREQUESTACK)
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Create Message To Read Eeprom Data 
        /// </summary>
        public void CreateEepromReadDataMessage(int a_address, int a_length, ref byte[] message, out int length)
        {
            // The frame is a fixed 10 bytes: header, type 0x62, address and byte count as two
            // big-endian bytes each, a zero byte and the end byte. Only the low 16 bits of
            // a_address and a_length are sent, so address 0x0123 and length 16 give 01 23 00 10 at
            // indexes 4 to 7.
            length = 10;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_EEPROMREADDATA;
            message[4] = (byte)((a_address >> 8) & 0xFF);
            message[5] = (byte)((a_address) & 0xFF);
            message[6] = (byte)((a_length >> 8) & 0xFF);
            message[7] = (byte)((a_length) & 0xFF);

             message[8] = 0x00;
            message[9] = 0x03;
        }


        /// <summary>
        /// Handle response
        /// </summary>
        public int HandleEepromReadDataReplyMessage(byte[] data, int size, ref byte[] parameters)
        {     
            // Accepts any frame of at least 6 bytes whose start, type and last bytes match; the
            // payload length is taken from size alone.
            if (size < 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            byte length1 = data[1];
            byte length2 = data[2];
            if (data[3] != TYPE_EEPROMREADDATAREPLY)
                return -5;
            if (data[size - 1] != 0x03)
                return -7;

            // Copies everything between the type byte and the end byte, size - 5 bytes from index
            // 4, into a new array that replaces the caller's reference. For size 10 that is
            // data[4] through data[8]; byte 4 is copied as data, not treated as a status byte.
            parameters = new byte[size-5];
            for (int i = 0; i < (size - 5) ; i++)
            {
                parameters[i] = data[4 + i];
            }
            return 0;
        }
        #endregion

        #region EepromWWrite
        /// <summary>
        /// Create Message WriteEeprom
        /// </summary>
        public void CreateEepromWriteMessage(ref byte[] message, out int length)
        {
            // Opens an EEPROM write with type 0x70; the acknowledgement is 0x71.
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = TYPE_EEPROMWRITEREQUEST;
            message[4] = 0x00;
            message[5] = 0x03;
        }


        /// <summary>
        /// Handle WriteEeprom
        /// </summary>
        public int HandleEepromWriteAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != TYPE_EEPROMWRITEREQUESTACK)
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Create Message To Write Eeprom Data 
        /// </summary>
        public void CreateEepromWriteDataMessage(int a_address, int a_length, byte[] parameters, ref byte[] message, out int length)
        {
            // The length is the 10 bytes of the fixed layout plus the payload. Three parameter
            // bytes give 13: header, type 0x72, address, count, parameters at indexes 8 to 10,
            // 0x00 at 11 and 0x03 at 12. a_length is sent as given and is not derived from
            // parameters.Length.
            length = 6 + 4 + parameters.Length;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_EEPROMWRITEDATA;
            message[4] = (byte)((a_address >> 8) & 0xFF);
            message[5] = (byte)((a_address) & 0xFF);
            message[6] = (byte)((a_length >> 8) & 0xFF);
            message[7] = (byte)((a_length) & 0xFF);

            for (int i = 0; i < parameters.Length; i++)
            {
                message[8 + i] = parameters[i];
            }

            // The zero byte and end byte follow the payload directly, so the caller's buffer must
            // hold 10 + parameters.Length bytes.
            message[8 + parameters.Length] = 0x00;
            message[9 + parameters.Length] = 0x03;
        }


        /// <summary>
        /// Handle WriteEeprom
        /// </summary>
        public int HandleEepromWriteDataReplyMessage(byte[] data, int size)
        {
            // Expects the six-byte reply of type 0x73 with a zero status byte.
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != TYPE_EEPROMWRITEDATAREPLY)
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }
        #endregion

        #region Key File

        /// <summary>
        /// Announces the size of the frame built by CreateKeyUploadMessage, which is keysize + 5
        /// bytes long. Unlike most builders, this one allocates a fresh 7-byte array and assigns it
        /// to message, so the caller's buffer is replaced rather than filled.
        /// </summary>
        public void CreateKeySizeUploadMessage(int keysize, ref byte[] message, out int length)
        {
            // The size sent is only for the key size, therefore the meesage will need to be
            // adjusted to include the, message type (1), size (2), and end delimiter (1)
            int adjustedsize = keysize + 5;

            length = 7;
            message = new byte[length];


            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_KEYSIZEUPLOADREQUEST;
            // The announced size goes big-endian into bytes 4 and 5, with no status byte; keysize
            // 256 gives 261 = 0x0105, sent as 01 05.
            message[4] = (byte)((adjustedsize >> 8) & 0xFF);
            message[5] = (byte)((adjustedsize) & 0xFF);
            message[6] = 0x03;
        }

        /// <summary>
        /// Expects a six-byte reply of type 0x77 with a zero status byte.
        /// </summary>
        public int HandleKeySizeUploadReply(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x06)
                return -4;
            if (data[3] != TYPE_KEYSIZEUPLOADREPLY)
                return -5;
            if (data[4] != 0x00)
                return -6;
            if (data[5] != 0x03)
                return -7;
            return 0;
        }


        /// <summary>
        /// Create Key Upload Message
        /// </summary>
        public void CreateKeyUploadMessage(byte[] keyArray, ref byte[] message, out int length)
        {
            // Sizes the new array to the key plus start byte, two length bytes, type and end byte.
            // A 256-byte key yields 261 bytes, matching the size announced by
            // CreateKeySizeUploadMessage.
            length = 5 + keyArray.Length;
            message = new byte[length];

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF);
            message[3] = TYPE_KEYUPLOADREQUEST;

            int i;
            for (i = 0; i < keyArray.Length; i++)
            {
                message[4 + i] = keyArray[i];
            }

            // i equals keyArray.Length here, so the end byte is the last element of the allocated
            // array.
            message[4 + i] = 0x03;
        }


        /// <summary>
        /// Handle Key Upload Reply
        /// </summary>
        public int HandleKeyReplyMessage(ref string reply, ref int replyCode, byte[] data, int size)
        {
            // Accepts any frame of at least 6 bytes with matching start, type 0x79 and end bytes.
            // Byte 4 holds a reply code and bytes 5 to size - 2 hold text.
            if (size < 6)
                return -1;
            if (data[0] != 0x02)
                return -2;
            byte length1 = data[1];
            byte length2 = data[2];
            if (data[3] != TYPE_KEYUPLOADREPLY)
                return -5;
            if (data[size - 1] != 0x03)
                return -7;

            // replyCode is copied from byte 4 whatever its value, and the method still returns 0.
            replyCode = data[4];

            // size - 6 bytes lie between the reply code and the end byte; for a 6-byte frame the
            // array is empty and reply becomes an empty string.
            byte[] keyHolder = new byte[size - 6];
            for (int i = 0; i < (size - 6); i++)
            {
                keyHolder[i] = data[5 + i];
                reply += data[5 + i].ToString();
            }

            // This assignment replaces whatever the loop appended to reply, so on return reply
            // holds only the ASCII text of the payload; bytes above 0x7F decode as '?'.
            reply = System.Text.Encoding.ASCII.GetString(keyHolder);

            return 0;
        }
        #endregion

        #region temperature

        /// <summary>
        /// Explicit layout places byte1 to byte4 on the same four bytes as myFloat. Writing the
        /// bytes and then reading myFloat reinterprets them as a float in the machine's byte order.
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
        };

        /// <summary>
        /// A valid reply is 10 bytes: header, type 0x55, a zero status byte, a four-byte float at
        /// indexes 5 to 8, and the end byte.
        /// </summary>
        public int HandleDS18B20ReplyMessage(byte[] data, int size, out float temperature)
        {
            temperature = 0;
            if (size != 10)
                return -1;
            if (data[0] != 0x02)
                return -2;
            if (data[1] != 0x00)
                return -3;
            if (data[2] != 0x0A)
                return -4;
            if (data[3] != TYPE_DS18B20READREPLY)
                return -5;
            if (data[4] != 0x00)
                return -6;

            // BitConverter reads the four bytes in the machine's byte order, which is
            // little-endian on common platforms; there, bytes 00 00 C8 41 give 25.0.
            float value = System.BitConverter.ToSingle(data, 5);

            // Unlike the DS2431 handler, this one leaves temperature at 0 unless the end byte also
            // matches.
            if (data[9] != 0x03)
                return -7;
            temperature = value;
            return 0;
        }

        #endregion

        #region create DS18B20ReadMessage
        /// <summary>
        /// This is a six-byte request of type 0x54, answered by the 0x55 frame that
        /// HandleDS18B20ReplyMessage checks.
        /// </summary>
        public void CreateDS18B20ReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 0x02;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)((length) & 0xFF); ;
            message[3] = TYPE_DS18B20READREQUEST;
            message[4] = 0x00;
            message[5] = 0x03;
        }
        #endregion
        #endregion
    }
}
