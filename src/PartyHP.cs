/*
 * Draws one party's floating HUD plate: a two-layer HP bar, ATK and INT labels, a respawn count,
 * siege and skill charge gauges and the two member faces. Initialize binds the party and fills
 * every widget through the same setters that outside code calls when values change, so it must run
 * before LateUpdate, which reads the party every frame. LateUpdate decides visibility and pins the
 * plate either to a fixed base slot or above the party on screen. It also adds any shake set by
 * Shake, and drives draw depth, tint, face color and skill gauge fills. Start only looks up the
 * controller once the battle is unpaused.
 */
using UnityEngine;

[SelectionBase]
public class PartyHP : MonoBehaviour {
	/// <summary>
	/// One color per 1000-HP layer; its length also sets the HP cap in SetHP, so four colors allow
	/// up to 4000.
	/// </summary>
	private static readonly Color[] GaugeColor = new Color[] {
		UTG.Utils.ColorRGB(255, 222,   0),
		UTG.Utils.ColorRGB(  0, 255,  80),
		UTG.Utils.ColorRGB(  0, 180, 255),
		UTG.Utils.ColorRGB(200, 255, 255)
	};
	private static readonly Color DeadHpColor    = UTG.Utils.ColorRGB(200, 200, 200);
	private static readonly Color DeadFaceColor  = UTG.Utils.ColorRGB(  0,   0,   0);
	private static readonly Color TauntFaceColor = UTG.Utils.ColorRGB(  0,  64, 128);
	private static readonly Color FreezeFaceColor = UTG.Utils.ColorRGB(255, 255, 128);
	private static readonly Color SukimaFaceColor = UTG.Utils.ColorRGB(  0, 128,  56);
	private static readonly Color SkillGaugeColor = UTG.Utils.ColorRGB(255,  40,  40);

	/// <summary>
	/// HP shown by one full bar.
	/// </summary>
	private const int HPGaugeMax = 1000;

	/// <summary>
	/// Buffed stats use the larger font and offset; SetStat writes the offset into the label's
	/// local y.
	/// </summary>
	private const int NormalStatSize = 15;
	private const int BuffedStatSize = 24;

	private const int NormalStatOffset = -8;
	private const int BuffedStatOffset = -10;

	public GameObject root;
	public UIPanel panel;
	public UISprite main;
	public UILabel partyNo;
	public UILabel repopCount;
	public UISprite prohibitMark;
	public UILabel parseeCount;
	public UISprite gaugeHP;
	public UISprite gaugeEx;
	public UILabel statATK;
	public UILabel statINT;
	public UITexture face1;
	public UITexture face2;
	public UISprite gaugeMelee;
	public UISprite gaugeDash;
	public UISprite gaugeLaser;
	public UISprite gaugeSiege;
	public GameObject facePanelRoot;
	public UISprite specaTarget;

	/// <summary>
	/// Cached in Awake so SetStat changes only y and keeps the prefab's x and z.
	/// </summary>
	private Vector3 posStatATK;
	private Vector3 posStatINT;
	/// <summary>
	/// Collected once in Awake and replayed by SwapMember.
	/// </summary>
	private UITweener[] facePanelTweener;
	private ControllerBase controller;
	private PartyBehaviour party;

	/// <summary>
	/// Shake lasts while Time.time is at or below shakeTime; the default 0 means no shake.
	/// </summary>
	private float shakeTime;
	private float shakeStrength;

	void Awake() {
		this.posStatATK = this.statATK.transform.localPosition;
		this.posStatINT = this.statINT.transform.localPosition;

		this.facePanelTweener = this.facePanelRoot.GetComponentsInChildren<UITweener>();
	}

	/// <summary>
	/// party is assigned first because ShowSkillGauge reads its skills; a repop count of 0 and a
	/// siege value of 0 start those widgets hidden.
	/// </summary>
	public void Initialize(PartyBehaviour party, Texture2D texFace1, Texture2D texFace2) {
		this.party = party;

		this.partyNo.text = (party.partyID + 1).ToString();
		this.face1.mainTexture = texFace1;
		this.face2.mainTexture = texFace2;
		this.parseeCount.text = string.Empty;

		this.SetHP(party.currentHP);
		this.SetStat(party.status);

		this.ShowSkillGauge(true);

		this.SetRepopCount(0);

		this.SetSiegeGauge(0f);
	}

