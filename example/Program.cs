// The start: plays the engine's part for src/GlobeController.cs on the stand-in in stubs/. It builds
// the scene, calls Start, then runs one frame for each line `x y button` read on standard input.
using System;
using UnityEngine;

public static class Program {
	// Builds the scene the script expects and returns the globe, which carries the GlobeController.
	public static GameObject BuildScene() {
		Camera.main = new GameObject().AddComponent<Camera>();
		Camera.main.transform.position = new Vector3(0, 0, -10);
		Input.SetMouse(new Vector3(), false);
		var globe = new GameObject();
		globe.AddComponent<SphereCollider>().radius = 1;
		globe.AddComponent<Rigidbody>();
		var script = globe.AddComponent<GlobeController>();
		// No parent transforms here: the inner globe is the glass itself.
		script.snowGlobe = script.innerGlobe = globe;
		script.innerObject = new GameObject();
		script.innerObject.AddComponent<SphereCollider>().radius = 0.5f;
		script.innerObject.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
		script.innerObject.AddComponent<Rigidbody>();
		script.snowParticle = new GameObject { tag = "SnowParticle" };
		script.snowParticle.AddComponent<SphereCollider>();
		script.snowParticle.AddComponent<Rigidbody>();
		return globe;
	}

	// One frame as the engine runs it, the mouse at pixel (x, y) with the left button held or not.
	public static void Frame(GameObject globe, float x, float y, bool held) {
		Input.SetMouse(new Vector3(x, y, 0), held);
		globe.SendMessage("Update");
		globe.SendMessage("FixedUpdate");
		Physics.Simulate(Time.fixedDeltaTime);
		globe.SendMessage("OnDrawGizmos");
	}

	static void Main() {
		var globe = BuildScene();
		globe.SendMessage("Start");
		string line;
		for (int frame = 1; (line = Console.ReadLine()) != null; frame++) {
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			Console.WriteLine("frame " + frame);
			Frame(globe, float.Parse(words[0]), float.Parse(words[1]), words[2] == "1");
		}
	}
}
