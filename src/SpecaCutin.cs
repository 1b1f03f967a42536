/*
 * Plays the full-screen cut-in for a spell card, then runs the card's action or a counter.
 * ActionCoroutine turns off the overlay camera, saves the battle camera and points it at the
 * caster, and fades in a team-tinted overlay with three portrait textures. It then branches: a
 * counter swaps portraits and particles to the counter's team, a musician starts or raises the
 * team's concert, and any other card just waits. Afterwards it may play the caster's movie, spends
 * speca power, runs the counter or cast action step by step, waits for online peers, restores the
 * camera and animation, and deactivates itself.
 */
using UnityEngine;
using System.Collections;

public class SpecaCutin : MonoBehaviour {
	public AudioClip	cutinSE;
	public UITexture	overlay;
	public UITexture[]	texture;
	public UITexture	movieTexture;
	public GameObject	specaPanel;
	public UILabel		specaName;
	public UILabel		specaDesc;
	public GameObject	concertGauge;
	public TweenColor[]	flashTween;
	public GameObject[]	musicNotes;
	public AudioClip[]	concertSE;
	public AudioClip	counterSE;
	public Camera		overlayCamera;
	public ParticleSystem[] particles;

	bool moviePaused;

	// Adjust particle renderQueue
	void Awake() {
		// Pushes the counter-effect particles, and every child system, 3000 render-queue steps
		// later so they draw over the overlay textures. The child lookup also returns the root,
		// which is raised once above.
		particles[3].particleSystem.renderer.material.renderQueue += 3000;
		foreach (var p in particles[3].GetComponentsInChildren<ParticleSystem>())
			if (p != particles[3])
				p.renderer.material.renderQueue += 3000;
	}

