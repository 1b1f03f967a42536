/*
 * Turns one team's player input into battle actions each frame. Initialize must run first: it
 * stores the team, caches manager, camera and HUD, and picks the starting party, which
 * currentParty reads from batman.parties on each access. Update then drives camera and party
 * selection, HUD cooldowns, minimap and cursors, issues orders, previews and casts the leader's
 * spell card, and uses dash or laser skills.
 */
using System.Linq;
using UnityEngine;

public sealed class PlayerController : ControllerBase
{
	static readonly Color CursorColorMove = JALDADOR.Utils.ColorRGB (0, 255, 128);
	static readonly Color CursorColorAlly = JALDADOR.Utils.ColorRGB (255, 200, 24);
	static readonly Color CursorColorEnemy = JALDADOR.Utils.ColorRGB (255, 64, 64);

	public GameObject attackRangeCurcuit;
	public GameObject attackTargetCursor;
	public GameObject moveTargetCursor;
	public LineRenderer moveTargetLine;
	public GameObject cursor;

	private BattleManager batman;
	private BattleCamera batcam;
	private BattleHUD bathud;

	/// <summary>
	/// Second index into batman.parties for this team's row, from 0 to PartySize - 1.
	/// </summary>
	private int currentPartyIndex;
	public int teamID { get; private set; }

	/*************/
	// sub factories

	private PartyBehaviour currentParty {
		get { return batman.parties [teamID, currentPartyIndex]; }
	}

	/**********/
	// accessors

	public override BattleActor focusedActor {
		get { return currentParty; }
	}
	public override Vector3 cursorPosition {
		get { return cursor.transform.position; }
	}

	/**********************/
	// public initializers

	public void Initialize (int teamID)
	{
		this.teamID = teamID;
		batman = BattleManager.instance;
		batcam = batman.battleCamera;
		bathud = batman.hud;

		currentPartyIndex = 1;
		UpdateCurrentParty (false);

		var dama = batman.battleData.GetOnmyoData (teamID);
		if (dama != null) bathud.SetOnmyoDama (dama.name);

		transform.SetParent (batman.transform, false);
	}

	/********/
	// input

	private void CycleSelectedParty ()
	{
		int prev = currentPartyIndex;
		do {
			// Advances with wrap-around and skips empty slots: with PartySize 3, index 2 and slot
			// 0 empty, it lands on 1.
			currentPartyIndex = (currentPartyIndex + 1) % BattleManager.PartySize;
		} while (batman.parties [teamID, currentPartyIndex] == null);
		if (currentPartyIndex != prev) {
			UpdateCurrentParty (false);
		}
	}

	private void SelectParty (int index)
	{
		if (index != currentPartyIndex) {
			if (index < 0 || index >= BattleManager.PartySize) return;
			if (batman.parties [teamID, index] == null) return;
			currentPartyIndex = index;
			UpdateCurrentParty (false);
		}
	}

	private void ChangeLeader ()
	{
		// A party that forbids a leader swap only gets a notice sound; a swap refreshes the
		// display with its swap effect.
		if (currentParty.dontChangeLeader) {
			SoundManager.NoticeSE ();
			return;
		}
		currentParty.ChangeLeader ();
		UpdateCurrentParty (true);
	}

	/**********/
	// control

	private void UpdateCurrentParty (bool swapEffect)
	{
		batman.SetSpellCardDisplay (currentParty, swapEffect);
		batcam.SetTarget (currentParty);
	}

	private void SetMoveTarget (Vector3 position, Color color)
	{
		moveTargetCursor.SetActive (true);
		moveTargetCursor.transform.position = position;
		moveTargetCursor.transform.GetChild (0).renderer.material.color = color;

		// Both ends sit 0.2 above their points; the texture scale is minus 1.5 times the length,
		// so a 4-unit line repeats it 6 times.
		var btmPos1 = currentParty.position + Vector3.up * 0.2f;
		var btmPos2 = position + Vector3.up * 0.2f;
		var centerWidth = (btmPos1 - btmPos2).magnitude;//中央線の長さ
		moveTargetLine.enabled = true;
		moveTargetLine.SetPosition (1, btmPos1);
		moveTargetLine.SetPosition (0, btmPos2);
		moveTargetLine.renderer.material.mainTextureScale = new Vector2 (-centerWidth * 1.5f, 1.0f);
		moveTargetLine.SetColors (color, color);
	}

