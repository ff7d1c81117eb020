using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

internal partial class Module1
{
	internal static void AdvSleep(uint time, int AddMore)
	{
		if (AddMore < 1)
		{
			Sleep(time);
		}
		else
		{
			// For example, time 100 with p_CpuSpeed 1.5 and AddMore 2 sleeps 300 ms. The cast
			// drops any fraction.
			double delay = p_CpuSpeed * (double)(float)time * AddMore;
			Sleep((uint)delay);
		}
	}

	internal static uint Hex2Int(sbyte val)
	{
		uint result;
		if (val >= 48 && val <= 57)
		{
			result = (uint)(val - 48);
		}
		else if (val >= 97 && val <= 102)
		{
			result = (uint)(val - 97 + 10);
		}
		else if (val >= 65 && val <= 70)
		{
			result = (uint)(val - 65 + 10);
		}
		else
		{
			// 255 marks a character that is not a hex digit, since no hex digit maps that high.
			result = 255u;
		}
		return result;
	}

	internal static unsafe uint HexStr2Int(sbyte* val)
	{
		uint result = 0u;
		uint weight = 1u;
		int length = (int)strlen(val);
		for (int i = 0; i < length; i++)
		{
			if (i > 0)
			{
				weight *= 16u;
			}
			else
			{
				weight = 1u;
			}
			// Reads from the last character towards the first, multiplying the weight by 16 each
			// step, so "1A" gives 10 + 1 * 16 = 26. An empty string gives 0.
			uint digit = Hex2Int(val[length - i - 1]);
			if (digit == 255u)
			{
				// A bad character gives uint.MaxValue, the same value as "FFFFFFFF".
				return uint.MaxValue;
			}
			// Arithmetic is unchecked. After eight digits the weight reaches 2^32 and wraps to 0,
			// so digits left of the eighth add nothing.
			result += weight * digit;
		}
		return result;
	}

	internal static unsafe uint HexStr0x2Int(string Value)
	{
		int lowerIndex = Value.IndexOf('x');
		int upperIndex = Value.IndexOf('X');
		sbyte* val;
		// Any 'x' or 'X' in the text drops its first two characters, so "0x1F" is read as "1F" and
		// gives 31.
		if (lowerIndex >= 0 || upperIndex >= 0)
		{
			IntPtr trimmed = Marshal.StringToHGlobalAnsi(Value.Substring(2));
			val = (sbyte*)trimmed.ToPointer();
		}
		else
		{
			IntPtr whole = Marshal.StringToHGlobalAnsi(Value);
			val = (sbyte*)whole.ToPointer();
		}
		uint result = HexStr2Int(val);
		// Frees the ANSI copy from whichever branch made it.
		Marshal.FreeHGlobal((IntPtr)(void*)val);
		return result;
	}

	internal static string GetCurrentPath()
	{
		return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
	}

	internal static string GetLocalFile(string source)
	{
		// Only backslash counts as a separator. Without one, the input is returned as it is,
		// untrimmed.
		int index = source.LastIndexOf('\\');
		string fileName = null;
		int length = source.Length;
		string result;
		if (index < 0)
		{
			result = source;
		}
		else
		{
			fileName = source.Substring(index + 1, length - index - 1).Trim();
			result = fileName;
		}
		return result;
	}

	internal static string AppendCurrentPath(string source)
	{
		string path = null;
		// Any backslash means the text is taken as a path. A bare name is put in the executable's
		// folder.
		if (source.IndexOf('\\') >= 0)
		{
			path = source;
		}
		else
		{
			path = GetCurrentPath() + "\\" + source;
		}
		return path;
	}

	internal static unsafe bool IsDigital(string Input)
	{
		IntPtr buffer = Marshal.StringToHGlobalAnsi(Input);
		sbyte* ptr = (sbyte*)buffer.ToPointer();
		int length = Input.Length;
		for (int i = 0; i < length; i++)
		{
			// An empty string returns true.
			if (isdigit(ptr[i]) == 0)
			{
				Marshal.FreeHGlobal(new IntPtr(ptr));
				return false;
			}
		}
		Marshal.FreeHGlobal(new IntPtr(ptr));
		return true;
	}

