using System;
using System.IO;
using System.Text;

namespace MelviVik.TALLALIN.Synchronisation.Base
{
	/// <summary>
	/// Class for constructing and acknowledging info on identity, keys, etc.
	/// </summary>
	class DigitalMessages
	{
		// Type of messages/commands from controller
		private const byte TYPE_COPYFILEREQUEST                  = 0x06;
		/// <summary>
		/// Most reply types are the request type plus one, e.g. 0x20 and 0x21. The handlers reject
		/// any frame whose type byte differs from the expected reply.
		/// </summary>
		private const byte TYPE_COPYFILEACK                      = 0x07;
		private const byte TYPE_UPLOADFILEREQUEST                = 0x08;
		private const byte TYPE_UPLOADFILEACK                    = 0x09;

		private const byte TYPE_FILENAMEACK                      = 0x10;
		private const byte TYPE_FILENAMEREPLY                    = 0x11;
		private const byte TYPE_FILESIZEACK                      = 0x12;
		private const byte TYPE_FILESIZEREPLY                    = 0x13;
		private const byte TYPE_TARGETFILEACK                    = 0x16;
		private const byte TYPE_TARGETFILEREPLY                  = 0x17;
		private const byte TYPE_SOURCEFILEACK                    = 0x18;
		private const byte TYPE_SOURCEFILEREPLY                  = 0x19;

		private const byte TYPE_COPYCMDREQUEST                   = 0x20;
		private const byte TYPE_COPYCMDREQUESTACK                = 0x21;

		private const byte TYPE_PROCESSREQUEST                   = 0x30;
		private const byte TYPE_PROCESSREQUESTACK                = 0x31;
		private const byte TYPE_PROCESSSTOP                      = 0x32;
		private const byte TYPE_PROCESSSTOPREPLY                 = 0x33;

		private const byte TYPE_DOWNLOADFILEREQUEST              = 0x40;
		private const byte TYPE_DOWNLOADFILEACK                  = 0x41;
		private const byte TYPE_DOWNLOADFILENAME                 = 0x42;
		private const byte TYPE_DOWNLOADFILENAMEREPLY            = 0x43;
		private const byte TYPE_DOWNLOADFILESIZE                 = 0x44;
		private const byte TYPE_DOWNLOADFILESIZEREPLY            = 0x45;
		private const byte TYPE_DOWNLOADTRANSFER                 = 0x46;

		private const byte TYPE_DS18B20READREQUEST               = 0x54;
		private const byte TYPE_DS18B20READREPLY                 = 0x55;

		private const byte TYPE_EEPROMREADREQUEST                = 0x60;
		private const byte TYPE_EEPROMREADREQUESTACK             = 0x61;
		private const byte TYPE_EEPROMREADDATA                   = 0x62;
		private const byte TYPE_EEPROMREADDATAREPLY              = 0x63;

		private const byte TYPE_EEPROMWRITEREQUEST               = 0x70;
		private const byte TYPE_EEPROMWRITEREQUESTACK            = 0x71;
		private const byte TYPE_EEPROMWRITEDATA                  = 0x72;
		private const byte TYPE_EEPROMWRITEDATAREPLY             = 0x73;

		private const byte TYPE_DS2431IDREADREQUEST              = 0x74;
		private const byte TYPE_DS2431IDREADREPLY                = 0x75;

		private const byte TYPE_KEYSIZEUPLOADREQUEST             = 0x76;
		private const byte TYPE_KEYSIZEUPLOADREPLY               = 0x77;
		private const byte TYPE_KEYUPLOADREQUEST                 = 0x78;
		private const byte TYPE_KEYUPLOADREPLY                   = 0x79;

		
		
		// Copy Command Messages
		public void CreateCopyCmdMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			// Every frame is stx 0x02, a big-endian 16-bit length counting the whole frame (stx
			// and etx included), a type byte, the payload, and etx 0x03. The caller's buffer must
			// hold at least length bytes.
			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_COPYCMDREQUEST; // Type of message
			message[4] = 0x00; // copy cmd
			message[5] = 0x03;

			// Ready to go
			return;
		}

