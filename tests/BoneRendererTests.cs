/*
 * Loads the sample into a fresh scene, puts a bone renderer on a new camera and compares what its
 * OnPostRender sends to GL with the expected pairs of points: each bone's position, then its
 * parent's, with the origin for the root.
 */
using UnityEngine;
using Xunit;

public class BoneRendererTests : SceneTest
{
	/// <summary>Root at (0, 1, 0); Arm 1 along X from it and turned 90 degrees about Z; Hand 2 along Arm's X.</summary>
	private static readonly Vector3[] Lines =
		{ new Vector3(0, 1, 0), Vector3.zero, new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(1, 3, 0), new Vector3(1, 1, 0) };

	private static CgfxBoneRenderer BoneCamera(bool drawBones)
	{
		var camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		var boneRenderer = camera.AddComponent<CgfxBoneRenderer>();
		boneRenderer.boneMaterial = new UnityEngine.Material(Shader.Find("Unlit/Color"));
		boneRenderer.drawBones = drawBones;
		return boneRenderer;
	}

	[Fact]
	public void OnPostRenderDrawsALineFromEachBoneToItsParent()
	{
		Load(Data("sample.cgfx"));
		// Hand is at (1, 3, 0) because Arm's X axis, turned 90 degrees about Z, points along +Y,
		// so 2 along it from (1, 1, 0) adds (0, 2, 0).
		BoneCamera(true).OnPostRender();
		Assert.Equal(Lines, GL.Vertices);
	}

	[Fact]
	public void LegacyBirthdayParentIsDrawnWhenCgfxHoldsNoLoaderOrIsMissing()
	{
		Load(Data("sample.cgfx"), "Birthday");
		var boneRenderer = BoneCamera(true);
		boneRenderer.OnPostRender();
		Assert.Equal(Lines, GL.Vertices);
		// With the CGFX object gone, the same lines must still come from the bones under the
		// Birthday object that Load was given.
		UnityEngine.Object.DestroyImmediate(GameObject.Find("CGFX"));
		boneRenderer.OnPostRender();
		Assert.Equal(Lines, GL.Vertices);
	}

	[Fact]
	public void NothingIsDrawnWithDrawBonesOff()
	{
		Load(Data("sample.cgfx"));
		BoneCamera(false).OnPostRender();
		Assert.Empty(GL.Vertices);
	}
}
