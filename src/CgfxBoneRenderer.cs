/*
 * Once the camera has rendered, each loaded model's skeleton is drawn as white GL lines, one
 * segment from each bone to its parent. Models come from the CgfxLoader components under a "CGFX"
 * object, or under "Birthday" if that finds none. Bone positions are cached per model by joint id,
 * with zero meaning not yet computed. Nothing is drawn unless drawBones is set and boneMaterial is
 * assigned.
 */
using System.Linq;
using UnityEngine;
using libCgfx;

public class CgfxBoneRenderer : MonoBehaviour {
	public UnityEngine.Material boneMaterial;
	public bool drawBones;
	
	public bool DrawBones { get { return this.drawBones; } set { this.drawBones = value; } }
	
	public void OnStart()
	{
	}
	
	public void OnPostRender()
	{
		if (!this.drawBones || this.boneMaterial == null)
			return;
		var cam = this.GetComponent<Camera>();
		GL.PushMatrix();
		GL.LoadProjectionMatrix(cam.projectionMatrix);
		GL.LoadIdentity ();
		GL.MultMatrix(cam.worldToCameraMatrix);
		boneMaterial.SetPass(0);
		GL.Begin(GL.LINES);
		GL.Color(Color.white);
		
		var cgfxParent = GameObject.Find("CGFX");
		var cgfxLoaders = cgfxParent ? cgfxParent.GetComponentsInChildren<CgfxLoader>() : new CgfxLoader[0];
		
		// Try legacy names if nothing was found.
		if (!cgfxLoaders.Any())
		{
			cgfxParent = GameObject.Find("Birthday");
			cgfxLoaders = cgfxParent ? cgfxParent.GetComponentsInChildren<CgfxLoader>() : new CgfxLoader[0];
		}
		
		foreach (var cgfxLoader in cgfxLoaders)
		{
			var cgfx = cgfxLoader.CgfxObject;
			if (cgfx == null)
				continue;
			foreach (var model in cgfx.Models)
			{
				if (model.SkeletonSobj == null)
					continue;
				var bones = model.SkeletonSobj.Bones;
				var bonePositions = new Vector3[bones.Length];
				for (int i = 0; i < bones.Length; i++)
				{
					var bone = bones[i];
					// Vector3.zero marks an empty cache slot, so a bone whose real position is the
					// origin is recomputed each time it is reached.
					var pos = bonePositions[bone.JointId];
					if (pos == Vector3.zero)
					{
						pos = GetPosition(bone);
						bonePositions[bone.JointId] = pos;
					}
					
					// A root bone has no parent, so its segment runs to the world origin.
					var parentPos = Vector3.zero;
					var parent = bone.Parent;
					if (parent != null)
					{
						parentPos = bonePositions[parent.JointId];
						
						if (parentPos == Vector3.zero)
						{
							parentPos = GetPosition(parent);
							bonePositions[parent.JointId] = parentPos;
						}
					}
					
					GL.Vertex(pos);
					GL.Vertex(parentPos);
				}
			}
		}
		
		GL.End();
		GL.PopMatrix();
	}
	
	/// <summary>
	/// Transforms the bone's translation by its parent's matrix (identity for a root bone) and
	/// copies the XNA result into a Unity vector.
	/// </summary>
	public Vector3 GetPosition(Bone bone)
	{
		var parentMatrix = Microsoft.Xna.Framework.Matrix.Identity;
		var parent = bone.Parent;
		if (parent != null)
			parentMatrix = parent.GetMatrix();
		var translation = libCgfx.Util.Multiply(bone.Translation, parentMatrix);
		return new Vector3(translation.X, translation.Y, translation.Z);
	}
}
