// Stand-in for the CLZF2 compression library: a working LZF compressor/decompressor (literal runs and back-references found with a hash table).
using System;

namespace LgCLZF2
{
	/// <summary>
	/// LZF codec. The stream is a sequence of chunks, each led by a control byte:
	/// <list type="bullet">
	/// <item>control &lt; 32: a literal run; the next (control + 1) bytes are copied as they are (1..32 bytes).</item>
	/// <item>control &gt;= 32: a back-reference; length = (control &gt;&gt; 5), and when that is 7 one more byte is added
	/// to it; the offset is ((control &amp; 31) &lt;&lt; 8) + next byte + 1 back from the output end; (length + 2)
	/// bytes are copied from there (3..264 bytes, reaching back up to 8192 bytes).</item>
	/// </list>
	/// Decompress(Compress(x)) gives x back for any input, empty and incompressible ones included.
	/// </summary>
	public static class CLZF2
	{
		#region Format constants

		/// <summary>Bits of the hash table index.</summary>
		private const int _HASH_LOG = 14;
		private const int _HASH_SIZE = 1 << _HASH_LOG;

		/// <summary>Longest literal run one control byte can announce.</summary>
		private const int _MAX_LITERAL = 1 << 5;

		/// <summary>Farthest a back-reference can reach.</summary>
		private const int _MAX_OFFSET = 1 << 13;

		/// <summary>Longest back-reference: 7 + 255 in the length fields, plus the 2 implied bytes.</summary>
		private const int _MAX_REF = (1 << 8) + (1 << 3);

		/// <summary>Shortest match worth a back-reference.</summary>
		private const int _MIN_MATCH = 3;

		#endregion

		#region Public API

		/// <summary>
		/// Compresses the given bytes. Null or empty input gives an empty array.
		/// </summary>
		public static byte[] Compress(byte[] inputBytes)
		{
			if (inputBytes == null || inputBytes.Length == 0)
			{
				return new byte[0];
			}

			// Worst case: every byte a literal, plus one control byte per 32 literals (with room to spare).
			byte[] output = new byte[inputBytes.Length + (inputBytes.Length / _MAX_LITERAL) + 16];
			int outLength = CompressInto(inputBytes, output);

			byte[] result = new byte[outLength];
			Buffer.BlockCopy(output, 0, result, 0, outLength);
			return result;
		}

		/// <summary>
		/// Decompresses bytes made by Compress. Null or empty input gives an empty array.
		/// Throws FormatException when the data is not a valid LZF stream.
		/// </summary>
		public static byte[] Decompress(byte[] inputBytes)
		{
			if (inputBytes == null || inputBytes.Length == 0)
			{
				return new byte[0];
			}

			byte[] output = new byte[Math.Max(inputBytes.Length * 2, 64)];
			int outPos = 0;
			int inPos = 0;
			int inLength = inputBytes.Length;

			while (inPos < inLength)
			{
				int control = inputBytes[inPos++];

				if (control < _MAX_LITERAL)
				{
					// Literal run.
					int runLength = control + 1;
					if (inPos + runLength > inLength)
					{
						throw new FormatException("LZF data ends inside a literal run.");
					}
					EnsureCapacity(ref output, outPos + runLength);
					Buffer.BlockCopy(inputBytes, inPos, output, outPos, runLength);
					inPos += runLength;
					outPos += runLength;
				}
				else
				{
					// Back-reference.
					int length = control >> 5;
					if (length == 7)
					{
						if (inPos >= inLength)
						{
							throw new FormatException("LZF data ends inside a back-reference.");
						}
						length += inputBytes[inPos++];
					}
					length += 2;

					if (inPos >= inLength)
					{
						throw new FormatException("LZF data ends inside a back-reference.");
					}
					int offset = ((control & 0x1f) << 8) + inputBytes[inPos++] + 1;
					int refPos = outPos - offset;
					if (refPos < 0)
					{
						throw new FormatException("LZF back-reference points before the start of the data.");
					}

					EnsureCapacity(ref output, outPos + length);
					// Byte by byte: the source may overlap the bytes being written (runs).
					for (int i = 0; i < length; i++)
					{
						output[outPos++] = output[refPos++];
					}
				}
			}

			byte[] result = new byte[outPos];
			Buffer.BlockCopy(output, 0, result, 0, outPos);
			return result;
		}