	internal static unsafe bool IsDouble(string Input)
	{
		IntPtr buffer = Marshal.StringToHGlobalAnsi(Input);
		sbyte* ptr = (sbyte*)buffer.ToPointer();
		int length = Input.Length;
		int dots = 0;
		int digits = 0;
		for (int i = 0; i < length; i++)
		{
			if (isdigit(ptr[i]) == 0)
			{
				// Accepts digits, at most one '.', and '-' only as the first character, and needs
				// at least one digit. So "-.5" passes while ".", "-" and "1.2.3" fail. The
				// short-circuit means dots only counts '.' characters.
				if ((ptr[i] != 46 || ++dots > 1) && (i != 0 || ptr[i] != 45))
				{
					Marshal.FreeHGlobal(new IntPtr(ptr));
					return false;
				}
			}
			else
			{
				digits++;
			}
		}
		Marshal.FreeHGlobal(new IntPtr(ptr));
		return digits > 0;
	}

	internal static unsafe char* netStr2Char(string ns)
	{
		int length = ns.Length;
		int count = length + 1;
		int size;
		if ((uint)count <= 2147483647u)
		{
			// Allocates two bytes per UTF-16 character plus the terminator. The caller owns the
			// memory and releases it with delete.
			size = count * 2;
		}
		else
		{
			size = -1;
		}
		char* ptr = (char*)@new((uint)size);
		for (int i = 0; i < length; i++)
		{
			ptr[i] = ns[i];
		}
		ptr[length] = '\0';
		return ptr;
	}

	internal static unsafe string cppStr2NetStr(sbyte* s)
	{
		return new string(s);
	}

