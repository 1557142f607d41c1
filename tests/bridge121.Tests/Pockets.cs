using System;

namespace Bridge121.Tests
{
	/// <summary>
	/// Builds a simple pocket (kind 15) as 32-bit words: the type word, one word per axis, then
	/// the elements packed from the given bytes.
	/// </summary>
	static class Pockets
	{
		public static int[] Make(int eltype, int[] dims, byte[] elements)
		{
			int[] words = new int[2 + dims.Length + (elements.Length + 3) / 4];
			words[1] = 15 | (dims.Length << 4) | (eltype << 8);
			Array.Copy(dims, 0, words, 2, dims.Length);
			Buffer.BlockCopy(elements, 0, words, (2 + dims.Length) * 4, elements.Length);
			return words;
		}

		public static byte[] Int16s(params short[] values)
		{
			byte[] b = new byte[values.Length * 2];
			Buffer.BlockCopy(values, 0, b, 0, b.Length);
			return b;
		}
	}
}
