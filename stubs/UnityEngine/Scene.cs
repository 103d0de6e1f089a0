// Stand-in for the Unity engine: scene objects, components and the engine services that the
// scripts in src/ and the player call. Plain classes with only those members; it renders nothing,
// and keeps what passes through it (the live objects, the mouse state the host sets) readable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }

		public static implicit operator bool(Object o) => o is not null;

		/// <summary>Every component of type T on a live object, in the order the objects were made.</summary>
		public static T[] FindObjectsOfType<T>() => GameObject.Live.SelectMany(g => g.Components.OfType<T>()).ToArray();

		/// <summary>Takes a game object and its children out of the scene at once.</summary>
		public static void DestroyImmediate(Object o)
		{
			var gameObject = (GameObject)o;
			foreach (Transform child in gameObject.transform)
				DestroyImmediate(child.gameObject);
			GameObject.Live.Remove(gameObject);
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> Live = new List<GameObject>();
		internal readonly List<Component> Components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Live.Add(this);
		}

		public Transform transform => (Transform)Components[0];

		public bool activeInHierarchy => true;

		public static GameObject Find(string name) => Live.FirstOrDefault(g => g.name == name);

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			Components.Add(component);
			return component;
		}

		public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>() =>
			Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> Children = new List<Transform>();
		private Transform parentTransform;

		public Vector3 position { get; set; }
		public Quaternion rotation { get; set; }
		public Vector3 eulerAngles { get; set; }

		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.Children.Remove(this);
				parentTransform = value;
				value?.Children.Add(this);
			}
		}

		/// <summary>The children, as Unity enumerates a transform.</summary>
		public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
	}

	public class Camera : Behaviour
	{
		public Matrix4x4 projectionMatrix { get; set; }
		public Matrix4x4 worldToCameraMatrix { get; set; }
	}

	public class Renderer : Component
	{
		public Material material { get; set; }

		/// <summary>The box of the mesh on the same object (its transform is never moved).</summary>
		public Bounds bounds => GetComponent<MeshFilter>()?.mesh?.bounds ?? new Bounds();
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}

	public static class Application
	{
		/// <summary>The player's data folder, where a relative model name is tried too; the host may set it.</summary>
		public static string dataPath { get; set; } = AppContext.BaseDirectory.TrimEnd('/');
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	/// <summary>The mouse state that the host sets; nothing is pressed or moved by default.</summary>
	public static class Input
	{
		public static readonly HashSet<int> ButtonsHeld = new HashSet<int>();
		public static readonly HashSet<int> ButtonsPressedThisFrame = new HashSet<int>();
		public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

		public static bool GetMouseButton(int button) => ButtonsHeld.Contains(button);

		public static bool GetMouseButtonDown(int button) => ButtonsPressedThisFrame.Contains(button);

		public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var value) ? value : 0f;
	}

	public struct RaycastHit
	{
		public float distance { get; set; }
	}

	public static class Physics
	{
		/// <summary>The scene has no colliders, so nothing is hit.</summary>
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		/// <summary>No UI is drawn, so the pointer is never over it.</summary>
		public bool IsPointerOverGameObject() => false;
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
	}
}