	public IEnumerator ActionCoroutine(BattleChar casterChar, BattleChar counterChar, IEnumerator action) {
		// The overlay camera is turned back on at both exits of this coroutine.
		overlayCamera.enabled = false;

		var speca = casterChar.speca;
		// The cost is captured before any action runs, so the power spent later is the cost at
		// cast time.
		var specaCost = casterChar.specaCost;

		var caster		= casterChar.GetComponentInParent<PartyBehaviour>();
		if (caster)
			caster.Reveal();
		var counter		= counterChar ? counterChar.GetComponentInParent<PartyBehaviour>() : null;
		if (counter)
			counter.Reveal();

		// Setup overlay
		specaPanel.SetActive(false);
		// When countered, the panel shows the counter's card rather than the caster's.
		if (counterChar != null) {
			specaName.text = counterChar.speca.specaName;
			specaDesc.text = counterChar.speca.specaDesc;
		} else {
			specaName.text = speca.specaName;
			specaDesc.text = speca.specaDesc;
		}
		movieTexture.gameObject.SetActive(false);
		for (int i = 0; i < 3; ++i) {
			texture[i].gameObject.SetActive(false);
			// This needs at least three entries in texture and in the caster's specaCutin.
			texture[i].mainTexture = casterChar.specaCutin[i];
			foreach (var t in texture[i].GetComponents<UITweener>())
				t.ResetToBeginning();
		}
		concertGauge.SetActive(false);
		foreach (var go in musicNotes)
			go.SetActive(false);
		foreach (var t in flashTween)
			t.gameObject.SetActive(false);

		// Setup overlay effects
		var battleHud    = BattleManager.instance ? BattleManager.instance.hud : FindObjectOfType<BattleHUD>();
		var battleCamera = BattleManager.instance ? BattleManager.instance.battleCamera : FindObjectOfType<BattleCamera>();
		// This backup is paired with RestoreState on the early exit and at the final cleanup.
		battleCamera.BackupState();
		battleCamera.Birdview(false);
		battleCamera.SetDistance(20);
		battleCamera.SetPos(casterChar.transform.position);
		battleCamera.vignetting.intensity = 3;

		overlay.color = Color.black;
		overlay.gameObject.SetActive(true);
		TweenColor.Begin(overlay.gameObject, 0.5f, BattleManager.GetTeamColor(casterChar.teamID, 0.3f));

		// Party's attack ends and show the overlay
		if (caster != null && !caster.isAttacking) {
			casterChar.mainAnimator.Play("attack");
			casterChar.mainAnimator.speed = 2;
			yield return new WaitForSeconds(0.3f);
			casterChar.mainAnimator.speed = 0;
		} else {
			yield return new WaitForSeconds(0.3f);
		}

		// No effects when the caster is dead
		if (caster != null && !caster.isAlive) {
			battleCamera.RestoreState();
			overlayCamera.enabled = true;
			gameObject.SetActive(false);
			yield break;
		}

		// Play cutin SE
		SoundManager.PlaySE(cutinSE);

		for (int i = 0; i < 3; ++i) {
			texture[i].gameObject.SetActive(true);

			foreach (var t in texture[i].GetComponents<UITweener>())
				t.PlayForward();
		}

		// Flash
		var flash = particles[2];
		flash.startColor = BattleManager.GetTeamColor(casterChar.teamID, 1);
		flash.Play();

		// Particle
		var particle = particles[casterChar.teamID];
		particle.Play();

		// Countering color
		if (counterChar != null) {
			yield return new WaitForSeconds(0.5f);

			particle.Stop();
			particle.Clear();
			particle = particles[counterChar.teamID];
			particle.Play();
			particles[3].Play();

			overlay.color = BattleManager.GetTeamColor(counterChar.teamID, 0.3f);
			flash.startColor = BattleManager.GetTeamColor(counterChar.teamID, 1);

			for (int i = 0; i < 3; ++i) {
				texture[i].mainTexture = counterChar.specaCutin[i];
				foreach (var t in texture[i].GetComponents<TweenScale>()) {
					t.ResetToBeginning();
					t.PlayForward();
				}
			}

			SoundManager.PlaySE(counterSE);
			yield return new WaitForSeconds(1.25f);

		// Concert
		} else if (casterChar.isMusician) {
			yield return new WaitForSeconds(0.15f);

			var musicTimer = MusicTimer.Find(casterChar.teamID);
			musicTimer.BeginPlay(casterChar);
			var musicLevel = musicTimer.level;
			// For example, level 2 gives index 1: note 0 shows at once, and note 1 appears 0.75 s
			// later after concertSE[1].
			var musicIndex = Mathf.Clamp(musicLevel-1, 0, 2);

			for (int i = 0; i < 3; ++i) {
				if (i < musicIndex)
					musicNotes[i].SetActive(true);
				else
					musicNotes[i].SetActive(false);
			}
			concertGauge.SetActive(true);
			SoundManager.PlaySE(concertSE[musicIndex]);
			yield return new WaitForSeconds(0.75f);

			musicNotes[musicIndex].SetActive(true);
			battleHud.SetConcertGauge(casterChar.teamID, musicLevel, 1);

			foreach (var t in flashTween) {
				t.gameObject.SetActive(true);
				t.ResetToBeginning();
				t.PlayForward();
			}

			yield return new WaitForSeconds(1.25f);
		} else {
			yield return new WaitForSeconds(1.45f);
		}

		// Disable cutin
		overlay.gameObject.SetActive(false);
		particle.Stop();
		particle.Clear();
		flash.Stop();
		flash.Clear();
		for (int i = 0; i < 3; ++i) {
			texture[i].mainTexture = null;
			texture[i].gameObject.SetActive(false);
		}
		concertGauge.SetActive(false);

		// Play movie
		if (counterChar == null && casterChar.specaMovie) {
			StartCoroutine(PlayMovieCoroutine(casterChar.specaMovie));

			// Wait for movie start
			yield return new WaitForSeconds(1);

			// Set and wait for result
			specaPanel.SetActive(true);
			while (movieTexture.gameObject.activeSelf)
				yield return null;
		} else {
			specaPanel.SetActive(true);
		}

		// Consume speca power
		if (caster != null && caster.isUnderControl)
			BattleManager.instance.AddSpecaPower(casterChar.teamID, -specaCost);

		// Countering
		if (counterChar) {
			// Dismiss total lunarstorm
			if (casterChar.speca.specaEffect == "客星の明るすぎる夜") {
				var sanameteor = caster.GetComponent<BuffSanaMeteor>();
				if (sanameteor)
					sanameteor.Dismiss();
			}

			// Dismiss total sampo hissatsu
			if (casterChar.speca.specaEffect == "三歩必殺") {
				var sampohissatsu = caster.GetComponent<BuffSampoHissatsu>();
				if (sampohissatsu)
					sampohissatsu.Dismiss();
			}

			var param = new SpecaEffects.Params();
			param.caster		= counter;
			param.casterChar	= counterChar;
			// The direction points from the counter toward the caster, which is the only target.
			param.direction		= (caster.position - counter.position).normalized;
			param.distance		= 0;
			param.targets		= new BattleActor[] { caster };

			var counterAction	= counterChar.speca.GetAction(param);
			// The inner action is pumped here, with each yield passed on, so this cut-in finishes
			// only after the action does.
			while (counterAction.MoveNext())
				yield return counterAction.Current;

		// Cast the speca
		} else {
			if (action != null) {
				while (action.MoveNext())
					yield return action.Current;
			} else {
				yield return new WaitForSeconds(1);
			}

			// Update the musician's speca cost display
			if (casterChar.isMusician)
				battleHud.SetSpecaCost(casterChar.specaCost);
		}

		// Network syncro
		if (NetworkManager.isOnline) {
			// After the request, the coroutine yields every frame until NetworkManager is no
			// longer busy.
			NetworkManager.WaitForOtherPlayers(10);
			while (NetworkManager.isBusy)
				yield return null;
		}

		// Clean up
		specaPanel.SetActive(false);
		if (caster) {
			// The resumed animation follows the party's state, checked in the order moving,
			// sieging, attacking, then waiting.
			if (caster.isMoving)
				casterChar.mainAnimator.Play("move");
			else if (caster.isSieging)
				casterChar.mainAnimator.Play("siege charge");
			else if (caster.isAttacking)
				casterChar.mainAnimator.Play("attack");
			else
				casterChar.mainAnimator.Play("wait");
		}

		// Restore battle camera state
		battleCamera.RestoreState();
		overlayCamera.enabled = true;

		gameObject.SetActive(false);
	}

	IEnumerator PlayMovieCoroutine(MovieTexture movie) {
		StartCoroutine(FadeMovieCoroutine());
		movie.Stop();
		movieTexture.mainTexture = movie;
		movieTexture.gameObject.SetActive(true);
		movie.Play();
		// A paused movie is not playing, so moviePaused keeps the loop running until time resumes
		// and the movie plays again.
		while (moviePaused || movie.isPlaying) {
			if (Time.timeScale <= 0) {
				if (!moviePaused) {
					moviePaused = true;
					movie.Pause();
				}
			} else {
				if (moviePaused) {
					moviePaused = false;
					movie.Play();
				}
			}

			yield return null;
		}
		movieTexture.gameObject.SetActive(false);
	}

	IEnumerator FadeMovieCoroutine() {
		var timer = 0f;
		// The movie fades from black to white over about one second of scaled time, and the fade
		// stalls while timeScale is 0.
		while (timer <= 1f) {
			var c = Mathf.Clamp01(timer);
			movieTexture.color = new Color(c, c, c);
			yield return null;
			timer += Time.deltaTime;
		}
		movieTexture.color = Color.white;
	}
}
