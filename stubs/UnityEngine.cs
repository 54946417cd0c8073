// Stand-in for the Unity engine, which is not rebuilt: only what src/GlobeController.cs calls and
// example/Program.cs needs. Bodies move by velocity alone (no gravity, no collisions); draws print lines.
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 up => new Vector3(0, 1, 0);
		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => System.MathF.Sqrt(sqrMagnitude);
		public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : new Vector3();
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		/// <summary>
		/// Each component must match exactly here, whereas Unity's == also treats nearly equal
		/// vectors as equal.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object other) => other is Vector3 v && v == this;
		public override int GetHashCode() => (x, y, z).GetHashCode();
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime) {
			return new Vector3(Mathf.SmoothDamp(current.x, target.x, ref currentVelocity.x, smoothTime),
				Mathf.SmoothDamp(current.y, target.y, ref currentVelocity.y, smoothTime),
				Mathf.SmoothDamp(current.z, target.z, ref currentVelocity.z, smoothTime));
		}
		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
	}

	public struct Quaternion {
		/// <summary>
		/// This holds the Euler angles exactly as given, so they may be negative or past 360; Unity
		/// stores a four-component rotation and reports eulerAngles in the range 0 to 360.
		/// </summary>
		public Vector3 eulerAngles;
		public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
	}

	public static class Mathf {
		public const float PI = System.MathF.PI;
		public static float Min(float a, float b) => System.MathF.Min(a, b);
		public static float Abs(float f) => System.MathF.Abs(f);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
		public static float Atan2(float y, float x) => System.MathF.Atan2(y, x);
		public static float Cos(float f) => System.MathF.Cos(f);
		public static float Sin(float f) => System.MathF.Sin(f);
		// A critically damped spring toward target, solved exactly over one fixed step.
		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) {
			// This steps by Time.fixedDeltaTime with an exact exponential, no speed cap and no
			// overshoot guard; Unity's version steps by Time.deltaTime by default, approximates
			// the exponential and stops at the target instead of passing it.
			float omega = 2 / smoothTime, step = Time.fixedDeltaTime, change = current - target;
			float decay = System.MathF.Exp(-omega * step), temp = (currentVelocity + omega * change) * step;
			currentVelocity = (currentVelocity - omega * temp) * decay;
			return target + (change + temp) * decay;
		}
		// The same for angles in degrees, going the short way round.
		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime) {
			float delta = ((target - current) % 360 + 540) % 360 - 180;
			return SmoothDamp(current, current + delta, ref currentVelocity, smoothTime);
		}
	}

	public static class Time {
		public static float fixedDeltaTime = 0.02f;
	}

	public static class Random {
		static readonly System.Random source = new System.Random();
		/// <summary>
		/// This can return 0 but never 1, while Unity's value includes 1.
		/// </summary>
		public static float value => (float)source.NextDouble();
	}

	public struct Color {
		string name;
		public static Color yellow => new Color { name = "yellow" };
		public static Color red => new Color { name = "red" };
		public static Color cyan => new Color { name = "cyan" };
		public static Color green => new Color { name = "green" };
		public static Color magenta => new Color { name = "magenta" };
		public override string ToString() => name;
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
	}

	public static class Debug {
		public static void Log(object message) => System.Console.WriteLine(message);
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) => System.Console.WriteLine($"ray {color} {start} {dir}");
	}

	public static class Gizmos {
		public static Color color;
		public static void DrawSphere(Vector3 center, float radius) => Draw("sphere", center, radius);
		public static void DrawWireSphere(Vector3 center, float radius) => Draw("wire sphere", center, radius);
		public static void DrawRay(Ray ray) => Debug.DrawRay(ray.origin, ray.direction, color);
		static void Draw(string shape, Vector3 center, float radius) {
			System.Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3:F2}", shape, color, center, radius));
		}
	}

	public static class Input {
		public static Vector3 mousePosition;
		static bool held, down, up;
		// The button goes down or up where it differs from the last frame.
		public static void SetMouse(Vector3 position, bool leftHeld) {
			mousePosition = position;
			down = leftHeld && !held;
			up = held && !leftHeld;
			held = leftHeld;
		}
		/// <summary>
		/// Only button 0 ever reports a press or release here, while Unity also reports buttons 1
		/// and 2.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && down;
		public static bool GetMouseButtonUp(int button) => button == 0 && up;
	}

	public class Object {
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var prefab = (GameObject)original;
			var copy = new GameObject { tag = prefab.tag };
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.transform.localScale = prefab.transform.localScale;
			foreach (var component in prefab.components) {
				var clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				copy.components.Add(clone);
			}
			return copy;
		}
	}

	public class GameObject : Object {
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public Transform transform = new Transform();
		public string tag = "Untagged";
		public GameObject() { all.Add(this); }
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public T GetComponent<T>() where T : Component {
			foreach (var component in components)
				if (component is T found) return found;
			return null;
		}
		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}
		public void SendMessage(string methodName) {
			foreach (var component in components.ToArray())
				component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public Rigidbody rigidbody => gameObject.rigidbody;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component { }

	public class Transform {
		public Vector3 position, localScale = new Vector3(1, 1, 1);
		public Quaternion rotation;
		// Turns +z to the point: yaw about y, pitch about x.
		public void LookAt(Vector3 worldPosition) {
			Vector3 d = worldPosition - position;
			float degrees = 180 / Mathf.PI;
			rotation = Quaternion.Euler(-Mathf.Atan2(d.y, System.MathF.Sqrt(d.x * d.x + d.z * d.z)) * degrees, Mathf.Atan2(d.x, d.z) * degrees, 0);
		}
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public bool freezeRotation;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		/// <summary>
		/// This moves the body at once, while Unity applies MovePosition during the next physics
		/// step.
		/// </summary>
		public void MovePosition(Vector3 position) => this.position = position;
	}

	public struct Bounds {
		public Vector3 extents;
	}

	public abstract class Collider : Component {
		public abstract Bounds bounds { get; }
	}

	public class SphereCollider : Collider {
		public float radius = 0.5f;
		public override Bounds bounds => new Bounds { extents = transform.localScale * radius };
	}

	// Looks along +z, on an 800 x 600 pixel screen with a 60 degree vertical field of view.
	public class Camera : Component {
		public static Camera main;
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			float perPixel = 2 * position.z * System.MathF.Tan(Mathf.PI / 6) / 600;
			return transform.position + new Vector3((position.x - 400) * perPixel, (position.y - 300) * perPixel, position.z);
		}
	}

	public static class Physics {
		public static void Simulate(float step) {
			foreach (var gameObject in GameObject.all) {
				var body = gameObject.rigidbody;
				if (body != null) body.position += body.velocity * step;
			}
		}
	}
}