		#endregion

		#region Internals

		/// <summary>
		/// Writes the LZF stream of input into output (sized for the worst case) and returns its length.
		/// </summary>
		private static int CompressInto(byte[] input, byte[] output)
		{
			int inLength = input.Length;
			// Last position + 1 seen for each hash; 0 means none yet.
			int[] hashTable = new int[_HASH_SIZE];

			int inPos = 0;
			int outPos = 1;          // byte 0 is kept for the first literal run's control byte
			int literalStart = 0;    // where the control byte of the open literal run sits
			int literalCount = 0;

			while (inPos + _MIN_MATCH <= inLength)
			{
				int hash = Hash(input, inPos);
				int candidate = hashTable[hash] - 1;
				hashTable[hash] = inPos + 1;

				int offset = inPos - candidate - 1;
				if (candidate >= 0
					&& offset < _MAX_OFFSET
					&& input[candidate] == input[inPos]
					&& input[candidate + 1] == input[inPos + 1]
					&& input[candidate + 2] == input[inPos + 2])
				{
					// Measure the match.
					int maxLength = Math.Min(_MAX_REF, inLength - inPos);
					int matchLength = _MIN_MATCH;
					while (matchLength < maxLength && input[candidate + matchLength] == input[inPos + matchLength])
					{
						matchLength++;
					}

					// Close the open literal run (or drop its reserved control byte when it is empty).
					if (literalCount > 0)
					{
						output[literalStart] = (byte)(literalCount - 1);
					}
					else
					{
						outPos--;
					}

					int lengthField = matchLength - 2;
					if (lengthField < 7)
					{
						output[outPos++] = (byte)((lengthField << 5) + (offset >> 8));
					}
					else
					{
						output[outPos++] = (byte)((7 << 5) + (offset >> 8));
						output[outPos++] = (byte)(lengthField - 7);
					}
					output[outPos++] = (byte)(offset & 0xff);

					// Index the positions inside the match so later data can refer to them.
					int matchEnd = inPos + matchLength;
					for (int p = inPos + 1; p < matchEnd && p + _MIN_MATCH <= inLength; p++)
					{
						hashTable[Hash(input, p)] = p + 1;
					}
					inPos = matchEnd;

					// Open a new literal run.
					literalStart = outPos++;
					literalCount = 0;
				}
				else
				{
					AppendLiteral(input[inPos++], output, ref outPos, ref literalStart, ref literalCount);
				}
			}

			// The tail shorter than a match goes out as literals.
			while (inPos < inLength)
			{
				AppendLiteral(input[inPos++], output, ref outPos, ref literalStart, ref literalCount);
			}

			if (literalCount > 0)
			{
				output[literalStart] = (byte)(literalCount - 1);
			}
			else
			{
				// The reserved control byte of an empty run is not written.
				outPos--;
			}
			return outPos;
		}

		/// <summary>
		/// Adds one byte to the open literal run, closing it and opening the next when it is full.
		/// </summary>
		private static void AppendLiteral(byte value, byte[] output, ref int outPos, ref int literalStart, ref int literalCount)
		{
			output[outPos++] = value;
			literalCount++;
			if (literalCount == _MAX_LITERAL)
			{
				output[literalStart] = (byte)(_MAX_LITERAL - 1);
				literalStart = outPos++;
				literalCount = 0;
			}
		}

		/// <summary>
		/// Hash of the three bytes at pos.
		/// </summary>
		private static int Hash(byte[] data, int pos)
		{
			uint v = (uint)((data[pos] << 16) | (data[pos + 1] << 8) | data[pos + 2]);
			return (int)((v * 2654435761u) >> (32 - _HASH_LOG));
		}

		private static void EnsureCapacity(ref byte[] buffer, int needed)
		{
			if (needed > buffer.Length)
			{
				int size = buffer.Length;
				while (size < needed)
				{
					size *= 2;
				}
				Array.Resize(ref buffer, size);
			}
		}

		#endregion
	}
}
