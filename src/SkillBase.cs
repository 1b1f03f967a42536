/*
 * Base for party skills: SetLevel lets a subclass react to level changes, and ActiveSkill adds a
 * charge timer that Update fills while the party is alive and not freezing.
 */
using UnityEngine;

public abstract class SkillBase : MonoBehaviour {
	/// <summary>
	/// One bit per SkillType, e.g. value 3 gives 8.
	/// </summary>
	public static int SkillMask(SkillType type) { return 1 << (int)type; }

	public int level { get; private set; }
	public void SetLevel(int newLevel) {
		// ChangeLevel runs before level is stored, so it can still read the old level.
		this.ChangeLevel(newLevel);
		this.level = newLevel;
	}
	protected abstract void ChangeLevel(int newLevel);

	protected PartyBehaviour party { get; private set; }

	public virtual void Initialize(int level) {
		this.party = this.GetComponent<PartyBehaviour>();
		this.SetLevel(level);
	}
}

public abstract class ActiveSkill : SkillBase {
	public float charge { get { return this.timer / this.chargeMax; } }
	public bool  isReady  { get { return this.timer >= this.chargeMax; } }
	protected abstract float chargeMax { get; }

	public void Ready()   { this.timer = this.chargeMax; }
	public void Exhaust() { this.timer = 0f; }

	public bool isRampage { get { return this.rampageCount > 0; } }

	public void Rampage(bool active) {
		if (active) {
			this.rampageCount++;
		} else {
			var lastCharge = this.charge;
			this.rampageCount = Mathf.Max(0, this.rampageCount - 1);
			// Leaving the last rampage keeps the charge fraction, e.g. timer 2 of 4 becomes 9 of
			// 18.
			if (this.rampageCount == 0)  this.timer = this.chargeMax * lastCharge;
		}
	}

	/// <summary>
	/// The first Update clamps this to chargeMax, so skills start ready.
	/// </summary>
	private float timer = 99f;
	private int rampageCount = 0;

	protected virtual void OnUpdate() {}

	private void Update() {
		if (!this.party.isAlive || party.isFreezing)  return;

		this.timer = Mathf.Clamp(this.timer + BattleTime.deltaTime, 0f, this.chargeMax);

		this.OnUpdate();
	}
}

public abstract class PassiveSkill : SkillBase {}
