/*
 * Each method passes its arguments unchanged to the JALDADOR.NetworkUtility method of the same
 * name and returns what it returns, so code in the UTG namespace can call those helpers as its
 * own.
 */
using System;
using UnityEngine;

namespace UTG
{
	/// <summary>
	/// JALDADOR.NetworkUtility と同じもの
	/// </summary>
	public static class NetworkUtility
	{
		/// <summary>
		/// The overloads take zero to three arguments, typed through the delegate, so a call whose
		/// arguments do not fit the method's parameters does not compile.
		/// </summary>
		public static void RPC(this MonoBehaviour target, RPCMode mode, Action method)
		{
			JALDADOR.NetworkUtility.RPC(target, mode, method);
		}

		public static void RPC<T1>(this MonoBehaviour target, RPCMode mode, Action<T1> method, T1 arg1)
		{
			JALDADOR.NetworkUtility.RPC(target, mode, method, arg1);
		}

		public static void RPC<T1, T2>(this MonoBehaviour target, RPCMode mode, Action<T1, T2> method, T1 arg1, T2 arg2)
		{
			JALDADOR.NetworkUtility.RPC(target, mode, method, arg1, arg2);
		}

		public static void RPC<T1, T2, T3>(this MonoBehaviour target, RPCMode mode, Action<T1, T2, T3> method, T1 arg1, T2 arg2, T3 arg3)
		{
			JALDADOR.NetworkUtility.RPC(target, mode, method, arg1, arg2, arg3);
		}

		/// <summary>
		/// Unlike the overloads above, this one is not an extension method and takes no RPCMode.
		/// </summary>
		public static void RPC<T1>(Component target, Action<T1> method, T1 arg1)
		{
			JALDADOR.NetworkUtility.RPC(target, method, arg1);
		}

		public static T Instantiate<T>(GameObject prefab, Vector3 position, Quaternion rotation, int group) where T : Component
		{
			return JALDADOR.NetworkUtility.Instantiate<T>(prefab, position, rotation, group);
		}
	}
}
