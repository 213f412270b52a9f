using System.Text;
using System.IO;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Stream that wraps another stream and applies RC4 encryption on the fly
	/// </summary>
	public class SaveStream : Stream
	{
		#region RC4 Encryption
		/// <summary>
		/// RC4 stream cipher. SetKey permutes S, then each data byte is XORed with one keystream
		/// byte. The same call encrypts and decrypts. State advances with every byte, so both sides
		/// must process bytes in the same order from the same key.
		/// </summary>
		public class Rc4
		{
			private byte [] _S;
			private int _x;
			private int _y;

			public Rc4 (byte [] key)
			{
				SetKey (key);
			}

			public void SetKey (byte [] key)
			{
				// An empty key makes the modulo below divide by zero.
				int keyLength = key.Length;
				if (_S == null) {
					// Create S-array with byte range 0..255
					_S = new byte [256];
				}

				int index;
				for (index = 0; index < 256; index++) {
					_S [index] = (byte)index;
				}

				int index2 = 0;
				byte swapTemp;
				for (index = 0; index < 256; index++) {
					// Key bytes are reused cyclically. For example, a 5-byte key feeds bytes 0..4,
					// 0..4 and so on across the 256 steps.
					index2 = (index2 + key [index % keyLength] + _S [index]) % 256;

					// Swap S[ index ] and S[index2]
					swapTemp = _S [index];
					_S [index] = _S [index2];
					_S [index2] = swapTemp;
				}

				Reset ();
			}

			/// <summary>
			/// Only the indices are zeroed. S keeps its current permutation, so restarting the
			/// keystream from the start needs SetKey.
			/// </summary>
			public void Reset ()
			{
				_x = _y = 0;
			}

			private byte GetNextMask ()
			{
				byte newValue;
				_x = (_x + 1) % 256;
				_y = (_y + _S [_x]) % 256;

				newValue = _S [_x];
				_S [_x] = _S [_y];
				_S [_y] = newValue;

				int totalOffset = (_S [_x] + _S [_y]) % 256;
				return _S [totalOffset];
			}

			public void ProcessInPlace (byte [] buffer, int offset, int count)
			{
				// A count of zero or less processes nothing.
				while (--count >= 0) {
					buffer [offset++] ^= GetNextMask ();
				}
			}
		}
		#endregion RC4 Encryption

		#region CRC
		/// <summary>
		/// Calculates the checksum for a given message
		/// </summary>
		/// <returns>checksum</returns>
		public class Crc32
		{
			// Static Members
			private static uint [] _table;
			/// <summary>
			/// Reflected CRC-32 with polynomial 0xEDB88320, initial value and final XOR 0xFFFFFFFF.
			/// </summary>
			public const uint DefaultSeed = 0xffffffff;

			// Instance Members
			private uint _value;

			/// <summary>
			/// The lookup table is built once for all instances.
			/// </summary>
			static Crc32 ()
			{
				uint poly = 0xedb88320;
				_table = new uint [256];
				uint temp = 0;
				for (uint i = 0; i < _table.Length; i++) {
					temp = i;
					for (int j = 8; j > 0; j--) {
						if ((temp & 1) == 1) {
							temp = (temp >> 1) ^ poly;
						} else {
							temp >>= 1;
						}
					}
					_table [i] = temp;
				}
			}

			public Crc32 ()
			{
			}

			public uint Value { get { return _value; } }

			public void Add (byte [] buffer, int offset, int count)
			{
				// XORing before and after undoes the previous final XOR, so successive Add calls
				// chain into one CRC over all bytes. A value of 0 becomes the standard initial
				// 0xFFFFFFFF.
				_value ^= DefaultSeed;
				while (--count >= 0) {
					_value = _table [(_value ^ buffer [offset++]) & 0xff] ^ (_value >> 8);
				}
				_value ^= DefaultSeed;
			}
		}
		#endregion CRC

		// Public Statics

		/// <summary>
		/// Gets the CRC for the current stream
		/// </summary>
		/// <param name="stream">stream</param>
		public static uint GetCrc (Stream stream)
		{
			// Hashes from the current position to the end, then restores the position, so the
			// stream must be seekable.
			var initialPosition = stream.Position;
			// 512 bytes to optimize file access
			var buffer = new byte [512];
			var crc = new Crc32 ();

			var totalProcessed = 0;

			do {
				totalProcessed = stream.Read (buffer, 0, buffer.Length);

				// The loop ends on the first read shorter than 512 bytes, including a zero-byte
				// read at the end.
				crc.Add (buffer, 0, totalProcessed);
			} while (totalProcessed == buffer.Length);

			// Revert position
			stream.Position = initialPosition;

			return crc.Value;
		}

		/// <summary>
		/// Gets the CRC for the current string
		/// </summary>
		/// <param name="str">string</param>
		public static uint GetCrc (string str)
		{
			// Returns 0, the same as the CRC of zero bytes: 0 ^ 0xFFFFFFFF ^ 0xFFFFFFFF.
			if (string.IsNullOrEmpty (str)) {
				return 0;
			}
			// ASCII encoding turns non-ASCII characters into '?', so such strings can share a CRC.
			var data = Encoding.ASCII.GetBytes (str);

			var stream = new MemoryStream (data);
			return GetCrc (stream);
		}

		// Public Instance Properties

		/// <summary>
		/// Gets the CRC for this instance
		/// </summary>
		public uint Crc { get { return _crc32.Value; } }

		// Stream implementation
		public override bool CanRead { get { return _decoratedStream.CanRead; } }

		public override bool CanSeek { get { return _decoratedStream.CanSeek; } }

		public override bool CanWrite { get { return _decoratedStream.CanWrite; } }

		public override long Length { get { return _decoratedStream.Length; } }

		public override long Position {
			get { return _decoratedStream.Position; }
			// Moving the position does not rewind the cipher or the CRC state.
			set { _decoratedStream.Position = value; }
		}

		/// <summary>
		/// The CRC covers the bytes as stored, before decryption here and after encryption in
		/// Write. Crc therefore describes the underlying data in both directions.
		/// </summary>
		public override int Read (byte [] buffer, int offset, int count)
		{
			// Read the data
			var bytesRead = _decoratedStream.Read (buffer, offset, count);

			// Update CRC
			_crc32.Add (buffer, offset, bytesRead);

			// If enabled, perform encryption
			if (_rc4 != null) {
				_rc4.ProcessInPlace (buffer, offset, bytesRead);
			}

			return bytesRead;
		}

		public override void Write (byte [] buffer, int offset, int count)
		{
			// If enabled, perform encryption on a copy, so the caller's buffer stays plain
			if (_rc4 != null) {
				byte [] encrypted = new byte [count];
				System.Array.Copy (buffer, offset, encrypted, 0, count);
				buffer = encrypted;
				offset = 0;
				_rc4.ProcessInPlace (buffer, offset, count);
			}

			// Update CRC
			_crc32.Add (buffer, offset, count);

			// Write encrypted data
			_decoratedStream.Write (buffer, offset, count);
		}

		public override long Seek (long offset, SeekOrigin origin)
		{
			return _decoratedStream.Seek (offset, origin);
		}

		public override void SetLength (long value)
		{
			_decoratedStream.SetLength (value);
		}

		public override void Flush ()
		{
			_decoratedStream.Flush ();
		}

		/// <summary>
		/// The decorated stream is not closed here. The caller keeps ownership of it.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}


		#region Constructors
		public SaveStream (Stream decoratedStream)
		{
			_decoratedStream = decoratedStream;
			_crc32 = new Crc32 ();
		}

		/// <summary>
		/// A null key gives a plain passthrough that only tracks the CRC.
		/// </summary>
		public SaveStream (Stream decoratedStream, byte [] key)
		{
			_decoratedStream = decoratedStream;
			_crc32 = new Crc32 ();
			if (key != null) {
				_rc4 = new Rc4 (key);
			}
		}
		#endregion Constructors

		#region Private Vars
		Stream _decoratedStream;
		Crc32 _crc32;
		Rc4 _rc4;
		#endregion Private Vars
	}
}
