using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Orbits the camera around the combined renderer bounds of Target, with mouse drag to rotate and
/// the scroll wheel to zoom.
/// </summary>
[AddComponentMenu("Camera-Control/Mouse Orbit with zoom")]
public class MouseOrbitImproved : MonoBehaviour
{
	public Transform Target;
	
	public float Distance = 5.0f;
	public float XSpeed = 120.0f;
	public float YSpeed = 120.0f;
	
	public float YMinLimit = -20f;
	public float YMaxLimit = 80f;

	public float DistanceMin = .5f;
	public float DistanceMax = 15f;
	
	private float x = 0.0f;
	private float y = 0.0f;
	
	public float YOffset { get { return yOffset; } set { yOffset = value; } }
	
	public float yOffset = 0f;
	public bool HitTest = true;
	public bool AutoSetDistance = false;
	public int AutoDistanceBounds = 500;
	
	private bool clickedInWindow = false;	
	// Use this for initialization
	void Start () 
	{
		Vector3 angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;
	}
	
	/// <summary>
	/// Used to encapsulate the auto-recursion of GetAllRenderers().
	/// </summary>
	/// <param name="t">
	/// The transform to derive the bounds from.
	/// </param>
	/// <returns>
	/// An enumerable of renderers.
	/// </returns>
	IEnumerable<Renderer> GetAllRenderers(Transform t)
	{
		var renderers = new List<Renderer>();
		
		var r = t.GetComponent<Renderer>();
		if (r != null)
		{
			if (r.bounds.center.magnitude > AutoDistanceBounds)
			{
				numCulledObjects++;
			}
			else
			{
				renderers.Add(r);
			}
		}
		
		var childRenderers = t
			.Cast<Transform>()
			.Where(child => child.gameObject.activeInHierarchy)
			.SelectMany(child => GetAllRenderers(child));
		
		renderers.AddRange(childRenderers);
		return renderers;
	}
	
	/// <summary>
	/// Returns empty bounds, centred at zero, when the transform is missing or no renderers remain
	/// after culling.
	/// </summary>
	private Bounds GetBounds(Transform go)
	{
		if (!go)
		{
			return new Bounds();
		}
		
		var renderers = GetAllRenderers(go);
		var bounds = renderers
			.Select(r => r.bounds)
			.ToArray();

		if (bounds.Length == 0)
		{
			return new Bounds();
		}
		
		// Per-axis minimum and maximum over all renderer bounds.
		var min = new Vector3(
			bounds.Min(b => b.min.x),
			bounds.Min(b => b.min.y),
			bounds.Min(b => b.min.z));
		
		var max = new Vector3(
			bounds.Max(b => b.max.x),
			bounds.Max(b => b.max.y),
			bounds.Max(b => b.max.z));
		
		return new Bounds(
			(min + max) / 2,
			max - min);
	}

	private int numCulledObjects = 0;
	
	/// <summary>
	/// Updates position of the camera object.
	/// </summary>
	void Update () 
	{
		// Reset each frame.
		numCulledObjects = 0;
			
		if (!Target)
		{
			return;
		}
		
		// Get the bounds of all the objects in game.

		var targetBounds = GetBounds(Target);
		
		if (AutoSetDistance)
		{
			var size = targetBounds.size;
			// One-shot zoom to twice the largest bounds dimension. For example, a size of 3, 1, 2
			// gives a distance of 6.
			this.Distance = 2f * System.Math.Max(size.x, System.Math.Max(size.y, size.z));
			AutoSetDistance = false;
		}
		
		var targetCenter = targetBounds.center + new Vector3(0, yOffset, 0);
		
		// Throws when the scene has no object named EventSystem.
		var eventSystem = GameObject.Find("EventSystem").GetComponent<EventSystem>();
		bool inWindow = eventSystem.IsPointerOverGameObject();

		/* If the mouse was originally moved not-in-window (on a UI thing, etc.), ignore input. */		
		if (!clickedInWindow)
		{
			clickedInWindow = !inWindow && (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1));
		}
		/* Otherwise, adjust the camera look angle according to mouse position. */
		else if (Input.GetMouseButton(0) || Input.GetMouseButton(1))
		{
			x += Input.GetAxis("Mouse X") * XSpeed * 0.05f;
			y -= Input.GetAxis("Mouse Y") * YSpeed * 0.02f;
		}
		else
		{
			clickedInWindow = false;
		}


		// Pitch is limited so the camera cannot flip over the top or bottom.
		y = ClampAngle(y, YMinLimit, YMaxLimit);
		
		Quaternion rotation = Quaternion.Euler(y, x, 0);
		
		// Zoom is proportional to distance. Scrolling 0.1 at distance 10 gives 9, which is then
		// clamped to the DistanceMin to DistanceMax range.
		Distance = Mathf.Clamp(
			Distance - Input.GetAxis("Mouse ScrollWheel") * Distance,
			DistanceMin, DistanceMax);
		
		RaycastHit hit;
		if (HitTest)
		{
			// The line is tested from the target to last frame's camera position, and the camera is
			// moved in to the first collider hit.
			if (Physics.Linecast(targetCenter, transform.position, out hit))
			{
				Distance = hit.distance;
			}
		}
		
		Vector3 negDistance = new Vector3(0.0f, 0.0f, -Distance);
		Vector3 position = rotation * negDistance + targetCenter;
		
		transform.rotation = rotation;
		transform.position = position;
		
		var culledStatus = GameObject.Find("CulledStatus");
		if (culledStatus != null)
		{
			var txt = culledStatus.GetComponent<UnityEngine.UI.Text>();
		}
	}

	/// <summary>
	/// Clamps an angle.
	/// </summary>
	public static float ClampAngle (float angle,float min,float max)
	{
		// Wraps only once. For example, -370 becomes -10 and is then clamped to the given range.
		if (angle<-360) angle+=360;
		
		if (angle>360) angle-=360;
		
		return Mathf.Clamp (angle, min, max);
	}
	
	/// <summary>
	/// Maybe objects were loaded in after initialization. This method will
	/// zoom the camera back out to the starting level.
	/// </summary>
	public void ZoomExtents()
	{
		AutoSetDistance = true;
	}
}