		/// <summary>
		/// Return codes: 0 means ok; -1 to -7 mean wrong size, stx, length msb, length lsb, type,
		/// status, etx. A non-zero status byte is returned as is (1..255), so positive values are
		/// device answers and negative ones are framing errors. That status is returned before etx
		/// is checked. data must hold at least size bytes.
		/// </summary>
		public int HandleCopyCmdAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_COPYCMDREQUESTACK) return -5; // type Upload request ack

			// Check if WD said YES
			if (data[4] != 0x00) return data[4];

			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Process Request Messages
		public void CreateProcessRequestMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_PROCESSREQUEST; // Type of message
			message[4] = 0; // file ack
			message[5] = 0x03;

			// Ready to go
			return;
		}

		/// <summary>
		/// As in HandleCopyCmdAckMessage, a non-zero status byte is returned as a positive code
		/// instead of -6.
		/// </summary>
		public int HandleProcessRequestAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_PROCESSREQUESTACK) return -5; // type Upload request ack
			if (data[4] != 0x00) return data[4]; // ack

			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Filename message
		public void CreateFileNameAckMessage(string filename, ref byte[] message, out int length)
		{
			char[] filechar = new char[filename.Length];

			// Fill up message
			length = filename.Length + 5;

			filechar = filename.ToCharArray();

			// The length counts stx, two length bytes, type, one byte per character and etx. For
			// example, "a.txt" gives 10. Only the low 16 bits of the length fit in the two length
			// bytes.
			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_FILENAMEACK; // Type of message
			int i = 0;
			for (; i < filename.Length; i++)
			{
				// Each char is cut to its low byte, so characters above 0xFF do not survive. The
				// name is sent without a terminator; etx follows the last character directly.
				message[4 + i] = (byte)filechar[i];
			}

			message[4 + i] = 0x03;

			// Ready to go
			return;
		}

		public int HandleFileNameAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_FILENAMEREPLY) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Source filename message
		public void CreateSourceFileMessage(string filename, ref byte[] message, out int length)
		{
			char[] filechar = new char[filename.Length];

			// Fill up message
			length = filename.Length + 5;

			filechar = filename.ToCharArray();

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_SOURCEFILEACK; // Type of message
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filechar[i];
			}

			message[4 + i] = 0x03;

			// Ready to go
			return;
		}

		public int HandleSourceFileAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_SOURCEFILEREPLY) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Process stop message
		public void CreateProcessStopMessage(string filename, ref byte[] message, out int length)
		{
			char[] filechar = new char[filename.Length];

			// Fill up message
			length = filename.Length + 5;

			filechar = filename.ToCharArray();

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_PROCESSSTOP; // Type of message
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filechar[i];
			}
			message[4 + i] = 0x03;

			// Ready to go
			return;
		}


		public int HandleProcessStopAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_PROCESSSTOPREPLY) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Targetfilename message
		public void CreateTargetFileMessage(string filename, ref byte[] message, out int length)
		{
			char[] filechar = new char[filename.Length];

			// Fill up message
			length = filename.Length + 5;

			filechar = filename.ToCharArray();

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_TARGETFILEACK; // Type of message
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filechar[i];
			}
			message[4 + i] = 0x03;

			// Ready to go
			return;
		}

		public int HandleTargetFileAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_TARGETFILEREPLY) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// File size message
		public void CreateFileSizeMessage(string filename, ref byte[] message, out int length, out long filesize)
		{
			// Reading Length on a FileInfo for a file that does not exist throws
			// FileNotFoundException, so the file must exist before this call.
			FileInfo fi = new FileInfo(filename);

			// Fill up message
			length = 13;

			// The frame is 13 bytes: stx, two length bytes, type, eight size bytes and etx.
			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_FILESIZEACK; // Type of message

			//expect a long lenght
			filesize = fi.Length;

			for (int i = 0; i < 8; i++)
			{
				// The 64-bit file size goes out least significant byte first, the opposite of the
				// big-endian frame length. For example, 1000 (0x3E8) is sent as E8 03 00 00 00 00
				// 00 00. Dividing by 256 equals a right shift here because a file length is never
				// negative.
				message[4 + i] = (byte)(filesize & 0xFF);
				filesize = filesize/256;
			}
			// The loop above consumed the out value down to zero, so it is reloaded for the
			// caller.
			filesize = fi.Length;

			message[4 + 8] = 0x03;

			// Ready to go
			return;
		}

		// Fileupload message
		public void CreateFileUploadMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_UPLOADFILEREQUEST; // Type of message
			message[4] = 0x00; // filesize
			message[5] = 0x03;

			// Ready to go
			return;
		}

		public int HandleFileUploadAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_UPLOADFILEACK) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Filecopy message
		public void CreateFileCopyMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_COPYFILEREQUEST; // Type of message
			message[4] = 0x00; // filesize
			message[5] = 0x03;

			// Ready to go
			return;
		}
		
		public int HandleFileCopyAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_COPYFILEACK) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		public int HandleFileSizeAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_FILESIZEREPLY) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Download Messages
		// Download request Messages
		public void CreateDownloadFileMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_DOWNLOADFILEREQUEST; // Type of message
			message[4] = 0x00; // filesize
			message[5] = 0x03;

			// Ready to go
			return;
		}

		public int HandleDownloadFileAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_DOWNLOADFILEACK) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Download request Messages
		public void CreateDownloadFileNameMessage(string filename, ref byte[] message, out int length)
		{
			char[] filechar = new char[filename.Length];

			// Fill up message
			length = filename.Length + 5;

			filechar = filename.ToCharArray();

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_DOWNLOADFILENAME; // Type of message
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filechar[i];
			}
			message[4 + i] = 0x03;

			// Ready to go
			return;
		}

		public int HandleDownloadFileNameReplyMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_DOWNLOADFILENAMEREPLY) return -5; // type Upload request ack
			// This reply counts as accepted only when data[4] is 0x01. The other replies expect
			// 0x00.
			if (data[4] != 0x01) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		/// <summary>
		/// This always returns 0. The int result carries no status.
		/// </summary>
		public int CreateDownloadFileSizeRequestMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_DOWNLOADFILESIZE; // Type of message
			message[4] = 0x00; // filesize
			message[5] = 0x03;

			// Ready to go
			return 0;
		}

		public int HandleDownloadFileSizeReplyMessage(byte[] data, int size, out int filelength)
		{
			filelength = 0;

			// check size
			if (size != 10) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x0A) return -4; // lenght lsb
			if (data[3] != TYPE_DOWNLOADFILESIZEREPLY) return -5; // type Upload request ack
			// The out value is filled before bytes 8 and 9 are checked, so on a -6 or -7 return it
			// still holds the parsed length.
			filelength = 0;

			// The file length is four bytes, big-endian, in data[4..7]. For example, 00 00 10 00
			// gives 4096. A first byte of 0x80 or more yields a negative int.
			filelength += data[4];
			filelength <<= 8;
			filelength += data[5];
			filelength <<= 8;
			filelength += data[6];
			filelength <<= 8;
			filelength += data[7];

			// Now comes the EOT
			if (data[8] != 0x00) return -6;
			if (data[9] != 0x03) return -7;
			return 0;
		}

		// Start downloal transfer request
		public void CreateDownloadStartTransferMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_DOWNLOADTRANSFER; // Type of message
			message[4] = 0x00; // filesize
			message[5] = 0x03;

			// Ready to go
			return;
		}

		// Identity Messages
		// DS2431 ID read
		public void CreateDS2431IDReadMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_DS2431IDREADREQUEST; // Type of message
			message[4] = 0x00;
			message[5] = 0x03;

			// Ready to go
			return;
		}

		public int HandleDS2431IDReadMessage(byte[] data, int size, out long a_id)
		{
			long id = 0;

			a_id = 0;

			// check size
			if (size != 14) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x0E) return -4; // lenght lsb
			if (data[3] != TYPE_DS2431IDREADREPLY) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack

			// Identiy
			id = 0;
			// The eight ID bytes in data[5..12] are packed big-endian, with data[5] ending up in
			// the top byte. A first byte of 0x80 or more gives a negative long. a_id is set before
			// the etx check, so on -7 it already holds the ID.
			id += data[5];
			id <<= 8;
			id += data[6];
			id <<= 8;
			id += data[7];
			id <<= 8;
			id += data[8];
			id <<= 8;
			id += data[9];
			id <<= 8;
			id += data[10];
			id <<= 8;
			id += data[11];
			id <<= 8;
			id += data[12];
			// Store ID
			a_id = id;

			// Now comes the EOT
			if (data[13] != 0x03) return -7;

			return 0;
		}

		// Eeprom Read request Message
		public void CreateEepromReadMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_EEPROMREADREQUEST; // Type of message

			message[4] = 0x00; // command field
			message[5] = 0x03;

			// Ready to go
			return;
		}

		public int HandleEepromReadAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_EEPROMREADREQUESTACK) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Eeprom Read data request
		public void CreateEepromReadDataMessage(int a_address, int a_length, ref byte[] message, out int length)
		{
			// Fill up message
			length = 6 + 4;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_EEPROMREADDATA; // Type of message

			// The address and the byte count are sent as 16-bit big-endian values; any higher bits
			// are dropped. The frame is 10 bytes, with 0x00 before etx.
			message[4] = (byte)((a_address >> 8) & 0xFF); // address MSB
			message[5] = (byte)(a_address & 0xFF); // Address LSB
			message[6] = (byte)((a_length >> 8) & 0xFF); // length MSB
			message[7] = (byte)(a_length & 0xFF); // Length LSB

			message[8] = 0x00;
			message[9] = 0x03;

			// Ready to go
			return;
		}

		public int HandleEepromReadDataReplyMessage(byte[] data, int size, ref byte[] parameters)
		{
			// check size
			if (size < 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			// Only stx, type and the final etx are checked. The length bytes in data[1..2] are not
			// compared with size.
			if (data[3] != TYPE_EEPROMREADDATAREPLY) return -5; // type Upload request ack
			// Now comes the EOT
			if (data[size-1] != 0x03) return -7;

			// Store params
			parameters = new byte[size-5];
			// Everything after the type byte and before etx is returned, i.e. size - 5 bytes
			// starting at data[4]. The caller's array is replaced by a new one.
			for (int i = 0; i < size-5; i++)
			{
				parameters[i] = data[4+i];
			}
			return 0;
		}

		// Eeprom WriteAccess request Message
		public void CreateEepromWriteMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_EEPROMWRITEREQUEST; // Type of message
			message[4] = 0x00; // command field
			message[5] = 0x03;

			// Ready to go
			return;
		}

		public int HandleEepromWriteAckMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_EEPROMWRITEREQUESTACK) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Eeprom Write request
		public void CreateEepromWriteDataMessage(int a_address, int a_length, byte[] parameters, ref byte[] message, out int length)
		{
			// Fill up message
			length = 6 + 4 + parameters.Length; // parameters

			// The data bytes sit between the 4-byte address/count field and the trailing 0x00 and
			// etx, giving 10 + parameters.Length bytes. a_length is sent as given and is not taken
			// from parameters.Length.
			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_EEPROMWRITEDATA; // Type of message

			message[4] = (byte)((a_address >> 8) & 0xFF); // address MSB
			message[5] = (byte)(a_address & 0xFF); // Address LSB
			message[6] = (byte)((a_length >> 8) & 0xFF); // length MSB
			message[7] = (byte)(a_length & 0xFF); // Length LSB
			int i = 0;
			for (; i < parameters.Length; i++)
			{
				message[8 + i] = parameters[i];
			}
			message[8 + i] = 0x00;
			message[9 + i] = 0x03;

			// Ready to go
			return;
		}

		public int HandleEepromWriteDataReplyMessage(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_EEPROMWRITEDATAREPLY) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Keys
		// key size upload request
		public void CreateKeySizeUploadMessage(int keysize, ref byte[] message, out int length)
		{
			// The frame is 7 bytes: header, a two-byte size field, then etx.
			length = 7;
			// The caller's array is always replaced by a new 7-byte frame, so any buffer passed in
			// is not reused.
			message = new byte[7];

			// Fill up message
			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_KEYSIZEUPLOADREQUEST; // Type of message

			// The payload is keysize + 5, which is the frame length CreateKeyUploadMessage
			// produces for a key of that size. For example, a 32-byte key gives 37, sent as 00 25.
			message[4] = (byte)(((keysize + 5) >> 8) & 0xFF); // length MSB
			message[5] = (byte)((keysize + 5) & 0xFF); // Length LSB

			message[6] = 0x03;

			// Ready to go
			return;
		}

		public int HandleKeySizeUploadReply(byte[] data, int size)
		{
			// check size
			if (size != 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x06) return -4; // lenght lsb
			if (data[3] != TYPE_KEYSIZEUPLOADREPLY) return -5; // type Upload request ack
			if (data[4] != 0x00) return -6; // ack
			// Now comes the EOT
			if (data[5] != 0x03) return -7;

			return 0;
		}

		// Upload key
		public void CreateKeyUploadMessage(byte[] keyArray, ref byte[] message, out int length)
		{
			length = keyArray.Length + 5;
			// The frame is allocated at its exact size here, unlike most Create methods, which
			// write into the caller's buffer.
			message = new byte[length];

			// Fill up message
			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_KEYUPLOADREQUEST; // Type of message		
			int i = 0;
			for (; i < keyArray.Length; i++)
			{
				message[4 + i] = keyArray[i];
			}
			message[4 + i] = 0x03;

			// Ready to go

			return;
		}

		public int HandleKeyReplyMessage(ref string reply, ref int replyCode, byte[] data, int size)
		{
			// check size
			if (size < 6) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[3] != TYPE_KEYUPLOADREPLY) return -5; // type Upload request ack
			// Now comes the EOT
			if (data[size-1] != 0x03) return -7;

			// The status byte is copied out without being checked. The text is the size - 6 bytes
			// between it and etx, so a 6-byte reply yields an empty string.
			replyCode = data[4];

			// Store params
			byte[] replyByteArray = new byte[size-6];
			for (int i = 0; i < size-6; i++)
			{
				replyByteArray[i] = data[5+i];
				reply += data[5+i].ToString();
			}
			// The ASCII decoding replaces any byte above 0x7F with '?'. This assignment overwrites
			// whatever reply held on entry.
			reply = System.Text.Encoding.ASCII.GetString(replyByteArray);

			return 0;
		}

		// union used for storing a float is an array of 4 bytes
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
		internal struct Union{
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal float myFloat;
			[System.Runtime.InteropServices.FieldOffset(0)]
			internal byte byte1;
			[System.Runtime.InteropServices.FieldOffset(1)]
			internal byte byte2;
			[System.Runtime.InteropServices.FieldOffset(2)]
			internal byte byte3;
			[System.Runtime.InteropServices.FieldOffset(3)]
			internal byte byte4;
		}

		public int HandleDS18B20ReplyMessage(byte[] data, int size, out float temperature)
		{
			temperature = 0;			
			// Check the size
			if (size != 10) return -1;
			if (data[0] != 0x02) return -2; // stx
			if (data[1] != 0x00) return -3; // length msb
			if (data[2] != 0x0A) return -4; // lenght lsb
			if (data[3] != TYPE_DS18B20READREPLY) return -5; // type Upload request repl			
			if (data[4] != 0x00) return -6; // ack
			// BitConverter reads data[5..8] in the host's byte order (see
			// BitConverter.IsLittleEndian). The temperature is only handed out after the etx check
			// passes, so it stays 0 on every error.
			float t = BitConverter.ToSingle(data, 5);
			// Now comes the EOT
			if (data[9] != 0x03) return -7;

			temperature = t;

			return 0;
		}

		public void CreateDS18B20ReadMessage(ref byte[] message, out int length)
		{
			// Fill up message
			length = 6;

			message[0] = 0x02; // stx
			message[1] = (byte)((length >> 8) & 0xFF); // length msb
			message[2] = (byte)(length & 0xFF); // Length lsb
			message[3] = TYPE_DS18B20READREQUEST; // Type of message
			message[4] = 0;
			message[5] = 0x03;

			// Ready to go
			return;
		}
	}
}