	/// <summary>
	/// Splits HP into full 1000-point layers plus a remainder: gaugeHP shows the layer below in
	/// full and gaugeEx shows the partial top layer. Example: 2350 gives ex_idx 2 and val 350, so
	/// gaugeHP is full in GaugeColor[1] and gaugeEx is 35% filled in GaugeColor[2].
	/// </summary>
	public void SetHP(int value) {
		value = Mathf.Clamp(value, 0, HPGaugeMax * GaugeColor.Length);

		int ex_idx = Mathf.Clamp(value / HPGaugeMax, 0, GaugeColor.Length - 1);
		int val = value % HPGaugeMax;

		if (ex_idx > 0) {
			this.gaugeEx.fillAmount = val / (float)HPGaugeMax;
			this.gaugeHP.fillAmount = 1f;

			this.gaugeEx.color = GaugeColor[ex_idx];
			this.gaugeHP.color = GaugeColor[ex_idx - 1];
		} else {
			// Below 1000 only the base layer fills, e.g. 400 gives a 40% bar in GaugeColor[0].
			this.gaugeEx.fillAmount = 0f;
			this.gaugeHP.fillAmount = val / (float)HPGaugeMax;

			this.gaugeEx.color = GaugeColor[1];
			this.gaugeHP.color = GaugeColor[0];
		}
	}

	/// <summary>
	/// A positive bonus switches the label to the buffed size and offset; a zero or negative bonus
	/// restores the normal size and offset.
	/// </summary>
	public void SetStat(BattleActor.Status status) {
		if (status.extraATK > 0) {
			this.posStatATK.y = BuffedStatOffset;
			this.statATK.fontSize = BuffedStatSize;
		} else if (status.extraATK < 0) {
			this.posStatATK.y = NormalStatOffset;
			this.statATK.fontSize = NormalStatSize;
		} else {
			this.posStatATK.y = NormalStatOffset;
			this.statATK.fontSize = NormalStatSize;
		}
		this.statATK.text = status.ATK.ToString();
		this.statATK.transform.localPosition = this.posStatATK;

		if (status.extraINT > 0) {
			this.posStatINT.y = BuffedStatOffset;
			this.statINT.fontSize = BuffedStatSize;
		} else if (status.extraINT < 0) {
			this.posStatINT.y = NormalStatOffset;
			this.statINT.fontSize = NormalStatSize;
		} else {
			this.posStatINT.y = NormalStatOffset;
			this.statINT.fontSize = NormalStatSize;
		}
		this.statINT.text = status.INT.ToString();
		this.statINT.transform.localPosition = this.posStatINT;
	}

	/// <summary>
	/// A gauge appears only when shown is true and the party owns that skill; the siege gauge is
	/// handled separately by SetSiegeGauge.
	/// </summary>
	public void ShowSkillGauge(bool shown) {
		this.gaugeMelee.gameObject.SetActive(shown && this.party.meleeSkill);
		this.gaugeDash.gameObject.SetActive(shown && this.party.dashSkill);
		this.gaugeLaser.gameObject.SetActive(shown && this.party.laserSkill);
	}

