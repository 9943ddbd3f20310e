// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour, MonoBehaviour),
// the lifecycle messages, Instantiate / Destroy and coroutines. The frame loop itself is driven by Host (Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal string _name = "";
		[NonSerialized] internal bool destroyed;

		// A property, so that game classes may hide it with a field of their own (PlayerInfoView.name).
		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return _name; }
		internal virtual void SetName(string value) { _name = value; }

		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		// Unity's rule: a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(b, null)) return !Alive(a);
			if (ReferenceEquals(a, null)) return !Alive(b);
			return false;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) { return other == null ? destroyed : other is Object o && this == o; }
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Engine.Clone(original); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original); }
		public static void Destroy(Object obj) { Engine.Destroy(obj); }

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool active = true;
		[NonSerialized] int _layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Transform()) { }
		internal GameObject(string name, Transform t)
		{
			_name = name;
			t.go = this;
			components.Add(t);
			Engine.objects.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		/// <summary>
		/// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and logs an
		/// error for any other value.
		/// </summary>
		public int layer { get { return _layer; } set { _layer = value; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy
		{
			get
			{
				for (var t = transform; t != null; t = t.parentT)
					if (!t.go.active) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (value == active) return;
			bool was = activeInHierarchy;
			active = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		internal Component AddComponent(Type type) { return Engine.AddComponent(this, type); }

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T t) return t;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in components)
				if (c is T t) list.Add(t);
			return list.ToArray();
		}

		// Depth first, self first; without includeInactive only objects active in the hierarchy are searched
		// (a prefab's hidden holder does not count as inactive here).
		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			if (includeInactive || SearchActive()) Collect(this, list, includeInactive, true);
			return list.Count > 0 ? list[0] : default(T);
		}

		internal T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			if (includeInactive || SearchActive()) Collect(this, list, includeInactive, false);
			return list.ToArray();
		}

		static void Collect<T>(GameObject g, List<T> list, bool inactive, bool first)
		{
			foreach (var c in g.components)
				if (c is T t) { list.Add(t); if (first) return; }
			foreach (var ch in g.transform.children)
			{
				if (inactive || ch.go.active) Collect(ch.go, list, inactive, first);
				if (first && list.Count > 0) return;
			}
		}

		bool SearchActive()
		{
			for (var t = transform; t != null; t = t.parentT)
				if (!t.go.active && !ReferenceEquals(t.go, Engine.holder)) return false;
			return true;
		}

		internal bool IsPrefab()
		{
			var t = transform;
			while (t.parentT != null) t = t.parentT;
			return ReferenceEquals(t.go, Engine.holder);
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		internal override string GetName() { return go.name; }
		internal override void SetName(string value) { go.name = value; }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set { if (_enabled == value) return; _enabled = value; Engine.EnabledChanged(this); }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, onEnabled;

		// The first step runs at once, up to the first yield.
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }

		// Calls this object's IEnumerator method of that name with the value; StopCoroutine(methodName) can stop it.
		public Coroutine StartCoroutine(string methodName, object value)
		{
			// If no method has that name, method is null and the Invoke below throws a
			// NullReferenceException. Unity instead logs that the coroutine couldn't be started
			// and returns.
			var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			var co = Engine.StartCoroutine(this, (IEnumerator)method.Invoke(this, new[] { value }));
			if (co != null) co.methodName = methodName;
			return co;
		}

		// Stops only the coroutines started by that name (StartCoroutine(string, object)).
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal IEnumerator routine;
		internal bool done;
		internal int resumeFrame;
		internal float resumeTime;
		internal WWW www;
		internal Coroutine inner;
	}

	// The engine's bookkeeping: live objects, the lifecycle, message dispatch, cloning and destruction.
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static GameObject holder;   // inactive parent of every prefab
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		internal static GameObject Holder
		{
			get
			{
				if (holder == null) { holder = new GameObject("[prefabs]"); holder.active = false; }
				return holder;
			}
		}

		// ---- messages ----

		// The most-derived declaration of the message (private and hiding ones included); only that one is called.
		static MethodInfo Find(Type type, string name, Type[] sig)
		{
			MethodInfo m;
			if (methods.TryGetValue((type, name), out m)) return m;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(name, flags, null, sig, null);
			return methods[(type, name)] = m;
		}

		internal static void Send(MonoBehaviour mb, string name, Type arg = null, object value = null)
		{
			if (name == "Reset") return;   // an editor-only message in Unity: never called
			var m = Find(mb.GetType(), name, arg == null ? Type.EmptyTypes : new[] { arg });
			if (m == null) return;
			try { m.Invoke(mb, arg == null ? null : new[] { value }); }
			catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
		}

		// Like Unity, an exception in a message is logged and the frame goes on.
		internal static void LogException(Exception e) { Console.Error.WriteLine("Exception: " + e); }

		// ---- activation ----

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (!wasActive && now) Activate(go);
			else if (wasActive && !now) Deactivate(go);
		}

		internal static void Activate(GameObject go)
		{
			foreach (var c in go.components.ToArray())
			{
				if (!go.activeInHierarchy) return;   // Awake may deactivate its own object
				if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
			}
			foreach (var t in Children(go))
				if (t.go.active && go.activeInHierarchy) Activate(t.go);
		}

		static Transform[] Children(GameObject go) { return go.transform.children.ToArray(); }

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
			if (!mb.destroyed && mb.enabled && !mb.onEnabled && mb.go.activeInHierarchy) { mb.onEnabled = true; Send(mb, "OnEnable"); }
		}

		static void Deactivate(GameObject go)
		{
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour mb)
				{
					StopCoroutines(mb);
					if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
				}
			foreach (var t in Children(go))
				if (t.go.active) Deactivate(t.go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			var mb = b as MonoBehaviour;
			if (mb == null || mb.destroyed || !mb.awoken || !mb.go.activeInHierarchy) return;
			if (mb.enabled && !mb.onEnabled) { mb.onEnabled = true; Send(mb, "OnEnable"); }
			else if (!mb.enabled && mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == typeof(Transform)) return go.transform;
			if (type == typeof(RectTransform) || (typeof(EventSystems.UIBehaviour).IsAssignableFrom(type) && !(go.transform is RectTransform)))
			{
				var rt = go.transform.ToRect();
				if (type == typeof(RectTransform)) return rt;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			go.components.Add(c);
			if (c is MonoBehaviour mb)
			{
				behaviours.Add(mb);
				if (go.activeInHierarchy) Wake(mb);   // Awake and OnEnable at once; Start in the next frame
			}
			return c;
		}

		// ---- the frame (called by Host.Step) ----

		internal static void RunStarts()
		{
			for (int round = 0, ran = 1; ran > 0 && round < 10; round++)
			{
				ran = 0;
				foreach (var mb in behaviours.ToArray())
					if (!mb.started && mb.awoken && !mb.destroyed && mb.enabled && mb.go.activeInHierarchy)
					{
						mb.started = true;
						ran++;
						Send(mb, "Start");
					}
			}
		}

		internal static void RunUpdates()
		{
			foreach (var mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.enabled && mb.go.activeInHierarchy) Send(mb, "Update");
		}

		internal static void SendToAll(string name, Type arg, object value)
		{
			foreach (var mb in behaviours.ToArray())
				if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Send(mb, name, arg, value);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (mb.destroyed || !mb.go.activeInHierarchy)
			{
				Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = mb, routine = routine };
			Advance(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			co.www = null; co.inner = null; co.resumeTime = 0f;
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { LogException(e); more = false; }
			if (!more) { co.done = true; return; }
			co.resumeFrame = Host.frameCount + 1;   // null, an int or anything else: the next frame
			object y = co.routine.Current;
			// Here a yielded float waits that many seconds of Time.time. In Unity a float is like
			// any other unrecognised value and waits one frame; a wait in seconds needs
			// WaitForSeconds.
			if (y is float s) co.resumeTime = Time.time + s;
			else if (y is WWW w) co.www = w;
			else if (y is Coroutine c) co.inner = c;
		}

		internal static void RunCoroutines()
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				if (Host.frameCount < co.resumeFrame || Time.time < co.resumeTime) continue;
				if ((co.www != null && !co.www.isDone) || (co.inner != null && !co.inner.done)) continue;
				Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void StopCoroutines(MonoBehaviour mb, string methodName = null)
		{
			foreach (var co in coroutines)
				if (ReferenceEquals(co.owner, mb) && (methodName == null || co.methodName == methodName)) co.done = true;
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original)
		{
			if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original as Component)?.go;
			if (src == null)
			{
				// An Object that is neither a GameObject nor a Component is copied member by
				// member here, so its reference-typed fields share their values with the original.
				// Unity copies its serialized data instead.
				var copy = original.ShallowCopy();
				copy.destroyed = false;
				copy._name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var root = CopyObjects(src, map);
			foreach (var pair in map)
				if (pair.Key is Component from) CopyFields(from, pair.Value, map, 0);
			root._name = src.name + "(Clone)";
			root.transform.lp = src.transform.position;
			root.transform.lr = src.transform.rotation;
			if (root.activeInHierarchy) Activate(root);   // Awake / OnEnable on the copy, inside Instantiate
			return map[original];
		}

		static GameObject CopyObjects(GameObject src, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.name, src.transform is RectTransform ? new RectTransform() : new Transform());
			dst.active = src.active;
			dst.layer = src.layer;
			map[src] = dst;
			map[src.transform] = dst.transform;
			foreach (var c in src.components)
			{
				if (c is Transform) continue;
				var k = (Component)Activator.CreateInstance(c.GetType(), true);
				k.go = dst;
				dst.components.Add(k);
				map[c] = k;
				if (k is MonoBehaviour mb) behaviours.Add(mb);
			}
			foreach (var ch in src.transform.children)
				CopyObjects(ch.go, map).transform.Link(dst.transform);
			return dst;
		}

		// Engine types keep all their data; game types keep what Unity serializes (public or [SerializeField] fields of
		// serializable types); other fields keep the value the new instance's constructor gave them.
		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(flags))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (t.Assembly != engineAssembly && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))) continue;
					f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
				}
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == engineAssembly || typeof(Object).IsAssignableFrom(t)
				|| (!t.IsAbstract && !t.IsInterface && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false));
		}

		// References into the copied hierarchy point at the copies; nested serializable data is copied by value.
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v is Object o) { Object c; return map.TryGetValue(o, out c) ? c : o; }
			if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType(), true);   // runtime listeners are not copied
			if (v == null || depth > 7) return v;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || t.Assembly == engineAssembly) return v;
			if (v is Array a)
			{
				var r = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return r;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var r = (IList)Activator.CreateInstance(t);
				foreach (var e in list) r.Add(CopyValue(e, map, depth + 1));
				return r;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false))
			{
				object r = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, r, map, depth + 1);
				return r;
			}
			return v;
		}

		// ---- Destroy ----

		internal static void Destroy(Object obj)
		{
			if (Object.Alive(obj) && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
		}

		internal static void FlushDestroys()
		{
			while (pendingDestroy.Count > 0)
			{
				var batch = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var o in batch) DestroyNow(o);
			}
		}

		static void DestroyNow(Object o)
		{
			// A Transform is skipped silently here, where Unity logs an error.
			if (o.destroyed || o is Transform) return;   // Unity refuses to destroy a Transform
			if (o is GameObject g)
			{
				DestroyTree(g);
				g.transform.Link(null);
			}
			else if (o is Component c)
			{
				DestroyComponent(c);
				c.go.components.Remove(c);
			}
			else o.destroyed = true;
		}

		static void DestroyTree(GameObject g)
		{
			foreach (var c in g.components.ToArray()) DestroyComponent(c);
			foreach (var t in Children(g)) DestroyTree(t.go);
			g.destroyed = true;
			objects.Remove(g);
		}

		// OnDisable if it was enabled, OnDestroy only if Awake ran.
		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				StopCoroutines(mb);
				if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable"); }
				if (mb.awoken) Send(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		// Host.Reset: everything goes at once, without messages.
		internal static void Clear()
		{
			foreach (var g in objects)
			{
				g.destroyed = true;
				foreach (var c in g.components) c.destroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			holder = null;
		}
	}
}
