using System;
using System.IO;

namespace libCgfx
{
	/// <summary>An image texture, level 0 decoded from its PICA pixel format.</summary>
	public class Texture
	{
		private static readonly string[] FormatNames =
			{ "RGBA8", "RGB8", "RGBA5551", "RGB565", "RGBA4", "LA8", "HILO8", "L8", "A8", "LA4", "L4", "A4", "ETC1", "ETC1A4" };

		/// <summary>ETC1 modifier pairs (a, b) for each table codeword.</summary>
		private static readonly int[,] EtcModifiers = { { 2, 8 }, { 5, 17 }, { 9, 29 }, { 13, 42 }, { 18, 60 }, { 24, 80 }, { 33, 106 }, { 47, 183 } };

		public int Width { get; }
		public int Height { get; }

		/// <summary>Whether the format carries alpha.</summary>
		public bool HasAlpha { get; }

		/// <summary>A, R, G and B bytes per pixel (ARGB32), rows from the bottom of the picture up.</summary>
		public byte[] Data { get; }

		internal Texture(int width, int height, int format, byte[] file, int pixels)
		{
			if (format < 0 || format >= FormatNames.Length)
				throw new InvalidDataException("Unknown texture format " + format);
			Width = width;
			Height = height;
			HasAlpha = Array.IndexOf(new[] { 0, 2, 4, 5, 8, 9, 11, 13 }, format) >= 0;
			Data = new byte[width * height * 4];
			for (var y = 0; y < height; y++)
				for (var x = 0; x < width; x++)
				{
					// 8 x 8 tiles, stored left to right and from the top row of tiles down.
					var argb = Pixel(file, pixels, format, (y >> 3) * (width >> 3) + (x >> 3), x & 7, y & 7);
					var at = ((height - 1 - y) * width + x) * 4;
					for (var i = 0; i < 4; i++)
						Data[at + i] = (byte)(argb >> 24 - 8 * i);
				}
		}

		internal static string FormatName(int format) => FormatNames[format];

		/// <summary>The pixel at (x, y) of a tile as 0xAARRGGBB.</summary>
		private static uint Pixel(byte[] d, int start, int format, int tile, int x, int y)
		{
			// Inside a tile the pixels are in Morton order: bits y2 x2 y1 x1 y0 x0.
			var i = tile * 64 + (x & 1 | (y & 1) << 1 | (x & 2) << 1 | (y & 2) << 2 | (x & 4) << 2 | (y & 4) << 3);
			var p = start + i * (format == 0 ? 4 : format == 1 ? 3 : format <= 6 ? 2 : 1);
			var u16 = format >= 2 && format <= 6 ? BitConverter.ToUInt16(d, p) : 0;
			var nibble = d[start + (i >> 1)] >> 4 * (i & 1) & 15;
			switch (format)
			{
				case 0: return Argb(d[p], d[p + 3], d[p + 2], d[p + 1]);
				case 1: return Argb(255, d[p + 2], d[p + 1], d[p]);
				case 2: return Argb(255 * (u16 & 1), Widen5(u16 >> 11), Widen5(u16 >> 6), Widen5(u16 >> 1));
				case 3: return Argb(255, Widen5(u16 >> 11), (u16 >> 5 & 63) << 2 | (u16 >> 5 & 63) >> 4, Widen5(u16));
				case 4: return Argb(17 * (u16 & 15), 17 * (u16 >> 12), 17 * (u16 >> 8 & 15), 17 * (u16 >> 4 & 15));
				case 5: return Argb(d[p], d[p + 1], d[p + 1], d[p + 1]);
				case 6: return Argb(255, d[p + 1], d[p], 0);
				case 7: return Argb(255, d[p], d[p], d[p]);
				case 8: return Argb(d[p], 255, 255, 255);
				case 9: return Argb(17 * (d[p] & 15), 17 * (d[p] >> 4), 17 * (d[p] >> 4), 17 * (d[p] >> 4));
				case 10: return Argb(255, 17 * nibble, 17 * nibble, 17 * nibble);
				case 11: return Argb(17 * nibble, 255, 255, 255);
				default:
					// ETC1: four 4 x 4 blocks a tile (top-left, top-right, bottom-left, bottom-right), each
					// of 8 colour bytes, after 8 bytes of 4-bit alpha for ETC1A4.
					var blockSize = format == 13 ? 16 : 8;
					var block = start + tile * 4 * blockSize + ((y >> 2) * 2 + (x >> 2)) * blockSize;
					var pixel = 4 * (x & 3) + (y & 3);
					var alpha = format == 13 ? 17 * (int)(BitConverter.ToUInt64(d, block) >> 4 * pixel & 15) : 255;
					return (uint)alpha << 24 | Etc1(BitConverter.ToUInt64(d, block + blockSize - 8), x & 3, y & 3);
			}
		}

		/// <summary>RGB of pixel (x, y) of an ETC1 block read as one little-endian word.</summary>
		private static uint Etc1(ulong w, int x, int y)
		{
			// The flip bit splits the block into rows 0-1 and 2-3, else into columns 0-1 and 2-3.
			var second = (w >> 32 & 1) != 0 ? y >= 2 : x >= 2;
			var differential = (w >> 33 & 1) != 0;
			var table = (int)(w >> (second ? 34 : 37) & 7);
			var p = 4 * x + y;
			var index = (int)(w >> 16 + p & 1) << 1 | (int)(w >> p & 1);
			var modifier = EtcModifiers[table, index & 1] * (index >= 2 ? -1 : 1);
			uint rgb = 0;
			for (var c = 0; c < 3; c++)
			{
				int baseColour;
				if (differential)
				{
					// Five bits, plus a signed three-bit delta for the second sub-block.
					var v = (int)(w >> 59 - 8 * c & 31);
					if (second)
						v += (int)(w >> 56 - 8 * c & 7) << 29 >> 29;
					baseColour = Widen5(v);
				}
				else
					baseColour = 17 * (int)(w >> (second ? 56 : 60) - 8 * c & 15);
				rgb = rgb << 8 | (uint)Math.Clamp(baseColour + modifier, 0, 255);
			}
			return rgb;
		}

		private static int Widen5(int v) => (v & 31) << 3 | (v & 31) >> 2;

		private static uint Argb(int a, int r, int g, int b) => (uint)a << 24 | (uint)r << 16 | (uint)g << 8 | (uint)b;
	}
}
