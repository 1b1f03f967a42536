/*
 * Updates the battle display when called from elsewhere. It covers team gauges with a delayed
 * damage trail and heal flash, the timer, the power spot tug gauge, spell-card power orbs, the
 * cost marker and cooldowns, the onmyo name, concert notes and ping bars. Awake fills every gauge
 * to its starting state, records default label widths and the timer gradient, and sets the cost to
 * 1; later calls rely on those values. Show and ShowMinimap are idempotent toggles that play
 * tweens forward or in reverse.
 */
using UnityEngine;
using JALDADOR;

public sealed class BattleHUD : MonoBehaviour {

	public const int Width = 1024;
	public const int Height = 768;
	/// <summary>
	/// Number of power orbs; specaPower and specaFire need at least this many entries.
	/// </summary>
	private const int SPECA_POWER_MAX = 12;
	
	public SpecaCutin specaCutin;
	public OnmyoCutin onmyoCutin;
	public RetreatCutin retreatCutin;
	public EndGameCutin endGameCutin;
	public AudioClip seDamage;
	public AudioClip seOrbCrash;
	public AudioClip seTimeAlert;
	public UITweener topTween;
	public UITweener btmTween;
	public UILabel time;
	public UILabel[] teamName;
	public UISprite[] teamGauge;
	public UISprite[] teamDamage;
	public UISprite[] teamSubGauge1;
	public UISprite[] teamSubGauge2;
	public UITexture[] teamHeal;
	public UITweener[] teamHealTween;
	public UISprite[] powerSpotGauge;
	public FxLightning powerSpotLightning;
	public ParticleSystem powerSpotParticle;
	public UISprite specaCost;
	public UISprite[] specaPower;
	public ParticleSystem[] specaFire;	// UI camera depth は 100 以下推奨
	public GameObject[] specaPowerBroken;
	public ParticleSystem specaOrbCrash;
	public UISprite[] specaGauge;
	public UISprite[] specaGaugeBase;
	public UILabel[] specaGaugeLabel;
	public UITweener[] specaGaugeTween;
	public GameObject onmyoDisplay;
	public UILabel onmyoName;
	public UISprite[] concertGauge;
	public UITexture[] musicNotes1;
	public UITexture[] musicNotes2;
	public UITexture[] concertFlash;
	public AudioClip seMusicTimer;
	public AudioClip seMusicEnd;
	public UITweener minimapTween;
	public SpecaAreaRenderer specaAreaRenderer;
	public UISprite[] netstat;
	public UILabel[] ping;
	
	/// <summary>
	/// Captured in Awake and restored once the timer is above three.
	/// </summary>
	private Color timeGradientBtmColor;
	private int currentSpecaCost;
	private float defaultTeamNameWidth;
	private float defaultSpecaNameWidth;
	private static readonly Color SpecaGrayOut = new Color(0.3f, 0.3f, 0.3f);
	
	public bool shown { get ; private set; }
	public bool minimap { get ; private set; }
	
	private void Awake() {
		for (int i = 0; i < 2; i++) {
			teamHeal[i].fillAmount = 0.0f;
			teamGauge[i].fillAmount = 1.0f;
			teamDamage[i].fillAmount = 1.0f;
			teamSubGauge1[i].fillAmount = 1.0f;
			teamSubGauge2[i].fillAmount = 1.0f;
			powerSpotGauge[i].fillAmount = 0.0f;
		}
		for (int i = 0; i < SPECA_POWER_MAX; i++) {
			specaPower[i].fillAmount = 0.0f;
		}
		specaPowerBroken[0].SetActive(false);
		specaPowerBroken[1].SetActive(false);
		specaGaugeTween[0].PlayReverse();
		specaGaugeTween[1].PlayReverse();
		timeGradientBtmColor = time.gradientBottom;
		currentSpecaCost = 1;
		SetSpecaCost(currentSpecaCost);
		defaultTeamNameWidth = teamName[0].width;
		defaultSpecaNameWidth = specaGaugeLabel[0].width;
	}
	
	public void Show(bool shown) {
		// Repeating the current value does nothing, so tweens are not restarted.
		if (this.shown == shown) {
			return;
		}
		this.shown = shown;
		if (shown) {
			topTween.PlayForward();
			btmTween.PlayForward();
			// Showing restores the minimap only if the saved setting asks for it; hiding always
			// closes it.
			ShowMinimap(SaveData.alwaysShowMiniMap);
		} else {
			topTween.PlayReverse();
			btmTween.PlayReverse();
			ShowMinimap(false);
		}
	}
	public void ShowMinimap(bool shown) {
		if (this.minimap == shown) {
			return;
		}
		this.minimap = shown;
		if (shown) {
			minimapTween.PlayForward();
		} else {
			minimapTween.PlayReverse();
		}
	}
	public void HideSpecaDisplay() {
		btmTween.gameObject.SetActive(false);
	}
	
