/*
 * Runs one networked party of two characters: a leader in charRoot[0] and a fellow in charRoot[1],
 * with currentLeaderIndex mapping battleChar entries onto those two slots. Player commands such as
 * MoveTo, Follow, BeginAttack and BeginSiege return early unless isUnderControl, and otherwise
 * broadcast an RPC whose handler attaches a state component to a root on every peer. Entering and
 * leaving the base, and the respawn countdown, run as coroutines on the controlling client, which
 * pushes each whole-second change to all peers through SetRepopCount. Update does per-frame work:
 * it resets the colour flashes, applies regeneration and toggles renderers for hiding and
 * cloaking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JALDADOR;

public sealed partial class PartyBehaviour : BattleActor
{
	public Transform[] charRoot;
	public GameObject partyHpPrefab;
	public GameObject damageDisplay;
	public GameObject[] bulletPrefab;
	public GameObject[] meleePrefab;
	public GameObject[] laserPrefab;
	public GameObject dashPrefab;
	public Transform fixedFxRoot;
	public ParticleSystem bindFx;
	public ParticleSystem stunFx;
	public ParticleSystem fearFx;
	public ParticleSystem buffFx;
	public ParticleSystem uberFx;
	public ParticleSystem debuffFx;
	public ParticleSystem regeneFx;
	public ParticleSystem poisonFx;
	/// <summary>
	/// Serves two purposes: how long a cloaked party stays exposed after Reveal, and the tick
	/// interval for field regeneration in Update.
	/// </summary>
	const float RevealTime = 1.5f;
	
	SiegeAttackBehaviour siegeAttack;
	public int siegeSpeedBonus;
	bool isCloaking_;
	/// <summary>
	/// Counts down in Update after Reveal; isCloaking reports true only while isCloaking_ is set
	/// and this timer has reached zero.
	/// </summary>
	float revealTimer;
	
	public int meleeDamageBonus;
	public int exitTimePenalty;
	int baseRepopTime;
	/// <summary>
	/// repopTime is baseRepopTime plus this penalty; DecreaseRepopTime lowers it and OnRevive
	/// resets it to zero.
	/// </summary>
	int repopTimePenalty;
	public int regeneration;
	
	/// <summary>
	/// Indexed by character, whereas charRoot is indexed by slot, so leaderChar and fellowChar go
	/// through currentLeaderIndex.
	/// </summary>
	BattleChar[] battleChar;
	SkinnedMeshRenderer[] charRenderers;
	ParticleSystem[] turrets;
	ExclusiveBattleCharState exclusiveState;
	
	/// <summary>
	/// Fellow offset from the leader, saved when the fellow is hidden and reapplied when it is
	/// shown again.
	/// </summary>
	Vector3 lastFellowPos;
	public bool dontEnterBase;
	/// <summary>
	/// Also holds renderers of effects attached through AddFx, so Show hides them along with the
	/// party.
	/// </summary>
	List<Renderer> renderers = new List<Renderer>();
	List<Projector> projectors = new List<Projector>();
	
	public event System.Action onReveal;
	public event System.Action onEnterBase;
	public event System.Action onExitBase;
	public event System.Action<PartyBehaviour, PartyBehaviour, int, bool> onAttack;
	
	public override Vector3 position { get { return charRoot[0].position; } }
	public override Quaternion rotation { get { return charRoot[0].rotation; } }
	public override Vector3 forward { get { return charRoot[0].forward; } }
	/// <summary>
	/// A party in base counts as not alive even with HP left, which also makes it unselectable and
	/// unmovable.
	/// </summary>
	public override bool isAlive { get { return !isDead && !isInBase; } }
	
	public bool isInBase { get; private set; }
	public bool isControllable { get { return !isFreezing && !isTaunted; } }
	public bool isMovable { get { return isAlive && !dontMove && !exclusiveState; } }
	public bool isMoving { get { return moveState || (followState && !followState.isInRange); } }
	public bool isAttackable { get { return isAlive && !isFreezing && !isAttacking && !exclusiveState; } }
	public bool isAttacking { get { return isSieging || attackState; } }
	public void AssignExclusiveState(ExclusiveBattleCharState state) { exclusiveState = state; }
	
	public bool isSieging { get { return siegeAttack && siegeAttack.isAttacking; } }
	public float siegeChargeRatio { get { return siegeAttack ? siegeAttack.chargedRatio : 0f; } }
	
	public bool isTaunted { get { return tauntTarget != null; } }
	public BattleActor tauntTarget { get; private set; }
	
	/// <summary>
	/// A party taunted by itself only turns auto-attack on; otherwise FollowRP runs locally to
	/// chase the taunter without a broadcast.
	/// </summary>
	public void BeginTaunt(BattleActor target)
	{
		tauntTarget = target;
		autoAttack.isActive = true;
		if (tauntTarget != this)
			FollowRP(target.actorID);
	}
	/// <summary>
	/// The follow state is ended only when it is chasing the taunter, so a follow order given
	/// afterwards survives.
	/// </summary>
	public void EndTaunt()
	{
		if (followState && followState.target == tauntTarget)
			followState.ExitState();
		tauntTarget = null;
	}
	
	public bool isHiding { get; private set; }
	public void BeginHide() { isHiding = true; }
	public void EndHide() { isHiding = false; }
	
	/// <summary>
	/// Example: after Reveal sets the timer to 1.5, this stays false until Update has subtracted
	/// 1.5 seconds of battle time.
	/// </summary>
	public bool isCloaking { get { return isCloaking_ && revealTimer <= 0f; } }
	public void BeginCloak() { revealTimer = 0f; isCloaking_ = true; Show(false); }
	public void EndCloak() { revealTimer = 0f; isCloaking_ = false; }
	public void Reveal()
	{
		if (!isCloaking_) return;
		if (onReveal != null) onReveal();
		revealTimer = RevealTime;
		Show(true);
	}
	
	public bool IsVisible() { return IsVisible(batman.battleData.controllerTeamID); }
	bool IsVisible(int observerTeamID)
	{
		// The && binds first: the party's own team always sees it, while others see it only when
		// it is neither hiding nor cloaked.
		return teamID == observerTeamID || !isHiding && !isCloaking;
	}
	public override bool IsSelectable(int selectorTeamID) { return isAlive && IsVisible(selectorTeamID); }
	
	public override void SetOverlayColor(Color color)
	{
		charRenderers[0].material.SetColor("_Overlay", color);
		charRenderers[1].material.SetColor("_Overlay", color);
	}
	public void SetOutlineColor(Color color)
	{
		charRenderers[0].material.SetColor("_OutlineColor", color);
		charRenderers[1].material.SetColor("_OutlineColor", color);
	}
	/// <summary>
	/// Red and green channels above zero become alpha + 0.5 before alpha is forced to 1; for
	/// example (1, 0, 0, 0.3) becomes (0.8, 0, 0, 1), and a zero channel stays zero.
	/// </summary>
	public override void SetSpecaTargetColor(Color color)
	{
		SetOverlayColor(color);
		if (0f < color.r) color.r = color.a + 0.5f;
		if (0f < color.g) color.g = color.a + 0.5f;
		color.a = 1f;
		partyHP.specaTarget.gameObject.SetActive(true);
		partyHP.specaTarget.color = color;
	}
	public override void NotifyStatusUpdate() { partyHP.SetStat(status); }
	
	/// <summary>
	/// A party attacker deals ATK * 3 * [1.20..1.50] + [15..29], because integer Random.Range
	/// excludes its max; with ATK 10 that is 51 to 74 before the critical ×1.25 and absorption.
	/// Criticals are also forced while this receiving party is dashing or charging a laser outside
	/// rampage. An outpost attacker deals ATK percent of maxHP, ×1.5 for an enemy outpost carrying
	/// BuffDaikekkai. Any other attacker deals 0, and the result is rounded up and never negative.
	/// </summary>
	public override int CalcDamage(BattleActor attacker, ref bool isCritical)
	{
		float damage = 0f;
		if (attacker is PartyBehaviour)
		{
			if (status.isGraze) return 0;
			float rand1 = Random.Range(120, 151) * 0.01f;
			int rand2 = Random.Range(15, 30);
			damage = (attacker.status.ATK * 3) * rand1 + rand2;
			isCritical |= dashSkill && dashSkill.isDashing && !dashSkill.isRampage;
			isCritical |= laserSkill && laserSkill.isCharging && !laserSkill.isRampage;
			if (isCritical) damage *= 1.25f;
			damage = status.ApplyDamageAbsorb(damage);
		}
		else if (attacker is OutpostBehaviour)
		{
			damage = maxHP * (attacker.status.ATK * 0.01f);
			if (attacker.teamID != teamID && attacker.GetComponent<BuffDaikekkai>())
				damage *= 1.5f;
		}
		return Mathf.CeilToInt(Mathf.Max(0f, damage));
	}
	
	public AutoAttackBehaviour autoAttack { get; private set; }

	public bool dontChangeLeader { get; private set; }
	public int currentLeaderIndex { get; private set; }
	
	public int GetCharIndex(BattleChar target)
	{
		if (battleChar[0] == target)
			return 0;
		if (battleChar[1] == target)
			return 1;
		return -1;
	}
	public BattleChar GetCharByIndex(int index) { return battleChar[index]; }
	
	public BattleChar leaderChar { get { return battleChar[currentLeaderIndex]; } }
	public BattleChar fellowChar { get { return battleChar[1 - currentLeaderIndex]; } }
	public GameObject leaderCharRoot { get { return charRoot[0].gameObject; } }
	public GameObject fellowCharRoot { get { return charRoot[1].gameObject; } }

	public SkillMelee meleeSkill { get; private set; }
	public SkillDash dashSkill { get; private set; }
	public SkillLaser laserSkill { get; private set; }

	/// <summary>
	/// The skill type comes from SkillTypeAttribute on T, and levels are capped at 2, so existing
	/// level 1 plus 1 gives 2, and 2 plus 1 stays 2. The meleeSkill, dashSkill and laserSkill
	/// properties are assigned only when a new component is added.
	/// </summary>
	public void AddSkill<T>(int newLevel) where T : SkillBase
	{
		var attribute = (SkillTypeAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(SkillTypeAttribute));
		SkillType type = attribute.type;
		var curLv = GetCurrentSkillLevel(type);
		if (curLv > 0)
		{
			var skill = gameObject.GetComponent<T>();
			if (skill)
			{
				skill.SetLevel(Mathf.Min(2, curLv + newLevel));
			}
			else
			{
				Debug.LogError("Party " + teamID + "-" + partyID + " has perm skill but no component");
				skill = gameObject.AddComponent<T>();
				skill.Initialize(Mathf.Min(2, newLevel));
			}
		}
		else
		{
			var skill = gameObject.AddComponent<T>();
			skill.Initialize(Mathf.Min(2, newLevel));
			if (typeof(T) == typeof(SkillMelee))
				meleeSkill = skill as SkillMelee;
			else if (typeof(T) == typeof(SkillDash))
				dashSkill = skill as SkillDash;
			else if (typeof(T) == typeof(SkillLaser))
				laserSkill = skill as SkillLaser;
		}
		if (!isInBase)
			partyHP.ShowSkillGauge(true);
	}
	/// <summary>
	/// Lowers the level by one and destroys the component once it would reach 0; Unity then treats
	/// the destroyed skill as false, so GetCurrentSkillLevel reports 0.
	/// </summary>
	public void RemoveSkill<T>() where T : SkillBase
	{
		var attribute = (SkillTypeAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(SkillTypeAttribute));
		SkillType type = attribute.type;
		var curLv = GetCurrentSkillLevel(type);
		int newLv = curLv - 1;
		var skill = gameObject.GetComponent<T>();
		if (skill)
		{
			if (newLv > 0)
				skill.SetLevel(newLv);
			else
				DestroyImmediate(skill);
		}
		if (!isInBase)
			partyHP.ShowSkillGauge(true);
	}

	/// <summary>
	/// Dash, laser and melee levels come from their components; every other type comes from the
	/// status base level.
	/// </summary>
	public int GetCurrentSkillLevel(SkillType type)
	{
		switch (type)
		{
		case SkillType.ダッシュ:
			return dashSkill ? dashSkill.level : 0;
		case SkillType.レーザー:
			return laserSkill ? laserSkill.level : 0;
		case SkillType.格闘:
			return meleeSkill ? meleeSkill.level : 0;
		default:
			return status.GetBaseSkillLevel(type);
		}
	}
	
	/// <summary>
	/// Seconds a party must wait at an outpost before leaving the base.
	/// </summary>
	public int exitTime { get { return 5 + exitTimePenalty; } }
	public int repopTime { get { return baseRepopTime + repopTimePenalty; } }
	public int repopTimeRemain { get; private set; }
	
	/// <summary>
	/// Checks in order: the leader is not the character swapped by DebuffSpecaReplace, its speca is
	/// ready, and team speca power covers its cost. Two specific effect names add conditions: one
	/// needs an alive enemy outpost in range, the other needs own outpost 0 or 2 alive.
	/// </summary>
	public bool isSpecaReady
	{
		get
		{
			var debuff = GetComponent<DebuffSpecaReplace>();
			if (debuff && currentLeaderIndex == debuff.replacedCharIndex)
				return false;
			if (!leaderChar.speca.isReady)
				return false;
			if (batman.GetSpecaPower(teamID) < leaderChar.specaCost)
				return false;
			if (leaderChar.speca.specaEffect == "夜霧の幻影殺人鬼")
				return batman.AllOutposts(1 - teamID).Any(o => o.isAlive && o.IsInRange(this));
			if (leaderChar.speca.specaEffect == "天地開闢プレス")
				return batman.outposts[teamID, 0].isAlive || batman.outposts[teamID, 2].isAlive;
			return true;
		}
	}

	public void AddFx(GameObject fx, bool dontRotate)
	{
		// Effects that must keep world orientation go under fixedFxRoot; others turn with the
		// leader.
		fx.transform.SetParent(dontRotate ? fixedFxRoot : leaderCharRoot.transform, false);
		renderers.AddRange(fx.GetComponents<Renderer>().Concat(fx.GetComponentsInChildren<Renderer>()));
	}
	public void RemoveFx(GameObject fx)
	{
		fx.transform.SetParent(null);
		foreach (var x in fx.GetComponents<Renderer>().Concat(fx.GetComponentsInChildren<Renderer>()))
			renderers.Remove(x);
	}

	public PartyHP partyHP { get; private set; }
	public BattleCharMove moveState { get; private set; }
	public BattleCharFollow followState { get; private set; }
	public BattleCharAttack attackState { get; private set; }

	/// <summary>
	/// Passing false keeps the character's local transform, so it snaps to the slot's pose.
	/// </summary>
	void PlaceBattleChar(int charIndex, int rootIndex)
	{
		battleChar[charIndex].transform.SetParent(charRoot[rootIndex], false);
	}

	[RPC]
	void JumpToBase(int outpostID)
	{
		var outpost = batman.outposts[teamID, outpostID];
		var d = teamID == 0 ? Vector3.right : Vector3.left;
		charRoot[0].position = outpost.position + d * 2f;
		charRoot[1].position = outpost.position + d;
		var rot = Quaternion.Euler(0f, 90 + (teamID == 0 ? 0 : 180), 0f);
		charRoot[1].rotation = charRoot[0].rotation = rot;
	}

	/// <summary>
	/// Destroyed renderers are only flagged inside the loop and pruned afterwards, because removing
	/// from the list during foreach would throw.
	/// </summary>
	public void Show(bool shown)
	{
		var changed = false;
		foreach (var x in renderers)
		{
			if (x)
				x.enabled = shown;
			else
				changed = true;
		}
		if (changed)
			renderers.RemoveAll(x => !x);
		foreach (var x in projectors)
			x.enabled = shown;
	}
	/// <summary>
	/// Setting dontChangeLeader also makes knock-back and attack handlers skip the fellow while it
	/// is hidden.
	/// </summary>
	public void HideFellow(bool hidden)
	{
		dontChangeLeader = hidden;
		if (hidden)
		{
			foreach (var x in fellowCharRoot.GetComponents<BattleCharState>())
				x.ExitState();
			lastFellowPos = fellowCharRoot.transform.position - leaderCharRoot.transform.position;
		}
		foreach (Transform child in charRoot[1])
			child.gameObject.SetActive(!hidden);
		if (!hidden && isAlive)
		{
			fellowCharRoot.transform.position = leaderCharRoot.transform.position + lastFellowPos;
			fellowCharRoot.AddComponent<BattleCharFollow>().Initialize(this);
		}
	}

	public void Initialize(int teamID, int partyID)
	{
		// The team goes above two low bits holding partyID, e.g. team 1, party 2 gives 6, so
		// partyID must stay within 0 to 3.
		var coded = teamID << 2 | partyID;
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)InitializeRP, coded);
	}
	
	public void ChangeLeader()
	{
		if (dontChangeLeader) return;
		NetworkUtility.RPC(this, RPCMode.All, ChangeLeaderRP);
	}
	
	[RPC]
	void ChangeLeaderRP()
	{
		currentLeaderIndex = 1 - currentLeaderIndex;
		PlaceBattleChar(currentLeaderIndex, 0);
		PlaceBattleChar(1 - currentLeaderIndex, 1);
		partyHP.SwapMember();
		if (isDead) return;
		var leaderAnimator = leaderChar.mainAnimator;
		var leaderMove = leaderAnimator.GetBool("moving");
		var leaderCharge = leaderAnimator.GetFloat("charge");
		var leaderState = leaderAnimator.GetCurrentAnimatorStateInfo(0);
		var fellowAnimator = fellowChar.mainAnimator;
		var fellowMove = fellowAnimator.GetBool("moving");
		var fellowCharge = fellowAnimator.GetFloat("charge");
		var fellowState = fellowAnimator.GetCurrentAnimatorStateInfo(0);
		leaderAnimator.SetBool("moving", fellowMove);
		leaderAnimator.SetFloat("charge", fellowCharge);
		leaderAnimator.Play(fellowState.nameHash, 0, fellowState.normalizedTime);
		fellowAnimator.SetBool("moving", leaderMove);
		fellowAnimator.SetFloat("charge", leaderCharge);
		fellowAnimator.Play(leaderState.nameHash, 0, leaderState.normalizedTime);
	}
	
	public void JumpTo(Vector3 destination)
	{
		if (!isUnderControl) return;
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<float, float>)JumpToRP, destination.x, destination.z);
	}
	[RPC]
	void JumpToRP(float x, float z)
	{
		CancelSiege();
		foreach (var state in charRoot[0].GetComponents<ExclusiveBattleCharState>())
			state.ExitState();
		foreach (var state in charRoot[1].GetComponents<ExclusiveBattleCharState>())
			state.ExitState();
		var dest = new Vector3(x, 0f, z);
		var offset = dest - charRoot[0].position;
		charRoot[0].position += offset;
		charRoot[1].position += offset;
	}
	
	/// <summary>
	/// From the base, the exit countdown starts first. An order within 0.1 units of the current
	/// destination (squared 0.01) is dropped, and DebuffModoribashi clamps the destination into its
	/// target's range.
	/// </summary>
	public void MoveTo(Vector3 destination)
	{
		if (!isUnderControl) return;
		if (isInBase) BeginExitBase(destination);
		if (moveState && (moveState.destination - destination).sqrMagnitude < 0.01f) return;
		var debuff = GetComponent<DebuffModoribashi>();
		if (debuff) debuff.target.ClampInRange(ref destination);
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<float, float>)MoveToRP, destination.x, destination.z);
	}
	[RPC]
	void MoveToRP(float x, float z)
	{
		moveState = leaderCharRoot.AddComponent<BattleCharMove>();
		moveState.Initialize(new Vector3(x, 0f, z));
	}
	
	public void Follow(BattleActor target)
	{
		if (!isUnderControl) return;
		// Self, unselectable targets and, from inside the base, one's own outpost are ignored;
		// DebuffModoribashi allows following only its own target.
		if (target == this || !target.IsSelectable(teamID)) return;
		if (isInBase)
		{
			if (target.teamID == teamID && target is OutpostBehaviour)
				return;
			BeginExitBase(target.position);
		}
		if (followState && followState.target == target) return;
		var debuff = GetComponent<DebuffModoribashi>();
		if (debuff && target != debuff.target) return;
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)FollowRP, target.actorID);
	}
	[RPC]
	void FollowRP(int actorID)
	{
		var target = batman.GetBattleActorByID(actorID);
		followState = leaderCharRoot.AddComponent<BattleCharFollow>();
		followState.Initialize(target);
	}

	public void Stop()
	{
		if (!isUnderControl) return;
		NetworkUtility.RPC(this, RPCMode.All, StopRP);
	}
	[RPC]
	void StopRP()
	{
		if (isInBase || isDead) CancelExitBase();
		if (moveState) moveState.ExitState();
		if (followState) followState.ExitState();
	}
	
	public void KnockBack(Vector3 velocity)
	{
		// The velocity is clamped into the field before the destination is computed, so a
		// knock-back never pushes the party out.
		if (!isAlive || dontMove || isFreezing) return;
		BattleManager.ClampInField(position, ref velocity);
		var dest = position + velocity;
		
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<float, float>)KnockBackRP, dest.x, dest.z);
	}
	[RPC]
	void KnockBackRP(float x, float z)
	{
		CancelSiege();
		foreach (var state in charRoot[0].GetComponents<ExclusiveBattleCharState>())
			state.ExitState();
		foreach (var state in charRoot[1].GetComponents<ExclusiveBattleCharState>())
			state.ExitState();
		var dest = new Vector3(x, 0f, z);
		// The fellow gets the same displacement as the leader.
		var fellowDest = fellowCharRoot.transform.position + (dest - position);
		charRoot[0].gameObject.AddComponent<BattleCharKnockBack>().Initialize(dest);
		if (!dontChangeLeader)
			charRoot[1].gameObject.AddComponent<BattleCharKnockBack>().Initialize(fellowDest);
	}
	
	/// <summary>
	/// z above 7.5 picks outpost 0 and z below −7.5 picks outpost 2, otherwise 1; for example, z =
	/// 10 gives 0, but it falls back to 1 if that outpost is missing or dead.
	/// </summary>
	public int FindNearestOutpostID(Vector3 targetPos, int targetTeamID)
	{
		var outpostID = 1;
		if (7.5f < targetPos.z)
			outpostID = 0;
		else if (targetPos.z < -7.5f)
			outpostID = 2;
		var outpost = batman.outposts[targetTeamID, outpostID];
		if (!outpost || outpost.isDead)
			outpostID = 1;
		return outpostID;
	}
	
	IEnumerator activeEnterBaseCoroutine;
	void CancelEnterBase()
	{
		if (activeEnterBaseCoroutine != null)
		{
			StopCoroutine(activeEnterBaseCoroutine);
			activeEnterBaseCoroutine = null;
		}
	}

	/// <summary>
	/// Any pending entry and any siege are dropped first; the coroutine then waits on the follow
	/// state that exists at this moment.
	/// </summary>
	public void BeginEnterBase(OutpostBehaviour target)
	{
		if (!isUnderControl || isInBase || !target.isAlive) return;
		CancelSiege();
		CancelEnterBase();
		if (!followState || followState.target != target)
			Follow(target);
		activeEnterBaseCoroutine = EnterBaseCoroutine(followState);
		StartCoroutine(activeEnterBaseCoroutine);
	}
	IEnumerator EnterBaseCoroutine(BattleCharFollow state)
	{
		// The && binds tighter than ||, so the taunt test only matters when the party is not
		// controllable. A taunt toward this same outpost does not block entry; every other wait
		// condition is checked on its own. A missing follow state waits one frame and cancels below.
		while (!state || !isControllable && tauntTarget != state.target || dontEnterBase || !isMovable || !state.isInRange)
		{
			yield return null;
			if (isInBase || !state)
			{
				CancelEnterBase();
				yield break;
			}
		}
		// Cleared before the RPC so CancelEnterBase will not stop a coroutine that has already
		// finished.
		activeEnterBaseCoroutine = null;
		NetworkUtility.RPC(this, RPCMode.All, EnterBase);
	}

	[RPC]
	public void EnterBase()
	{
		foreach (var x in charRoot[0].GetComponents<BattleCharState>())
			x.ExitState();
		foreach (var x in charRoot[1].GetComponents<BattleCharState>())
			x.ExitState();
		CancelSiege();
		isInBase = true;
		partyHP.ShowSkillGauge(false);
		Show(false);
		if (onEnterBase != null)
			onEnterBase();
	}
	
	public bool isExiting { get { return activeExitCoroutine != null; } }
	IEnumerator activeExitCoroutine;
	float exitTimerStart;
	/// <summary>
	/// Char states are always exited, but the timer and the displayed count are reset only when an
	/// exit was running.
	/// </summary>
	void CancelExitBase()
	{
		foreach (var x in charRoot[0].GetComponents<BattleCharState>())
			x.ExitState();
		foreach (var x in charRoot[1].GetComponents<BattleCharState>())
			x.ExitState();
		if (activeExitCoroutine != null)
		{
			StopCoroutine(activeExitCoroutine);
			activeExitCoroutine = null;
			exitTimerStart = 0f;
			SetRepopCount(0);
		}
	}
	
	/// <summary>
	/// The party teleports to the outpost even when dead or frozen. The start time is kept across
	/// repeated orders, so issuing a new command during an exit does not restart the countdown.
	/// </summary>
	public void BeginExitBase(Vector3 position)
	{
		if (!isUnderControl) return;
		var outpostID = FindNearestOutpostID(position, teamID);
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)JumpToBase, outpostID);
		if (isDead || isFreezing) return;
		if (exitTimerStart <= 0f)
		{
			exitTimerStart = BattleTime.time;
			NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)SetRepopCount, exitTime);
		}
		if (activeExitCoroutine != null)
			StopCoroutine(activeExitCoroutine);
		activeExitCoroutine = ExitBaseCoroutine(outpostID);
		StartCoroutine(activeExitCoroutine);
	}
	IEnumerator ExitBaseCoroutine(int outpostID)
	{
		// Whole seconds left: exitTime 5 with 2.7 s elapsed gives 5 − 2 = 3.
		var exitTimeRemain = Mathf.Max(0, exitTime - Mathf.FloorToInt(BattleTime.time - exitTimerStart));
		for (;;)
		{
			yield return null;
			// Leaving needs a pending move or follow order; without one the exit is abandoned.
			if (!moveState && !followState)
			{
				Stop();
				yield break;
			}
			if (!batman.outposts[teamID, outpostID].isAlive)
			{
				// A destroyed side outpost sends the party to the centre outpost; a destroyed
				// centre ends the exit.
				if (outpostID == 1)
				{
					Stop();
					yield break;
				}
				else
				{
					NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)JumpToBase, 1);
					outpostID = 1;
				}
			}
			// While frozen the remaining count is not refreshed, so the loop cannot reach zero and
			// the exit waits.
			if (!isFreezing)
			{
				var newExitTimeRemain = Mathf.Max(0, exitTime - Mathf.FloorToInt(BattleTime.time - exitTimerStart));
				if (newExitTimeRemain != exitTimeRemain)
				{
					exitTimeRemain = newExitTimeRemain;
					NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)SetRepopCount, newExitTimeRemain);
				}
			}
			if (exitTimeRemain <= 0)
				break;
		}
		activeExitCoroutine = null;
		exitTimerStart = 0f;
		NetworkUtility.RPC(this, RPCMode.All, ExitBase);
	}
	
	[RPC]
	public void ExitBase()
	{
		// A new follow component keeps the fellow trailing the leader unless it is hidden, and
		// active skills are exhausted on leaving.
		isInBase = false;
		partyHP.ShowSkillGauge(true);
		SetRepopCount(0);
		Show(true);
		if (!dontChangeLeader)
			fellowCharRoot.AddComponent<BattleCharFollow>().Initialize(this);
		autoAttack.isActive = true;
		autoAttack.Reset();
		foreach (var x in GetComponents<ActiveSkill>())
			x.Exhaust();
		if (onExitBase != null)
			onExitBase();
	}
	
	public void BeginAttack(PartyBehaviour target)
	{
		if (!isUnderControl) return;
		// The critical roll happens only on the controlling client and is sent as 0 or 1, so every
		// peer plays the same hit.
		var critical = status.isCritical ? 1 : 0;
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<int, int>)AttackRP, target.actorID, critical);
	}
	[RPC]
	void AttackRP(int actorID, int critical)
	{
		var target = batman.GetBattleActorByID(actorID) as PartyBehaviour;
		var isCritical = critical == 1;
		attackState = leaderCharRoot.AddComponent<BattleCharAttack>();
		attackState.Initialize(target, turrets[0], isCritical, true);
		if (!dontChangeLeader)
		{
			fellowCharRoot.AddComponent<BattleCharAttack>().Initialize(target, turrets[1], isCritical, false);
		}
	}
	
	/// <summary>
	/// BuffZombieFairy on the target takes over the hit entirely. Otherwise a critical from a party
	/// with SkillType.狙撃 level 2 or more disturbs the target's siege by 0.4 instead of 0.2.
	/// </summary>
	public void Attack(PartyBehaviour target, int damage, bool isCritical)
	{
		if (!isUnderControl) return;
		var debuff = target.GetComponent<BuffZombieFairy>();
		if (debuff)
		{
			debuff.Invoke(this);
		}
		else
		{
			if (isCritical && 2 <= GetCurrentSkillLevel(SkillType.狙撃))
				target.DisturbSiege(0.4f);
			else
				target.DisturbSiege(0.2f);
			target.Damage(this, damage, isCritical);
		}
		if (onAttack != null)
			onAttack(this, target, damage, isCritical);
	}
	
	public void BeginSiege(OutpostBehaviour target)
	{
		if (!isUnderControl || !target.IsSelectable(teamID) ||
			siegeAttack && siegeAttack.target == target) return;
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)BeginSiegeRP, target.actorID);
	}
	[RPC]
	void BeginSiegeRP(int actorID)
	{
		var target = batman.GetBattleActorByID(actorID) as OutpostBehaviour;
		if (siegeAttack)
		{
			if (siegeAttack.target == target)
				return;
			DestroyImmediate(siegeAttack);
		}
		siegeAttack = gameObject.AddComponent<SiegeAttackBehaviour>();
		siegeAttack.Initialize(target);
	}
	void CancelSiege()
	{
		if (siegeAttack)
		{
			DestroyImmediate(siegeAttack);
			siegeAttack = null;
		}
	}
	public void DisturbSiege(float amount)
	{
		if (!isSieging) return;
		
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<float>)DisturbSiegeRP, amount);
	}
	[RPC]
	void DisturbSiegeRP(float amount)
	{
		if (siegeAttack)
			siegeAttack.Disturb(amount);
	}
	
	/// <summary>
	/// While dead, the displayed count drops at once; RepopCoroutine rereads repopTime every frame,
	/// so the wait itself is shortened too.
	/// </summary>
	public void DecreaseRepopTime(int amount)
	{
		repopTimePenalty -= amount;
		if (isUnderControl && isDead)
			NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)SetRepopCount, repopTimeRemain - amount);
	}
	
	/// <summary>
	/// Dying outside the base spawns death effects at both roots and enters the base locally, while
	/// only the controlling client runs the countdown.
	/// </summary>
	public override void BeginDepop()
	{
		SoundManager.PlaySE(seDepop);
		if (isInBase)
		{
			SetRepopCount(repopTime);
		}
		else
		{
			Instantiate(deadParticlePrefab, charRoot[0].position, Quaternion.identity);
			Instantiate(deadParticlePrefab, charRoot[1].position, Quaternion.identity);
			EnterBase();
		}
		if (isUnderControl)
			StartCoroutine(RepopCoroutine());
	}
	
	/// <summary>
	/// Each frame the remainder is repopTime minus whole seconds elapsed, e.g. 10 with 3.2 s gives
	/// 7; the coroutine ends early if the party is revived elsewhere.
	/// </summary>
	IEnumerator RepopCoroutine()
	{
		repopTimeRemain = repopTime;
		var repopTimeStart = BattleTime.time;

		while (BattleTime.isPaused)
			yield return null;
		
		for (;;)
		{
			yield return null;
			if (!isDead)
				yield break;
			var newRemain = Mathf.Max(0, repopTime - Mathf.FloorToInt(BattleTime.time - repopTimeStart));
			if (repopTimeRemain != newRemain)
			{
				repopTimeRemain = newRemain;
				NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)SetRepopCount, newRemain);
			}
			if (repopTimeRemain <= 0)
				break;
		}
		Revive(maxHP);
	}
	[RPC]
	void SetRepopCount(int value) { partyHP.SetRepopCount(value); }

	/// <summary>
	/// A zero hit shows "0" only when visible; a real hit from an attacker reveals a cloak, and the
	/// white flash lasts one frame because Update clears it.
	/// </summary>
	void OnDamage(BattleActor attacker, int amount, int actualAmount, bool critical)
	{
		partyHP.SetHP(currentHP);
		if (isInBase) return;
		if (amount == 0)
		{
			if (IsVisible())
				NGUITools.AddChild(batman.hud.gameObject, damageDisplay).GetComponent<DamageDisplay>().Initialize(this, 0, false);
			return;
		}
		if (attacker)
		{
			Reveal();
			NGUITools.AddChild(batman.hud.gameObject, damageDisplay).GetComponent<DamageDisplay>().Initialize(this, amount, critical);
		}
		SetOverlayColor(Color.white);
	}
	
	void OnHeal(BattleActor healer, int amount, int actualAmount, bool overdose)
	{
		partyHP.SetHP(currentHP);
		if (isInBase) return;
		if (amount == 0) return;
		if (healer && IsVisible())
			NGUITools.AddChild(batman.hud.gameObject, damageDisplay).GetComponent<DamageDisplay>().Initialize(this, -amount, overdose);
		SetOverlayColor(Color.green);
	}
	
	/// <summary>
	/// Clears every transient state, including coroutines and their handles, so a later revive
	/// starts from scratch.
	/// </summary>
	void OnDead(BattleActor attacker)
	{
		foreach (var x in charRoot[0].GetComponents<BattleCharState>())
			x.ExitState();
		foreach (var x in charRoot[1].GetComponents<BattleCharState>())
			x.ExitState();
		CancelSiege();
		if (dontChangeLeader)
			HideFellow(false);
		if (leaderChar.isMusician || fellowChar.isMusician)
			MusicTimer.Find(teamID).CancelPlay(this);
		siegeSpeedBonus = 0;
		tauntTarget = null;
		isHiding = false; isCloaking_ = false; revealTimer = 0f;
		autoAttack.target = null;
		StopAllCoroutines();
		activeEnterBaseCoroutine = null;
		activeExitCoroutine = null;
		exitTimerStart = 0f;
		isHealing = false;
		batman.QueueRetreatEvent(this);
	}
	
	void OnRevive(int reviveHP)
	{
		repopTimeRemain = 0;
		repopTimePenalty = 0;
		partyHP.SetHP(reviveHP);
		if (!batman.IsOnmyoUsed(teamID))
		{
			batman.battleData.ApplyOnmyoBuff(this);
		}
		// A move or follow order queued while dead resumes by starting the exit toward it.
		if (moveState)
			BeginExitBase(moveState.destination);
		else if (followState)
			BeginExitBase(followState.target.position);
		else
			SetRepopCount(0);
	}
	
	void OnDisable()
	{
		if (batman)
			Show(!isInBase && IsVisible());
		if (partyHP)
			partyHP.specaTarget.gameObject.SetActive(false);
	}
	void OnGameOver()
	{
		ClearBuff();
		foreach (var x in charRoot[0].GetComponents<BattleCharState>())
			x.ExitState();
		foreach (var x in charRoot[1].GetComponents<BattleCharState>())
			x.ExitState();
		if (isUnderControl)
		{
			CancelEnterBase();
			CancelExitBase();
		}
		StopAllCoroutines();
		NGUITools.Destroy(partyHP.gameObject);
	}

	public bool isHealing { get; private set; }
	float regenTimer;
	uint frameCount;
	/// <summary>
	/// Overlay and outline are reset every frame, so colours set by damage, heal or speca targeting
	/// last until the next Update.
	/// </summary>
	void Update()
	{
		if (BattleTime.isPaused) return;
		isHealing = false;
		SetOverlayColor(Utils.clearWhite);
		SetOutlineColor(Color.black);
		if (batman.isGameOver) return;
		partyHP.specaTarget.gameObject.SetActive(false);
		if (isInBase)
		{
			// DebuffSukima shows its own remaining time instead of healing.
			var sukima = GetComponent<DebuffSukima>();
			if (sukima)
			{
				if (isUnderControl)
					NetworkUtility.RPC(this, RPCMode.All, (System.Action<int>)SetRepopCount, Mathf.CeilToInt(sukima.timeRemain));
			}
			else if (!isDead && currentHP < maxHP)
			{
				isHealing = true;
				if (isUnderControl)
				{
					regenTimer += BattleTime.deltaTime;
					if (0.5f <= regenTimer)
					{
						regenTimer -= 0.5f;
						// Heals 35 + regeneration / 3 every 0.5 s; regeneration 30 gives 45 per
						// tick.
						Heal(null, 35 + regeneration / 3, false);
					}
				}
			}
		}
		else if (!isDead)
		{
			if (isUnderControl && !isFreezing)
			{
				// Level 2 of SkillType.治癒 adds 8, and any level adds 16 while idle with no enemy
				// party within attack range; regeneration 0 with level 2 idle gives 24 every 1.5
				// s.
				int regenValue = regeneration;
				var healAbilityLv = GetCurrentSkillLevel(SkillType.治癒);
				if (2 <= healAbilityLv)
					regenValue += 8;
				if (0 < healAbilityLv && !isMoving && !exclusiveState)
				{
					var sqrAttackRange = Mathf.Pow(status.attackRange, 2);
					var enemyBlocking = otherParties.Any(o => o.party.teamID != teamID && o.sqrDistance <= sqrAttackRange);
					if (!enemyBlocking)
						regenValue += 16;
				}
				// A negative value damages even at full HP; a positive one only ticks below max
				// HP, and the timer resets otherwise.
				if (regenValue < 0 || 0 < regenValue && currentHP < maxHP)
				{
					regenTimer += BattleTime.deltaTime;
					if (RevealTime <= regenTimer)
					{
						regenTimer -= RevealTime;
						if (regenValue < 0)
							Damage(null, Mathf.Abs(regenValue), false);
						else
							Heal(null, regenValue, false);
					}
				}
				else
					regenTimer = 0f;
			}
			// The flicker flag alternates each frame. The owner team sees a hidden party blinking
			// and others see nothing; a cloaked party shows solid to its owner while revealed, and
			// to others only blinks during the reveal window.
			var flicker = ++frameCount % 2 == 1;
			if (isHiding)
			{
				if (batman.battleData.IsOwnerTeam(teamID))
					Show(flicker);
				else
					Show(false);
			}
			else if (isCloaking_)
			{
				revealTimer = Mathf.Max(0f, revealTimer - BattleTime.deltaTime);
				if (batman.battleData.IsOwnerTeam(teamID))
					Show(0f < revealTimer || flicker);
				else
					Show(0f < revealTimer && flicker);
			}
			else
				Show(true);
		}
	}
	

	public void InstantiateCreatureOverNetwork(int charIndex, int fxID, Vector3 pos, Quaternion rot, float time)
	{
		// The view ID is allocated once on the caller, so every peer gives its spawned creature
		// the same ID.
		NetworkUtility.RPC(this, RPCMode.All, new System.Action<NetworkViewID, int, int, Vector3, Quaternion, float>(InstantiateCreatureRP), 
			Network.AllocateViewID(), charIndex, fxID, pos, rot, time);
	}
	[RPC]
	void InstantiateCreatureRP(NetworkViewID viewID, int charIndex, int fxID, Vector3 pos, Quaternion rot, float time)
	{
		var fxPrefab = GetCharByIndex(charIndex).specaFx[fxID];
		var creature = Utils.Instantiate<CreatureBehaviour>(fxPrefab, pos, rot);
		creature.networkView.viewID = viewID;
		creature.Initialize(this, charIndex, time);
	}
	
	public void InstantiateTrapObjectOverNetwork(int charIndex, int fxID, Vector3 pos, Quaternion rot, float time)
	{
		NetworkUtility.RPC(this, RPCMode.All, new System.Action<NetworkViewID, int, int, Vector3, Quaternion, float>(InstantiateTrapObjectRP),
			Network.AllocateViewID(), charIndex, fxID, pos, rot, time);
	}
	
	[RPC]
	void InstantiateTrapObjectRP(NetworkViewID viewID, int charIndex, int fxID, Vector3 pos, Quaternion rot, float time)
	{
		var fxPrefab = GetCharByIndex(charIndex).specaFx[fxID];
		var trapObject = Utils.Instantiate<TrapObjectBehaviour>(fxPrefab, pos, rot);
		trapObject.networkView.viewID = viewID;
		trapObject.Initialize(this, charIndex, time);
	}

	public void InstantiateSpecaFxOverNetwork(int charIndex, int fxID, Vector3 pos, Quaternion rot, bool playSE)
	{
		// Bit 0 holds charIndex, bit 1 playSE and the higher bits fxID, e.g. charIndex 1, playSE
		// true, fxID 3 gives 1 | 2 | 12 = 15; charIndex must be 0 or 1.
		var coded = charIndex | (playSE ? 2 : 0) | fxID << 2;
		NetworkUtility.RPC(this, RPCMode.All, (System.Action<int, Vector3, Quaternion>)InstantiateSpecaFxRP, coded, pos, rot);
	}
}
