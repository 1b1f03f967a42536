using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALDADOR;

using Random = UnityEngine.Random;

/// <summary>
/// Base of everything that fights on the field: parties, outposts and creatures. HP, death and
/// buffs are decided by the controlling peer and sent to every peer.
/// </summary>
public abstract partial class BattleActor : MonoBehaviour
{
	/// <summary>
	/// Bits of an actor ID in packed RPC arguments (parties and outposts fit in 4 bits).
	/// </summary>
	public const int ActorIDBit = 4;

	public partial class Status
	{
		// 射程・移動速度・攻撃間隔の換算
		const float RangeScale = 0.5f;
		const float SpeedScale = 0.5f;
		const float BaseFireInterval = 2.0f;
		const int ChancePerSkillLevel = 10;
		const int BaseCriticalChance = 5;

		readonly int baseHP, baseATK, baseINT, baseRNG, baseSPD, baseCOST;
		readonly int[] skillMasks;

		public int extraATK;
		public int extraINT;
		public int extraRNG;
		public int extraSPD;
		public int extraCriticalChance;
		public int extraGrazeChance;
		/// <summary>
		/// Percent of incoming damage taken away; a negative value adds damage (-300 gives 4x).
		/// </summary>
		public int damageAbsorb;
		public float fireIntervalRate = 1.0f;

		public Status(CharStatus status)
			: this(status.HP, status.ATK, status.INT, status.RNG, status.SPD)
		{
			baseCOST = status.cost;
			skillMasks = new[] { status.skill };
		}

		/// <summary>
		/// HP, ATK, INT and COST are the pair's totals; range and speed are their average. Each
		/// member that has a skill adds one level of it.
		/// </summary>
		public Status(CharStatus leader, CharStatus fellow)
			: this(leader.HP + fellow.HP, leader.ATK + fellow.ATK, leader.INT + fellow.INT,
				(leader.RNG + fellow.RNG) / 2, (leader.SPD + fellow.SPD) / 2)
		{
			baseCOST = leader.cost + fellow.cost;
			skillMasks = new[] { leader.skill, fellow.skill };
		}

		public Status(int maxHP, int ATK, int INT, int RNG, int SPD)
		{
			baseHP = maxHP;
			baseATK = ATK;
			baseINT = INT;
			baseRNG = RNG;
			baseSPD = SPD;
			skillMasks = new int[0];
		}

		public int MaxHP { get { return baseHP; } }
		public int ATK { get { return baseATK + extraATK; } }
		public int INT { get { return baseINT + extraINT; } }
		public int RNG { get { return baseRNG + extraRNG; } }
		public int SPD { get { return baseSPD + extraSPD; } }
		public int COST { get { return baseCOST; } }

		public float attackRange { get { return Mathf.Max(0, RNG) * RangeScale; } }
		public float moveSpeed { get { return Mathf.Max(0, SPD) * SpeedScale; } }
		public float fireInterval { get { return BaseFireInterval * fireIntervalRate; } }

		// 回避・クリティカル判定 (呼ぶたびに抽選)
		public bool isGraze
		{
			get { return Random.Range(0, 100) < GetBaseSkillLevel(SkillType.回避) * ChancePerSkillLevel + extraGrazeChance; }
		}
		public bool isCritical
		{
			get { return Random.Range(0, 100) < BaseCriticalChance + GetBaseSkillLevel(SkillType.狙撃) * ChancePerSkillLevel + extraCriticalChance; }
		}

		public int ApplyDamageAbsorb(float damage)
		{
			return Mathf.Max(0, Mathf.CeilToInt(damage * (100 - damageAbsorb) * 0.01f));
		}

		/// <summary>
		/// 0 to 2: how many members have the skill.
		/// </summary>
		public int GetBaseSkillLevel(SkillType type)
		{
			var mask = SkillBase.SkillMask(type);
			return skillMasks.Count(o => (o & mask) != 0);
		}
	}

	/// <summary>
	/// Another party seen from this actor. The default value (party null) means none.
	/// </summary>
	public struct OtherParty
	{
		public PartyBehaviour party;
		public float sqrDistance;
	}

	public AudioClip seDepop;
	public GameObject deadParticlePrefab;