	void OnDisable ()
	{
		bathud.ShowMinimap (false);
		attackRangeCurcuit.SetActive (false);
		moveTargetCursor.SetActive (false);
		cursor.SetActive (false);
	}

	void OnDestroy ()
	{
		batcam.specaAreaRenderer.Clear ();
		bathud.specaAreaRenderer.Clear ();
	}
	void Update ()
	{
		if (BattleTime.isPaused) return;

		// カメラ操作
		batcam.Zoom (-Input.GetAxis ("Camera Zoom"));
		if (Input.GetButtonDown ("Birdview")) {
			batcam.Birdview (!batcam.isBirdviewMode);
		}

		// パーティ操作
		if (Input.GetButtonDown ("Change Leader")) {
			ChangeLeader ();
		}
		// The else-if chain applies at most one party change per frame, and cycling wins over the
		// number buttons.
		if (Input.GetButtonDown ("Change Party")) {
			CycleSelectedParty ();
		} else if (Input.GetButtonDown ("Party 1")) {
			SelectParty (0);
		} else if (Input.GetButtonDown ("Party 2")) {
			SelectParty (1);
		} else if (Input.GetButtonDown ("Party 3")) {
			SelectParty (2);
		}

		// クールタイムの表示
		if (Input.GetButtonDown ("OnmyoDama")) {
			batman.UseOnmyoDama (teamID);
		}
		// Slot 0 is the leader's card and slot 1 the fellow's; each is marked usable when its cost
		// is at most the team's current power.
		float power = batman.GetSpecaPower (teamID);
		bathud.SetSpellCardCooldown (0, currentParty.leaderChar.speca.cooldownRatio, currentParty.leaderChar.specaCost <= power);
		bathud.SetSpellCardCooldown (1, currentParty.fellowChar.speca.cooldownRatio, currentParty.fellowChar.specaCost <= power);

		// With the HUD hidden every marker is hidden, but the cursor position below is still
		// computed.
		if (!bathud.shown) {
			attackRangeCurcuit.SetActive (false);
			attackTargetCursor.SetActive (false);
			moveTargetCursor.SetActive (false);
			cursor.SetActive (false);
		} else {
			// The minimap is always shown when the save setting asks, else hidden in bird view and
			// shown otherwise; ShowMinimap runs only on a change.
			if (SaveData.alwaysShowMiniMap) {
				if (!bathud.minimap) {
					bathud.ShowMinimap (true);
				}
			} else if (batcam.isBirdviewMode) {
				if (bathud.minimap) {
					bathud.ShowMinimap (false);
				}
			} else {
				if (!bathud.minimap) {
					bathud.ShowMinimap (true);
				}
			}

			// Range circle and target marker appear only for a living party outside base that may
			// attack; the circle also needs auto attack on.
			if (!currentParty.isDead && !currentParty.isInBase && !currentParty.dontAttack) {
				attackRangeCurcuit.SetActive (currentParty.autoAttack.isActive);
				attackRangeCurcuit.transform.position = currentParty.position;
				float diameter = currentParty.status.attackRange * 2.0f;
				attackRangeCurcuit.transform.localScale = new Vector3 (diameter, 1.0f, diameter);
				if (currentParty.autoAttack.target != null) {
					attackTargetCursor.SetActive (true);
					attackTargetCursor.transform.position = currentParty.autoAttack.target.position;
				} else {
					attackTargetCursor.SetActive (false);
				}
			} else {
				attackRangeCurcuit.SetActive (false);
				attackTargetCursor.SetActive (false);
			}

			// A move order takes priority over follow; a followed party gets the ally or enemy
			// color by its team.
			if (currentParty.moveState) {
				SetMoveTarget (currentParty.moveState.destination, CursorColorMove);
			} else if (currentParty.followState) {
				var color = (currentParty.followState.target.teamID == teamID) ? CursorColorAlly : CursorColorEnemy;
				SetMoveTarget (currentParty.followState.target.position, color);
			} else {
				moveTargetCursor.SetActive (false);
			}

			cursor.SetActive (true);
		}
		// クリック座標決定
		var hitPosition = Vector3.zero;
		// The cursor snaps to a hovered party other than the current one that this team may
		// select; anything else projects the mouse ray onto the ground plane.
		if (targetActor is PartyBehaviour
		    && targetActor != currentParty
		    && targetActor.IsSelectable (teamID)) {
			hitPosition = targetActor.position;
			if (targetActor.teamID == teamID) {
				cursor.transform.GetChild (0).renderer.material.color = CursorColorAlly;
			} else {
				cursor.transform.GetChild (0).renderer.material.color = CursorColorEnemy;
			}
		} else {
			var ray = batcam.mainCamera.ScreenPointToRay (Input.mousePosition);
			float distance;
			// A ray that misses the plane leaves hitPosition at Vector3.zero; a hit is clamped
			// into the field.
			if (GroundPlane.Raycast (ray, out distance)) {
				hitPosition = ray.GetPoint (distance);
				BattleManager.ClampInField (ref hitPosition);
			}
			cursor.transform.GetChild (0).renderer.material.color = CursorColorMove;
		}
		cursor.transform.position = hitPosition;

		if (!currentParty.isTaunted) {
			// パーティ指示
			if (Input.GetButtonDown ("Move")) {
				// Move on the current party stops it, on another party follows it, and anywhere
				// else moves to hitPosition; unlike the cursor logic, this branch does not test
				// IsSelectable.
				if (targetActor is PartyBehaviour) {
					if (targetActor == currentParty) {
						currentParty.Stop ();
					} else {
						currentParty.Follow (targetActor);
					}
				} else {
					currentParty.MoveTo (hitPosition);
				}
			}
			if (Input.GetButtonDown ("Stop")) {
				currentParty.Stop ();
			}
			if (Input.GetButtonDown ("Target")) {
				// The attack target is cleared first, so Target on the ground, an ally or an
				// outpost drops the current target.
				currentParty.autoAttack.target = null;
				if (targetActor is PartyBehaviour) {
					var party = targetActor as PartyBehaviour;
					if (party.teamID != teamID) {
						currentParty.autoAttack.target = party;
					}
					// A party inside one of this team's outposts makes the current party enter
					// that base; otherwise one inside an outpost of team 1 - teamID starts a
					// siege.
					var outpost = batman.AllOutposts (teamID).FirstOrDefault (o => o.IsInRange (party));
					if (outpost) {
						currentParty.BeginEnterBase (outpost);
					} else {
						outpost = batman.AllOutposts (1 - teamID).FirstOrDefault (o => o.IsInRange (party));
						if (outpost) {
							currentParty.BeginSiege (outpost);
						}
					}
				} else if (targetActor is OutpostBehaviour) {
					var outpost = targetActor as OutpostBehaviour;
					if (currentParty.teamID == outpost.teamID) {
						currentParty.BeginEnterBase (outpost);
					} else {
						currentParty.BeginSiege (outpost);
					}
				}
			}
			// A dead party cannot toggle attack mode.
			if (currentParty.isAlive && Input.GetButtonDown ("Attack Mode")) {
				currentParty.autoAttack.isActive = !currentParty.autoAttack.isActive;
			}
		}

		// A dead party gets no spell card preview, cast or skill use, and its old previews are
		// cleared.
		if (!currentParty.isAlive) {
			batcam.specaAreaRenderer.Clear ();
			bathud.specaAreaRenderer.Clear ();
			return;
		}

		// 範囲枠
		var speca = currentParty.leaderChar.speca;
		var offset = hitPosition - currentParty.position;
		var aimDistance = offset.magnitude;
		// When the cursor is within 0.001 of the party, its forward vector gives the aim
		// direction; aimDistance keeps the tiny value.
		if (aimDistance < 0.001f) {
			offset = currentParty.forward;
		}
		var rotation = speca.GetCurrentDir (teamID, currentParty.rotation, offset, aimDistance);
		var range = speca.GetCurrentRange (aimDistance);
		// The same rotation and range feed target filtering, both area previews and the cast
		// below, so what is shown is what is cast.
		var targets = speca.FilterSpecaTargets (currentParty, batman.allActors, rotation, range);
		batcam.specaAreaRenderer.SetSpeca (speca, currentParty, rotation, range);
		bathud.specaAreaRenderer.SetSpeca (speca, currentParty, rotation, range);

		// スペカ発動
		if (!currentParty.isFreezing && Input.GetButtonDown ("SpellCard")) {
			if (!batman.CastSpellCard (currentParty, targets, rotation * Vector3.forward, range)) {
				bathud.ShakeSpellCards ();
			}
		}

		// ターゲットとなるキャラを色変え
		if (targets.Length > 0) {
			if (currentParty.isSpecaReady || currentParty.GetComponent<BuffSampoHissatsu> ()) {
				var targetColor = Color.black;
				// Highlights need a ready card or BuffSampoHissatsu; alpha pulses between 0.2 and
				// 0.5, since |sin(5t)| × 0.3 runs from 0 to 0.3.
				targetColor.a = 0.2f + Mathf.Abs (Mathf.Sin (BattleTime.time * 5.0f) * 0.3f);
				// Ally-side filters tint green and enemy-side filters red; FilterType.All tints
				// each target below by its own team, and other filters stay black.
				switch (speca.filter) {
				case SpecaBehaviour.FilterType.Self:
				case SpecaBehaviour.FilterType.AllyParty:
				case SpecaBehaviour.FilterType.AllyInBase:
				case SpecaBehaviour.FilterType.AllyOutpost:
				case SpecaBehaviour.FilterType.AllyPartyAndSummon:
				case SpecaBehaviour.FilterType.AllyPartyAndOutpost:
				case SpecaBehaviour.FilterType.DeadAlly:
					targetColor.g = 1.0f;
					break;
				case SpecaBehaviour.FilterType.EnemyParty:
				case SpecaBehaviour.FilterType.EnemyInBase:
				case SpecaBehaviour.FilterType.EnemyOutpost:
				case SpecaBehaviour.FilterType.EnemyPartyAndSummon:
				case SpecaBehaviour.FilterType.EnemyPartyAndOutpost:
				case SpecaBehaviour.FilterType.DeadEnemy:
					targetColor.r = 1.0f;
					break;
				default:
					break;
				}
				foreach (var target in targets) {
					if (speca.filter == SpecaBehaviour.FilterType.All) {
						if (target.teamID == teamID) {
							targetColor.r = 0.0f;
							targetColor.g = 1.0f;
						} else {
							targetColor.r = 1.0f;
							targetColor.g = 0.0f;
						}
					}
					target.SetSpecaTargetColor (targetColor);
				}
			}
		}

		// スキル発動
		if (!currentParty.isControllable) return;
		// A press dashes when the party has a dash skill; holding the button on later frames
		// charges the laser toward offset, the aim direction from above.
		if (Input.GetButtonDown ("Use Skill")) {
			if (currentParty.dashSkill) {
				currentParty.dashSkill.Dash ();
			}
		} else if (Input.GetButton ("Use Skill") && currentParty.laserSkill) {
			currentParty.laserSkill.Charge (Quaternion.LookRotation (offset));
		}
	}
}
