// Stand-in for the Unity player loop: frames, messages, coroutines, destruction, Instantiate and scene loading.
// The host (the player or a test) registers scene builders and steps frames; nothing waits on the wall clock.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<Tuple<Type, string>, MethodInfo> methods = new Dictionary<Tuple<Type, string>, MethodInfo>();
		static string pendingScene;
		static AsyncOperation pendingOperation;
		static int holdAwake;
		internal static bool buildingAsset;

		/// <summary>Exceptions thrown by the game's messages and coroutines, logged as Unity logs them.</summary>
		public static readonly List<Exception> exceptions = new List<Exception>();

		/// <summary>Called once a frame after LateUpdate, before OnGUI: the host's hook.</summary>
		public static event Action onFrame;

		public static string loadedScene { get; private set; } = "";

		public static void RegisterScene(string name, Action build) { scenes[name] = build; }

		/// <summary>Destroys every object not kept, then builds the scene at once.</summary>
		public static void LoadScene(string name)
		{
			Action build;
			// An unknown scene name throws here; Unity's scene loading logs an error and loads
			// nothing instead.
			if (!scenes.TryGetValue(name, out build))
				throw new ArgumentException("Scene '" + name + "' is not in the scene table.");
			foreach (var go in objects.Where(g => !g.isAsset && g.transform.parent == null && !g.keepOnLoad).ToList())
				DestroyNow(go);
			loadedScene = name;
			build();
			var op = pendingOperation;
			pendingOperation = null;
			if (op != null)
				op.isDone = true;
		}

		internal static AsyncOperation QueueScene(string name)
		{
			pendingScene = name;
			return pendingOperation = new AsyncOperation();
		}

		/// <summary>Clears every object and coroutine: a fresh start for the next run.</summary>
		public static void Reset()
		{
			Network.Reset();
			foreach (var go in objects.Where(g => g.transform.parent == null).ToList())
				DestroyNow(go);
			objects.Clear();
			scripts.Clear();
			coroutines.Clear();
			pendingDestroy.Clear();
			exceptions.Clear();
			pendingScene = null;
			pendingOperation = null;
			loadedScene = "";
			Resources.Clear();
			Input.Clear();
			Time.timeScale = 1f;
			Application.isQuitting = false;
			Random.Reset();
			Time.time = Time.unscaledTime = Time.realtimeSinceStartup = Time.deltaTime = 0f;
			Time.frameCount = 0;
			Application.lastOpenedURL = null;
		}

		/// <summary>Runs frames for the given simulated seconds.</summary>
		public static void Run(float seconds)
		{
			int frames = Mathf.Max(1, (int)Math.Round(seconds / Time.step));
			for (int i = 0; i < frames; i++)
				Step();
		}

		/// <summary>One frame: Start, Update, coroutines, LateUpdate, OnGUI, end of frame, destruction, scene load.</summary>
		public static void Step()
		{
			Time.frameCount++;
			Time.deltaTime = Time.step * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.unscaledTime += Time.step;
			Time.realtimeSinceStartup += Time.step;
			Input.BeginFrame();

			foreach (var mb in Live())
				if (!mb.started && mb.isActiveAndEnabled) {
					mb.started = true;
					var result = SendMessageTo(mb, "Start", null);
					if (result is IEnumerator)
						StartCoroutine(mb, (IEnumerator)result);
				}
			MouseOver();
			// This loop never sends FixedUpdate; Unity calls FixedUpdate on its fixed timestep
			// before Update.
			Broadcast("Update", true);
			ResumeCoroutines(false);
			Broadcast("LateUpdate", true);
			if (onFrame != null)
				onFrame();
			GUI.BeginFrame();
			Broadcast("OnGUI", true);
			ResumeCoroutines(true);

			foreach (var entry in pendingDestroy.Where(e => e.Value <= Time.time).ToList()) {
				pendingDestroy.Remove(entry);
				DestroyNow(entry.Key);
			}
			Input.EndFrame();
			if (pendingScene != null) {
				var name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		/// <summary>OnMouseOver to the scripts of the object whose collider is nearest under the mouse, seen from the main camera
		/// (the Ignore Raycast layer is passed over).</summary>
		static void MouseOver()
		{
			var cam = Camera.main;
			if (cam == null)
				return;
			var ray = cam.ScreenPointToRay(Input.mousePosition);
			GameObject hit = null;
			float nearest = float.PositiveInfinity, distance;
			foreach (var go in objects.ToArray())
				if (go.activeInHierarchy && go.layer != 2)
					foreach (var c in go.GetComponents<Collider>())
						if (c.enabled && c.Hit(ray, out distance) && distance < nearest) {
							nearest = distance;
							hit = go;
						}
			// Only OnMouseOver is sent here; Unity also sends OnMouseEnter, OnMouseExit and the
			// mouse button messages.
			if (hit != null)
				foreach (var mb in hit.GetComponents<MonoBehaviour>())
					if (mb.isActiveAndEnabled)
						SendMessageTo(mb, "OnMouseOver", null);
		}

		static IEnumerable<MonoBehaviour> Live() { return scripts.ToArray().Where(mb => !mb.destroyed); }

		static void Broadcast(string message, bool needsStart)
		{
			foreach (var mb in Live())
				if (mb.isActiveAndEnabled && (!needsStart || mb.started))
					SendMessageTo(mb, message, null);
		}

		/// <summary>Sends a message to every active script in the scene, as the engine does for network events.</summary>
		public static void SendToAll(string message, object value)
		{
			foreach (var mb in Live())
				if (mb.owner.activeInHierarchy)
					SendMessageTo(mb, message, value);
		}

		internal static MethodInfo FindMethod(Type type, string name)
		{
			var key = Tuple.Create(type, name);
			MethodInfo method;
			if (!methods.TryGetValue(key, out method)) {
				for (var t = type; t != null && method == null; t = t.BaseType)
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
				methods[key] = method;
			}
			return method;
		}

		/// <summary>Calls a message method (public or not) on the target, with the value when it takes one.</summary>
		public static object SendMessageTo(object target, string name, object value)
		{
			var method = FindMethod(target.GetType(), name);
			if (method == null)
				return null;
			var ps = method.GetParameters();
			try {
				return method.Invoke(target, ps.Length == 0 ? null : new[] { value ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) });
			} catch (TargetInvocationException e) {
				LogException(e.InnerException);
				return null;
			}
		}

		public static void LogException(Exception e)
		{
			exceptions.Add(e);
			Console.Error.WriteLine("Exception: " + e);
		}

		internal static void Added(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null)
				return;
			scripts.Add(mb);
			if (holdAwake == 0 && mb.owner.activeInHierarchy)
				Wake(mb);
		}

		static void Wake(MonoBehaviour mb)
		{
			mb.awoken = true;
			SendMessageTo(mb, "Awake", null);
			if (mb.enabled && !mb.destroyed && mb.owner.activeInHierarchy)
				SendMessageTo(mb, "OnEnable", null);
		}

		internal static IEnumerable<GameObject> Tree(GameObject root)
		{
			yield return root;
			foreach (var child in root.transform.children.ToArray())
				foreach (var g in Tree(child.gameObject))
					yield return g;
		}

		static IEnumerable<MonoBehaviour> TreeScripts(GameObject root)
		{
			return Tree(root).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
		}

		internal static HashSet<MonoBehaviour> ActiveBehaviours(GameObject root)
		{
			return new HashSet<MonoBehaviour>(TreeScripts(root).Where(mb => mb.awoken && mb.isActiveAndEnabled));
		}

		internal static void ActivationChanged(GameObject root, HashSet<MonoBehaviour> before)
		{
			foreach (var mb in TreeScripts(root)) {
				if (mb.destroyed)
					continue;
				if (mb.owner.activeInHierarchy) {
					if (!mb.awoken)
						Wake(mb);
					else if (mb.enabled && !before.Contains(mb))
						SendMessageTo(mb, "OnEnable", null);
				} else if (before.Contains(mb)) {
					SendMessageTo(mb, "OnDisable", null);
					StopCoroutines(mb, c => true);
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float time)
		{
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, time));
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed)
				return;
			var go = obj as GameObject;
			if (go != null) {
				var all = TreeScripts(go);
				foreach (var mb in all)
					if (mb.awoken && mb.isActiveAndEnabled && !mb.destroyed)
						SendMessageTo(mb, "OnDisable", null);
				foreach (var mb in all)
					if (mb.awoken && !mb.destroyed)
						SendMessageTo(mb, "OnDestroy", null);
				var tree = Tree(go).ToList();
				go.transform.SetParent(null, false);
				foreach (var g in tree) {
					foreach (var c in g.components)
						Forget(c);
					g.destroyed = true;
					objects.Remove(g);
				}
				return;
			}
			// Nothing here stops a Transform from being removed, while Unity refuses to destroy a
			// Transform component and logs an error.
			var comp = obj as Component;
			if (comp != null) {
				var mb = comp as MonoBehaviour;
				if (mb != null && mb.awoken) {
					if (mb.isActiveAndEnabled)
						SendMessageTo(mb, "OnDisable", null);
					SendMessageTo(mb, "OnDestroy", null);
				}
				Forget(comp);
				comp.owner.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		static void Forget(Component c)
		{
			c.destroyed = true;
			var mb = c as MonoBehaviour;
			if (!ReferenceEquals(mb, null)) {
				scripts.Remove(mb);
				StopCoroutines(mb, co => true);
			}
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			if (type == typeof(GameObject))
				return objects.Where(g => g.activeInHierarchy).ToArray();
			if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
				return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
					.Where(c => !c.destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour) || ((Behaviour)c).enabled || true)).ToArray();
			return Resources.Loaded().Where(type.IsInstanceOfType).ToArray();
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				return null;
			if (owner.destroyed || !owner.owner.activeInHierarchy) {
				Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var co in coroutines.Where(c => c.owner == (object)owner && which(c)).ToList()) {
				co.done = true;
				coroutines.Remove(co);
			}
		}

		static void Advance(Coroutine co)
		{
			co.lastFrame = Time.frameCount;
			co.waitingFor = null;
			while (!co.done && co.stack.Count > 0) {
				var top = co.stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					LogException(e);
					moved = false;
					co.stack.Clear();
					break;
				}
				if (co.done)
					return;
				if (!moved) {
					co.stack.Pop();
					continue;
				}
				var current = top.Current;
				if (current is IEnumerator) {
					co.stack.Push((IEnumerator)current);
					continue;
				}
				var wait = current as WaitForSeconds;
				if (wait != null)
					co.resumeTime = Time.time + wait.seconds;
				co.waitingFor = current;
				return;
			}
			co.done = true;
			coroutines.Remove(co);
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray()) {
				if (co.done || co.lastFrame == Time.frameCount && !endOfFrame)
					continue;
				var w = co.waitingFor;
				if (endOfFrame != w is WaitForEndOfFrame)
					continue;
				if (w is WaitForSeconds && Time.time < co.resumeTime)
					continue;
				if (w is Coroutine && !((Coroutine)w).done)
					continue;
				if (w is AsyncOperation && !((AsyncOperation)w).isDone)
					continue;
				Advance(co);
			}
		}

		// Instantiate

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var comp = original as Component;
			var go = comp != null ? comp.gameObject : original as GameObject;
			if (go == null) {
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			holdAwake++;
			GameObject root;
			try {
				root = CloneTree(go, null, map);
				root.name = go.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Key is Component)
						CopyFields(pair.Key, pair.Value, map);
				if (position.HasValue) {
					root.transform.position = position.Value;
					root.transform.rotation = rotation.Value;
				}
			} finally {
				holdAwake--;
			}
			foreach (var mb in TreeScripts(root))
				if (!mb.awoken && !mb.destroyed && mb.owner.activeInHierarchy)
					Wake(mb);
			return comp != null ? (Object)map[comp] : root;
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name);
			copy.isAsset = false;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.isStatic = source.isStatic;
			if (!source.activeSelf)
				copy.SetActive(false);
			map[source] = copy;
			map[source.transform] = copy.transform;
			if (parent != null)
				copy.transform.SetParent(parent, false);
			var st = source.transform;
			copy.transform.localPosition = st.localPosition;
			copy.transform.localRotation = st.localRotation;
			copy.transform.localScale = st.localScale;
			foreach (var c in source.components.Skip(1).Where(c => !c.destroyed))
				map[c] = copy.AddComponent(c.GetType(), false);
			foreach (var child in st.children.ToArray())
				CloneTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static readonly object Keep = new object();

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Every instance field not marked NonSerialized is copied, including private
					// fields without SerializeField and auto-property backing fields. Unity's
					// Instantiate copies only serialized fields and leaves the others at the
					// clone's own defaults.
					if (f.IsNotSerialized || f.IsInitOnly && !t.IsValueType && f.FieldType.IsClass && f.FieldType != typeof(string))
						continue;
					var value = CopyValue(f.GetValue(from), f.FieldType, map, 0);
					if (value != Keep)
						f.SetValue(to, value);
				}
		}

		static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
				return typeof(Delegate).IsAssignableFrom(declared) ? Keep : null;
			var type = value.GetType();
			if (value is Object) {
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType && type.Namespace == "UnityEngine")
				return value;
			if (depth > 8)
				return Keep;
			if (type.IsArray && type.GetArrayRank() > 1)
				return Keep;
			if (type.IsArray) {
				var array = (Array)value;
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) {
					var v = CopyValue(array.GetValue(i), type.GetElementType(), map, depth + 1);
					copy.SetValue(v == Keep ? array.GetValue(i) : v, i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)value;
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var item in list) {
					var v = CopyValue(item, type.GetGenericArguments()[0], map, depth + 1);
					copy.Add(v == Keep ? item : v);
				}
				return copy;
			}
			if (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !(value is IDictionary) && !(value is BitArray)) {
				var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						var v = CopyValue(f.GetValue(value), f.FieldType, map, depth + 1);
						f.SetValue(copy, v == Keep ? f.GetValue(value) : v);
					}
				return copy;
			}
			return Keep;
		}
	}
}