	internal static bool Encrypt_file(string FileName)
	{
		byte[] keyBytes = new byte[8];
		keyBytes[0] = 1;
		keyBytes[1] = 2;
		keyBytes[2] = 3;
		keyBytes[3] = 4;
		keyBytes[4] = 5;
		keyBytes[5] = 6;
		keyBytes[6] = 7;
		keyBytes[7] = 8;
		byte[] rgbKey = keyBytes;
		byte[] ivBytes = new byte[10];
		ivBytes[0] = 0;
		ivBytes[1] = 1;
		ivBytes[2] = 2;
		ivBytes[3] = 3;
		ivBytes[4] = 4;
		ivBytes[5] = 5;
		ivBytes[6] = 6;
		ivBytes[7] = 7;
		ivBytes[8] = 8;
		ivBytes[9] = 9;
		byte[] rgbIV = ivBytes;
		string outputName = FileName + ".enc";
		CryptoStream cryptoStream = null;
		// A missing source returns false, and so does any exception below. The output is FileName
		// + ".enc", which SaveTo relies on.
		if (!File.Exists(FileName))
		{
			return false;
		}
		try
		{
			FileStream outputStream = null;
			try
			{
				outputStream = new FileStream(outputName, FileMode.Create, FileAccess.Write);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to create/open filestream with error: " + ex.Message);
			}
			try
			{
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				cryptoStream = new CryptoStream(outputStream, des.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
			}
			catch (Exception ex)
			{
				outputStream.Close();
				throw new Exception("Failed to create DES Symmetric CryptoStream with error: " + ex.Message);
			}
			FileStream inputStream = new FileStream(FileName, FileMode.Open);
			BinaryReader reader = new BinaryReader(inputStream);
			byte[] buffer = new byte[1];
			int bytesRead = 0;
			do
			{
				try
				{
					bytesRead = reader.Read(buffer, 0, buffer.Length);
					if (bytesRead > 0)
					{
						cryptoStream.Write(buffer, 0, buffer.Length);
					}
				}
				catch (EndOfStreamException ex)
				{
					// The loop ends when Read returns 0, so an end-of-stream exception is only
					// noted.
					string message = ex.Message;
				}
				catch (Exception ex)
				{
					throw new Exception("Write failed with error: " + ex.Message);
				}
			}
			while (bytesRead != 0);
			reader.Close();
			inputStream.Close();
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
			return false;
		}
		// Closing the crypto stream writes the final padded block and closes the output file.
		// Without it, the .enc file is incomplete.
		cryptoStream.Close();
		return true;
	}

	internal static string Dec_fileName(string FileName)
	{
		int ctsIndex = FileName.LastIndexOf(".cts");
		int encIndex = FileName.LastIndexOf(".enc");
		int clthIndex = FileName.LastIndexOf(".clth");
		int encpIndex = FileName.LastIndexOf(".encp");
		if (clthIndex > 0)
		{
			// ".encp" also matches ".enc", so encIndex equals encpIndex for .encp names. An index
			// of 0 is treated as not found.
			if (encpIndex > 0 && clthIndex < encpIndex || (encIndex > 0 && clthIndex < encIndex || (ctsIndex > 0 && clthIndex < ctsIndex || encIndex < 0 && ctsIndex < 0)))
			{
				// "a.clth.enc" gives "a.clth".
				return FileName.Substring(0, clthIndex + 5);
			}
		}
		if (ctsIndex > 0)
		{
			if ((encIndex > 0 && ctsIndex < encIndex) || encIndex < 0)
			{
				if ((encpIndex > 0 && ctsIndex < encpIndex) || encpIndex < 0)
				{
					// "a.cts.encp" gives "a.cts".
					return FileName.Substring(0, ctsIndex + 4);
				}
			}
		}
		string result;
		if (encpIndex > 0)
		{
			// A bare "a.encp" or "a.enc" gives "a.clth". A name with none of the extensions gives
			// "".
			result = FileName.Substring(0, encpIndex) + ".clth";
		}
		else if (encIndex > 0)
		{
			result = FileName.Substring(0, encIndex) + ".clth";
		}
		else
		{
			result = "";
		}
		return result;
	}

	internal static bool Decrypt_file(string FileName)
	{
		byte[] keyBytes = new byte[8];
		keyBytes[0] = 1;
		keyBytes[1] = 2;
		keyBytes[2] = 3;
		keyBytes[3] = 4;
		keyBytes[4] = 5;
		keyBytes[5] = 6;
		keyBytes[6] = 7;
		keyBytes[7] = 8;
		byte[] rgbKey = keyBytes;
		byte[] ivBytes = new byte[10];
		ivBytes[0] = 0;
		ivBytes[1] = 1;
		ivBytes[2] = 2;
		ivBytes[3] = 3;
		ivBytes[4] = 4;
		ivBytes[5] = 5;
		ivBytes[6] = 6;
		ivBytes[7] = 7;
		ivBytes[8] = 8;
		ivBytes[9] = 9;
		byte[] rgbIV = ivBytes;
		string inputName = FileName;
		CryptoStream cryptoStream = null;
		if (!File.Exists(FileName))
		{
			return false;
		}
		string outputName = Dec_fileName(FileName);
		try
		{
			FileStream inputStream = null;
			try
			{
				inputStream = new FileStream(inputName, FileMode.Open, FileAccess.Read);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to create/open filestream with error: " + ex.Message);
			}
			try
			{
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				cryptoStream = new CryptoStream(inputStream, des.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Read);
			}
			catch (Exception ex)
			{
				inputStream.Close();
				throw new Exception("Failed to create DES Symmetric CryptoStream with error: " + ex.Message);
			}
			// Overwrites any file at the derived name.
			FileStream outputStream = new FileStream(outputName, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(outputStream);
			byte[] buffer = new byte[1];
			int bytesRead;
			do
			{
				try
				{
					bytesRead = cryptoStream.Read(buffer, 0, buffer.Length);
					if (bytesRead > 0)
					{
						writer.Write(buffer, 0, buffer.Length);
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Read failed with error: " + ex.Message);
				}
			}
			while (bytesRead != 0);
			writer.Close();
			outputStream.Close();
		}
		catch (Exception ex)
		{
			string message = ex.Message;
			return false;
		}
		// Closes the decryptor and the input file. The padding is stripped before Read returns 0.
		cryptoStream.Close();
		return true;
	}

	internal static unsafe bool Encrypt_PswFile(string FileName, byte* PswValue)
	{
		if (!File.Exists(FileName))
		{
			return false;
		}
		string sourceName = FileName;
		// Only names with ".enc" and not ".encp" are accepted. Failures to open a file throw
		// instead of returning false.
		int index = sourceName.LastIndexOf(".encp");
		if (index > 0)
		{
			return false;
		}
		index = sourceName.LastIndexOf(".enc");
		if (index < 0)
		{
			return false;
		}
		// The target is the name up to and including ".enc" with "p" appended.
		string targetName = sourceName.Substring(0, index + 4);
		targetName += "p";
		RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();
		byte[] trailer = new byte[512];
		random.GetBytes(trailer);
		// Byte 456 of the random trailer is the start of the password bytes. Because that start is
		// at most 255, the 8 bytes at start, start + 2 … start + 14 end by 269 and never overwrite
		// byte 456.
		index = trailer[456];
		int i;
		for (i = 0; i < 8; i++)
		{
			trailer[index + i * 2] = PswValue[i];
		}
		// Every big-endian 4-byte word of the trailer, byte 456 included, is XORed with this
		// value. A reader must undo the XOR before locating the password bytes.
		long mask = 2781081750L;
		uint[] words = new uint[128];
		for (i = 0; i < 128; i++)
		{
			words[i] = (uint)(trailer[i * 4] << 24) | (uint)(trailer[i * 4 + 1] << 16) | (uint)(trailer[i * 4 + 2] << 8) | trailer[i * 4 + 3];
			words[i] ^= (uint)mask;
			trailer[i * 4] = (byte)(words[i] >> 24 & 0xFFu);
			trailer[i * 4 + 1] = (byte)(words[i] >> 16 & 0xFFu);
			trailer[i * 4 + 2] = (byte)(words[i] >> 8 & 0xFFu);
			trailer[i * 4 + 3] = (byte)(words[i] & 0xFFu);
		}
		FileStream inputStream = null;
		try
		{
			inputStream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
		}
		catch (Exception ex)
		{
			throw new Exception("Failed to open filestream with error: " + ex.Message);
		}
		FileInfo fileInfo = new FileInfo(FileName);
		FileStream outputStream = null;
		try
		{
			outputStream = new FileStream(targetName, FileMode.Create, FileAccess.Write);
		}
		catch (Exception ex)
		{
			inputStream.Close();
			throw new Exception("Failed to create/open filestream with error: " + ex.Message);
		}
		BinaryWriter writer = new BinaryWriter(outputStream);
		BinaryReader reader = new BinaryReader(inputStream);
		byte[] buffer = new byte[1];
		int bytesRead = 0;
		do
		{
			try
			{
				bytesRead = reader.Read(buffer, 0, buffer.Length);
				if (bytesRead > 0)
				{
					writer.Write(buffer);
				}
			}
			catch (EndOfStreamException ex)
			{
				string message = ex.Message;
			}
			catch (Exception ex)
			{
				throw new Exception("Write failed with error: " + ex.Message);
			}
		}
		while (bytesRead != 0);
		reader.Close();
		inputStream.Close();
		// The output is the whole input followed by the 512-byte trailer.
		for (i = 0; i < 512; i++)
		{
			writer.Write(trailer[i]);
		}
		writer.Close();
		outputStream.Close();
		Sleep(10u);
		return true;
	}
}
