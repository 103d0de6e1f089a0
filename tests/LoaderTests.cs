/*
 * Checks how the loader turns CGFX files into scene objects: one object per model under the loader
 * and one per mesh under its model, carrying vertices, triangles, materials and textures. Other
 * tests cover the player run as its own process, file lookup, the log for empty files and bad
 * indices, the filter list and verbosity.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class LoaderTests : SceneTest
{
	private static UnityEngine.Mesh MeshOf(string name) => GameObject.Find(name)?.GetComponent<MeshFilter>().mesh;

	[Fact]
	public void PlayerLoadsEveryModelFileNamedOnTheCommandLine()
	{
		// The player runs through dotnet in a separate process, and its printed scene is read back
		// from standard output.
		var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
		foreach (var argument in new[] { Path.Combine(AppContext.BaseDirectory, "player.exe"), Data("sample.cgfx"), Data("filters.cgfx") })
			start.ArgumentList.Add(argument);
		using var player = Process.Start(start);
		var output = player.StandardOutput.ReadToEnd();
		player.WaitForExit();

		// The dump starts at the "CGFX" line; Program.Print indents two spaces per depth, so file
		// paths sit at two spaces, models at four and meshes at six.
		var scene = output.Substring(output.IndexOf("CGFX\n"));
		Assert.Contains("\n  " + Data("sample.cgfx") + "\n    Body\n      body: 4 vertices, 2 triangles", scene);
		Assert.Contains("\n    Prop\n      crate: 3 vertices, 1 triangles", scene);
		Assert.Contains("\n  " + Data("filters.cgfx") + "\n    LUKB001_A\n      hand_dummy: 3 vertices", scene);
		Assert.Contains("\n    MIKP001_A\n      head_org: 3 vertices", scene);
	}

	[Fact]
	public void LoadBuildsTexturedMaterialsAndAnObjectForEachModelAndMesh()
	{
		var loader = Load(Data("sample.cgfx"));
		// Children come back in the order their models appear in the file.
		Assert.Equal(new[] { "Body", "Prop" }, loader.transform.Cast<Transform>().Select(t => t.gameObject.name));
		Assert.Equal(new[] { "body", "cloth" }, GameObject.Find("Body").transform.Cast<Transform>().Select(t => t.gameObject.name));

		var body = MeshOf("body");
		// The quad of four vertices splits into two triangles that share the edge from vertex 0 to
		// vertex 2.
		Assert.Equal(new[] { 0, 1, 2, 0, 2, 3 }, body.triangles);
		Assert.Equal(new Vector3(1, 2, 0), body.vertices[2]);
		Assert.Equal(new Vector2(1, 1), body.uv[2]);
		// Vertex 3 keeps full white but an alpha of 0.
		Assert.Equal(new Color(1, 1, 1, 0), body.colors[3]);
		Assert.Equal(new Vector3(0, 0, -1), body.normals[3]);
		var cloth = MeshOf("cloth");
		Assert.Equal(new Vector2(0, 1), cloth.uv2[1]);
		// Cloth has no colour attribute, so the mesh gets no colour array at all.
		Assert.Null(cloth.colors);
		Assert.Equal(new Vector3(0, 0, 1), cloth.normals[0]);

		// Skin's texture has alpha, Cloth's has none; the second model's mesh gets its own model's material.
		var materials = new[] { "body", "cloth", "crate" }.Select(m => GameObject.Find(m).GetComponent<MeshRenderer>().material).ToArray();
		Assert.Equal(new[] { "Skin", "Cloth", "Wood" }, materials.Select(m => m.name));
		Assert.Equal(new[] { "Standard Transparent", "Standard Opaque", "Standard Opaque" }, materials.Select(m => m.shader.name));
		// Wood names no texture, so crate's material has no main texture.
		Assert.Equal(new[] { loader.TextureList[0], loader.TextureList[1], null }, materials.Select(m => m.mainTexture));
		Assert.Equal(new[] { "SkinTex", "ClothTex" }, loader.TextureList.Select(t => t.name));
	}

	[Fact]
	public void MissingFileThrows() => Assert.Throws<FileNotFoundException>(() => Load("missing.cgfx"));

	[Fact]
	public void RelativeNameIsFoundUnderTheDataPath()
	{
		// Load gets only a bare file name here, so the file can only be found through
		// Application.dataPath.
		Application.dataPath = Path.GetDirectoryName(Data("sample.cgfx"));
		Assert.Equal(2, Load("sample.cgfx").transform.Cast<Transform>().Count());
	}

	[Fact]
	public void FileWithoutModelsBuildsNothing()
	{
		CgfxLoader loader = null;
		// The loader is captured inside the logged action so that its empty children can be
		// checked afterwards.
		Assert.Contains("No usable models.", Log(() => loader = Load(Data("empty.cgfx"))));
		Assert.Empty(loader.transform);
	}

	[Fact]
	public void MeshIndexingPastItsVerticesIsSkippedWhileTheOthersLoad()
	{
		var log = Log(() => Load(Data("filters.cgfx")));
		// Only the mesh whose index passes its vertex count is dropped; its siblings in the same
		// file still get objects.
		Assert.Contains("Discovered index in mesh 'broken' (0:2) referencing out of bounds vertex.", log);
		Assert.Null(MeshOf("broken"));
		Assert.All(new[] { "hand_dummy", "body", "head_org", "hair" }, m => Assert.NotNull(MeshOf(m)));
	}

	[Fact]
	public void FilterListDropsBadMeshesAndKeepsOnlyTheGoodOnes()
	{
		// UseFilterList is set through Load's setUp callback.
		Load(Data("filters.cgfx"), setUp: loader => loader.UseFilterList = true);
		Assert.Null(GameObject.Find("hand_dummy"));
		Assert.Null(GameObject.Find("hair"));
		Assert.NotNull(GameObject.Find("body"));
		Assert.NotNull(GameObject.Find("head_org"));
	}

	[Fact]
	public void VerbosityLetsTheReadersMessagesUpToItsLevelIntoTheLog()
	{
		// Verbosity 1 admits level 0 and 1 messages: the counts, and each model and texture at
		// indent 2; mesh lines are level 2 and stay out.
		var log = Log(() => Load(Data("sample.cgfx"), setUp: loader => loader.Verbosity = 1));
		Assert.Contains("2 models, 2 textures\r\n", log);
		Assert.Contains("  Model 'Body': 2 meshes, 2 materials, skeletal\r\n", log);
		Assert.Contains("  Texture 'SkinTex': 8 x 8, RGBA8\r\n", log);
		Assert.DoesNotContain("Mesh 'body'", log);
	}
}
