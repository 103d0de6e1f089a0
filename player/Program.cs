// The engine's part, as the Unity player does it: builds the scene that the scripts expect, starts
// every script, runs one frame and prints what the scene then holds. Model files come as arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

internal static class Program
{
	private static void Main()
	{
		new GameObject("CGFX").AddComponent<CgfxAutoLoader>();
		foreach (var shader in new[] { "Standard Opaque", "Standard Transparent" })
			new GameObject(shader).AddComponent<MeshRenderer>().material = new UnityEngine.Material(Shader.Find(shader));
		new GameObject("EventSystem").AddComponent<EventSystem>();
		var camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		var boneRenderer = camera.AddComponent<CgfxBoneRenderer>();
		boneRenderer.boneMaterial = new UnityEngine.Material(Shader.Find("Unlit/Color"));
		boneRenderer.drawBones = true;
		var orbit = camera.AddComponent<MouseOrbitImproved>();
		orbit.Target = GameObject.Find("CGFX").transform;
		orbit.AutoSetDistance = true;

		// Scripts added during another's Start are started too, before the first Update.
		var started = new HashSet<MonoBehaviour>();
		MonoBehaviour[] fresh;
		while ((fresh = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Except(started).ToArray()).Length > 0)
		{
			foreach (var script in fresh)
			{
				started.Add(script);
				Call(script, "Start");
			}
		}
		foreach (var script in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
			Call(script, "Update");
		foreach (var script in camera.GetComponentsInChildren<MonoBehaviour>())
			Call(script, "OnPostRender");

		Console.WriteLine("CGFX");
		Print(GameObject.Find("CGFX").transform, 1);
		foreach (var texture in UnityEngine.Object.FindObjectsOfType<CgfxLoader>().SelectMany(l => l.TextureList ?? new List<Texture2D>()))
			Console.WriteLine("Texture " + texture.name + ": " + texture.width + " x " + texture.height);
		Console.WriteLine("Camera position: " + camera.transform.position);
		Console.WriteLine("Bone lines drawn: " + GL.Vertices.Count / 2);
		for (var i = 0; i + 1 < GL.Vertices.Count; i += 2)
			Console.WriteLine("  " + GL.Vertices[i] + " to " + GL.Vertices[i + 1]);
	}

	/// <summary>Calls a script's message method, if it has one, and prints what it throws.</summary>
	private static void Call(MonoBehaviour script, string method)
	{
		try
		{
			script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null);
		}
		catch (TargetInvocationException e)
		{
			Console.WriteLine(e.InnerException);
		}
	}

	private static void Print(Transform parent, int depth)
	{
		foreach (Transform child in parent)
		{
			var line = new string(' ', 2 * depth) + child.gameObject.name;
			var mesh = child.GetComponent<MeshFilter>()?.mesh;
			var material = child.GetComponent<MeshRenderer>()?.material;
			if (mesh != null)
				line += ": " + mesh.vertices.Length + " vertices, " + mesh.triangles.Length / 3 + " triangles";
			if (material != null)
				line += ", material " + material.name + " (shader " + material.shader.name + ", texture " + (material.mainTexture?.name ?? "none") + ")";
			Console.WriteLine(line);
			Print(child, depth + 1);
		}
	}
}