	/// <summary>
	/// Negative counts are treated as 0, which hides the label; LateUpdate reads the label's active
	/// flag to keep a dead party's plate visible in base while a count is shown.
	/// </summary>
	public void SetRepopCount(int value) {
		value = Mathf.Max(0, value);
		if (value > 0) {
			this.repopCount.gameObject.SetActive(true);
			this.repopCount.text = value.ToString();
		} else {
			this.repopCount.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The value is clamped to 0..1 and the gauge is hidden at 0.
	/// </summary>
	public void SetSiegeGauge(float value) {
		value = Mathf.Clamp01(value);
		if (value > 0f) {
			this.gaugeSiege.gameObject.SetActive(true);
			this.gaugeSiege.fillAmount = value;
		} else {
			this.gaugeSiege.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Swaps the two face textures and replays every face panel tween from its start.
	/// </summary>
	public void SwapMember() {
		var tmp = this.face1.mainTexture;
		this.face1.mainTexture = this.face2.mainTexture;
		this.face2.mainTexture = tmp;

		foreach (var tweener in this.facePanelTweener) {
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}

	/// <summary>
	/// Each LateUpdate until Time.time passes Time.time + duration offsets the plate by a random x
	/// and y within plus or minus strength.
	/// </summary>
	public void Shake(float duration, float strength) {
		this.shakeTime = Time.time + duration;
		this.shakeStrength = strength;
	}

	/// <summary>
	/// controller stays null until the battle is unpaused, so focus highlighting is off until then.
	/// </summary>
	System.Collections.IEnumerator Start() {
		while (BattleTime.isPaused)  yield return null;

		this.controller = FindObjectOfType<ControllerBase>();
	}

	void LateUpdate() {
		var isBattleHUDShown = BattleManager.instance.hud.shown && this.party.IsVisible();

		// A dead party in its base hides the plate unless the repop count is showing.
		isBattleHUDShown &= !this.party.isDead || !this.party.isInBase || this.repopCount.gameObject.activeSelf;

		this.root.SetActive(isBattleHUDShown);

		var cam = BattleManager.instance.battleCamera;
		var shake = Time.time > this.shakeTime ? Vector3.zero : new Vector3(
			UnityEngine.Random.Range(-this.shakeStrength, this.shakeStrength),
			UnityEngine.Random.Range(-this.shakeStrength, this.shakeStrength),
			0f);
		if (this.party.isInBase) {
			// Fixed base slot: team 0 sits at x -460 and team 1 at +460, while partyID 0, 1 and 2
			// stack at y 235, 170 and 105.
			var baseOfst = new Vector3(-460 * (1 - this.party.teamID * 2), 235 - 65 * this.party.partyID, 0f);
			this.root.transform.localPosition = baseOfst + shake;
		} else {
			var worldPos = this.party.position + Vector3.up * 2.5f;
			// Viewport coordinates run 0..1 with 0.5 at the center, so subtracting 0.5 and scaling
			// by the HUD size gives HUD-local units. For example, viewport x 0.75 becomes a
			// quarter of BattleHUD.Width right of center.
			var scrPos = cam.mainCamera.WorldToViewportPoint(worldPos);
			scrPos.x = (scrPos.x - 0.5f) * BattleHUD.Width;
			scrPos.y = (scrPos.y - 0.5f) * BattleHUD.Height;
			scrPos.z = 0f;
			this.root.transform.localPosition = scrPos + shake;
		}

		// The position is updated even while hidden; everything below only matters for a visible
		// plate.
		if (!this.root.activeSelf)  return;

		var gotFocus = this.controller && this.controller.focusedActor == this.party;
		// Unfocused plates switch between two depth formulas each second: -2 - myDepth falls as
		// myDepth grows while -7 + myDepth rises, so overlapping plates reverse their stacking
		// every second; the focused plate uses -1.
		var myDepth = this.party.teamID * 3 + this.party.partyID;
		if (gotFocus) {
			this.panel.depth = -1;
		} else {
			if (Mathf.FloorToInt(Time.realtimeSinceStartup) % 2 == 0) {
				this.panel.depth = -2 - myDepth;
			} else {
				this.panel.depth = -7 + myDepth;
			}
		}

		// Cloaking or hiding parties draw at half alpha.
		if (isBattleHUDShown && (this.party.isCloaking || this.party.isHiding)) {
			this.panel.alpha = 0.5f;
		} else {
			this.panel.alpha = 1f;
		}

		// The mark shows on a living party that cannot be commanded or has dontMove set.
		this.prohibitMark.enabled = this.party.isAlive && (!this.party.isControllable || this.party.dontMove);
		if (gotFocus) {
			// fx swings between 1 and 3, so the focused plate pulses above its team color; a
			// healing party in base pulses green instead.
			var fx = 2 + Mathf.Sin(Time.realtimeSinceStartup * 20);
			if (this.party.isInBase && this.party.isHealing) {
				this.main.color = new Color(0.3f * fx, 1f, 0.3f * fx);
			} else {
				this.main.color = new Color(this.party.teamColor.r * fx, this.party.teamColor.g * fx, this.party.teamColor.b * fx);
			}
		} else if (this.party.isInBase) {
			// In base, a healing party pulses the red and blue of DeadHpColor between 0.4 and 1.0
			// times, a living party pulses its team color between 1 and 2 times, and a dead party
			// stays flat DeadHpColor.
			var sin = Mathf.Sin(Time.realtimeSinceStartup * 5);
			if (this.party.isHealing) {
				var fx1 = 0.7f + 0.3f * sin;
				this.main.color = new Color(DeadHpColor.r * fx1, DeadHpColor.g, DeadHpColor.b * fx1);
			} else if (!this.party.isDead) {
				var fx2 = 1.5f + 0.5f * sin;
				this.main.color = new Color(this.party.teamColor.r * fx2, this.party.teamColor.g * fx2, this.party.teamColor.b * fx2);
			} else {
				this.main.color = DeadHpColor;
			}
		} else {
			this.main.color = party.teamColor;
		}

		this.facePanelRoot.SetActive(cam.isBirdviewMode || this.party.isInBase);
		// drawCall may not exist yet, so the face tint waits for it. Priority is dead, then
		// DebuffSukima, then freezing, then taunted; otherwise white, written only when face1 is
		// not already white, with face1's color tracking both faces.
		if (this.face1.drawCall) {
			var sukima = this.party.GetComponent<DebuffSukima>();
			if (this.party.isDead) {
				this.face1.drawCall.dynamicMaterial.color = DeadFaceColor;
				this.face2.drawCall.dynamicMaterial.color = DeadFaceColor;
			} else if (sukima) {
				this.face1.drawCall.dynamicMaterial.color = SukimaFaceColor;
				this.face2.drawCall.dynamicMaterial.color = SukimaFaceColor;
			} else if (this.party.isFreezing) {
				this.face1.drawCall.dynamicMaterial.color = FreezeFaceColor;
				this.face2.drawCall.dynamicMaterial.color = FreezeFaceColor;
			} else if (this.party.isTaunted) {
				this.face1.drawCall.dynamicMaterial.color = TauntFaceColor;
				this.face2.drawCall.dynamicMaterial.color = TauntFaceColor;
			} else if (this.face1.drawCall.dynamicMaterial.color != Color.white) {
				this.face1.drawCall.dynamicMaterial.color = Color.white;
				this.face2.drawCall.dynamicMaterial.color = Color.white;
			}
		}

		// blink alternates between 0 and 0.5 every 1/20 second, so a ready gauge flickers by
		// raising green and blue over the base red.
		var blink = (Mathf.FloorToInt(Time.realtimeSinceStartup * 20) % 2) * 0.5f;
		var fullColor = new Color(SkillGaugeColor.r, SkillGaugeColor.g + blink, SkillGaugeColor.b + blink);

		if (party.meleeSkill) {
			// Fill maps charge 0..1 to 0.05..0.95, so even an empty gauge shows a sliver.
			gaugeMelee.fillAmount = 0.05f + 0.9f * party.meleeSkill.charge;
			if (party.meleeSkill.isReady) {
				gaugeMelee.color = fullColor;
			} else {
				gaugeMelee.color = SkillGaugeColor;
			}
		}
		if (party.dashSkill) {
			gaugeDash.fillAmount = 0.05f + 0.9f * party.dashSkill.charge;
			if (party.dashSkill.isReady) {
				gaugeDash.color = fullColor;
			} else {
				gaugeDash.color = SkillGaugeColor;
			}
		}
		if (party.laserSkill) {
			gaugeLaser.fillAmount = 0.05f + 0.9f * party.laserSkill.charge;
			if (party.laserSkill.isReady) {
				gaugeLaser.color = fullColor;
			} else {
				gaugeLaser.color = SkillGaugeColor;
			}
		}
	}
}
