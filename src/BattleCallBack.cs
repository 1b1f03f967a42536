using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Passes the trigger messages of its collider on to whoever listens, and remembers what is
/// inside the trigger.
/// </summary>
public class BattleCallBack : MonoBehaviour
{
	public delegate void Function<T>(T arg);

	public event Function<Collider> onTriggerEnter;

	HashSet<GameObject> inside = new HashSet<GameObject>();

	/// <summary>
	/// True while the object (an actor or one of its colliders) is inside the trigger.
	/// </summary>
	public bool IsRunningEvent(GameObject target)
	{
		return inside.Contains(target);
	}

	void OnTriggerEnter(Collider other)
	{
		inside.Add(other.gameObject);
		var actor = other.GetComponentInParent<BattleActor>();
		if (actor)
			inside.Add(actor.gameObject);

		if (onTriggerEnter != null)
			onTriggerEnter(other);
	}

	void OnTriggerExit(Collider other)
	{
		inside.Remove(other.gameObject);
		var actor = other.GetComponentInParent<BattleActor>();
		if (actor)
			inside.Remove(actor.gameObject);
	}
}
