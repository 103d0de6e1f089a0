/*
 * Drives the orbit camera against the loaded sample through the Input sets and axes, calling Start
 * and Update by name. Covers the one-time auto distance, dragging with the pitch limit, scroll
 * zoom between the distance limits, ClampAngle's wrapping and the culling of far renderers.
 */
using System;
using UnityEngine;
using Xunit;

public class OrbitTests : SceneTest
{
	/// <summary>The camera after Start, aimed at the sample; the script's bounds are centred at (1, 1, 0) with size (4, 2, 2).</summary>
	private static MouseOrbitImproved Orbit()
	{
		Load(Data("sample.cgfx"));
		var orbit = new GameObject("Main Camera").AddComponent<MouseOrbitImproved>();
		orbit.Target = GameObject.Find("CGFX").transform;
		orbit.AutoSetDistance = true;
		Call(orbit, "Start");
		return orbit;
	}

	[Fact]
	public void UpdateZoomsOnceToTwiceTheLargestSizeAndPlacesTheCameraThatFarFromTheCentre()
	{
		var orbit = Orbit();
		Call(orbit, "Update");
		// The largest bounds size is 4, so the auto distance is 2 * 4 = 8.
		Assert.Equal(8, orbit.Distance);
		// The camera sits 8 back along -Z from the centre (1, 1, 0).
		Assert.Equal(new Vector3(1, 1, -8), orbit.transform.position);
		// A second Update keeps a changed distance, so the auto zoom happens once.
		orbit.Distance = 7;
		Call(orbit, "Update");
		Assert.Equal(7, orbit.Distance);
	}

	[Fact]
	public void DragBegunOutsideTheUiTurnsTheCameraWithinThePitchLimit()
	{
		var orbit = Orbit();
		// The drag must begin with a press while the pointer is outside the UI.
		Input.ButtonsPressedThisFrame.Add(0);
		Call(orbit, "Update");
		Input.ButtonsPressedThisFrame.Clear();
		Input.ButtonsHeld.Add(0);
		Input.Axes["Mouse X"] = 15;
		Input.Axes["Mouse Y"] = -50;
		Call(orbit, "Update");
		// Yaw 15 * 120 * 0.05 = 90 degrees; pitch 50 * 120 * 0.02 = 120, clamped to 80.
		var pitch = 80 * Math.PI / 180;
		Assert.Equal(new Vector3(1 - 8 * (float)Math.Cos(pitch), 1 + 8 * (float)Math.Sin(pitch), 0), orbit.transform.position);
	}

	[Fact]
	public void ScrollWheelZoomsWithinTheDistanceLimits()
	{
		var orbit = Orbit();
		// A scroll of 0.5 takes the distance from 8 to 4.
		Input.Axes["Mouse ScrollWheel"] = 0.5f;
		Call(orbit, "Update");
		Assert.Equal(4, orbit.Distance);
		Input.Axes["Mouse ScrollWheel"] = 0.9f;
		Call(orbit, "Update");
		Assert.Equal(orbit.DistanceMin, orbit.Distance);
		Input.Axes["Mouse ScrollWheel"] = -100;
		Call(orbit, "Update");
		Assert.Equal(orbit.DistanceMax, orbit.Distance);
	}

	[Fact]
	public void ClampAngleWrapsOnceThenClamps()
	{
		// -370 + 360 = -10 and 370 - 360 = 10 are in range; -740 + 360 = -380 is still out after
		// one wrap and is clamped to -20.
		Assert.Equal(-10, MouseOrbitImproved.ClampAngle(-370, -20, 80));
		Assert.Equal(10, MouseOrbitImproved.ClampAngle(370, -20, 80));
		Assert.Equal(-20, MouseOrbitImproved.ClampAngle(-740, -20, 80));
	}

	[Fact]
	public void RendererWhoseCentreLiesBeyondAutoDistanceBoundsIsLeftOut()
	{
		var orbit = Orbit();
		// Only renderers whose centre lies within 2 of the origin count towards the auto distance.
		orbit.AutoDistanceBounds = 2;
		Call(orbit, "Update");
		// The crate, centred 2.7 from the origin, is culled: centre (0, 1, 0.5), size (2, 2, 1).
		Assert.Equal(4, orbit.Distance);
		Assert.Equal(new Vector3(0, 1, -3.5f), orbit.transform.position);
	}
}
