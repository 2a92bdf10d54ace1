// Stand-in for the Unity engine, which can't run here: only the members that the game's scripts
// and the example call. Engine is the host's entry: it builds scenes, steps frames and reports
// contacts. Nothing is drawn; sounds and logs are printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> _Objects = new List<GameObject>();
		internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> _Coroutines = new List<(MonoBehaviour, IEnumerator)>();
		internal static readonly List<(AsyncOperation op, int level)> _Loads = new List<(AsyncOperation, int)>();
		internal static bool _Loading;
		public static Action<int> LevelLoader;

		public static void Reset()
		{
			foreach (var go in _Objects.ToArray())
				Object.Destroy(go);
			_Coroutines.Clear();
			_Loads.Clear();
			Time.time = 0;
			Input.touching = Input._Was = false;
			AudioListener.volume = 1;
			PlayerPrefs.Load();
		}

		// Builds a scene as Unity loads one: fields are set first, then the active objects wake.
		public static void Load(Action build)
		{
			_Loading = true;
			try { build(); }
			finally { _Loading = false; }
			foreach (var go in _Objects.ToArray())
				if (go.transform.parent == null)
					go.Refresh();
		}

		public static void Frame()
		{
			foreach (var (op, level) in _Loads.ToArray())
			{
				foreach (var go in _Objects.ToArray())
					if (go.transform.parent == null && !go._Kept)
						Object.Destroy(go);
				Load(() => LevelLoader(level));
				op.isDone = true;
				_Loads.Remove((op, level));
			}
			Time.time += Time.deltaTime;
			Send(null);
			foreach (var go in _Objects.ToArray())
				if (go.activeInHierarchy && go.GetComponent<Rigidbody>() is Rigidbody body && !body.isKinematic)
					body.Step();
			Send("Update");
			foreach (var c in _Coroutines.ToArray())
				if (!c.owner._On || !c.routine.MoveNext())
					_Coroutines.Remove(c);
			Send("LateUpdate");
			Input._Was = Input.touching;
		}

		// A contact between a and b: OnCollisionEnter, OnTriggerEnter or OnTriggerStay to both.
		public static void Contact(string message, GameObject a, GameObject b)
		{
			a.SendMessage(message, Other(message, b));
			b.SendMessage(message, Other(message, a));
		}

		static object Other(string message, GameObject go) =>
			message == "OnCollisionEnter" ? new Collision { gameObject = go } : go.GetComponent<Collider>();

		static void Send(string message)
		{
			foreach (var b in _Objects.ToArray().SelectMany(go => go._Components.OfType<MonoBehaviour>().ToArray()))
			{
				if (b._On && !b._Started)
				{
					b._Started = true;
					b.Send("Start");
				}
				if (b._On && message != null)
					b.Send(message);
			}
		}
	}

	public class Object
	{
		public string name;

		/// <summary>
		/// Only a null reference counts as false here; Unity's operator also gives false for an
		/// object that was destroyed.
		/// </summary>
		public static implicit operator bool(Object o) => o != null;

		public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target)._Kept = true;

		/// <summary>
		/// Destruction happens at once and only for GameObjects; Unity defers it to the end of the
		/// frame and also removes a component passed in.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (!(obj is GameObject go) || go._Dead)
				return;
			go._Dead = true;
			foreach (var child in go.transform._Children.ToArray())
				Destroy(child.gameObject);
			foreach (var b in go._Components.OfType<MonoBehaviour>())
				b.Refresh();
			Engine._Objects.Remove(go);
			go.transform.parent?._Children.Remove(go.transform);
		}

		/// <summary>
		/// Only the root's components are copied, each by MemberwiseClone, so their references are
		/// shared and children are not cloned; Unity copies the whole hierarchy.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var from = (GameObject)original;
			var go = new GameObject(from.name + "(Clone)") { layer = from.layer, _Active = from._Active };
			go.transform.position = position;
			go.transform.rotation = rotation;
			foreach (var c in from._Components.Skip(1))
				go.Attach(c.Copy());
			return go;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> _Components = new List<Component>();
		internal bool _Active = true, _Kept, _Dead;
		public Transform transform;
		public int layer;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine._Objects.Add(this);
		}

		public bool activeSelf => _Active;
		public bool activeInHierarchy => _Active && !_Dead && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			_Active = value;
			if (!Engine._Loading)
				Refresh();
		}

		public T GetComponent<T>() => _Components.OfType<T>().FirstOrDefault();

		public T GetComponentInChildren<T>() =>
			GetComponent<T>() ?? transform._Children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

		public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

		public static GameObject Find(string name) => Engine._Objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);

		/// <summary>
		/// A message no behaviour has is silently dropped; Unity by default logs an error when
		/// there is no receiver.
		/// </summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (var b in _Components.OfType<MonoBehaviour>().ToArray())
				if (b._On)
					b.Send(methodName, value);
		}

		internal Component Attach(Component c)
		{
			c.gameObject = this;
			_Components.Add(c);
			if (!Engine._Loading)
				c.Refresh();
			return c;
		}

		internal void Refresh()
		{
			foreach (var c in _Components.ToArray())
				c.Refresh();
			foreach (var child in transform._Children.ToArray())
				child.gameObject.Refresh();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		internal virtual void Refresh() { }
		internal virtual Component Copy() => (Component)MemberwiseClone();
	}

	public class MonoBehaviour : Component
	{
		internal bool _Awake, _On, _Started;

		public void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext())
				Engine._Coroutines.Add((this, routine));
		}

		internal override Component Copy()
		{
			var c = (MonoBehaviour)base.Copy();
			c._Awake = c._On = c._Started = false;
			return c;
		}

		internal override void Refresh()
		{
			bool on = gameObject.activeInHierarchy;
			if (on && !_Awake)
			{
				_Awake = true;
				Send("Awake");
			}
			if (on != _On)
			{
				_On = on;
				Send(on ? "OnEnable" : "OnDisable");
			}
			if (gameObject._Dead && _Awake)
			{
				_Awake = false;
				Send("OnDestroy");
			}
		}

		internal void Send(string message, object value = null)
		{
			var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try { method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value }); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}
	}

	public class Transform : Component
	{
		internal readonly List<Transform> _Children = new List<Transform>();
		Transform _Parent;
		public Vector3 localPosition;
		Quaternion _LocalRotation = Quaternion.identity;

		public Transform parent
		{
			get => _Parent;
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				_Parent?._Children.Remove(this);
				_Parent = value;
				value?._Children.Add(this);
				position = p;
				rotation = r;
			}
		}

		public Quaternion localRotation
		{
			get => _LocalRotation;
			set => _LocalRotation = value.Normalized();
		}

		public Vector3 position
		{
			get => _Parent == null ? localPosition : _Parent.position + _Parent.rotation * localPosition;
			set => localPosition = _Parent == null ? value : _Parent.rotation.Inverse() * (value - _Parent.position);
		}

		public Quaternion rotation
		{
			get => _Parent == null ? _LocalRotation : _Parent.rotation * _LocalRotation;
			set => localRotation = _Parent == null ? value : _Parent.rotation.Inverse() * value;
		}

		public Vector3 forward => rotation * Vector3.forward;

		public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = _LocalRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var turn = Quaternion.AngleAxis(angle, axis);
			position = point + turn * (position - point);
			rotation = turn * rotation;
		}

		public void LookAt(Transform target) => LookAt(target.position);

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0)
				rotation = Quaternion.Euler(-Mathf.Rad2Deg * (float)Math.Asin(Math.Clamp(d.y / d.magnitude, -1, 1)), Mathf.Rad2Deg * (float)Math.Atan2(d.x, d.z), 0);
		}
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);

		public float sqrMagnitude => x * x + y * y + z * z;
		public float magnitude => (float)Math.Sqrt(sqrMagnitude);
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
		internal float this[int i] => i == 0 ? x : i == 1 ? y : z;

		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

		public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity => new Quaternion(0, 0, 0, 1);

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 v = axis.normalized * (float)Math.Sin(angle * Mathf.Deg2Rad / 2);
			return new Quaternion(v.x, v.y, v.z, (float)Math.Cos(angle * Mathf.Deg2Rad / 2));
		}

		// Unity's order: z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) =>
			AngleAxis(y, Vector3.up) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, Vector3.forward);

		internal Quaternion Inverse() => new Quaternion(-x, -y, -z, w);

		internal Quaternion Normalized()
		{
			float m = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
			return m > 0 ? new Quaternion(x / m, y / m, z / m, w / m) : identity;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			var u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2 * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public static Color white => new Color(1, 1, 1);
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)(Math.PI / 180), Rad2Deg = (float)(180 / Math.PI);
		public static int RoundToInt(float f) => (int)Math.Round(f);
	}

	public static class Time
	{
		/// <summary>
		/// Every frame lasts exactly 1/60 s; Unity measures each frame's real time.
		/// </summary>
		public static float deltaTime => 1 / 60f;
		public static float time { get; internal set; }
	}

	public static class Screen
	{
		public static int width = 1080, height = 1920;
	}

	// The host sets touching and mousePosition before each frame.
	public static class Input
	{
		public static bool touching;
		public static Vector3 mousePosition;
		internal static bool _Was;
		public static bool GetMouseButtonDown(int button) => touching && !_Was;
		/// <summary>
		/// The button argument is ignored, so one touch flag stands for every button; Unity tells
		/// the mouse buttons apart.
		/// </summary>
		public static bool GetMouseButton(int button) => touching;
		public static bool GetMouseButtonUp(int button) => !touching && _Was;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public static class Application
	{
		public static int targetFrameRate;
		/// <summary>
		/// The level is built whole at the start of the next Frame; Unity spreads an async load
		/// over frames.
		/// </summary>
		public static AsyncOperation LoadLevelAsync(int index)
		{
			var op = new AsyncOperation();
			Engine._Loads.Add((op, index));
			return op;
		}
	}

	public class AsyncOperation
	{
		public bool isDone { get; internal set; }
	}

	public class WaitForFixedUpdate { }

	public static class RenderSettings
	{
		public static Color ambientLight;
		public static float ambientIntensity;
	}

	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static Dictionary<string, int> _Ints = new Dictionary<string, int>();

		internal static void Load() => _Ints = File.Exists(FileName)
			? File.ReadAllLines(FileName).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => int.Parse(p[1]))
			: new Dictionary<string, int>();

		public static bool HasKey(string key) => _Ints.ContainsKey(key);
		public static int GetInt(string key) => _Ints.TryGetValue(key, out int value) ? value : 0;
		public static void SetInt(string key, int value) => _Ints[key] = value;
		public static void Save() => File.WriteAllLines(FileName, _Ints.Select(p => p.Key + "\t" + p.Value));
	}

	public enum ForceMode { Force, Impulse }

	/// <summary>
	/// There is no gravity, collision or rotation: Step only moves by velocity and damps it by
	/// drag. Unity bodies fall under gravity by default.
	/// </summary>
	public class Rigidbody : Component
	{
		public float mass = 1, drag;
		public Vector3 velocity;
		bool _Kinematic;

		public bool isKinematic
		{
			get => _Kinematic;
			set
			{
				_Kinematic = value;
				if (value)
					velocity = Vector3.zero;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (!_Kinematic)
				velocity += force / mass * (mode == ForceMode.Impulse ? 1 : Time.deltaTime);
		}

		internal void Step()
		{
			transform.position += velocity * Time.deltaTime;
			velocity *= Math.Max(0, 1 - drag * Time.deltaTime);
		}
	}

	public class Collider : Component
	{
		internal virtual bool Hit(Vector3 origin, Vector3 direction, float maxDistance) => false;
	}

	// An axis-aligned box of the given size around the object's position.
	public class BoxCollider : Collider
	{
		public Vector3 size = new Vector3(1, 1, 1);

		/// <summary>
		/// The object's rotation and scale are ignored and there is no center offset; Unity's
		/// BoxCollider follows both.
		/// </summary>
		internal override bool Hit(Vector3 origin, Vector3 direction, float maxDistance)
		{
			Vector3 c = transform.position;
			float near = 0, far = maxDistance;
			for (int i = 0; i < 3; i++)
			{
				float a = (c[i] - size[i] / 2 - origin[i]) / direction[i], b = (c[i] + size[i] / 2 - origin[i]) / direction[i];
				near = Math.Max(near, Math.Min(a, b));
				far = Math.Min(far, Math.Max(a, b));
			}
			return near <= far;
		}
	}

	public class Collision
	{
		public GameObject gameObject;
	}

	public struct RaycastHit
	{
		public Collider collider;
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
			Engine._Objects.Where(go => go.activeInHierarchy && (layerMask & 1 << go.layer) != 0)
				.SelectMany(go => go._Components.OfType<Collider>())
				.Where(c => c.Hit(origin, direction.normalized, maxDistance))
				.Select(c => new RaycastHit { collider = c }).ToArray();
	}

	public class PhysicMaterial : Object
	{
		public float bounciness;
	}

	public class Material
	{
		public Color color = Color.white;
	}

	public class Renderer : Component
	{
		/// <summary>
		/// A plain shared field; Unity's material getter gives the renderer its own copy on first
		/// use.
		/// </summary>
		public Material material = new Material();
	}

	public class Camera : Component { }
	public class Sprite : Object { }

	public class AudioClip : Object
	{
		public float length;
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class AudioSource : Component
	{
		public float volume = 1;
		float _EndTime;

		public bool isPlaying => Time.time < _EndTime;

		// There is no speaker: an audible clip is printed.
		public void PlayOneShot(AudioClip clip)
		{
			_EndTime = Math.Max(_EndTime, Time.time + clip.length);
			if (volume > 0 && AudioListener.volume > 0)
				Debug.Log("sound: " + clip.name);
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text = "";
	}

	public class Button : Component
	{
		public bool interactable = true;
	}

	public class Image : Component
	{
		public Sprite sprite;
	}

	public class Slider : Component
	{
		float _Value;
		public event Action<float> onValueChanged;

		/// <summary>
		/// Any value is kept with no minimum or maximum; Unity clamps to the slider's range, 0 to 1
		/// by default.
		/// </summary>
		public float value
		{
			get => _Value;
			set
			{
				if (_Value == value)
					return;
				_Value = value;
				onValueChanged?.Invoke(value);
			}
		}
	}
}
