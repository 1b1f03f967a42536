using UnityEngine;
using System.Collections;
using System.Linq;

/// <summary>
/// スペルカードだけが使う PartyBehaviour のメンバー
/// </summary>
public sealed partial class PartyBehaviour
{
	Character? swappedCharacter;
	Vector3 velocity;
	bool isFlying;

	/// <summary>
	/// The character the spell cards see: the leader's, unless SwapCharacter changed it.
	/// </summary>
	public Character character { get { return swappedCharacter ?? leaderChar.character; } }

	public void SwapCharacter(int character)
	{
		swappedCharacter = (Character)character;
	}

	/// <summary>
	/// Distance to the nearest enemy party (0 when there is none).
	/// </summary>
	public float distance
	{
		get
		{
			var nearest = otherParties.FirstOrDefault(o => o.party.teamID != teamID);
			return nearest.party ? Mathf.Sqrt(nearest.sqrDistance) : 0.0f;
		}
	}

	/// <summary>
	/// Moves both characters at velocity, bouncing off the field's edges, until a zero velocity is
	/// set. It runs in frame time, since cards use it while the battle clock stands still.
	/// </summary>
	public void SetVelocity(Vector3 velocity)
	{
		velocity.y = 0.0f;
		this.velocity = velocity;
		if (velocity != Vector3.zero && !isFlying)
			StartCoroutine(FlyCoroutine());
	}

	IEnumerator FlyCoroutine()
	{
		isFlying = true;
		while (velocity != Vector3.zero)
		{
			var step = velocity * Time.deltaTime;
			var reflect = BattleManager.ClampInField(position, ref step);
			charRoot[0].position += step;
			charRoot[1].position += step;
			if (reflect == ReflectDir.XAxis)
				velocity.x = -velocity.x;
			else if (reflect == ReflectDir.ZAxis)
				velocity.z = -velocity.z;
			yield return null;
		}
		isFlying = false;
	}

	/// <summary>
	/// Ends a flight started by SetVelocity.
	/// </summary>
	public void ResetAbsoluteFlightTime()
	{
		SetVelocity(Vector3.zero);
	}
}
