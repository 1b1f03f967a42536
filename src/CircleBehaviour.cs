using UnityEngine;
using System.Collections;

/// <summary>
/// A spell card's moving object: it drifts at speed, turns after a target once one is set, and
/// can be told to go after a delay. It moves in frame time, since cards steer it while the battle
/// clock stands still; a pause of the battle disables it like every other object.
/// </summary>
public class CircleBehaviour : TrapObjectBehaviour
{
	public Vector3 speed;

	BattleActor target;

	public Vector3 position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	/// <summary>
	/// Keeps the current speed but heads for target from now on.
	/// </summary>
	public void SetTarget(BattleActor target)
	{
		this.target = target;
	}

	public void Delete(float delay)
	{
		Destroy(gameObject, delay);
	}

	protected override void OnInitialize()
	{
	}

	protected override void OnUpdate()
	{
	}

	protected override IEnumerator DieCoroutine()
	{
		Destroy(gameObject);
		yield return null;
	}

	void LateUpdate()
	{
		if (target && target.isAlive)
		{
			var toTarget = target.position - position;
			toTarget.y = 0;
			speed = toTarget.normalized * speed.magnitude;
		}
		position += speed * Time.deltaTime;
	}
}
