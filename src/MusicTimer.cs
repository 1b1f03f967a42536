/*
 * Runs one team's concert timer. Find lazily creates one instance per team. The instance records
 * which musician characters are playing, derives a level capped at 3 from how many there are, and
 * refills a 25 s timer on each BeginPlay. LateUpdate drains the timer with battle time, plays a
 * tick each second during the last five seconds, updates the HUD gauge and ends the concert at
 * zero. CancelPlay removes a party's characters and ends the concert when nobody is left.
 * OnDestroy clears the team's slot so that Find builds a new instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;

public sealed class MusicTimer : MonoBehaviour {
public const int MusicLevelMax = 3;

	private const float MusicTimeMax = 25f;
	private const float CountDownStartAt = 5f;

	private int teamID;
	private float nextCountDown;
	private List<BattleChar> playing;
	private List<BattleChar> musicians;
	private BattleHUD hud;
	private PlayerController controller;

	/// <summary>
	/// There is one slot per team, so Find needs a teamID from 0 to TeamSize-1.
	/// </summary>
	static MusicTimer[] instances = new MusicTimer[BattleManager.TeamSize];

	public static MusicTimer Find(int teamID) {
		// Create new instance if not exist
		if (!instances[teamID]) {
			instances[teamID] = new GameObject("Music Timer " + (teamID+1)).AddComponent<MusicTimer>();
			instances[teamID].Initialize(teamID);
		}

		return instances[teamID];
	}

	/// <summary>
	/// The Unity bool filter drops musicians whose option is missing or is not a
	/// BattleCharInstrument.
	/// </summary>
	private IEnumerable<BattleCharInstrument> allInstruments {
		get {
			return musicians
				.Select(m => m.option as BattleCharInstrument)
				.Where(o => o);
		}
	}

	void Initialize(int teamID) {
		Utils.Log("MusicTimer.Initialize(" + teamID + ")");

		this.teamID = teamID;
		playing = new List<BattleChar>();
		musicians = new List<BattleChar>();

		var mgr = BattleManager.instance;
		hud = mgr ? mgr.hud : FindObjectOfType<BattleHUD>();
		// Without a BattleManager, musicians stays empty and controller stays unset, so instrument
		// effects and cost updates do nothing.
		if (!mgr)
			return;	// TitleScene

		// Set parent
		transform.SetParent(mgr.transform, false);

		// Collect musicians belonging to the team
		foreach (var party in mgr.AllParties(teamID)) {
			if (party.leaderChar.isMusician) musicians.Add(party.leaderChar);
			if (party.fellowChar.isMusician) musicians.Add(party.fellowChar);
		}

		controller = FindObjectOfType<PlayerController>();
	}

	/// <summary>
	/// On a music spell card's effect: the length of a beat in seconds (the card plays four) and
	/// the wait before the music starts.
	/// </summary>
	public double pace;
	public double start;

	/// <summary>
	/// Starts the effect's music.
	/// </summary>
	public void PrepareSoundPlayer() {
		var player = GetComponent<AudioSource>();
		if (player) {
			player.volume = SoundManager.volumeSE * SoundManager.masterVolume;
			player.Play();
		}
	}

	/// <summary>
	/// Advances the time played by a frame.
	/// </summary>
	public void PlayMusic(ref float time) {
		time += Time.deltaTime;
	}

	// 演奏レベル(0～3)
	public int level {
		// For example, 4 players still give level 3.
		get { return Mathf.Min(MusicLevelMax, playing.Count); }
	}

	// 演奏時間(0～25)
	public float timer { get; private set; }

	public void BeginPlay(BattleChar player) {
		// A character already playing is not added twice, but casting again still refills the
		// timer to 25.
		if (playing.IndexOf(player) == -1)
			playing.Add(player);

		// 演奏時間を最大にして開始
		timer = MusicTimeMax;
		// Together with LateUpdate, this makes a tick sound as the timer falls below 5, 4, 3, 2
		// and 1.
		nextCountDown = CountDownStartAt;

		// 演奏エフェクト全員分開始
		foreach (var o in allInstruments) {
			o.musicEffect.Play();
			if (BattleTime.isPaused)
				BattleTime.FreezeGameObject(o.musicEffect.gameObject);
		}
	}

	public void CancelPlay(PartyBehaviour party) {
		if (playing.Count == 0)
			return;

		playing.Remove(party.leaderChar);
		playing.Remove(party.fellowChar);

		// 自分以外に誰かが演奏中ならコンサート継続
		var lv = level;
		// The gauge fraction is the remaining time over 25, so 12.5 s left shows half full.
		if (lv > 0) {
			hud.SetConcertGauge(teamID, lv, timer/MusicTimeMax);
			UpdateMusicSpellCost();
		} else {
			EndConcert();
		}
	}

	void EndConcert() {
		timer = 0;

		playing.Clear();

		foreach (var o in allInstruments)
			o.musicEffect.Stop();

		hud.SetConcertGauge(teamID, 0, 0);
		UpdateMusicSpellCost();
	}

	void UpdateMusicSpellCost () {
		// The cost display is refreshed only for the owner's team and only when a PlayerController
		// was found.
		if (!controller || !BattleManager.instance.battleData.IsOwnerTeam(teamID))
			return;

		var focusedParty = controller.focusedActor as PartyBehaviour;
		if (focusedParty && focusedParty.leaderChar.isMusician)
			hud.SetSpecaCost(focusedParty.leaderChar.specaCost);
	}

	void OnGameOver() {
		if (playing.Count > 0) {
			EndConcert();
		}

		Destroy(this.gameObject);
	}

	void OnDestroy() {
		instances[teamID] = null;
	}

	void LateUpdate() {
		if (timer <= 0)
			return;

		// Count down
		timer = Mathf.Max(0, timer-BattleTime.deltaTime);

		// Play SE
		if (timer < nextCountDown) {
			// Only one tick can play per frame. If a frame skips past several seconds, the
			// remaining ticks follow one per frame.
			--nextCountDown;
			SoundManager.PlaySE(hud.seMusicTimer);
		}

		if (timer > 0) {
			// 演奏レベル(1～3)と演奏時間(0～25)をゲージに表示
            hud.SetConcertGauge(teamID, level, timer/MusicTimeMax);
        } else {
			// The end sound plays only when the timer runs out here, not when CancelPlay ends the
			// concert.
			SoundManager.PlaySE(hud.seMusicEnd);
			EndConcert();
		}
	}
}