	public void SetTime(int count) {
		// A negative count means no time limit and shows the infinity sign, skipping all alert
		// effects.
		if (count < 0) {
			time.text = "∞";
			return;
		}
		string s = count.ToString();
		// Returning on unchanged text means the beep and scale pop run once per new value, not on
		// every call.
		if (time.text == s) {
			return;
		}
		// From 10 down, the label pops from 1.5x back to 1 over 0.9 s and beeps, except at 0,
		// where it pops silently.
		if (count <= 10) {
			if (count != 0) {
				SoundManager.PlaySE(seTimeAlert);
			}
			time.transform.localScale = Vector3.one * 1.5f;
			iTween.ScaleTo(time.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.9f, "easetype", iTween.EaseType.easeOutQuad));
		} else {
			time.transform.localScale = Vector3.one;
		}
		// At 3 or less the text turns red, then tweens toward amber over 0.9 s.
		if (count <= 3) {
			time.color = Color.red;
			time.gradientBottom = new Color(0.9f, 0.6f, 0.6f);
			TweenColor.Begin(time.gameObject, 0.9f, new Color(1.0f, 0.8f, 0.0f));
		} else {
			time.color = Color.white;
			time.gradientBottom = timeGradientBtmColor;
		}
		time.text = count.ToString();
	}
	
	public void SetTeamName(string team1Name, string team2Name) {
		teamName[0].text = team1Name;
		teamName[1].text = team2Name;
		Utils.AdjustLabelWidth(teamName[0], defaultTeamNameWidth);
		Utils.AdjustLabelWidth(teamName[1], defaultTeamNameWidth);
	}
	
	public void SetGaugeValue(int teamID, float value) {
		value = Mathf.Clamp01(value);
		if (teamGauge[teamID].fillAmount == value) {
			return;
		}
		// Stops a running trail tween so the new trail starts from the old fill.
		iTween.Stop(gameObject);
		teamDamage[teamID].fillAmount = teamGauge[teamID].fillAmount;
		teamGauge[teamID].fillAmount = value;
		// Equal values returned earlier, so this branch is a drop. For 0.8 to 0.5, the trail holds
		// 0.8, then falls to 0.5 after 0.5 s over 1 s. A rise snaps the trail up and flashes the
		// heal texture.
		if (teamDamage[teamID].fillAmount >= value) {
			SoundManager.PlaySE(seDamage);
			// The update callback is picked by team name because each DamageGauge tween method
			// writes one team's trail.
			iTween.ValueTo(gameObject, iTween.Hash("from", teamDamage[teamID].fillAmount, "to", value, "easetype", iTween.EaseType.easeOutExpo, "time", 1.0f, "delay", 0.5f, "onupdate", teamID == 0 ? "DamageGauge1Tween" : "DamageGauge2Tween", "onupdateparams", teamID));
		} else {
			teamDamage[teamID].fillAmount = teamHeal[teamID].fillAmount = value;
			teamHealTween[teamID].ResetToBeginning();
			teamHealTween[teamID].PlayForward();
		}
	}
	private void DamageGauge1Tween(float value) {
		teamDamage[0].fillAmount = value;
	}
	private void DamageGauge2Tween(float value) {
		teamDamage[1].fillAmount = value;
	}
	
	public void SetSubGauge1Value(int teamID, float value) {
		teamSubGauge1[teamID].fillAmount = value;
	}
	
	public void SetSubGauge2Value(int teamID, float value) {
		teamSubGauge2[teamID].fillAmount = value;
	}
	
	public void SetPowerSpotValue(float value, bool active) {
		powerSpotGauge[0].fillAmount = Mathf.Clamp01(value);
		// value is signed: 0.4 fills team 0's side to 0.4, and -0.4 fills team 1's. The color
		// follows the sign, with zero counting as team 1.
		powerSpotGauge[1].fillAmount = Mathf.Clamp01(-value);
		if (powerSpotLightning.gameObject.activeSelf != active) {
			Color powerSpotColor = BattleManager.GetTeamColor(value > 0.0f ? 0 : 1, 1.0f);
			// Particles burst only on a switch from inactive to active; deactivating just hides
			// the lightning.
			if (!powerSpotLightning.gameObject.activeSelf && active) {
				powerSpotParticle.startColor = powerSpotColor;
				powerSpotParticle.transform.GetChild(0).particleSystem.startColor = powerSpotColor;
				powerSpotParticle.Play();
			}
			powerSpotLightning.gameObject.SetActive(active);
			powerSpotLightning.SetColor(powerSpotColor);
		}
	}
	
	public void SetSpecaCost(int value) {
		currentSpecaCost = value;
		// The marker steps 36 units per cost from x = -216, so cost 1 sits at -180 and cost 12 at
		// 216.
		specaCost.transform.localPosition = new Vector3(-216 + 36 * value, 24f, 0f);
	}
	public void SetSpecaPowerMax(int value) {
		SoundManager.PlaySE(seOrbCrash);
		// Only 10 and 11 show a broken orb and burst; any other value only plays the sound.
		switch (value) {
			case 10:
				specaPowerBroken[0].SetActive(true);
				specaOrbCrash.transform.position = specaPowerBroken[0].transform.position;
				specaOrbCrash.Play();
				break;
			case 11:
				specaPowerBroken[1].SetActive(true);
				specaOrbCrash.transform.position = specaPowerBroken[1].transform.position;
				specaOrbCrash.Play();
				break;
		}
	}
	public void SetSpecaPowerValue(float value) {
		value = Mathf.Clamp(value, 0.0f, SPECA_POWER_MAX);
		for (int i = 0; i < SPECA_POWER_MAX; i++) {
			// Each orb shows its share of value: 3.4 fills orbs 0–2, fills orb 3 to 0.4, and
			// leaves the rest empty.
			specaPower[i].fillAmount = Mathf.Clamp01(value - i);
			// Flames burn on the first currentSpecaCost orbs, and only once value reaches that
			// cost.
			if (value >= currentSpecaCost && i < currentSpecaCost) {
				specaFire[i].Play();
			} else {
				specaFire[i].Stop();
				specaFire[i].Clear();
			}
		}
	}
	
	// name : "" で非表示、 null で前のまま
	public void SetSpellCard(string name1, string name2, bool swapEffect) {
		if (name1 != null) {
			specaGaugeLabel[0].text = name1;
			// A name ending in 」 is shifted right by 4 units.
			specaGaugeLabel[0].transform.localPosition = !string.IsNullOrEmpty(name1) && name1[name1.Length - 1] == '」' ? Vector3.right * 4 : Vector3.zero;
			Utils.AdjustLabelWidth(specaGaugeLabel[0], defaultSpecaNameWidth);
		}
		if (name2 != null) {
			specaGaugeLabel[1].text = name2;
			specaGaugeLabel[1].transform.localPosition = !string.IsNullOrEmpty(name2) && name2[name2.Length - 1] == '」' ? Vector3.right * 4 : Vector3.zero;
			Utils.AdjustLabelWidth(specaGaugeLabel[1], defaultSpecaNameWidth);
		}
		if (swapEffect) {
			specaGaugeTween[0].ResetToBeginning();
			specaGaugeTween[0].PlayReverse();
			specaGaugeTween[1].ResetToBeginning();
			specaGaugeTween[1].PlayReverse();
		}
	}
	public void SetSpellCardCooldown(int id, float value, bool isReady) {
		specaGauge[id].fillAmount = value;
		// A full, ready card pulses its base between 0.8 and 1.0 with battle time and holds 1.0
		// while paused. Otherwise it is grayed out.
		if (value >= 1.0f && isReady) {
			float cv = 0.9f + Mathf.Cos(BattleTime.isPaused ? 0.0f : BattleTime.time * 20.0f) * 0.1f;
			specaGaugeBase[id].color = new Color(cv, cv, cv);
		} else {
			specaGaugeBase[id].color = SpecaGrayOut;
		}
	}
	public void ShakeSpellCards() {
		SoundManager.NoticeSE();
		// Resetting the position first keeps repeated shakes from drifting the gauge.
		specaGauge[0].transform.localPosition = Vector3.zero;
		iTween.ShakePosition(specaGauge[0].gameObject, iTween.Hash("islocal", true, "amount", new Vector3(6, 6, 0), "time", 0.2f));
	}
	
	// name : "" で非表示
	public void SetOnmyoDama(string name) {
		onmyoDisplay.SetActive(true);
		onmyoName.text = name;
	}
	public void DeleteOnmyoDama() {
		onmyoDisplay.SetActive(false);
	}
	
	public void SetConcertGauge(int teamID, int level, float value) {
		if (level > 0) {
			concertFlash[teamID].gameObject.SetActive(true);
		} else {
			concertFlash[teamID].gameObject.SetActive(false);
		}
		// Notes below level are shown with the same fill; the rest are hidden.
		UITexture[] notes = teamID == 0 ? musicNotes1 : musicNotes2;
		for (int i = 0; i < notes.Length; i++) {
			if (i < level) {
				notes[i].gameObject.SetActive(true);
				notes[i].fillAmount = value;
			} else {
				notes[i].gameObject.SetActive(false);
			}
		}
	}

	public void SetNetStat(int ping1ms, int ping2ms) {
		// Ping is capped at 200 ms and inverted: 50 ms fills 0.75, and 200 ms or more fills 0. A
		// negative ping fills 1 and leaves the label blank.
		ColoredFillAmount(netstat[0], 1.0f - Mathf.Clamp01(Mathf.Min(ping1ms, 200) / 200.0f));
		ColoredFillAmount(netstat[1], 1.0f - Mathf.Clamp01(Mathf.Min(ping2ms, 200) / 200.0f));
		ping[0].text = ping1ms < 0 ? string.Empty : ping1ms.ToString();
		ping[1].text = ping2ms < 0 ? string.Empty : ping2ms.ToString();
	}

	private void ColoredFillAmount(UISprite target, float value) {
		// The color shades from red to green. At 0.75, red is 0.5 and green is 1; below 0.5, red
		// is full and green fades.
		target.color = new Color(Mathf.Min(1.0f, (1.0f - value) * 2.0f), Mathf.Min(1.0f, value * 2.0f), 0.0f);
		target.fillAmount = value;
	}
}
