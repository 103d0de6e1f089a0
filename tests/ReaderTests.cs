/*
 * Tests the model reader on sample files from the test data folder, checking mesh attributes, that
 * a file lacking the expected header is rejected, and how textures decode to pixels. Pixel turns a
 * top-down y into the texture's bottom-up row order and reads four bytes as alpha, red, green,
 * blue.
 */
using System.IO;
using libCgfx;
using Xunit;

public class ReaderTests
{
	/// <summary>
	/// The empty callback discards log messages, so reading writes nothing.
	/// </summary>
	private static Cgfx Read(string name) => new Cgfx(SceneTest.Data(name), (message, indent, level) => { });

	/// <summary>Pixel (x, y), y = 0 the top row, as 0xAARRGGBB.</summary>
	private static uint Pixel(Texture texture, int x, int y)
	{
		// Rows are stored bottom-up, 4 bytes per pixel; for a 16-wide, 16-high texture, (1, 0)
		// gives row 15 and offset (15 * 16 + 1) * 4 = 964.
		var at = ((texture.Height - 1 - y) * texture.Width + x) * 4;
		return (uint)(texture.Data[at] << 24 | texture.Data[at + 1] << 16 | texture.Data[at + 2] << 8 | texture.Data[at + 3]);
	}

	[Fact]
	public void AttributesOfEachTypeAreScaledFixedOnesSharedAndPositionsOffset()
	{
		var mesh = Read("filters.cgfx").Models[0].Meshes[1];
		var v = mesh.Vertices[2];
		Assert.Equal("body", mesh.Name);
		Assert.Equal(new[] { 0, 1, 2 }, mesh.Faces);
		Assert.Equal(new[] { 1, -1, 3, 0, -1, 0.5f, 1.5f, 2, 0.25f, 0.75f, 0.5f, 0.25f, 1, 1 },
			new[] { v.X, v.Y, v.Z, v.Nx, v.Ny, v.Nz, v.U0, v.V0, v.U1, v.V1, v.R, v.G, v.B, v.A });
		Assert.True(mesh.HasNormals && mesh.HasUv0 && mesh.HasUv1 && mesh.HasColor0);
	}

	[Fact]
	public void FileWithoutTheMagicIsRefusedByName()
	{
		var path = Path.GetTempFileName();
		File.WriteAllText(path, "this is not a model file");
		// GetTempFileName creates the file, and the exception message must contain its full path.
		Assert.Contains(path, Assert.Throws<InvalidDataException>(() => new Cgfx(path, (message, indent, level) => { })).Message);
	}

	[Fact]
	public void TilesAndMortonOrderAreUndoneAndRowsComeOutBottomUp()
	{
		var texture = Read("textures.cgfx").Textures["order"];
		for (var y = 0; y < 16; y++)
			for (var x = 0; x < 16; x++)
				Assert.Equal(0xFF000000 | (uint)(16 * x) << 16 | (uint)(16 * y) << 8, Pixel(texture, x, y));
	}

	/// <summary>
	/// Each case reads pixel x of row 0 in the texture named by the format.
	/// </summary>
	[Theory]
	[InlineData("RGB8", 0, 0xFF302010)]
	[InlineData("RGBA5551", 0, 0xFF08FF84)]
	[InlineData("RGB565", 0, 0xFF848208)]
	[InlineData("RGBA4", 0, 0x44112233)]
	[InlineData("LA8", 0, 0x40808080)]
	[InlineData("HILO8", 0, 0xFF804000)]
	[InlineData("L8", 0, 0xFF404040)]
	[InlineData("A8", 0, 0x40FFFFFF)]
	[InlineData("LA4", 0, 0xDD222222)]
	[InlineData("L4", 0, 0xFF000000)]
	[InlineData("L4", 1, 0xFFFFFFFF)]
	[InlineData("A4", 0, 0x55FFFFFF)]
	public void ChannelsComeInTheirFormatsOrderWidenedAndEvenPixelsInTheLowNibble(string format, int x, uint argb)
	{
		Assert.Equal(argb, Pixel(Read("textures.cgfx").Textures[format], x, 0));
	}

	[Fact]
	public void Etc1DecodesIndividualAndDifferentialBlocksSplitByTheFlipBit()
	{
		var texture = Read("textures.cgfx").Textures["ETC1"];
		Assert.Equal(0xFFFF0202, Pixel(texture, 1, 3));
		Assert.Equal(0xFF0202FF, Pixel(texture, 2, 0));
		var topRight = new uint[]
		{
			0x7B39F6, 0xA15FFF, 0x8D4BFF, 0xA15FFF, 0x8D4BFF, 0x6725E2, 0x8D4BFF, 0xA15FFF,
			0xB439FF, 0xEC71FF, 0x8409E7, 0xEC71FF, 0xB439FF, 0xEC71FF, 0xB439FF, 0x4C00AF,
		};
		for (var i = 0; i < 16; i++)
			Assert.Equal(0xFF000000 | topRight[i], Pixel(texture, 4 + i % 4, i / 4));
	}

	[Fact]
	public void Etc1A4TakesEachPixelsAlphaFromItsNibble()
	{
		var texture = Read("textures.cgfx").Textures["ETC1A4"];
		Assert.Equal(0x66FF0202u, Pixel(texture, 1, 2));
		Assert.Equal(0xFF0202FFu, Pixel(texture, 3, 3));
		Assert.True(texture.HasAlpha);
	}
}
