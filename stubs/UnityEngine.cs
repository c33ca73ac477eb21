// A plain stand-in for the Unity engine: only the members that src/ calls. PlayerLoop runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageWriteSharp;
using UnityEngine.VR;
using N = System.Numerics.Vector3;
using Q = System.Numerics.Quaternion;

namespace UnityEngine {

	public static class PlayerLoop {

		public static Action[] scenes;
		public static bool quit;
		internal static List<Component> all = new List<Component> ();
		internal static List<IEnumerator> routines = new List<IEnumerator> ();

		// One line of input words: Name (pressed), Name=v (an axis), Node=x,y,z[,ex,ey,ez] (tracking).
		public static void Frame (string line) {
			Input.axes.Clear ();
			foreach (string word in line.Split (' ', StringSplitOptions.RemoveEmptyEntries)) {
				string[] pair = word.Split ('=');
				VRNode node;
				if (pair.Length == 1)
					Input.axes[word] = 1;
				else if (Enum.TryParse (pair[0], out node)) {
					float[] v = pair[1].Split (',').Select (float.Parse).ToArray ();
					InputTracking.positions[(int)node] = new Vector3 (v[0], v[1], v[2]);
					if (v.Length > 3)
						InputTracking.angles[(int)node] = new Vector3 (v[3], v[4], v[5]);
					VRDevice.isPresent = true;
				}
				else
					Input.axes[pair[0]] = float.Parse (pair[1]);
			}
			foreach (Component c in all.ToArray ())
				if (c && !c.started) {
					c.started = true;
					Call (c, "Start");
				}
			if (VRDevice.isPresent) {
				Camera.main.transform.localPosition = InputTracking.GetLocalPosition (VRNode.Head);
				Camera.main.transform.localRotation = InputTracking.GetLocalRotation (VRNode.Head);
			}
			Each ("FixedUpdate");
			foreach (Rigidbody r in all.OfType<Rigidbody> ())
				if (r)
					r.Step ();
			Each ("Update");
			foreach (IEnumerator e in routines.ToArray ())
				if (!e.MoveNext ())
					routines.Remove (e);
		}

		static void Each (string method) {
			foreach (Component c in all.ToArray ())
				if (c)
					Call (c, method);
		}

		internal static void Call (Component c, string method) {
			c.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (c, null);
		}
	}

	public class Object {
		internal bool gone;
		public static implicit operator bool (Object o) { return o != null && !o.gone; }
		/// <summary>
		/// Marks objects gone at once, unlike Unity, which destroys them at the end of the frame.
		/// </summary>
		public static void Destroy (Object o) {
			o.gone = true;
			if (o is GameObject)
				foreach (Component c in ((GameObject)o).transform.GetComponentsInChildren<Component> ())
					c.gone = c.gameObject.gone = true;
		}
		public static void DestroyObject (Object o) { Destroy (o); }
	}

	public class GameObject : Object {
		public string name;
		public Transform transform;
		internal List<Component> components = new List<Component> ();
		public GameObject (string name = "") {
			this.name = name;
			transform = AddComponent<Transform> ();
		}
		public T AddComponent<T> () where T : Component, new () {
			T c = new T ();
			c.gameObject = this;
			components.Add (c);
			PlayerLoop.all.Add (c);
			PlayerLoop.Call (c, "Awake");
			return c;
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		internal bool started;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T> () { return gameObject.components.OfType<T> ().FirstOrDefault (); }
		public T[] GetComponentsInChildren<T> () {
			return gameObject.components.OfType<T> ().Concat (transform.children.SelectMany (t => t.GetComponentsInChildren<T> ())).ToArray ();
		}
	}

	public class MonoBehaviour : Component {
		/// <summary>
		/// Unity runs a coroutine to its first yield at once; here its first step waits for the end
		/// of the next Frame.
		/// </summary>
		public void StartCoroutine (IEnumerator routine) { PlayerLoop.routines.Add (routine); }
	}

	public class SerializeField : Attribute {}
	public class WaitForEndOfFrame {}

