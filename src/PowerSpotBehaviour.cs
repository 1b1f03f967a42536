/*
 * Runs a capture point whose balance moves between -1 and 1, positive for team 0 and negative for
 * team 1. Each Update counts living parties within 5.2 units of the world origin and pushes
 * balance toward the team with more of them. UpdateBalance then opens or closes the spot, grants
 * power and boost, and updates the gauge, ring, fires and lightning effects.
 */
using UnityEngine;

public sealed class PowerSpotBehaviour : MonoBehaviour {
	public const float SqrRange = 5.2f * 5.2f;
	private const float CutoffRange = 0.91f;  // 限界値。1だと表示が壊れるため

	public bool isOpen { get; private set; }
	public float balance { get; private set; }

	public AudioClip SEFire;
	public AudioClip SEOpen;
	public Renderer ring;
	public Renderer boostGauge;
	public ParticleSystem[] fires;
	public FxLightning[]  lightnings;

	private BattleManager batman;
	private int[] team = new int[2];
	private int[] cost = new int[2];
	private float[] rate = new float[2];

	/// <summary>
	/// Offline modes below Public, or the network server, apply power changes; other machines only
	/// show effects.
	/// </summary>
	private bool isUnderControl
	{
		get { return this.batman.battleData.gameMode < BattleData.GameMode.Public || Network.isServer; }
	}

	Color GetFxColor(float value) {
		if (value > 0f) {
			return BattleManager.GetTeamColor(0, 1f);
		} else if (value < 0f) {
			return BattleManager.GetTeamColor(1, 1f);
		} else {
			return Color.gray;
		}
	}

	/// <summary>
	/// Returns at once on an unchanged value. Reaching ±1 opens the spot once and adds cost/100
	/// power, e.g. COST 30 adds 0.3. Reaching or crossing 0 from one side closes it and removes the
	/// boost from the side given by the old balance.
	/// </summary>
	void UpdateBalance(float value, int cost) {
		if (value == this.balance)  return;

		var col = this.GetFxColor(value);
		if (Mathf.Abs(value) >= 1f) {
			if (!this.isOpen) {
				this.isOpen = true;
				var teamID = value > 0f ? 0 : 1;
				if (this.isUnderControl) {
					if (cost > 0) {
						this.batman.AddSpecaPower(teamID, cost / 100f);
					}
					this.batman.SetSpecaPowerBoost(teamID, true);
				}
				SoundManager.PlaySE(this.SEOpen);
			}

			foreach (var fx in this.lightnings) {
				fx.gameObject.SetActive(true);
				fx.SetColor(col);
			}
		} else if ((this.balance > 0f && value <= 0f) || (this.balance < 0f && value >= 0f)) {
			if (this.isOpen) {
				this.isOpen = false;
				var teamID = this.balance > 0f ? 0 : 1;
				if (this.isUnderControl) {
					this.batman.SetSpecaPowerBoost(teamID, false);
				}
			}

			foreach (var fx in this.lightnings) {
				fx.gameObject.SetActive(false);
			}
			this.boostGauge.material.color = col;
			this.ring.material.color = col;
		} else if ((this.balance <= 0f && value > 0f) || (this.balance >= 0f && value < 0f)) {
			this.boostGauge.material.color = col;
			this.ring.material.color = col;
		}

		this.balance = value;
		this.batman.hud.SetPowerSpotValue(value, this.isOpen);

		// Cutoff falls from CutoffRange at balance 0 to 0 at ±1.
		this.boostGauge.material.SetFloat("_Cutoff", CutoffRange - Mathf.Abs(this.balance) * CutoffRange);

		var i = 0;
		// The lit fire count scales with |value|, e.g. 4 fires at 0.6 light 2; newly lit ones play
		// SEFire and burst 3 particles.
		var litCount = Mathf.FloorToInt(Mathf.Abs(value * this.fires.Length));
		foreach (var emitter in this.fires) {
			if (i < litCount) {
				if (!emitter.isPlaying) {
					SoundManager.PlaySE(this.SEFire);

					emitter.startColor = col;
					emitter.Emit(3);
					emitter.Play();
				}
			} else {
				emitter.Stop();
			}
			++i;
		}
	}

	void Start() {
		this.batman = BattleManager.instance;
		// false keeps the spot's local transform values under BattleManager.
		this.transform.SetParent(this.batman.transform, false);
		foreach (var fx in this.lightnings) {
			fx.gameObject.SetActive(false);
		}
	}

	void Update() {
		if (this.batman.isGameOver)  return;

		this.team[0] = this.team[1] = 0;
		this.cost[0] = this.cost[1] = 0;
		this.rate[0] = this.rate[1] = 1f;

		foreach (PartyBehaviour party in this.batman.allParties) {
			if (!party.isAlive)  continue;
			if (party.position.sqrMagnitude >= SqrRange)  continue;

			// A 術式 level of 2 or more records the team's highest COST for the open bonus; level 1
			// or more raises that team's rate to 1.5.
			var skillLevel = party.GetCurrentSkillLevel(SkillType.術式);
			if (skillLevel >= 2) {
				if (this.cost[party.teamID] < party.status.COST) {
					this.cost[party.teamID] = party.status.COST;
				}
			}
			if (skillLevel >= 1)  this.rate[party.teamID] = 1.5f;

			this.team[party.teamID]++;
		}

		// Balance moves 0.1 per second times rate, so from 0 a majority team opens the spot in 10
		// s, or in about 6.7 s at rate 1.5.
		if (this.team[0] > this.team[1]) {
			this.UpdateBalance(Mathf.Min(1f, this.balance + this.rate[0] * BattleTime.deltaTime * 0.1f), this.cost[0]);
		} else if (this.team[1] > this.team[0]) {
			this.UpdateBalance(Mathf.Max(-1f, this.balance - this.rate[1] * BattleTime.deltaTime * 0.1f), this.cost[1]);
		} else {
			// On a tie, balance decays toward 0 at 0.05 per second unless the leading team has a
			// COST holder present.
			if (this.balance > 0 && this.cost[0] <= 0) {
				this.UpdateBalance(Mathf.Max(0f, this.balance - BattleTime.deltaTime * 0.05f), 0);
			} else if (this.balance < 0 && this.cost[1] <= 0) {
				this.UpdateBalance(Mathf.Min(0f, this.balance + BattleTime.deltaTime * 0.05f), 0);
			}
		}
	}
}
