/*
 * Builds and checks the framed byte messages exchanged with a device for file copy and download,
 * one-wire sensor and memory access, EEPROM reads and writes, and key upload. Every frame starts
 * with byte 2 and carries its total length big-endian in bytes 1 and 2. Byte 3 holds the type
 * code, and the frame ends with byte 3. Create methods fill a byte array and report the frame
 * length; Handle methods validate a received frame field by field and return 0 on success or a
 * negative code for the first field that failed. No state is kept between calls; Create and Handle
 * methods share only the type constants.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;


namespace WeldeTor.Synchronisation.Base.Messages
{
    class DigitalMessages
    {
        //File Copy defines
        const byte TYPE_CREATECOPYCMD               = 32;
        /// <summary>
        /// Type codes for byte 3. In each pair the reply or acknowledgement code is the request
        /// code plus one, for example 32 and 33; TYPE_STARTTRANSFERREQUEST has no reply code.
        /// </summary>
        const byte TYPE_CREATECOPYCMDACK            = 33;
        const byte TYPE_PROCESSREQUEST              = 48;
        const byte TYPE_PROCESSREQUESTACK           = 49;
        const byte TYPE_PROCESSSTOP                 = 50;
        const byte TYPE_PROCESSSTOPACK              = 51;
        const byte TYPE_FILENAMEACK                 = 16;
        const byte TYPE_FILENAMEREPLY               = 17;
        const byte TYPE_SOURCEFILE                  = 24;
        const byte TYPE_SOURCEFILEACK               = 25;
        const byte TYPE_TARGETFILE                  = 22;
        const byte TYPE_TARGETFILEACK               = 23;
        const byte TYPE_FILESIZE                    = 18;
        const byte TYPE_FILEUPLOAD                  = 8;
        const byte TYPE_FILEUPLOADACK               = 9;
        const byte TYPE_FILECOPY                    = 6;
        const byte TYPE_FILECOPYACK                 = 7;
        const byte TYPE_FILESIZEACK                 = 19;
        const byte TYPE_DOWNLOADFILE                = 64;
        const byte TYPE_DOWNLOADFILEACK             = 65;
        const byte TYPE_DOWNLOADFILENAME            = 66;
        const byte TYPE_DOWNLOADFILENAMEREPLY       = 67;
        const byte TYPE_DOWNLOADFILESIZEREQUEST     = 68;
        const byte TYPE_DOWNLOADFILESIZEREPLY       = 69;
        const byte TYPE_STARTTRANSFERREQUEST        = 70;


        //DS18B20 defines
        const byte TYPE_DS18B20READREQUEST = 84;
        const byte TYPE_DS18B20READREPLY = 85;

        //EEPROM defines
        const byte TYPE_EEPROMREADREQUEST                       = 96;
        const byte TYPE_EEPROMREADREQUESTACK                    = 97;
        const byte TYPE_EEPROMREADDATA                          = 98;
        const byte TYPE_EEPROMREADDATAREPLY                     = 99;

        const byte TYPE_EEPROMWRITEREQUEST                      = 112;
        const byte TYPE_EEPROMWRITEREQUESTACK                   = 113;
        const byte TYPE_EEPROMWRITEDATA                         = 114;
        const byte TYPE_EEPROMWRITEDATAREPLY                    = 115;

        const byte TYPE_DS2431IDREADREQUEST                     = 116;
        const byte TYPE_DS2431IDREADREPLY                       = 117;

        const byte TYPE_KEYSIZEUPLOADREQUEST                    = 118;
        const byte TYPE_KEYSIZEUPLOADREPLY                      = 119;
        const byte TYPE_KEYUPLOADREQUEST                        = 120;
        const byte TYPE_KEYUPLOADREPLY                          = 121;

        const byte TYPE_DS1306WRITEREQUEST                      = 122;
        const byte TYPE_DS1306WRITEREPLY                        = 123;

        const byte TYPE_DS2438READPAGEREQUEST                   = 124;
        const byte TYPE_DS2438READPAGEREPLY                     = 125;
        const byte TYPE_DS2438WRITEPAGEREQUEST                  = 126;
        const byte TYPE_DS2438WRITEPAGEREPLY                    = 127;

        //File Copy Messages
        public void CreateCopyCmdMessage(ref byte[] message, out int length)
        {
            //Lengte melding
            length = 6;

            // Fixed six-byte frame: 2, length bytes 0 and 6, the type, a zero payload byte, then
            // 3. The caller's buffer must hold at least six bytes, and the parameterless six-byte
            // requests below use the same layout.
            message[0] = 2;
            // The length is split big-endian: for 6, byte 1 is 0 and byte 2 is 6, which are the
            // values the six-byte Handle methods check.
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_CREATECOPYCMD;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Checks a six-byte acknowledgement. Here a nonzero status byte 4 is returned as is (1 to
        /// 255) rather than as -6, so a positive result is the device's status and a negative one
        /// is a framing error.
        /// </summary>
        public int HandleCopyCmdAckMessage(byte[] data, int size)
        {
            // Checks run in frame order and stop at the first mismatch: -1 for size, -2 for the
            // leading byte, -3 and -4 for the length bytes, -5 for the type, then the status, and
            // -7 for the trailing byte.
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_CREATECOPYCMDACK)
                return -5;
            if (data[4] != 0)
                return data[4];
            if (data[5] != 3)
                return -7;

            return 0;
        }

        public void CreateProcessRequestMessage(ref byte[] message, out int length)
        {
            //Lengte melding
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_PROCESSREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Same checks and the same status passthrough as HandleCopyCmdAckMessage, for the process
        /// request type.
        /// </summary>
        public int HandleProcessRequestAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_PROCESSREQUESTACK)
                return -5;
            if (data[4] != 0)
                return data[4];
            if (data[5] != 3)
                return -7;

            return 0;
        }


        /// <summary>
        /// Frame of filename.Length + 5 bytes: the header, one byte per character, then 3. Each
        /// char is cast to byte, which keeps only its low eight bits. Example: "a.txt" gives length
        /// 10, so bytes 1 and 2 are 0 and 10.
        /// </summary>
        public void CreateFileNameAckMessage(String filename, ref byte[] message, out int length)
        {
            //Lengte melding
            char[] ca = new char[filename.Length];

            length = filename.Length + 5;

            ca = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_FILENAMEACK;

            // The caller's buffer must hold filename.Length + 5 bytes, or the indexing throws
            // IndexOutOfRangeException.
            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)ca[i];
            }
            message[4 + filename.Length] = 3;


        }

        /// <summary>
        /// Expects type TYPE_FILENAMEREPLY (17) rather than the TYPE_FILENAMEACK code the request
        /// above sends, plus a zero status byte. Any other status gives -6.
        /// </summary>
        public int HandleFileNameAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_FILENAMEREPLY)
                return -5;
            if (data[4] != 00)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }


        /// <summary>
        /// Same name-plus-five layout as CreateFileNameAckMessage, with the source file type.
        /// </summary>
        public void CreateSourceFileMessage(String filename, ref byte[] message, out int length)
        {
            //Lengte melding
            char[] ca = new char[filename.Length];

            length = filename.Length + 5;

            ca = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_SOURCEFILE;

            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)ca[i];
            }
            message[4 + filename.Length] = 3;

        }

        public int HandleSourceFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_SOURCEFILEACK)
                return -5;
            if (data[4] != 00)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        /// <summary>
        /// Carries a name string in the same name-plus-five layout as the file name frames, under
        /// the process stop type.
        /// </summary>
        public void CreateProcessStopMessage(String filename, ref byte[] message, out int length)
        {
            //Lengte melding
            char[] ca = new char[filename.Length];

            length = filename.Length + 5;

            ca = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_PROCESSSTOP;

            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)ca[i];
            }
            message[4 + filename.Length] = 3;
        }

        public int HandleProcessStopAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_PROCESSSTOPACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }


        /// <summary>
        /// Target file request, in the same layout as the other name frames.
        /// </summary>
        public void CreateTargetFileMessage(String filename, ref byte[] message, out int length)
        {
            //Lengte melding
            char[] ca = new char[filename.Length];

            length = filename.Length + 5;

            ca = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_TARGETFILE;

            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)ca[i];
            }
            message[4 + filename.Length] = 3;
        }

        public int HandleTargetFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_TARGETFILEACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        /// <summary>
        /// Reads the local file's size through FileInfo, so a missing file makes fi.Length throw
        /// FileNotFoundException. The frame is 13 bytes: the header, eight size bytes, then 3.
        /// </summary>
        public void CreateFileSizeMessage(String filename, ref byte[] message, out int length, out long filesize)
        {
            FileInfo fi = new FileInfo(filename);

            length = 13;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_FILESIZE;

            filesize = fi.Length;
            // Writes the size little-endian, least significant byte first, by dividing by 256 at
            // each step, which is the reverse of the big-endian length bytes. Example: 300 bytes
            // is 0x12C and gives 0x2C, 0x01 and six zeros.
            for (int i = 0; i < 8; i++)
            {
                message[4 + i] = (byte)(filesize & 0xFF);
                filesize = filesize / 0x100;
            }
            // The loop consumed filesize, so it is reloaded to hand the caller the real file size.
            filesize = fi.Length;
            message[4 + 8] = 3;

        }

        public void CreateFileUploadMessage(ref byte[] message, out int length)
        {
            //Lengte melding
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_FILEUPLOAD;
            message[4] = 0;
            message[5] = 3;
        }

        public int HandleFileUploadAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_FILEUPLOADACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        public void CreateFileCopyMessage(ref byte[] message, out int length)
        {
            //Lengte melding
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_FILECOPY;
            message[4] = 0;
            message[5] = 3;
        }

        public int HandleFileCopyAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_FILECOPYACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        /// <summary>
        /// Acknowledges the 13-byte size frame; this reply itself is a plain six-byte frame with a
        /// zero status.
        /// </summary>
        public int HandleFileSizeAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_FILESIZEACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        public void CreateDownloadFileMessage(ref byte[] message, out int length)
        {
            //Lengte melding
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_DOWNLOADFILE;
            message[4] = 0;
            message[5] = 3;
        }

        public int HandleDownloadFileAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_DOWNLOADFILEACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        public void CreateDownloadFileNameMessage(String filename, ref byte[] message, out int length)
        {
            //Lengte melding
            char[] ca = new char[filename.Length];

            length = filename.Length + 5;

            ca = filename.ToCharArray();

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_DOWNLOADFILENAME;

            for (int i = 0; i < filename.Length; i++)
            {
                message[4 + i] = (byte)ca[i];
            }
            message[4 + filename.Length] = 3;
        }

        /// <summary>
        /// Success here needs status byte 1, not 0; a 0 in byte 4 yields -6.
        /// </summary>
        public int HandleDownloadFileNameReplyMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_DOWNLOADFILENAMEREPLY)
                return -5;
            if (data[4] != 1)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;

        }

        /// <summary>
        /// Always returns 0, so the return value carries no information beyond the filled buffer.
        /// </summary>
        public int CreateDownloadFileSizeRequestMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_DOWNLOADFILESIZEREQUEST;
            message[4] = 0;
            message[5] = 3;

            return 0;
        }

        /// <summary>
        /// Ten-byte reply carrying the remote file size in bytes 4 to 7, most significant first.
        /// </summary>
        public int HandleDownloadFileSizeReplyMessage(byte[] data, int size, out int filelength)
        {
            filelength = 0;

            if (size != 10)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 10)
                return -4;
            if (data[3] != TYPE_DOWNLOADFILESIZEREPLY)
                return -5;

            // Each step shifts the partial value left by eight bits and adds the next byte.
            // Example: 00 01 02 03 gives 0x00010203 = 66051.
            filelength = 0;
            filelength = filelength + data[4];
            filelength = filelength << 8;
            filelength = filelength + data[5];
            filelength = filelength << 8;
            filelength = filelength + data[6];
            filelength = filelength << 8;
            filelength = filelength + data[7];

            // filelength is already set when the status or trailing byte check fails, so a -6 or
            // -7 result still leaves the decoded value in it.
            if (data[8] != 0)
                return -6;
            if (data[9] != 3)
                return -7;

            return 0;
        }

        public void CreateDownloadStartTransferMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_STARTTRANSFERREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Six-byte request with no payload; the ID comes back in the fourteen-byte reply checked
        /// below.
        /// </summary>
        public void CreateDS2431IDReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_DS2431IDREADREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

        /// <summary>
        /// Fourteen-byte reply: status in byte 4, an eight-byte ID big-endian in bytes 5 to 12,
        /// then 3.
        /// </summary>
        public int HandleDS2431IDReadMessage(byte[] data, int size, out long a_id)
        {
            long temp = 0;
            a_id = 0;

            if (size != 14)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 14)
                return -4;
            if (data[3] != TYPE_DS2431IDREADREPLY)
                return -5;
            if (data[4] != 0)
                return -6;

            // Accumulates the eight ID bytes most significant first, shifting by eight before each
            // add. The result fills all 64 bits of the long, so a first byte of 0x80 or more gives
            // a negative number.
            temp = 0;
            temp += data[5];
            temp <<= 8;
            temp += data[6];
            temp <<= 8;
            temp += data[7];
            temp <<= 8;
            temp += data[8];
            temp <<= 8;
            temp += data[9];
            temp <<= 8;
            temp += data[10];
            temp <<= 8;
            temp += data[11];
            temp <<= 8;
            temp += data[12];

            // Assigned before the trailing-byte check, so a -7 result still returns the ID.
            a_id = temp;

            if (data[13] != 3)
                return -7;

            return 0;
        }



        /// <summary>
        /// The page number goes in byte 4, truncated to its low eight bits.
        /// </summary>
        public void CreateDS2438ReadPageMessage(ref byte[] message, out int length, int page)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_DS2438READPAGEREQUEST;
            message[4] = (byte)page;
            message[5] = 3;
        }

        /// <summary>
        /// page is always a new eight-byte array, and it stays all zeros when any check up to the
        /// status byte fails.
        /// </summary>
        public int HandleDS2438ReadPageMessage(byte[] data, int size, out byte[] page)
        {
            page = new byte[8];
		    page[0] = 0;
		    page[1] = 0;
		    page[2] = 0;
		    page[3] = 0;
		    page[4] = 0;
		    page[5] = 0;
		    page[6] = 0;
		    page[7] = 0;

            if (size != 14)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 14)
                return -4;
            if (data[3] != TYPE_DS2438READPAGEREPLY)
                return -5;
            if (data[4] != 0)
                return -6;


            // Copies the eight page bytes before the trailing-byte check, so a -7 result still
            // delivers them.
            page[0] = data[5];
		    page[1] = data[6];
		    page[2] = data[7];
		    page[3] = data[8];
		    page[4] = data[9];
		    page[5] = data[10];
		    page[6] = data[11];
		    page[7] = data[12];
            
            if (data[13] != 3)
                return -7;

            return 0;
        }


        /// <summary>
        /// Fourteen-byte frame: the page number in byte 4 and exactly the first eight bytes of data
        /// in bytes 5 to 12. data must have at least eight entries.
        /// </summary>
        public void CreateDS2438WritePageMessage(ref byte[] message, out int length, int page, byte[] data)
        {
            length = 14;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_DS2438WRITEPAGEREQUEST;
            message[4] = (byte)page;
            message[5] = data[0];
            message[6] = data[1];
            message[7] = data[2];
            message[8] = data[3];
            message[9] = data[4];
            message[10] = data[5];
            message[11] = data[6];
            message[12] = data[7];
            message[13] = 3;
        }

        /// <summary>
        /// When the framing is correct, status byte 4 is the result. Negative codes still mean
        /// framing errors, so any nonnegative return is the device's status.
        /// </summary>
        public int HandleDS2438WritePageMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_DS2438WRITEPAGEREPLY)
                return -5;

            // Read before the trailing-byte check, but returned only when that check passes.
            int retCode = (int)data[4];

            if (data[5] != 3)
                return -7;

            return retCode;
        }

        //EEPROM read messages
        public void CreateEepromReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_EEPROMREADREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

        public int HandleEepromReadAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_EEPROMREADREQUESTACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;

        }

        /// <summary>
        /// Ten-byte request: the start address in bytes 4 and 5 and the byte count in bytes 6 and
        /// 7, both big-endian and cut to 16 bits, then 0 and 3. Example: address 0x0120 with length
        /// 16 gives 01 20 00 10.
        /// </summary>
        public void CreateEepromReadDataMessage(int a_address, int a_length, ref byte[] message, out int length)
        {
            length = 10;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_EEPROMREADDATA;
            message[4] = (byte)((a_address >> 8) & 0xFF);
            message[5] = (byte)(a_address & 0xFF);
            message[6] = (byte)((a_length >> 8) & 0xFF);
            message[7] = (byte)(a_length & 0xFF);
            message[8] = 0;
            message[9] = 3;
        }

        /// <summary>
        /// Variable-length reply. It checks a minimum size of six, the leading byte, the type code
        /// and the final byte at size - 1.
        /// </summary>
        public int HandleEepromReadDataReplyMessage(byte[] data, int size, ref byte[] parameters)
        {
            int length;

            if (size < 6)
                return -1;
            if (data[0] != 2)
                return -2;
            length = data[1];
            length = (length << 8);
            length = length + data[2];
            if (data[3] != TYPE_EEPROMREADDATAREPLY)
                return -5;
            if (data[size - 1] != 3)
                return -7;

            //haal de data op
            parameters = new byte[size - 5];
            // Copies size - 5 bytes from index 4, which is everything between the type byte and
            // the final 3, into a new array that replaces the caller's. Example: a 10-byte frame
            // yields data[4] to data[8].
            for (int i = 0; i < (size - 5); i++)
            {
                parameters[i] = data[4 + i];
            }

            return 0;
        }


        //EEPROM write messages
        public void CreateEepromWriteMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_EEPROMWRITEREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

        public int HandleEepromWriteAckMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_EEPROMWRITEREQUESTACK)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;

        }

        /// <summary>
        /// Frame of 10 + parameters.Length bytes: address and byte count big-endian as in the read
        /// request, then the payload, then 0 and 3. The caller's buffer must be that long. a_length
        /// is sent as given, separately from parameters.Length.
        /// </summary>
        public void CreateEepromWriteDataMessage(int a_address, int a_length, byte[] parameters, ref byte[] message, out int length)
        {
            length = (10 + parameters.Length);

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_EEPROMWRITEDATA;
            message[4] = (byte)((a_address >> 8) & 0xFF);
            message[5] = (byte)(a_address & 0xFF);
            message[6] = (byte)((a_length >> 8) & 0xFF);
            message[7] = (byte)(a_length & 0xFF);

            int i;
            for (i=0; i < parameters.Length; i++)
            {
                message[8 + i] = parameters[i];
            }
            // After the loop i equals parameters.Length, so the 0 and the 3 land right after the
            // payload.
            message[8 + i] = 0;
            message[9 + i] = 3;
        }

        public int HandleEepromWriteDataReplyMessage(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_EEPROMWRITEDATAREPLY)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }


        /// <summary>
        /// Replaces message with a new seven-byte array, so the caller's buffer is not used. The
        /// value sent is keysize + 5, which equals the frame length CreateKeyUploadMessage gives a
        /// key of keysize bytes. Example: keysize 16 sends 0 and 21.
        /// </summary>
        public void CreateKeySizeUploadMessage(int keysize, ref byte[] message, out int length)
        {
	        length = 7;
            message = new byte[7];
            message[0] = 2;                                         //STX
	        message[1] = (byte) ((length >> 8) & 0xFF);
            message[2] = (byte) (length & 0xFF);                    //length
	        message[3] = TYPE_KEYSIZEUPLOADREQUEST;                 //message number
	        message[4] = (byte)(((keysize + 5) >> 8) & 0xFF);
            message[5] = (byte)((keysize + 5) & 0xFF);	            //keysize + 5
	        message[6] = 3;
        }

        public int HandleKeySizeUploadReply(byte[] data, int size)
        {
            if (size != 6)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 6)
                return -4;
            if (data[3] != TYPE_KEYSIZEUPLOADREPLY)
                return -5;
            if (data[4] != 0)
                return -6;
            if (data[5] != 3)
                return -7;

            return 0;
        }

        /// <summary>
        /// Allocates its own frame of keyArray.Length + 5 bytes: the header, the key bytes, then 3.
        /// </summary>
        public void CreateKeyUploadMessage(byte[] keyArray, ref byte[] message, out int length)
        {
            length = keyArray.Length + 5;
            message = new byte[length];
            message[0] = 2;                                         //STX
	        message[1] = (byte) ((length >> 8) & 0xFF);
	        message[2] = (byte) (length & 0xFF);
	        message[3] = TYPE_KEYUPLOADREQUEST;                     //message number

            int i;
            for (i = 0; i < keyArray.Length; i++)
            {
                message[4 + i] = keyArray[i];                               //message
            }
            message[4 + i] = 3;
        }


        /// <summary>
        /// Variable-length reply with a result code in byte 4 and ASCII text in bytes 5 to size -
        /// 2. The return value reports framing only; replyCode carries the device's code
        /// separately.
        /// </summary>
        public int HandleKeyReplyMessage(ref String reply, ref int replyCode, byte[] data, int size)
        {
            int length;

            if (size < 6)
                return -1;
            if (data[0] != 2)
                return -2;
            length = data[1];
            length = (length << 8);
            length = length + data[2];
            if (data[3] != TYPE_KEYUPLOADREPLY)
                return -5;
            if (data[size - 1] != 3)
                return -7;

            replyCode = data[4];

            // Holds size - 6 text bytes, everything between the code byte and the final 3; a
            // six-byte frame yields empty text.
            byte[] text = new byte[size - 6];
            //haal de data op
            for (int i = 0; i < (size - 6); i++)
            {
                text[i] = data[5 + i];
                reply = reply + data[5 + i];
            }

            // Decodes the text bytes as ASCII and replaces whatever reply held before; bytes above
            // 0x7F become '?'.
            reply = System.Text.Encoding.ASCII.GetString(text);

            return 0;
        }

        /// <summary>
        /// Overlays four bytes on one float at offset 0, so writing byte1 to byte4 and then reading
        /// myFloat reinterprets them in memory order.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct Union 
        {
            [FieldOffset(0)]
            internal byte byte1;
            [FieldOffset(1)]
            internal byte byte2;
            [FieldOffset(2)]
            internal byte byte3;
            [FieldOffset(3)]
            internal byte byte4;
            [FieldOffset(0)]
            internal float myFloat; 
        }

        /// <summary>
        /// Ten-byte reply: status in byte 4, a four-byte float in bytes 5 to 8, then 3.
        /// </summary>
        public int HandleDS18B20ReplyMessage(byte[] data, int size, out float temperature)
        {
            temperature = (float)0.0;

            if (size != 10)
                return -1;
            if (data[0] != 2)
                return -2;
            if (data[1] != 0)
                return -3;
            if (data[2] != 10)
                return -4;
            if (data[3] != TYPE_DS18B20READREPLY)
                return -5;
            if (data[4] != 0)
                return -6;

            // BitConverter reads the four bytes in the machine's own byte order, little-endian on
            // common platforms, so the device must send them in that order.
            float val = BitConverter.ToSingle(data, 5);

            if (data[9] != 3)
                return -7;

            // The value is passed out only after the trailing byte passes; on any failure
            // temperature stays 0.
            temperature = val;

            return 0;
        }

        /// <summary>
        /// Six-byte request with no payload, answered by the ten-byte reply above.
        /// </summary>
        public void CreateDS18B20ReadMessage(ref byte[] message, out int length)
        {
            length = 6;

            message[0] = 2;
            message[1] = (byte)((length >> 8) & 0xFF);
            message[2] = (byte)(length & 0xFF);
            message[3] = TYPE_DS18B20READREQUEST;
            message[4] = 0;
            message[5] = 3;
        }

       
    }
}
