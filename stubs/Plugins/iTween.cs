// Stand-in for iTween (the game's copy, whose MoveTo and MoveAdd return the tween): each call adds a component that eases a transform or a value in Update and removes itself when done.
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeOutQuad,
		easeInQuart, easeOutQuart,
		easeInExpo, easeOutExpo,
		linear,
		easeOutBounce, easeInOutBounce,
		easeInBack, easeOutBack,
	}

	string type, method;
	Hashtable args;
	float time, delay, elapsed, lastEased;
	EaseType easeType;
	bool isLocal, running;
	Vector3 start, end, mask;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static iTween MoveTo(GameObject target, Hashtable args) { return Launch(target, args, "move", "to"); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, "move", "from"); }
	public static iTween MoveAdd(GameObject target, Hashtable args) { return Launch(target, args, "move", "add"); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
	public static void RotateFrom(GameObject target, Hashtable args) { Launch(target, args, "rotate", "from"); }
	public static void RotateAdd(GameObject target, Hashtable args) { Launch(target, args, "rotate", "add"); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, "scale", "from"); }
	public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "to"); }

	public static void Stop(GameObject target)
	{
		foreach (var tween in target.GetComponents<iTween>())
			tween.Dispose();
	}

	static iTween Launch(GameObject target, Hashtable args, string type, string method)
	{
		var tween = target.AddComponent<iTween>();
		tween.type = type;
		tween.method = method;
		// Keys are matched in lower case, so "easeType" and "easetype" are the same key.
		tween.args = new Hashtable();
		foreach (DictionaryEntry e in args)
			tween.args[((string)e.Key).ToLowerInvariant()] = e.Value;
		tween.time = tween.Float("time", 1f);
		tween.delay = tween.Float("delay", 0f);
		tween.isLocal = tween.args["islocal"] is bool && (bool)tween.args["islocal"];
		tween.easeType = EaseType.easeOutExpo;
		var ease = tween.args["easetype"];
		if (ease is EaseType)
			tween.easeType = (EaseType)ease;
		else if (ease is string && !Enum.TryParse((string)ease, true, out tween.easeType))
			tween.easeType = EaseType.easeOutExpo;
		if (tween.delay <= 0f)
			tween.Begin();
		return tween;
	}

	float Float(string key, float value) { return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : value; }

	// The value under the vector key, or the axes given one by one over the current value; mask marks the axes given.
	Vector3 Target(Vector3 current, string key)
	{
		if (args[key] is Vector3) {
			mask = Vector3.one;
			return (Vector3)args[key];
		}
		mask = new Vector3(args.ContainsKey("x") ? 1f : 0f, args.ContainsKey("y") ? 1f : 0f, args.ContainsKey("z") ? 1f : 0f);
		return new Vector3(Float("x", current.x), Float("y", current.y), Float("z", current.z));
	}

	Vector3 position {
		get { return isLocal ? transform.localPosition : transform.position; }
		set { if (isLocal) transform.localPosition = value; else transform.position = value; }
	}

	Vector3 euler {
		get { return isLocal ? transform.localEulerAngles : transform.eulerAngles; }
		set { if (isLocal) transform.localEulerAngles = value; else transform.eulerAngles = value; }
	}

	// Starts the tween (after its delay): takes the start values and ends any running tween of the same kind.
	void Begin()
	{
		running = true;
		if (type != "value")
			foreach (var other in GetComponents<iTween>())
				if (other != this && other.running && other.type == type && other.method == method)
					other.Dispose();
		switch (type) {
			case "move":
				if (method == "add") {
					end = Target(Vector3.zero, "amount");
				} else {
					start = position;
					end = Target(start, "position");
				}
				break;
			case "rotate":
				if (method == "add") {
					end = Target(Vector3.zero, "amount");
				} else {
					start = euler;
					var to = Target(start, "rotation");
					end = start + new Vector3(Turn(to.x - start.x), Turn(to.y - start.y), Turn(to.z - start.z));
				}
				break;
			case "scale":
				start = transform.localScale;
				end = Target(start, "scale");
				break;
			case "shake":
				start = position;
				end = Target(Vector3.zero, "amount");
				break;
			case "value":
				start = new Vector3(Float("from", 0f), 0f, 0f);
				end = new Vector3(Float("to", 0f), 0f, 0f);
				break;
		}
		if (method == "from") {
			var from = end;
			end = start;
			start = from;
		}
		Apply(0f);
		Callback("onstart", null);
	}

	void Update()
	{
		float dt = Time.deltaTime;
		if (!running) {
			delay -= dt;
			if (delay > 0f)
				return;
			Begin();
			dt = -delay;
		}
		elapsed += dt;
		float p = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
		Apply(p);
		Callback("onupdate", type == "value" ? (object)(start.x + (end.x - start.x) * Ease(easeType, p)) : null);
		if (p >= 1f) {
			Callback("oncomplete", null);
			Dispose();
		}
	}

	void Apply(float p)
	{
		float e = Ease(easeType, p);
		switch (type + " " + method) {
			case "move add":
				transform.Translate(end * (e - lastEased), Space.Self);
				break;
			case "rotate add":
				transform.Rotate(end * (e - lastEased), Space.Self);
				break;
			case "move to":
			case "move from":
				position = Masked(position, start + (end - start) * e);
				break;
			case "rotate to":
			case "rotate from":
				euler = Masked(euler, start + (end - start) * e);
				break;
			case "scale to":
			case "scale from":
				transform.localScale = Masked(transform.localScale, start + (end - start) * e);
				break;
			case "shake position":
				// A random offset within the amount, shrinking to none at the end.
				var offset = new Vector3(end.x * Random.Range(-1f, 1f), end.y * Random.Range(-1f, 1f), end.z * Random.Range(-1f, 1f));
				position = start + offset * (1f - p);
				break;
		}
		lastEased = e;
	}

	// The short way round: an angle step in -180..180.
	static float Turn(float degrees)
	{
		degrees %= 360f;
		return degrees > 180f ? degrees - 360f : degrees < -180f ? degrees + 360f : degrees;
	}

	// Only the axes the call named move, so two tweens on different axes do not undo each other.
	Vector3 Masked(Vector3 current, Vector3 value)
	{
		return new Vector3(mask.x != 0f ? value.x : current.x, mask.y != 0f ? value.y : current.y, mask.z != 0f ? value.z : current.z);
	}

	// Sends the named callback to its target object (this one unless "<name>target" is given) with "<name>params", or the value.
	void Callback(string name, object value)
	{
		var methodName = args[name] as string;
		if (string.IsNullOrEmpty(methodName))
			return;
		var target = args[name + "target"] as GameObject ?? gameObject;
		if (value == null)
			value = args[name + "params"];
		if (target)
			target.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
	}

	void Dispose()
	{
		running = false;
		enabled = false;
		Destroy(this);
	}

	static float Ease(EaseType ease, float t)
	{
		if (ease == EaseType.linear)
			return t;
		var name = ease.ToString();
		if (name.StartsWith("easeInOut"))
			return t < 0.5f ? EaseIn(name.Substring(9), 2f * t) / 2f : 1f - EaseIn(name.Substring(9), 2f - 2f * t) / 2f;
		if (name.StartsWith("easeIn"))
			return EaseIn(name.Substring(6), t);
		return 1f - EaseIn(name.Substring(7), 1f - t);
	}

	static float EaseIn(string curve, float t)
	{
		switch (curve) {
			case "Quad": return t * t;
			case "Quart": return t * t * t * t;
			case "Expo": return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case "Back": return t * t * (2.70158f * t - 1.70158f);
			case "Bounce": return 1f - BounceOut(1f - t);
		}
		return t;
	}

	static float BounceOut(float t)
	{
		if (t < 1f / 2.75f)
			return 7.5625f * t * t;
		if (t < 2f / 2.75f)
			return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
		if (t < 2.5f / 2.75f)
			return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
		return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
	}
}