	public class Transform : Component {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.Euler (0, 0, 0);
		public Vector3 localScale = new Vector3 (1, 1, 1);
		internal List<Transform> children = new List<Transform> ();
		Transform up;

		public Transform parent { get { return up; } set { SetParent (value); } }
		internal N scale { get { return up == null ? (N)localScale : up.scale * localScale; } }
		public Vector3 position {
			get { return up == null ? localPosition : up.position + up.rotation * (up.scale * localPosition); }
			set { localPosition = up == null ? (N)value : N.Transform (value - up.position, Q.Conjugate (up.rotation.q)) / up.scale; }
		}
		public Quaternion rotation {
			get { return up == null ? localRotation : up.rotation * localRotation; }
			set { localRotation = up == null ? value : new Quaternion (Q.Conjugate (up.rotation.q) * value.q); }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public void SetParent (Transform p) {
			Vector3 pos = position;
			Quaternion rot = rotation;
			N s = scale;
			if (up != null)
				up.children.Remove (this);
			up = p;
			if (p != null) {
				p.children.Add (this);
				s /= p.scale;
			}
			localScale = s;
			position = pos;
			rotation = rot;
		}
		public Vector3 TransformDirection (Vector3 direction) { return rotation * direction; }
		public void Rotate (float x, float y, float z) { localRotation = localRotation * Quaternion.Euler (x, y, z); }
		public void RotateAround (Vector3 point, Vector3 axis, float angle) {
			Quaternion turn = new Quaternion (Q.CreateFromAxisAngle (axis, angle * Quaternion.Radians));
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}
		public Transform GetChild (int index) { return children[index]; }
		public IEnumerator GetEnumerator () { return children.GetEnumerator (); }
	}

	public struct Vector2 {
		public float x, y;
	}

	public struct Vector3 {
		public float x, y, z;
		public static readonly Vector3 zero = new Vector3 (0, 0, 0), up = new Vector3 (0, 1, 0), forward = new Vector3 (0, 0, 1);
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public float magnitude { get { return ((N)this).Length (); } }
		public static float Distance (Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 operator + (Vector3 a, Vector3 b) { return (N)a + (N)b; }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return (N)a - (N)b; }
		public static Vector3 operator * (Vector3 a, float f) { return (N)a * f; }
		public static Vector3 operator / (Vector3 a, float f) { return (N)a / f; }
		public static implicit operator N (Vector3 v) { return new N (v.x, v.y, v.z); }
		public static implicit operator Vector3 (N v) { return new Vector3 (v.X, v.Y, v.Z); }
		public override string ToString () { return string.Format ("({0:0.00}, {1:0.00}, {2:0.00})", x, y, z); }
	}

	public struct Quaternion {
		internal const float Radians = MathF.PI / 180;
		internal Q q;
		internal Quaternion (Q q) { this.q = q; }
		// Unity's order: z, then x, then y.
		public static Quaternion Euler (float x, float y, float z) { return new Quaternion (Q.CreateFromYawPitchRoll (y * Radians, x * Radians, z * Radians)); }
		public Vector3 eulerAngles {
			get {
				Vector3 f = this * Vector3.forward, r = this * new Vector3 (1, 0, 0), u = this * Vector3.up;
				return new Vector3 (Degrees (MathF.Asin (Math.Clamp (-f.y, -1, 1))), Degrees (MathF.Atan2 (f.x, f.z)), Degrees (MathF.Atan2 (r.y, u.y)));
			}
		}
		static float Degrees (float angle) { return (angle / Radians + 360) % 360; }
		public static Quaternion operator * (Quaternion a, Quaternion b) { return new Quaternion (a.q * b.q); }
		public static Vector3 operator * (Quaternion a, Vector3 v) { return N.Transform (v, a.q); }
	}

	public struct Rect {
		public Rect (float x, float y, float width, float height) {}
	}

	public struct Bounds {
		public Vector3 size;
		public Vector3 extents { get { return size * 0.5f; } }
	}