	protected BattleManager batman { get; private set; }

	public int actorID { get; protected set; }
	public int teamID { get; protected set; }
	public int partyID { get; protected set; }
	public Color teamColor { get { return BattleManager.GetTeamColor(teamID, 1.0f); } }

	public Status status { get; protected set; }
	public int maxHP { get; protected set; }
	public int currentHP { get; protected set; }
	public float hpRatio { get { return (float)currentHP / maxHP; } }

	public bool isDead { get; private set; }
	public bool isFreezing { get; set; }
	public bool dontMove { get; set; }
	public bool dontAttack { get; set; }

	/// <summary>
	/// Offline every actor is under control; online only the owner of the view.
	/// </summary>
	public bool isUnderControl { get { return !networkView.enabled || networkView.isMine; } }

	public event Action<BattleActor, int, int, bool> onDamage;
	public event Action<BattleActor> onDead;

	public abstract Vector3 position { get; }
	public abstract Quaternion rotation { get; }
	public abstract Vector3 forward { get; }
	public abstract bool isAlive { get; }

	public abstract bool IsSelectable(int selectorTeamID);
	public bool IsSelectable() { return IsSelectable(batman.battleData.controllerTeamID); }
	public abstract void SetOverlayColor(Color color);
	public virtual void SetSpecaTargetColor(Color color) { SetOverlayColor(color); }
	public abstract void NotifyStatusUpdate();
	public abstract int CalcDamage(BattleActor attacker, ref bool isCritical);
	public abstract void BeginDepop();

	void Awake()
	{
		batman = BattleManager.instance;
		actorID = -1;
		if (batman.battleData.gameMode < BattleData.GameMode.Public)
			networkView.enabled = false;
		else
			networkView.group = BattleManager.NetworkGroupID;
	}

	void OnDestroy()
	{
		if (batman && actorID != -1)
			batman.UnregisterBattleActor(this);
	}

	#region Other parties
	List<OtherParty> otherParties_;

	/// <summary>
	/// Every other party with its squared distance, nearest first; kept for the frame.
	/// </summary>
	public IEnumerable<OtherParty> otherParties
	{
		get
		{
			if (otherParties_ == null)
			{
				var pos = position;
				otherParties_ = batman.allParties
					.Where(o => o != this)
					.Select(o => new OtherParty { party = o, sqrDistance = (o.position - pos).sqrMagnitude })
					.OrderBy(o => o.sqrDistance)
					.ToList();
			}
			return otherParties_;
		}
	}

	public void ClearOtherActors()
	{
		otherParties_ = null;
	}
	#endregion

	#region HP
	public void Damage(BattleActor attacker, int amount, bool isCritical)
	{
		if (isDead) return;
		var attackerID = attacker ? attacker.actorID : -1;
		NetworkUtility.RPC<int, int, int>(this, RPCMode.All, DamageRP, attackerID, amount, isCritical ? 1 : 0);
	}

	/// <summary>
	/// For attackers that are not actors: a trap hits in the name of its summoner.
	/// </summary>
	public void Damage(MonoBehaviour attacker, int amount, bool isCritical)
	{
		var trap = attacker as TrapObjectBehaviour;
		Damage(trap ? trap.summoner : attacker as BattleActor, amount, isCritical);
	}

	[RPC]
	void DamageRP(int attackerID, int amount, int critical)
	{
		if (isDead) return;
		var attacker = batman.GetBattleActorByID(attackerID);
		var isCritical = critical != 0;
		var actualAmount = Mathf.Clamp(amount, 0, currentHP);
		currentHP -= actualAmount;
		CallHandler("OnDamage", null, attacker, amount, actualAmount, isCritical);
		if (onDamage != null)
			onDamage(attacker, amount, actualAmount, isCritical);
		if (currentHP <= 0 && isUnderControl)
			Die(attacker);
	}

	public void Heal(BattleActor healer, int amount, bool overdose = false)
	{
		if (isDead) return;
		var healerID = healer ? healer.actorID : -1;
		NetworkUtility.RPC<int, int, int>(this, RPCMode.All, HealRP, healerID, amount, overdose ? 1 : 0);
	}

