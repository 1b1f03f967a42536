/*
 * Dash checks readiness on the controlling machine, computes a clamped goal, and sends DashRP to
 * all peers, which spends the charge and adds BattleCharDash to the leader and an active fellow.
 */
using UnityEngine;

[SkillType(SkillType.ダッシュ)]
public sealed class SkillDash : ActiveSkill {
	/// <summary>
	/// Recharge takes 4 s in rampage, otherwise 18, 12 or 6 s at levels 1 to 3.
	/// </summary>
	protected override float chargeMax { get { return this.isRampage ? 4 : 24 - 6 * this.level; } }

	private float extraRange;
	private float dashSpeed;
	private BattleCharDash state;

	protected override void ChangeLevel(int newLevel) {
		this.extraRange = newLevel > 1 ? 2 : 0;
		this.dashSpeed  = 10 + 4 * newLevel;
	}

	public bool isDashing { get { return this.state; } }

	public void Dash() {
		if (!this.party.isUnderControl)  return;
		if (!this.isReady || !this.party.isAlive || !this.party.isControllable || !this.party.isMovable || !this.party.isMoving)  return;

		var diff = Vector3.zero;
		if (this.party.moveState) {
			diff = this.party.moveState.destination - this.party.position;
		} else if (this.party.followState) {
			// When following, the dash aims at 90% of the distance to the target.
			diff = 0.9f * (this.party.followState.target.position - this.party.position);
		} else {
			return;
		}
		var length = diff.magnitude;
		if (Mathf.Approximately(0f, length))  return;

		// Range is attack range, plus 2 above level 1, times 1.25 in rampage; e.g. range 5 against
		// a destination 8 away dashes 5.
		var range = (this.party.status.attackRange + this.extraRange) * (this.isRampage ? 1.25f : 1f);
		var dir = diff / length * Mathf.Min(range, length);
		BattleManager.ClampInField(this.party.position, ref dir);
		var goal = this.party.position + dir;
		// The dash is always at least 1 faster than normal movement.
		var dashSpeed = Mathf.Max(this.party.status.moveSpeed + 1f, this.dashSpeed);

		UTG.NetworkUtility.RPC<float, float, float>(this, RPCMode.All, this.DashRP, goal.x, goal.z, dashSpeed);
	}

	[RPC] void DashRP(float x, float z, float speed) {
		this.Exhaust();

		var goal = new Vector3(x, 0f, z);
		var diff = goal - this.party.position;
		var facing = Quaternion.LookRotation(diff);

		// An active fellow shifts by the same offset and turns to the same facing.
		if (this.party.fellowChar.gameObject.activeInHierarchy) {
			var fellowGoal = this.party.fellowCharRoot.transform.position + diff;
			this.party.fellowCharRoot.transform.rotation = facing;
			this.party.fellowCharRoot.AddComponent<BattleCharDash>().Initialize(fellowGoal, speed, false);
			this.party.leaderCharRoot.transform.rotation = facing;
		}

		this.state = this.party.leaderCharRoot.AddComponent<BattleCharDash>();
		this.state.Initialize(goal, speed, true);
	}
}
