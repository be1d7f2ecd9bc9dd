// A stand-in for the Unity engine, not Unity: the members that the scripts call, run plainly on frames that the example drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
	public struct Vector3 {
		public float x, y, z;
		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 forward => new (0, 0, 1);
		public static Vector3 back => new (0, 0, -1);
		public static Vector3 left => new (-1, 0, 0);
		public static Vector3 right => new (1, 0, 0);
		internal float magnitude => (float)Math.Sqrt (x * x + y * y + z * z);
		public static Vector3 Normalize (Vector3 v) => v.magnitude > 0 ? v * (1 / v.magnitude) : v;
		public static Vector3 operator + (Vector3 a, Vector3 b) => new (a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => a + -1 * b;
		public static Vector3 operator * (float f, Vector3 v) => new (f * v.x, f * v.y, f * v.z);
		public static Vector3 operator * (Vector3 v, float f) => f * v;
		public override string ToString () => $"({x:F1}, {y:F1}, {z:F1})";
	}

	public struct Quaternion {
		public static Quaternion identity => default;
	}

	public class Object {
		public string name;
		internal bool dying, gone;
		public static implicit operator bool (Object o) => o is not null && !o.gone;
		public override string ToString () => name + " (" + GetType () + ")";

		/// <summary>
		/// Unlike Unity, this stub accepts only a GameObject, ignores rotation, clones components
		/// shallowly without children, and makes the clone active even when the original is
		/// inactive.
		/// </summary>
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
			var o = (GameObject)original;
			var g = new GameObject (o.name + "(Clone)") { tag = o.tag, layer = o.layer };
			foreach (var c in o.components.Skip (1)) g.Add ((Component)c.MemberwiseClone ());
			g.transform.position = position;
			return g;
		}

		// Gone at the end of the frame; until then it takes no more messages.
		public static void Destroy (Object o) {
			o.dying = true;
			if (o is GameObject g) {
				g.components.ForEach (c => c.dying = true);
				foreach (Transform child in g.transform) Destroy (child.gameObject);
			}
		}

		/// <summary>
		/// Unlike Unity, passing a component throws an InvalidCastException here.
		/// </summary>
		public static void DontDestroyOnLoad (Object o) => ((GameObject)o).keep = true;
		public static T[] FindObjectsOfType<T> () where T : Object => GameObject.all.Where (g => g.active).SelectMany (g => g.components).OfType<T> ().ToArray ();
		public static T FindObjectOfType<T> () where T : Object => FindObjectsOfType<T> ().FirstOrDefault ();
	}

	public sealed class GameObject : Object {
		internal static List<GameObject> all = new ();
		internal List<Component> components = new ();
		internal bool active = true, keep;
		public string tag = "Untagged";
		public int layer;
		public readonly Transform transform;

		public GameObject (string name) {
			this.name = name;
			transform = AddComponent<Transform> ();
			all.Add (this);
		}

		public GameObject gameObject => this;
		public T AddComponent<T> () where T : Component, new () => Add (new T ());
		public T GetComponent<T> () => components.OfType<T> ().FirstOrDefault ();
		/// <summary>
		/// Unlike Unity, only this object's own flag changes: children stay findable, and no
		/// OnEnable or OnDisable is sent.
		/// </summary>
		public void SetActive (bool value) => active = value;

		internal T Add<T> (T c) where T : Component {
			c.gameObject = this;
			c.name = name;
			if (c is MonoBehaviour b) b.awake = b.started = false;
			components.Add (c);
			return c;
		}

		public static GameObject Find (string name) => all.FirstOrDefault (g => g.active && g.name == name);
		public static GameObject[] FindGameObjectsWithTag (string tag) => all.Where (g => g.active && g.tag == tag).ToArray ();
		public static GameObject FindGameObjectWithTag (string tag) => FindGameObjectsWithTag (tag).FirstOrDefault ();
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public T GetComponent<T> () => gameObject.GetComponent<T> ();
	}

	// Positions are world positions; a child keeps its offset from its parent.
	public class Transform : Component, IEnumerable {
		internal List<Transform> children = new ();
		Transform up;
		Vector3 offset;

		public Vector3 position {
			get => up is null ? offset : up.position + offset;
			set => offset = up is null ? value : value - up.position;
		}

		public Transform parent {
			get => up;
			set {
				var world = position;
				up?.children.Remove (this);
				up = value;
				up?.children.Add (this);
				position = world;
			}
		}

		public int childCount => children.Count;
		public IEnumerator GetEnumerator () => children.ToArray ().GetEnumerator ();
	}

	public class MonoBehaviour : Component {
		internal bool awake, started;
		public void Invoke (string method, float time) => Engine.invokes.Add ((this, method, Time.time + time, 0));
		public void InvokeRepeating (string method, float time, float repeatRate) => Engine.invokes.Add ((this, method, Time.time + time, repeatRate));
		public void CancelInvoke (string method) => Engine.invokes.RemoveAll (i => i.behaviour == this && i.method == method);
		internal void Send (string message, params object[] args) => GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (this, args);
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
	}

	// A sphere.
	public class Collider : Component {
		public float radius = 0.5f;
	}

	// Looks straight down the y axis, the top of the screen toward +z.
	public class Camera : Component {
		public float fieldOfView = 60, aspect = 1;
		/// <summary>
		/// Unlike Unity, which wants the MainCamera tag, this returns the first active Camera
		/// whatever its tag.
		/// </summary>
		public static Camera main => FindObjectOfType<Camera> ();

		public Vector3 ViewportToWorldPoint (Vector3 position) {
			float half = position.z * (float)Math.Tan (fieldOfView * Math.PI / 360);
			return transform.position + new Vector3 ((2 * position.x - 1) * half * aspect, -position.z, (2 * position.y - 1) * half);
		}
	}

	public class AudioClip : Object { }
	public class Sprite : Object { }

	public class SpriteRenderer : Component {
		public Sprite sprite;
	}

	public class AudioSource : Component {
		public AudioClip clip;
		public bool loop;
		public bool isPlaying { get; private set; }
		public void Play () => isPlaying = true;
		public void Stop () => isPlaying = false;
		/// <summary>
		/// This body is empty, so unlike Unity no sound plays.
		/// </summary>
		public static void PlayClipAtPoint (AudioClip clip, Vector3 position) { }
	}

	public enum KeyCode { Space, LeftArrow, RightArrow, UpArrow, DownArrow }

	public static class Input {
		internal static HashSet<KeyCode> held = new (), before = new ();
		public static bool GetKey (KeyCode key) => held.Contains (key);
		public static bool GetKeyDown (KeyCode key) => held.Contains (key) && !before.Contains (key);
		public static bool GetKeyUp (KeyCode key) => before.Contains (key) && !held.Contains (key);
	}

	public static class Time {
		public static float deltaTime, timeSinceLevelLoad;
		internal static float time;
	}

	public static class Random {
		static System.Random random = new ();
		public static float value => (float)random.NextDouble ();
		/// <summary>
		/// Unlike Unity's float Range, which can return max, this stays below max because
		/// NextDouble is below 1.
		/// </summary>
		public static float Range (float min, float max) => min + (max - min) * value;
	}

	public static class Mathf {
		public static int RoundToInt (float f) => (int)Math.Round (f);
	}

	public static class Debug {
		public static void Log (object message) => Console.Error.WriteLine (message);
		public static void LogError (object message) => Log (message);
	}

	public static class Gizmos {
		public static void DrawWireSphere (Vector3 center, float radius) { }
	}

	public static class Physics {
		internal static HashSet<(int, int)> ignored = new ();
		public static void IgnoreLayerCollision (int layer1, int layer2) {
			ignored.Add ((layer1, layer2));
			ignored.Add ((layer2, layer1));
		}
	}

	public static class Application {
		public static event Action quitting;
		/// <summary>
		/// Unlike Unity, the application does not close here; only the event is raised.
		/// </summary>
		public static void Quit () => quitting?.Invoke ();
	}

	// What Unity does each frame, in its order.
	public static class Engine {
		internal static List<(MonoBehaviour behaviour, string method, float time, float repeatRate)> invokes = new ();
		static HashSet<(Collider, Collider)> touching = new ();

		public static void Frame (float deltaTime, params KeyCode[] keys) {
			Input.before = Input.held;
			Input.held = new (keys);
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.timeSinceLevelLoad += deltaTime;
			Begin ();
			foreach (var body in Object.FindObjectsOfType<Rigidbody> ()) body.transform.position += body.velocity * deltaTime;
			Triggers ();
			foreach (var b in Object.FindObjectsOfType<MonoBehaviour> ()) if (!b.dying && b.started) b.Send ("Update");
			foreach (var i in invokes.ToArray ()) if (i.time <= Time.time && invokes.Remove (i) && !i.behaviour.dying) {
				if (i.repeatRate > 0) invokes.Add ((i.behaviour, i.method, i.time + i.repeatRate, i.repeatRate));
				i.behaviour.Send (i.method);
			}
			End ();
			if (SceneManager.pending >= 0) Load ();
		}

		// Awake, then Start, until every behaviour has started.
		static void Begin () {
			for (var fresh = New (); fresh.Length > 0; fresh = New ()) {
				Wake ();
				foreach (var b in fresh) if (!b.dying) {
					b.started = true;
					b.Send ("Start");
				}
			}
		}

		static void Wake () {
			foreach (var b in Object.FindObjectsOfType<MonoBehaviour> ()) if (!b.awake && !b.dying) {
				b.awake = true;
				b.Send ("Awake");
			}
		}

		static MonoBehaviour[] New () => Object.FindObjectsOfType<MonoBehaviour> ().Where (b => !b.started && !b.dying).ToArray ();

		// Both get OnTriggerEnter when two spheres start to overlap.
		static void Triggers () {
			var colliders = Object.FindObjectsOfType<Collider> ();
			var now = new List<(Collider, Collider)> ();
			for (int i = 0; i < colliders.Length; i++)
				for (int j = i + 1; j < colliders.Length; j++) {
					Collider a = colliders[i], b = colliders[j];
					// Unlike Unity, neither object needs a Rigidbody or a trigger flag to get
					// OnTriggerEnter.
					if (!Physics.ignored.Contains ((a.gameObject.layer, b.gameObject.layer)) && (a.transform.position - b.transform.position).magnitude < a.radius + b.radius) now.Add ((a, b));
				}
			foreach (var (a, b) in now) if (!touching.Contains ((a, b)) && !a.dying && !b.dying) {
				Hit (a, b);
				Hit (b, a);
			}
			touching = new (now);
		}

		static void Hit (Collider c, Collider other) {
			foreach (var b in c.gameObject.components.OfType<MonoBehaviour> ().ToArray ()) b.Send ("OnTriggerEnter", other);
		}

		static void End () {
			foreach (var g in GameObject.all.ToArray ()) {
				foreach (var c in g.components.Where (c => c.dying).ToArray ()) {
					c.gone = true;
					g.components.Remove (c);
				}
				if (g.dying) {
					g.gone = true;
					GameObject.all.Remove (g);
					g.transform.parent?.children.Remove (g.transform);
				}
			}
		}

		static void Load () {
			int index = SceneManager.pending;
			SceneManager.pending = -1;
			foreach (var g in GameObject.all.Where (g => !g.keep).ToArray ()) Object.Destroy (g);
			End ();
			SceneManager.active = new Scene { name = SceneManager.buildList[index].name, buildIndex = index };
			Time.timeSinceLevelLoad = 0;
			SceneManager.buildList[index].build ();
			Wake ();
			foreach (var b in Object.FindObjectsOfType<MonoBehaviour> ()) if (!b.dying) b.Send ("OnLevelWasLoaded", index);
			Begin ();
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}
}

namespace UnityEngine.SceneManagement {
	public struct Scene {
		public string name;
		public int buildIndex;
	}

	public static class SceneManager {
		// The build list: each scene's name and the code that builds it.
		public static readonly List<(string name, Action build)> buildList = new ();
		internal static Scene active;
		internal static int pending = -1;
		public static Scene GetActiveScene () => active;
		/// <summary>
		/// An unknown name gives index -1, so nothing loads and, unlike Unity, no error is logged.
		/// </summary>
		public static void LoadScene (string name) => LoadScene (buildList.FindIndex (s => s.name == name));
		public static void LoadScene (int buildIndex) => pending = buildIndex;
	}
}