	/// <summary>
	/// An overdose may go past max HP.
	/// </summary>
	[RPC]
	void HealRP(int healerID, int amount, int overdose)
	{
		if (isDead) return;
		var healer = batman.GetBattleActorByID(healerID);
		var isOverdose = overdose != 0;
		var actualAmount = isOverdose ? Mathf.Max(0, amount) : Mathf.Clamp(amount, 0, Mathf.Max(0, maxHP - currentHP));
		currentHP += actualAmount;
		CallHandler("OnHeal", null, healer, amount, actualAmount, isOverdose);
	}

	public void Die(BattleActor killer = null)
	{
		if (isDead) return;
		var killerID = killer ? killer.actorID : -1;
		NetworkUtility.RPC<int>(this, RPCMode.All, DieRP, killerID);
	}

	[RPC]
	void DieRP(int killerID)
	{
		if (isDead) return;
		var killer = batman.GetBattleActorByID(killerID);
		isDead = true;
		currentHP = 0;
		// Buffs end with their holder (they see isDead in OnDestroy).
		ClearBuff();
		CallHandler("OnDead", onDead, killer);
		if (onDead != null)
			onDead(killer);
	}

	public void Revive(int hp)
	{
		NetworkUtility.RPC<int>(this, RPCMode.All, ReviveRP, hp);
	}

	[RPC]
	void ReviveRP(int hp)
	{
		isDead = false;
		currentHP = hp;
		CallHandler("OnRevive", null, hp);
	}

	/// <summary>
	/// Calls the subclass's own handler (OnDamage, OnHeal, OnDead, OnRevive), unless it is already
	/// subscribed to the matching event and so gets called there.
	/// </summary>
	void CallHandler(string name, Delegate subscribed, params object[] args)
	{
		for (var type = GetType(); type != typeof(BattleActor); type = type.BaseType)
		{
			var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
				.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
			if (method == null)
				continue;
			if (subscribed != null && subscribed.GetInvocationList().Any(d => d.Target == (object)this && d.Method == method))
				return;
			method.Invoke(this, args);
			return;
		}
	}
	#endregion

	#region Buff
	/// <summary>
	/// Adds buff T on every peer. A negative duration means no time limit. The caster's current
	/// leader counts as the casting character.
	/// </summary>
	public void AddBuff<T>(PartyBehaviour caster, int amount, float duration = -1.0f) where T : BuffEffect
	{
		// caster(actorID) + char(1)
		var casterCode = caster ? caster.actorID << 1 | caster.currentLeaderIndex : -1;
		NetworkUtility.RPC<string, int, Vector3>(this, RPCMode.All, AddBuffRP,
			typeof(T).FullName, casterCode, new Vector3(amount, duration, 0.0f));
	}

	[RPC]
	void AddBuffRP(string buffType, int casterCode, Vector3 param)
	{
		var type = typeof(BattleActor).Assembly.GetType(buffType);
		var caster = casterCode < 0 ? null : batman.GetBattleActorByID(casterCode >> 1) as PartyBehaviour;
		var casterChar = caster ? caster.GetCharByIndex(casterCode & 1) : null;
		var buff = (BuffEffect)gameObject.AddComponent(type);
		buff.Initialize(caster, casterChar, (int)param.x, param.y);
	}

	public void DismissBuff<T>(T buff) where T : BuffEffect
	{
		var index = Array.IndexOf(GetComponents<T>(), buff);
		if (index < 0) return;
		NetworkUtility.RPC<string, int>(this, RPCMode.All, DismissBuffRP, typeof(T).FullName, index);
	}

	[RPC]
	void DismissBuffRP(string buffType, int index)
	{
		var type = typeof(BattleActor).Assembly.GetType(buffType);
		var buffs = GetComponents<BuffEffect>().Where(o => type.IsInstanceOfType(o)).ToArray();
		if (index < buffs.Length)
			buffs[index].Dismiss();
	}

	/// <summary>
	/// Removes every buff and debuff here, on this peer only (every peer does it at game over).
	/// </summary>
	public void ClearBuff()
	{
		foreach (var buff in GetComponents<BuffEffect>())
			buff.Dismiss();
	}

	public T FindBuff<T>() where T : BuffEffect
	{
		return GetComponent<T>();
	}
	#endregion
}
