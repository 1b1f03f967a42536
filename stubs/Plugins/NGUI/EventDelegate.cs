// Stand-in for NGUI's EventDelegate: a callback, or a method named on a target with its parameters, run when a control fires.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	// An argument read from an object when the delegate runs: the object itself, or its field or property.
	[Serializable]
	public class Parameter
	{
		public Object obj;
		public string field;

		public Parameter() { }
		public Parameter(Object obj, string field) { this.obj = obj; this.field = field; }

		public object value { get { return Read(); } }

		object Read()
		{
			if (obj == null || string.IsNullOrEmpty(field))
				return obj;
			var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			var f = obj.GetType().GetField(field, flags);
			if (f != null)
				return f.GetValue(obj);
			var p = obj.GetType().GetProperty(field, flags);
			return p != null ? p.GetValue(obj) : null;
		}
	}

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	[SerializeField] Parameter[] mParameters;
	Callback mCallback;

	public EventDelegate() { }
	public EventDelegate(Callback call) { mCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public Parameter[] parameters { get { return mParameters; } set { mParameters = value; } }

	bool Same(EventDelegate other)
	{
		return other == this || mCallback != null && mCallback.Equals(other.mCallback)
			|| mCallback == null && other.mCallback == null && mTarget == other.mTarget && mMethodName == other.mMethodName;
	}

	public bool Execute()
	{
		if (mCallback != null) {
			mCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
			return false;
		var args = mParameters == null ? new object[0] : mParameters.Select(p => p.value).ToArray();
		MethodInfo method = null;
		for (var t = mTarget.GetType(); t != null && method == null; t = t.BaseType)
			method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.FirstOrDefault(m => m.Name == mMethodName && m.GetParameters().Length == args.Length);
		if (method == null) {
			Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
			return false;
		}
		try {
			method.Invoke(mTarget, args);
		} catch (TargetInvocationException e) {
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		return true;
	}

	// Runs the delegates in the list; one removed by an earlier one in the same run is skipped.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		// The list is copied, so a delegate may change the list while this runs; unlike NGUI, this
		// stub has no one-shot delegates, so none is removed from the list after it runs.
		foreach (var del in list.ToArray()) {
			if (del == null || !list.Contains(del))
				continue;
			del.Execute();
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		var del = new EventDelegate(callback);
		Set(list, del);
		return del;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		list.Clear();
		list.Add(del);
	}

	public static void Add(List<EventDelegate> list, EventDelegate del)
	{
		// NGUI's Add also takes a oneShot flag, which this stub lacks; a delegate that matches one
		// already listed is not added again.
		if (!list.Any(d => d != null && d.Same(del)))
			list.Add(del);
	}
}
