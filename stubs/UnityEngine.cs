// Stand-in for the Unity engine (UnityEngine): the objects, components and values that the game's
// scripts use, and Engine, which plays the engine's part: a frame loop in simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// The frame loop. Each frame starts the behaviours that are new and active, calls their Update,
	/// then resumes the coroutines that are due; the host presses keys and steps time.
	public static class Engine
	{
		/// <summary>
		/// Every frame advances time by exactly this step, whereas Unity's frame time follows the
		/// real frame rate. A Run of one second is therefore 30 frames.
		/// </summary>
		public const float frameTime = 1f / 30;
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static int frame;

		public static void Run(float seconds)
		{
			for (float t = 0; t < seconds - 0.001f; t += frameTime)
				Frame();
		}

		public static void Frame()
		{
			frame++;
			Time.deltaTime = frameTime;
			Time.time += frameTime;
			foreach (var b in behaviours.ToArray())
				if (b.isActiveAndEnabled && !b.started)
				{
					b.started = true;
					Call(b, "Start");
				}
			foreach (var b in behaviours.ToArray())
				if (b.isActiveAndEnabled && b.started)
					Call(b, "Update");
			foreach (var c in coroutines.ToArray())
				c.Resume();
			coroutines.RemoveAll(c => c.done);
			behaviours.RemoveAll(b => b.gameObject.destroyed);
			Input.down.Clear();
		}

		/// Destroys every object and starts time again, for a new world.
		public static void Reset()
		{
			foreach (var b in behaviours.ToArray())
				b.gameObject.Destroy();
			behaviours.Clear();
			coroutines.Clear();
			Time.time = 0;
		}

		/// Calls a message method such as Start or OnDestroy, private ones too, as the engine does.
		internal static void Call(object target, string method)
		{
			for (var type = target.GetType(); type != null; type = type.BaseType)
			{
				var m = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null)
				{
					m.Invoke(target, null);
					return;
				}
			}
		}
	}

	public class Object
	{
		public string name;

		/// Destroys a game object with its children at once, where the engine waits for the frame's end.
		public static void Destroy(Object obj) => ((GameObject)obj).Destroy();

		/// <summary>
		/// Only behaviours are searched, and those on inactive objects are included. Unity's
		/// FindObjectsOfType also finds other components, such as transforms, and leaves out those
		/// on inactive objects.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object =>
			Engine.behaviours.Where(b => !b.gameObject.destroyed).OfType<T>().ToArray();
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool destroyed;
		bool active = true;

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			transform = AddComponent<RectTransform>();
		}

		public Transform transform { get; }
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		/// <summary>
		/// Only the flag changes. Unity would also call OnEnable or OnDisable on the object's
		/// scripts.
		/// </summary>
		public void SetActive(bool value) => active = value;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (c is Behaviour b)
			{
				Engine.behaviours.Add(b);
				// Awake runs at once even when the object is inactive. Unity waits until the
				// object first becomes active.
				Engine.Call(b, "Awake");
			}
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		/// Searches this object whatever its own state, and its children unless they are inactive.
		void Collect<T>(List<T> found, bool includeInactive)
		{
			found.AddRange(components.OfType<T>());
			foreach (Transform child in transform)
				if (includeInactive || child.gameObject.activeSelf)
					child.gameObject.Collect(found, includeInactive);
		}

		internal void Destroy()
		{
			if (destroyed)
				return;
			transform.SetParent(null, false);
			DestroyTree();
		}

		void DestroyTree()
		{
			destroyed = true;
			foreach (Transform child in transform)
				child.gameObject.DestroyTree();
			foreach (var c in components.OfType<Behaviour>())
				Engine.Call(c, "OnDestroy");
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
		internal bool started;
		public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine(this, routine);
			Engine.coroutines.Add(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine) => routine.done = true;
	}

	/// Runs to its first yield when started, then resumes each frame, or once its wait is over; it
	/// ends when its behaviour's object is destroyed or made inactive.
	public class Coroutine
	{
		readonly MonoBehaviour owner;
		readonly IEnumerator routine;
		readonly int startFrame = Engine.frame;
		float wakeAt;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			Step();
		}

		internal void Resume()
		{
			if (done || startFrame == Engine.frame)
				return;
			// Setting enabled to false on the behaviour also ends its coroutines here. In Unity,
			// coroutines keep running on a disabled script and stop only when its object is
			// deactivated or destroyed.
			if (!owner.isActiveAndEnabled)
				done = true;
			else if (Time.time + 0.0001f >= wakeAt)
				Step();
		}

		void Step()
		{
			if (!routine.MoveNext())
				done = true;
			else
				wakeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
		}
	}

	public class WaitForSeconds
	{
		public readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	/// Position, scale and rotation under a parent; a world position adds the parents' positions and
	/// scales (rotation is kept but not applied to children).
	public class Transform : Component, IEnumerable
	{
		readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;

		public Transform parent { get; private set; }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public void SetParent(Transform newParent) => SetParent(newParent, true);

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			var world = position;
			parent?.children.Remove(this);
			parent = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
				localPosition = newParent == null ? world : newParent.InverseTransformPoint(world);
		}

		public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
		public Vector3 position => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 d = point - position, s = lossyScale;
			return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
		}
	}

	/// Every transform is one of these. Its rect is its size about its pivot; once offsetMin or
	/// offsetMax is set it stretches over its parent, less those offsets.
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		Vector2 min, max;
		bool stretched;

		public Vector2 offsetMin { get => min; set { min = value; stretched = true; } }
		public Vector2 offsetMax { get => max; set { max = value; stretched = true; } }

		public Rect rect
		{
			get
			{
				var size = sizeDelta;
				if (stretched && parent is RectTransform p)
					size = new Vector2(p.rect.width + max.x - min.x, p.rect.height + max.y - min.y);
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero => new Vector2(0, 0);
		public override string ToString() => $"({x:0.##}, {y:0.##})";
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 one => new Vector3(1, 1, 1);
		public static Vector3 right => new Vector3(1, 0, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
		public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		/// <summary>
		/// Channels are compared exactly here, whereas Unity's Color equality allows a tiny
		/// tolerance.
		/// </summary>
		public static bool operator ==(Color c, Color d) => c.r == d.r && c.g == d.g && c.b == d.b && c.a == d.a;
		public static bool operator !=(Color c, Color d) => !(c == d);
		public override bool Equals(object o) => o is Color c && c == this;
		public override int GetHashCode() => (r, g, b, a).GetHashCode();
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public static float Abs(float f) => Math.Abs(f);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Clamp01(float f) => Math.Clamp(f, 0, 1);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
		public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime => deltaTime;
		public static float time { get; internal set; }
	}

	public enum KeyCode { None, Escape = 27 }

	public static class Input
	{
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);

		/// The host presses a key: GetKeyDown answers true for it during the next frame.
		public static void Press(KeyCode key) => down.Add(key);
	}

	public enum ScreenOrientation { Unknown, Portrait, LandscapeLeft }

	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("error: " + message);
	}

	/// Reads Resources/<path>.* beside the build: png as Texture2D (its size from the header), wav as
	/// AudioClip, any other file as TextAsset. A view registered under the path is built afresh,
	/// standing in for loading a prefab and instantiating it. Missing: null.
	public static class Resources
	{
		static readonly Dictionary<string, Func<GameObject>> views = new Dictionary<string, Func<GameObject>>();

		public static void Register(string path, Func<GameObject> build) => views[path] = build;

		public static Object Load(string path, Type type) => Load(path);

		public static Object Load(string path)
		{
			if (views.TryGetValue(path, out var build))
				return build();
			var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			var name = Path.GetFileName(path);
			var file = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").FirstOrDefault() : null;
			if (file == null)
				return null;
			var bytes = File.ReadAllBytes(file);
			switch (Path.GetExtension(file))
			{
				case ".png":
					return new Texture2D(BigEndian(bytes, 16), BigEndian(bytes, 20)) { name = name };
				case ".wav":
					return new AudioClip { name = name, length = (bytes.Length - 44) / (float)BitConverter.ToInt32(bytes, 28) };
				default:
					return new TextAsset { name = name, text = File.ReadAllText(file) };
			}
		}

		static int BigEndian(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
	}

	public class TextAsset : Object
	{
		public string text;
	}

	public class Texture2D : Object
	{
		public readonly int width, height;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		public Rect rect;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture.name };
	}

	public class AudioClip : Object
	{
		public float length;
	}

	/// Plays its clip from the time Play is called for the clip's length.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		float startedAt = float.NegativeInfinity;

		public void Play() => startedAt = Time.time;
		public void Stop() => startedAt = float.NegativeInfinity;
		public bool isPlaying => clip != null && Time.time < startedAt + clip.length;
	}

	public class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public class AnimationClip : Object
	{
		public float length;
		public readonly List<AnimationEvent> events = new List<AnimationEvent>();
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash;
	}

	/// Plays the clips of its controller (the first is the default state) by name or hash; when a
	/// clip passes an event's time, the event's method is called on the object's components.
	public class Animator : Behaviour
	{
		public readonly List<AnimationClip> clips = new List<AnimationClip>();
		AnimationClip current;
		float time;

		public static int StringToHash(string name) => name.Aggregate(17, (h, c) => unchecked(h * 31 + c));

		public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			current = clips.FirstOrDefault(c => StringToHash(c.name) == stateNameHash);
			if (current == null)
				Debug.LogWarning("Animator: no state " + stateNameHash + " on " + gameObject.name);
			else
				time = normalizedTime * current.length;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
			new AnimatorStateInfo { shortNameHash = StringToHash((current ?? clips.First()).name) };

		void Update()
		{
			if (current == null || time > current.length)
				return;
			var from = time;
			time += Time.deltaTime;
			foreach (var e in current.events.Where(e => e.time >= from && e.time < time))
				foreach (var c in gameObject.components)
					Engine.Call(c, e.functionName);
		}
	}

	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
	}

	/// Hermite curve through its keys, flat before the first and after the last.
	public class AnimationCurve
	{
		readonly Keyframe[] keys;
		public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

		public float Evaluate(float t)
		{
			if (t <= keys[0].time)
				return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (t <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float d = b.time - a.time, s = (t - a.time) / d, s2 = s * s, s3 = s2 * s;
					return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * d * a.outTangent
						+ (3 * s2 - 2 * s3) * b.value + (s3 - s2) * d * b.inTangent;
				}
			return keys[keys.Length - 1].value;
		}
	}

	public class Camera : Behaviour
	{
		/// <summary>
		/// Any Camera counts here, whatever its tag, even on an inactive object. Unity returns the
		/// first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}
}
