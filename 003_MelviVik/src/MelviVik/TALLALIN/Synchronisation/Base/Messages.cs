/*
 * Builds and validates the byte frames of a request and acknowledge protocol for file transfer,
 * process control, commands, clock setting and key upload. Every frame starts with 0x2, holds its
 * total length big-endian in bytes 1 and 2 and a type byte at 3, then the payload, and ends with
 * 0x3. Each reply checked here carries the type of its request plus one. Most Create methods write
 * into the caller's buffer, which must already hold the whole frame; the two key methods allocate
 * a new array. Handle methods return 0 on success and otherwise a negative code for the first
 * field that failed, while some return a nonzero status byte instead.
 */
using System;
using System.Text;
namespace MelviVik.TALLALIN.Synchronisation.Base
{
	internal class Messages
	{
		/// <summary>
		/// Type bytes of the key size and key exchange; the methods below write the same values as
		/// literals (0x76, 119, 0x78, 0x79).
		/// </summary>
		private const byte TYPE_KEYSIZEUPLOADREQUEST = 118;
		private const byte TYPE_KEYSIZEUPLOADREPLY = 119;
		private const byte TYPE_KEYUPLOADREQUEST = 120;
		private const byte TYPE_KEYUPLOADREPLY = 121;
		/// <summary>
		/// Six-byte frame with no payload: bytes 1 and 2 are 0 and 6, and byte 4 is a zero
		/// placeholder.
		/// </summary>
		public void CreateCopyCmdMessage(ref byte[] message, out int length)
		{
			length = 6;

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 32;
			message[4] = 0x0;
			message[5] = 0x3;
		}
		/// <summary>
		/// A nonzero status byte is returned as it is, so the caller gets a positive device status
		/// apart from the negative format errors, and the end byte is not checked in that case.
		/// </summary>
		public int HandleCopyCmdAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 33)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				return data[4];
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		public void CreateProcessRequestMessage(ref byte[] message, out int length)
		{
			length = 6;

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 48;
			message[4] = 0x0;
			message[5] = 0x3;
		}
		/// <summary>
		/// Works like HandleCopyCmdAckMessage, with type 49: a nonzero status comes back as a
		/// positive value.
		/// </summary>
		public int HandleProcessRequestAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 49)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return data[4];
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// Frame length is the name length plus five (STX, two length bytes, type, name, ETX). A
		/// 10-character name gives length 15, written as bytes 0 and 15. Each char is narrowed to
		/// its low byte, and the buffer must hold at least length bytes.
		/// </summary>
		public void CreateFileNameAckMessage(string filename, ref byte[] message, out int length)
		{
			char[] filenameBytes = new char[filename.Length];

			length = filename.Length + 5;

			filenameBytes = filename.ToCharArray();

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 16;
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filenameBytes[i];
			}
			message[4 + i] = 0x3;
		}
		/// <summary>
		/// Expects the six-byte reply with type 17. Any nonzero status gives -6, not the status
		/// itself.
		/// </summary>
		public int HandleFileNameAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 17)
			{
				//error
				return -5;
			}
			if (data[4] != 0x0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// Same layout as CreateFileNameAckMessage, with type 24.
		/// </summary>
		public void CreateSourceFileMessage(string filename, ref byte[] message, out int length)
		{
			char[] filenameBytes = new char[filename.Length];

			length = filename.Length + 5;

			filenameBytes = filename.ToCharArray();

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 24;
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filenameBytes[i];
			}
			message[4 + i] = 0x3;
		}
		/// <summary>
		/// Checks the six-byte reply with type 25 and a zero status byte.
		/// </summary>
		public int HandleSourceFileAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 25)
			{
				//error
				return -5;
			}
			if (data[4] != 0x0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// Same filename layout, with type 50.
		/// </summary>
		public void CreateProcessStopMessage(string filename, ref byte[] message, out int length)
		{
			char[] filenameBytes = new char[filename.Length];

			length = filename.Length + 5;

			filenameBytes = filename.ToCharArray();

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 50;
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filenameBytes[i];
			}
			message[4 + i] = 0x3;
		}
		/// <summary>
		/// Checks the six-byte reply with type 51 and a zero status byte.
		/// </summary>
		public int HandleProcessStopAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 51)
			{
				//error
				return -5;
			}
			if (data[4] != 0x0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// Same filename layout, with type 22.
		/// </summary>
		public void CreateTargetFileMessage(string filename, ref byte[] message, out int length)
		{
			char[] filenameBytes = new char[filename.Length];

			length = filename.Length + 5;

			filenameBytes = filename.ToCharArray();

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 22;
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filenameBytes[i];
			}
			message[4 + i] = 0x3;
		}
		/// <summary>
		/// Checks the six-byte reply with type 23 and a zero status byte.
		/// </summary>
		public int HandleTargetFileAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 23)
			{
				//error
				return -5;
			}
			if (data[4] != 0x0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// 13-byte frame whose payload is the file size in eight bytes, least significant first,
		/// unlike the big-endian frame length. Example: 300 bytes (0x12C) gives 0x2C, 0x01 and six
		/// zero bytes. FileInfo.Length throws FileNotFoundException when the file does not exist.
		/// </summary>
		public void CreateFileSizeMessage(string filename, ref byte[] message, out int length, out long filesize)
		{
			System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);

			length = 13;
			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 18;
			filesize = fileInfo.Length;
			int i = 0;
			for (; i < 8; i++)
			{
				message[4 + i] = (byte)(filesize & 0xffL);
				filesize /= 0x100L;
			}
			// The loop divides filesize down to zero, so it is reloaded here to hand the real size
			// back to the caller.
			filesize = fileInfo.Length;
			message[4 + i] = 0x3;
		}

		public void CreateFileUploadMessage(ref byte[] message, out int length)
		{
			length = 6;

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 8;
			message[4] = 0x0;
			message[5] = 0x3;
		}
		/// <summary>
		/// Checks the six-byte reply with type 9 and a zero status byte.
		/// </summary>
		public int HandleFileUploadAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 9)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		public void CreateFileCopyMessage(ref byte[] message, out int length)
		{
			length = 6;

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 6;
			message[4] = 0x0;
			message[5] = 0x3;
		}
		/// <summary>
		/// Checks the six-byte reply with type 7 and a zero status byte.
		/// </summary>
		public int HandleFileCopyAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 7)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// Reply to the 13-byte file size frame. It is still six bytes long, with type 19.
		/// </summary>
		public int HandleFileSizeAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 19)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		public void CreateDownloadFileMessage(ref byte[] message, out int length)
		{
			length = 6;

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 64;
			message[4] = 0x0;
			message[5] = 0x3;
		}
		/// <summary>
		/// Checks the six-byte reply with type 65 and a zero status byte.
		/// </summary>
		public int HandleDownloadFileAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 65)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}

			return 0;
		}

		/// <summary>
		/// Same filename layout, with type 66.
		/// </summary>
		public void CreateDownloadFileNameMessage(string filename, ref byte[] message, out int length)
		{
			char[] filenameBytes = new char[filename.Length];

			length = filename.Length + 5;

			filenameBytes = filename.ToCharArray();
			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 66;
			int i = 0;
			for (; i < filename.Length; i++)
			{
				message[4 + i] = (byte)filenameBytes[i];
			}

			message[4 + i] = 0x3;
		}
		public int HandleDownloadFileNameReplyMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 67)
			{
				//error
				return -5;
			}
			// Unlike the other acknowledgements, success here needs a status byte of 1, and 0
			// gives -6.
			if (data[4] != 1)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// Always returns 0. The frame is the usual six bytes with type 68.
		/// </summary>
		public int CreateDownloadFileSizeRequestMessage(ref byte[] message, out int length)
		{
			length = 6;
			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 68;
			message[4] = 0x0;
			message[5] = 0x3;
			return 0;
		}
		/// <summary>
		/// Ten-byte reply with the file length in bytes 4 to 7, most significant first. For
		/// example, 00 00 01 2C gives 300. A first byte of 0x80 or more gives a negative int.
		/// </summary>
		public int HandleDownloadFileSizeReplyMessage(byte[] data, int size, out int filelength)
		{
			filelength = 0;
			if (size != 10)
			{
				return -1;
			}
			if (data[0] != 0x2)
			{
				return -2;
			}
			if (data[1] != 0x0)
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
			// filelength is filled before the status and end bytes are checked, so it keeps the
			// parsed value when -6 or -7 is returned.
			filelength = 0;
			filelength += data[4];
			filelength <<= 8;
			filelength += data[5];
			filelength <<= 8;
			filelength += data[6];
			filelength <<= 8;
			filelength += data[7];
			if (data[8] != 0)
			{
				return -6;
			}
			if (data[9] != 0x3)
			{
				return -7;
			}
			return 0;
		}
		public void CreateDownloadStartTransferMessage(ref byte[] message, out int length)
		{
			length = 6;

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 70;
			message[4] = 0x0;
			message[5] = 0x3;
		}
		public void CreateRunCmdRequestMessage(ref byte[] message, out int length)
		{
			length = 6;

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 80;
			message[4] = 0x0;
			message[5] = 0x3;
		}
		/// <summary>
		/// Like the copy and process acknowledgements, a nonzero status byte with type 81 is
		/// returned as a positive value.
		/// </summary>
		public int HandleRunCmdRequestAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 81)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return data[4];
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// Same layout as the filename frames, with type 82. The command is indexed directly and
		/// each char is narrowed to a byte.
		/// </summary>
		public void CreateRunCmdMessage(string command, ref byte[] message, out int length)
		{
			length = command.Length + 5;

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 82;
			int i = 0;
			for (; i < command.Length; i++)
			{
				message[4 + i] = (byte)command[i];
			}
			message[4 + i] = 0x3;

		}
		public int HandleRunCmdAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 83)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			// data[4] was required to be 0 above, so reaching this line returns 0.
			return (int)data[4];
		}

		/// <summary>
		/// Time and date are packed as decimal digits into ints. For example, 14:05:09 gives
		/// 140509, and the date becomes day*10000 + month*100 + (year - 2000). Each int is sent as
		/// four bytes, most significant first.
		/// </summary>
		public void CreateSetTimeDateMessage(System.DateTime datetime, ref byte[] message, out int length)
		{
			length = 13;

			int ltime = datetime.Hour;
			ltime *= 100;
			ltime += datetime.Minute;
			ltime *= 100;
			ltime += datetime.Second;

			//define Datevariable
			int ldate = datetime.Day;
			ldate *= 100;
			ldate += datetime.Month;
			ldate *= 100;
			ldate += (datetime.Year - 2000);

			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 122;
			message[4] = (byte)(ltime >> 24 & 0xff);
			message[5] = (byte)(ltime >> 16 & 0xff);
			message[6] = (byte)(ltime >> 8 & 0xff);
			message[7] = (byte)(ltime & 0xff);
			message[8] = (byte)(ldate >> 24 & 0xff);
			message[9] = (byte)(ldate >> 16 & 0xff);
			message[10] = (byte)(ldate >> 8 & 0xff);
			message[11] = (byte)(ldate & 0xff);
			message[12] = 0x3;

		}
		public int HandleTimeAckMessage(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 123)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			// data[4] was required to be 0 above, so success returns 0.
			return (int)data[4];
		}

		/// <summary>
		/// Announces the size of the key frame that follows. keysize + 5 equals the length
		/// CreateKeyUploadMessage computes for a key of keysize bytes. For example, a 256-byte key
		/// gives 261, sent as 0x01, 0x05. The caller's buffer is replaced by a new 7-byte array.
		/// </summary>
		public void CreateKeySizeUploadMessage(int keysize, ref byte[] message, out int length)
		{
			length = 7;
			message = new byte[7];
			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 0x76;
			message[4] = (byte)(((keysize + 5) >> 8) & 0xff);
			message[5] = (byte)((keysize + 5) & 0xff);
			message[6] = 0x3;
		}
		/// <summary>
		/// Checks the six-byte reply with type 119 and a zero status byte.
		/// </summary>
		public int HandleKeySizeUploadReply(byte[] data, int size)
		{
			if (size != 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			if (data[1] != 0x0)
			{
				//error
				return -3;
			}
			if (data[2] != 6)
			{
				//error
				return -4;
			}
			if (data[3] != 119)
			{
				//error
				return -5;
			}
			if (data[4] != 0)
			{
				//error
				return -6;
			}
			if (data[5] != 0x3)
			{
				//error
				return -7;
			}
			return 0;
		}

		/// <summary>
		/// Allocates a new array of exactly the frame length, so the size of the caller's buffer
		/// does not matter.
		/// </summary>
		public void CreateKeyUploadMessage(byte[] keyArray, ref byte[] message, out int length)
		{
			length = keyArray.Length + 5;
			message = new byte[length];
			message[0] = 0x2;
			message[1] = (byte)(length >> 8 & 0xff);
			message[2] = (byte)(length & 0xff);
			message[3] = 0x78;
			int i = 0;
			for (; i < keyArray.Length; i++)
			{
				message[4 + i] = keyArray[i];
			}
			message[4 + i] = 0x3;
		}
		/// <summary>
		/// Only requires at least six bytes. Byte 4 is the reply code, and bytes 5 to size-2 are
		/// the reply text.
		/// </summary>
		public int HandleKeyReplyMessage(ref string reply, ref int replyCode, byte[] data, int size)
		{
			if (size < 6)
			{
				//error
				return -1;
			}
			if (data[0] != 0x2)
			{
				//error
				return -2;
			}
			int length = (int)((int)data[1] << 8 & 65280) + (int)data[2];
			if (data[3] != 0x79)
			{
				//error
				return -5;
			}
			// The end byte is located from size, not from the frame's length field.
			if (data[size - 1] != 0x3)
			{
				//error
				return -7;
			}

			replyCode = (int)data[4];
			byte[] buffer = new byte[size - 6];
			for (int i = 0; i < size - 6; i++)
			{
				buffer[i] = data[(5 + i)];
				reply = reply + data[5 + i].ToString();
			}
			// The final reply is the ASCII decoding of the text bytes and replaces whatever the
			// loop appended; bytes above 127 decode as '?'. Example: with size 8 the text is
			// data[5] and data[6].
			reply = Encoding.ASCII.GetString(buffer);

			return 0;

		}
	}
}
