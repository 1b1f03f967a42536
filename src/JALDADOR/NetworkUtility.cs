/*
 * Lets callers run a method either locally or as a networked RPC through one call. Every overload
 * first asks IsNetworked: when online and the target has an enabled NetworkView, the delegate's
 * method name is sent through that view; otherwise the delegate is invoked directly with the same
 * arguments. The typed overloads call the delegate directly, while the Delegate overload goes
 * through Send and DynamicInvoke.
 */
using System;
using UnityEngine;

namespace JALDADOR
{
	/// <summary>
	/// RPC の小道具。オフライン (またはその NetworkView が無効) ならその場で呼び、
	/// オンラインなら networkView.RPC でメソッド名を送る。
	/// </summary>
	public static class NetworkUtility
	{
		static bool IsNetworked(Component target)
		{
			var view = target.networkView;
			// A missing or disabled view falls back to the local call even while online.
			return NetworkManager.isOnline && view != null && view.enabled;
		}

		static void Send(Component target, RPCMode mode, Delegate method, params object[] args)
		{
			if (IsNetworked(target))
				target.networkView.RPC(method.Method.Name, mode, args);
			else
				method.DynamicInvoke(args);
		}

		public static void RPC(this MonoBehaviour target, RPCMode mode, Action method)
		{
			if (IsNetworked(target)) target.networkView.RPC(method.Method.Name, mode);
			else method();
		}

		public static void RPC<T1>(this MonoBehaviour target, RPCMode mode, Action<T1> method, T1 arg1)
		{
			if (IsNetworked(target)) target.networkView.RPC(method.Method.Name, mode, arg1);
			else method(arg1);
		}

		public static void RPC<T1, T2>(this MonoBehaviour target, RPCMode mode, Action<T1, T2> method, T1 arg1, T2 arg2)
		{
			if (IsNetworked(target)) target.networkView.RPC(method.Method.Name, mode, arg1, arg2);
			else method(arg1, arg2);
		}

		public static void RPC<T1, T2, T3>(this MonoBehaviour target, RPCMode mode, Action<T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3)
		{
			if (IsNetworked(target)) target.networkView.RPC(method.Method.Name, mode, arg1, arg2, arg3);
			else method(arg1, arg2, arg3);
		}

		public static void RPC<T1, T2, T3, T4, T5, T6>(this MonoBehaviour target, RPCMode mode, Action<T1, T2, T3, T4, T5, T6> method,
			T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6)
		{
			if (IsNetworked(target)) target.networkView.RPC(method.Method.Name, mode, arg1, arg2, arg3, arg4, arg5, arg6);
			else method(arg1, arg2, arg3, arg4, arg5, arg6);
		}

		/// <summary>
		/// 引数の順が逆のもの
		/// </summary>
		public static void RPC(this MonoBehaviour target, Delegate method, RPCMode mode, params object[] args)
		{
			Send(target, mode, method, args);
		}

		/// <summary>
		/// target の NetworkView の持ち主へ送る
		/// </summary>
		public static void RPC<T1>(Component target, Action<T1> method, T1 arg1)
		{
			// Addressed to the view's owner player instead of an RPCMode group.
			if (IsNetworked(target)) target.networkView.RPC(method.Method.Name, target.networkView.owner, arg1);
			else method(arg1);
		}

		/// <summary>
		/// オンラインなら全員の所に作る (Network.Instantiate)
		/// </summary>
		public static T Instantiate<T>(GameObject prefab, Vector3 position, Quaternion rotation, int group) where T : Component
		{
			// Online, Network.Instantiate creates the object on every peer within the given group;
			// offline the group is ignored and only a local copy is made.
			if (NetworkManager.isOnline)
				return ((GameObject)Network.Instantiate(prefab, position, rotation, group)).GetComponent<T>();
			return Utils.Instantiate<T>(prefab, position, rotation);
		}
	}
}
