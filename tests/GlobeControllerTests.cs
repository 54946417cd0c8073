using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The stand-in's state is static (input, Camera.main, the console), so the tests stay in one class
// and run in turn, each on a new scene from the start with what is drawn captured.
public class GlobeControllerTests {
	readonly StringWriter output = new StringWriter();
	readonly GameObject globe;

	public GlobeControllerTests() {
		Console.SetOut(output);
		globe = Program.BuildScene();
		globe.SendMessage("Start");
	}

	GlobeController Script => globe.GetComponent<GlobeController>();
	GameObject Figure => Script.innerObject;
	/// <summary>
	/// The name must match a non-public instance field; if it does not, GetField returns null and
	/// the test fails with a NullReferenceException.
	/// </summary>
	T Field<T>(string name) => (T)typeof(GlobeController).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Script);
	/// <summary>
	/// This leaves out the first entry of the script's private list and treats the rest as the
	/// flakes.
	/// </summary>
	IEnumerable<GameObject> Flakes => Field<List<GameObject>>("listMovingObjects").Skip(1);

	void Frames(int count, float x, float y, bool held) {
		for (int i = 0; i < count; i++) Program.Frame(globe, x, y, held);
	}

	// The lines printed since the last call.
	string[] Printed() {
		string[] lines = output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
		// Clearing the buffer is what keeps each call to Printed, and so each call to Gravity,
		// limited to new output.
		output.GetStringBuilder().Clear();
		return lines;
	}

	// The direction of the last magenta ray drawn: the gravity vector.
	float[] Gravity() => Printed().Last(line => line.StartsWith("ray magenta")).Split(' ', '(', ')', ',')
		.Where(word => word.Length > 0).Skip(5).Select(float.Parse).ToArray();

	[Fact]
	public void StartLogsTheFiguresSmallestExtentAndSpawnsThirtyFlakes() {
		Assert.Equal("0.2", Printed()[0]);
		Assert.Equal(30, Flakes.Count());
		foreach (var flake in Flakes) {
			Assert.Equal("SnowParticle", flake.tag);
			Assert.InRange(flake.transform.localScale.x, 0.01f, 0.05f);
			Assert.InRange(flake.transform.position.magnitude, 0, 1.6f);
		}
		// At least two different rotations must appear among the flakes.
		Assert.True(Flakes.Select(flake => flake.transform.rotation.eulerAngles).Distinct().Count() > 1);
	}

	[Fact]
	public void DraggingMovesTheGlobeToTheMouseInItsPlaneUntilReleased() {
		Frames(100, 500, 350, true);
		// The point under the mouse at the camera-to-globe distance, 10.24 here.
		Assert.Equal("(1.97, 0.99, 0.00)", globe.transform.position.ToString());
		Frames(1, 500, 350, false);
		string released = globe.transform.position.ToString();
		// Moving the mouse with the button up must leave the globe where it was released.
		Frames(10, 100, 100, false);
		Assert.Equal(released, globe.transform.position.ToString());
	}

	[Fact]
	public void AnObjectBeyondTheSphereIsPutBackOnItAndSentInwardAtMostAt20() {
		Figure.transform.position = new Vector3(2, 0, 0);
		Figure.rigidbody.velocity = new Vector3(0, 100, 0);
		// Only FixedUpdate runs here, with no Physics.Simulate, so the asserts see only the
		// script's own correction; 0.80 is the globe radius 1 less the figure's extent 0.2.
		globe.SendMessage("FixedUpdate");
		Assert.Equal("(0.80, 0.00, 0.00)", Figure.transform.position.ToString());
		Assert.Equal("(-20.00, 0.00, 0.00)", Figure.rigidbody.velocity.ToString());
	}

	[Fact]
	public void ShakingNudgesTheContentsTowardTheMouse() {
		Frames(1, 400, 300, true);
		// The button is already held from the centre, so this frame is a move of 100 pixels to the
		// right.
		Frames(1, 500, 300, true);
		Assert.True(Figure.rigidbody.velocity.x > 0.3f);
	}

	[Fact]
	public void GravityPullsTheContentsSettlesDownAndADragSwingsAndStrengthensIt() {
		Frames(1, 400, 300, false);
		Assert.Equal(Field<Vector3>("vGravity") * Time.fixedDeltaTime, Figure.rigidbody.velocity);
		Frames(600, 400, 300, false);
		Assert.Equal(new[] { 0f, -0.98f, 0f }, Gravity());
		// The drag restarts the settling, so the ray can swing away from straight down.
		for (int x = 400; x <= 800; x++) Frames(1, x, 300, true);
		Assert.True(Gravity()[0] < -1.05f);
		Frames(600, 800, 300, false);
		Assert.Equal(new[] { 0f, -0.98f, 0f }, Gravity());
	}

	[Fact]
	public void FlakesFaceTheCameraWithRotationFrozenAndTheFigureDoesNot() {
		Frames(1, 400, 300, false);
		// The flakes lie near the origin and the camera is at z = -10, so LookAt gives a yaw of
		// atan2(dx, dz) near ±180 and a pitch near 0.
		foreach (var flake in Flakes) {
			Assert.True(flake.rigidbody.freezeRotation);
			Vector3 turn = flake.transform.rotation.eulerAngles;
			Assert.True(Math.Abs(turn.y) > 170 && Math.Abs(turn.x) < 10, turn.ToString());
		}
		Assert.False(Figure.rigidbody.freezeRotation);
		// The figure's rotation is never assigned, so it stays at the default of zero.
		Assert.Equal(new Vector3(), Figure.transform.rotation.eulerAngles);
	}

	[Fact]
	public void DebugViewDrawsWhatTheScriptComputed() {
		Frames(1, 400, 300, true);
		// This drops the output of the first frame, which only presses the button.
		Printed();
		Frames(1, 500, 350, true);
		string[] frame = Printed();
		Assert.Equal(31, frame.Count(line => line.StartsWith("ray red")));
		Vector3 centre = globe.transform.position, smoothGravity = Field<Vector3>("vSmoothGravityPos");
		Assert.Equal(new[] {
			$"sphere yellow {centre} 0.20",
			$"wire sphere yellow {centre} 0.99",
			$"sphere red {smoothGravity} 0.08",
			$"sphere cyan {centre + Field<Vector3>("vGravity")} 0.05",
			$"ray cyan {centre} {smoothGravity - centre}",
			$"ray green {Figure.transform.position} {Figure.rigidbody.velocity}",
		}, frame.TakeLast(6));
	}
}
