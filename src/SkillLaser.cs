/*
 * Charges and fires a beam for the controlling party. Charge sets needCharge and OnUpdate clears
 * it, so power grows only while Charge keeps being called. Once the calls stop, the beam fires if
 * power reached MinPower, and the charge is cancelled otherwise. BeginChargeLaser and
 * EndChargeLaser run on every peer to add and remove the BattleCharLaser held in state. When
 * BuffIronRing is present, Charge instead places three traps and exhausts the skill.
 */
using System.Linq;
using UnityEngine;

[SkillType(SkillType.レーザー)]
public sealed partial class SkillLaser : ActiveSkill
{
	/// <summary>
	/// Power gains one per second, or two while rampaging, so a release can fire after 1.25 s and a
	/// full charge fires on its own at 4.25 s.
	/// </summary>
	const float MinPower = 1.25f;
	const float MaxPower = 4.25f;

	const int chakramFxID = 1;
	const float chakramTime = 6f;

	/// <summary>
	/// Hit box in the beam's frame: x runs from -2 to 2, and forward z runs from -1 to 10.
	/// </summary>
	static readonly UnityEngine.Rect DamageArea = new UnityEngine.Rect(
		-2, -1, 4, 11
	);

	protected override float chargeMax
	{
		get { return isRampage ? 3 : 35 - 10 * level; }
	}

	protected override void ChangeLevel(int newLevel)
	{
		baseDamage = 30 + 30 * newLevel;
	}

	/// <summary>
	/// Unity's bool conversion treats null or destroyed as false, and isCharging relies on that.
	/// </summary>
	BattleCharLaser state;
	float baseDamage;
	Quaternion rotation;
	bool needCharge;
	float power;

	public bool isCharging
	{
		get { return state; }
	}

	public void Charge(Quaternion rotation)
	{
		if (!party.isUnderControl) return;

		if (!isReady ||
			!party.isAlive ||
			!party.isControllable
		)
		{
			return;
		}

		this.rotation = rotation;
		needCharge = true;

		// Only the first call starts charging; later calls just refresh the aim and needCharge.
		if (!state && party.isAttackable)
		{
			var buffIronRing = party.GetComponent<BuffIronRing>();
			if (buffIronRing)
			{
				needCharge = false;

				var ringID = party.GetCharIndex(buffIronRing.casterChar);

				// Places traps at -45, 0 and +45 degrees from the aim, each 2 units ahead of the
				// party.
				for (int i = -1; i < 2; i++)
				{
					var r = rotation * Quaternion.Euler(0, 45 * i, 0);
					var p = party.position + r * Vector3.forward * 2;

					if (NetworkManager.isOnline)
					{
						party.InstantiateTrapObjectOverNetwork(ringID, chakramFxID, p, r, chakramTime);
					}
					else
					{
						var t = UTG.Utils.Instantiate<TrapObjectBehaviour>(buffIronRing.casterChar.specaFx[chakramFxID], p, r);
						t.Initialize(party, ringID, chakramTime);
					}
				}

				UTG.NetworkUtility.RPC(this, RPCMode.All, ShootChakram);
			}
			else
			{
				UTG.NetworkUtility.RPC<Quaternion>(this, RPCMode.All, BeginChargeLaser, rotation);
			}
		}
	}

	protected override void OnUpdate()
	{
		if (!party.isUnderControl) return;

		if (state)
		{
			if (needCharge)
			{
				needCharge = false;

				var gain = BattleTime.deltaTime;
				if (isRampage) gain *= 2;
				power = Mathf.Clamp(power + gain, 0, MaxPower);

				if (power >= MaxPower)
				{
					Shoot();
				}
				else if (state.laserSight)
				{
					// Example: power 1.25 gives p 1, width 4 and length min(10, 30) = 10; power
					// 0.2 gives p 0.16, width 2.32 and length 4.8.
					var p = power / MinPower;

					var width = 2 + 2 * p;
					state.laserSight.SetPosition(0, new Vector3(0, 0, Mathf.Min(10, 30 * p)));
					state.laserSight.SetWidth(width, width);

					state.laserSight.transform.rotation = rotation;
				}
			}
			else if (
				power >= MinPower &&
				party.isAlive &&
				party.isControllable
			)
			{
				Shoot();
			}
			else
			{
				// Released too early, or the party can no longer act, so the charge is cancelled
				// on all peers.
				UTG.NetworkUtility.RPC(this, RPCMode.All, EndChargeLaser);
			}
		}
	}

	void Shoot()
	{
		// Scales charge beyond MinPower to the range 0 to 1: power 2.75 gives 0.5, and full charge
		// (4.25) gives 1.
		var chargeBonus = Mathf.Min(3, power - MinPower) / 3;

		var onbasira = (party.GetComponent<BuffOnbasira>() != null);

		if (onbasira)
		{
			UTG.NetworkUtility.RPC<float>(this, RPCMode.All, ShootOnbasira, rotation.eulerAngles.y);
		}
		else
		{
			UTG.NetworkUtility.RPC<float>(this, RPCMode.All, ShootLaser, rotation.eulerAngles.y);
		}

		// The inverse aim rotates offsets into the beam frame, with x sideways and z forward,
		// matching DamageArea's axes.
		var inv = Quaternion.Inverse(this.rotation);
		var pivot = party.position;

		var targets = party.otherParties
		.Select(o => new { o, relpos = inv * (o.party.position - pivot) })
		.Where(a => a.o.party.isAlive && a.o.party.teamID != party.teamID && DamageArea.Contains(new Vector2(a.relpos.x, a.relpos.z)))
		.Select(a => a.o.party);

		var targetCount = targets.Count();
		if (targetCount <= 0) return;

		// Example: baseDamage 90, INT 20 and bonus 0.5 give 90 + 30 = 120, which is 60 each for
		// two targets; rampage adds 125 before the split.
		var damage = Mathf.CeilToInt((baseDamage + party.status.INT * chargeBonus * 3 + (isRampage ? 125 : 0)) / targetCount);

		foreach (var t in targets)
		{
			if (onbasira && damage < t.currentHP)
			{
				t.KnockBack((t.position - party.position).normalized * 5);
			}

			t.Damage(party, damage, false);
		}
	}

	[UnityEngine.RPC]
	void BeginChargeLaser(Quaternion rotation)
	{
		power = 0;

		state = party.leaderCharRoot.AddComponent<BattleCharLaser>();
		state.Initialize(rotation);
	}

	[UnityEngine.RPC]
	void EndChargeLaser()
	{
		power = 0;

		if (state)
		{
			state.ExitState();
			state = null;
		}
	}

	[UnityEngine.RPC]
	void ShootChakram()
	{
		party.laserSkill.Exhaust();
	}

	private void OnGameOver()
	{
		if (state) UTG.NetworkUtility.RPC(this, RPCMode.All, EndChargeLaser);
		enabled = false;
	}
}
