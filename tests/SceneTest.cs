using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty scene holding what the player makes for the scripts: "CGFX", the
/// two shader objects and the event system.
/// </summary>
public abstract class SceneTest
{
	protected SceneTest()
	{
		foreach (var transform in UnityEngine.Object.FindObjectsOfType<Transform>())
			UnityEngine.Object.DestroyImmediate(transform.gameObject);
		GL.Vertices.Clear();
		Input.ButtonsHeld.Clear();
		Input.ButtonsPressedThisFrame.Clear();
		Input.Axes.Clear();
		new GameObject("CGFX");
		foreach (var shader in new[] { "Standard Opaque", "Standard Transparent" })
			new GameObject(shader).AddComponent<MeshRenderer>().material = new UnityEngine.Material(Shader.Find(shader));
		new GameObject("EventSystem").AddComponent<EventSystem>();
	}

	public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

	/// <summary>Loads the file with a CgfxLoader on a new child of the parent, as CgfxAutoLoader sets one up.</summary>
	protected static CgfxLoader Load(string file, string parent = "CGFX", Action<CgfxLoader> setUp = null)
	{
		var child = new GameObject(file);
		child.transform.parent = (GameObject.Find(parent) ?? new GameObject(parent)).transform;
		var loader = child.AddComponent<CgfxLoader>();
		loader.CgfxFile = file;
		setUp?.Invoke(loader);
		loader.Load();
		return loader;
	}

	/// <summary>Calls a script's message method as the engine does.</summary>
	protected static void Call(object script, string method) =>
		script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(script, null);

	protected static string Log(Action action)
	{
		var console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}
}