	/// <summary>
	/// No mass and no gravity here, unlike Unity's default Rigidbody; Step moves it by one fixed
	/// 0.02 s step per Frame.
	/// </summary>
	public class Rigidbody : Component {
		public float drag;
		internal Vector3 velocity;
		public void AddForce (Vector3 force) { velocity += force * 0.02f; }
		internal void Step () {
			velocity *= MathF.Max (0, 1 - drag * 0.02f);
			transform.position += velocity * 0.02f;
		}
	}

	public class Camera : Component {
		public int pixelWidth = 640, pixelHeight = 480;
		public float fieldOfView = 60;
		public RenderTexture targetTexture;
		/// <summary>
		/// Takes the first live Camera, unlike Unity, which returns the one tagged MainCamera.
		/// </summary>
		public static Camera main { get { return PlayerLoop.all.OfType<Camera> ().FirstOrDefault (c => c); } }
		/// <summary>
		/// Draws nothing here, unlike Unity.
		/// </summary>
		public void Render () {}
	}

	public class MeshRenderer : Component {
		public Bounds bounds { get { return new Bounds { size = transform.scale }; } }
	}

	public enum KeyCode { P }

	public static class Input {
		internal static Dictionary<string, float> axes = new Dictionary<string, float> ();
		public static float GetAxis (string name) { return axes.GetValueOrDefault (name); }
		/// <summary>
		/// True on every frame whose line names the button, unlike Unity, which is true only on the
		/// frame of the press.
		/// </summary>
		public static bool GetButtonDown (string name) { return GetAxis (name) != 0; }
		public static bool GetKeyDown (KeyCode key) { return GetButtonDown (key.ToString ()); }
		public static bool GetMouseButtonDown (int button) { return GetButtonDown ("Mouse" + button); }
	}

	public static class Time {
		/// <summary>
		/// Fixed here, unlike Unity, which measures each frame's time.
		/// </summary>
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
	}

	public static class QualitySettings {
		public static float shadowDistance = 150;
	}

	public static class Application {
		public static string dataPath = "Data";
		public static void Quit () { PlayerLoop.quit = true; }
	}

	public class RenderTexture : Object {
		public static RenderTexture active;
		public RenderTexture (int width, int height, int depth) {}
	}

	public enum TextureFormat { RGB24 }

	public class Texture2D : Object {
		int width, height;
		public Texture2D (int width, int height, TextureFormat format, bool mipmap) {
			this.width = width;
			this.height = height;
		}
		/// <summary>
		/// Copies nothing here, so EncodeToPNG writes a blank image of the texture's size, unlike
		/// Unity.
		/// </summary>
		public void ReadPixels (Rect source, int x, int y) {}
		public byte[] EncodeToPNG () {
			MemoryStream png = new MemoryStream ();
			new ImageWriter ().WritePng (new byte[width * height * 3], width, height, ColorComponents.RedGreenBlue, png);
			return png.ToArray ();
		}
	}
}

namespace UnityEngine.VR {

	public enum VRNode { Head, LeftHand, RightHand }

	public static class InputTracking {
		internal static Vector3[] positions = new Vector3[3], angles = new Vector3[3];
		static Vector3 origin;
		public static void Recenter () { origin = positions[(int)VRNode.Head]; }
		public static Vector3 GetLocalPosition (VRNode node) { return positions[(int)node] - origin; }
		public static Quaternion GetLocalRotation (VRNode node) {
			Vector3 e = angles[(int)node];
			return Quaternion.Euler (e.x, e.y, e.z);
		}
	}

	public static class VRDevice {
		public static bool isPresent;
	}

	public static class VRSettings {
		public static bool showDeviceView;
	}
}

namespace UnityEngine.SceneManagement {

	public static class SceneManager {
		/// <summary>
		/// Loads the scene at once, unlike Unity, which completes the load in the next frame.
		/// </summary>
		public static void LoadScene (int index) {
			foreach (Component c in PlayerLoop.all)
				Object.Destroy (c.gameObject);
			PlayerLoop.all.Clear ();
			PlayerLoop.routines.Clear ();
			PlayerLoop.scenes[index] ();
		}
	}
}
