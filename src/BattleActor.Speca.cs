using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// スペルカードだけが使う BattleActor のメンバー: 範囲の検索、向き、スペカ用のダメージと移動妨害。
/// </summary>
public abstract partial class BattleActor
{
	/// <summary>
	/// The facing, snapped to the nearest of the four field axes (±x, ±z), so two directions can
	/// be compared with ==.
	/// </summary>
	public Vector3 direction { get { return ToAxis(forward); } }

	/// <summary>
	/// Ranges measured from this actor run forward only; an absolute range would run both ways.
	/// </summary>
	public bool absoluteForward { get { return false; } }

	/// <summary>
	/// The direction toward target, snapped to a field axis like direction.
	/// </summary>
	public Vector3 ToDirection(BattleActor target)
	{
		return ToAxis(target.position - position);
	}

	static Vector3 ToAxis(Vector3 v)
	{
		if (Mathf.Abs(v.x) >= Mathf.Abs(v.z))
			return v.x >= 0 ? Vector3.right : Vector3.left;
		return v.z >= 0 ? Vector3.forward : -Vector3.forward;
	}

	/// <summary>
	/// True when offset lies in the band that starts at the origin and runs range along dir, width
	/// wide in all (half to each side). An absolute band runs range both ways.
	/// </summary>
	public static bool IsInBand(Vector3 offset, Vector3 dir, float range, bool absolute, float width)
	{
		offset.y = 0;
		dir.y = 0;
		dir.Normalize();
		float along = Vector3.Dot(offset, dir);
		float side = (offset - dir * along).magnitude;
		if (absolute)
			along = Mathf.Abs(along);
		return along >= 0 && along <= range && side <= width / 2;
	}

	/// <summary>
	/// Every living enemy in the band ahead of this actor along dir.
	/// </summary>
	public IEnumerable<BattleActor> BattleRange(Vector3 dir, float range, bool absolute = false, float width = float.PositiveInfinity)
	{
		var origin = position;
		return batman.allActors.Where(a => a.teamID != teamID && a.isAlive &&
			IsInBand(a.position - origin, dir, range, absolute, width)).ToArray();
	}

	/// <summary>
	/// Every other living actor, of either team, within r of this actor and inside a cone of angle
	/// degrees around dir (360 takes every direction).
	/// </summary>
	public IEnumerable<BattleActor> CircleRange(Vector3 dir, float r, float angle)
	{
		var origin = position;
		return batman.allActors.Where(a => a != this && a.isAlive &&
			IsInCone(a.position - origin, dir, 0, r, angle)).ToArray();
	}

	static bool IsInCone(Vector3 offset, Vector3 dir, float minRange, float maxRange, float angle)
	{
		offset.y = 0;
		dir.y = 0;
		float distance = offset.magnitude;
		if (distance < minRange || distance > maxRange)
			return false;
		if (angle >= 360 || distance == 0)
			return true;
		return Vector3.Dot(dir.normalized, offset / distance) >= Mathf.Cos(angle / 2 * Mathf.Deg2Rad);
	}

	/// <summary>
	/// The nearest living enemy within range, inside a cone of angle degrees around dir, or null.
	/// </summary>
	public BattleActor GetPerson(Vector3 dir, float range, float angle)
	{
		return GetPerson(dir, 0, range, angle);
	}

	public BattleActor GetPerson(Vector3 dir, float minRange, float maxRange, float angle)
	{
		var origin = position;
		return batman.allActors
			.Where(a => a.teamID != teamID && a.isAlive && IsInCone(a.position - origin, dir, minRange, maxRange, angle))
			.OrderBy(a => (a.position - origin).sqrMagnitude)
			.FirstOrDefault();
	}

	/// <summary>
	/// A spell card's hit. The attack type names the kind of hit; the damage is dealt as given.
	/// </summary>
	public void Damage(BattleActor attacker, int amount, AttackType type, bool isCritical)
	{
		Damage(attacker, amount, isCritical);
	}

	/// <summary>
	/// A hit that comes from a point on the field rather than from an actor.
	/// </summary>
	public void Damage(Vector3 from, int amount, AttackType type, bool isCritical)
	{
		Damage((BattleActor)null, amount, isCritical);
	}

	/// <summary>
	/// Knocks the actor away by velocity (the distance it is thrown); only parties are moved.
	/// </summary>
	public void Reborn(Vector3 velocity)
	{
		var party = this as PartyBehaviour;
		if (party)
			party.KnockBack(velocity);
	}

	/// <summary>
	/// AddBuff with an amount given as a fraction; the buff gets its whole part.
	/// </summary>
	public void AddBuff<T>(PartyBehaviour caster, float amount, float duration) where T : BuffEffect
	{
		AddBuff<T>(caster, (int)amount, duration);
	}

	/// <summary>
	/// Holds the actor in place for duration and lowers its speed by amount. Sent to every peer,
	/// or, when network is false, applied on this peer only.
	/// </summary>
	public void AddDebuffMove(PartyBehaviour caster, float amount, float duration, bool network = true)
	{
		if (network)
			AddBuff<DebuffMove>(caster, amount, duration);
		else
			gameObject.AddActorBuff<DebuffMove>(caster, (int)amount, duration);
	}

	/// <summary>
	/// Sends the actor flying at velocity (bouncing off the field's edges) until something stops it
	/// (BuffBoundHoming does). On a peer that only mirrors the owner (remote), the owner's
	/// movement comes through the party's sync instead.
	/// </summary>
	public void AddVeryTimedDebuffMove(Vector3 velocity, bool remote = false)
	{
		var party = this as PartyBehaviour;
		if (party && !remote)
			party.SetVelocity(velocity);
	}

	/// <summary>
	/// Freezes the actor for time seconds of frame time, so it also runs out while the battle
	/// clock stands still during a spell card.
	/// </summary>
	public void AddVeryTimedFreeze(PartyBehaviour caster, float time)
	{
		AddBuff<DebuffVeryTimedFreeze>(caster, 0, time);
	}
}
