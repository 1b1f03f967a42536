/*
 * Runs a two-team battle scene: it spawns outposts and parties from BattleData, registers every
 * actor under a compact numeric ID, and keeps per-team spell-card power, the battle clock and the
 * win check. Gameplay that needs cut-ins (opening, spell cards, counters, retreats, onmyo, game
 * end) goes through an event queue that LateUpdate plays one sequence at a time, pausing
 * BattleTime while a sequence runs. Networked actions follow one pattern: a client asks the server
 * with a Request RPC, and the server (or a local game) broadcasts the matching RP method to every
 * peer, which applies the state change and queues the event. Awake must run before any actor
 * registers or any event is queued, since it allocates the grids, the actor table and the queue.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UTG;

using Random = UnityEngine.Random;

public sealed class BattleManager : MonoBehaviour
{
	#region Constants
	/// <summary>
	/// Network group used for the network view and for every instantiated outpost and party.
	/// </summary>
	public const int NetworkGroupID = 1;

	public const int TeamSize = 2;
	public const int PartySize = 3;

	/// <summary>
	/// Half-extents of the playable area: x is kept in [-21, 21] and z (held in FieldSize.y) in
	/// [-18, 18].
	/// </summary>
	static public readonly Vector2 FieldSize = new Vector2(21.0f, 18.0f);

	/// <summary>
	/// Starting cap of each team's spell-card power; DecreaseMaxSpecaPower lowers it by one per
	/// call.
	/// </summary>
	const int MaxSpecaPower = 12;

	// 旧名 (ネットワーク対戦の境界とネットワークグループ)
	public enum GameMode
	{
		LocalMultiCPU = (int)BattleData.GameMode.Public,
	}

	public enum RPCGroup
	{
		Host = NetworkGroupID,
	}
	#endregion

	#region Static
	public static BattleManager instance
	{
		get; private set;
	}

	public static bool exists
	{
		get { return instance != null; }
	}

	/// <summary>
	/// Projects a position onto the ground plane (y = 0) and clamps it inside the field rectangle.
	/// </summary>
	public static void ClampInField(ref Vector3 orig)
	{
		orig.x = Mathf.Clamp(orig.x, -FieldSize.x, FieldSize.x);
		orig.y = 0.0f;
		orig.z = Mathf.Clamp(orig.z, -FieldSize.y, FieldSize.y);
	}

	/// <summary>
	/// Shortens a step so it ends on the field edge, and reports which axis it hit; the caller then
	/// reflects along that axis. A zero horizontal velocity returns None with the velocity
	/// untouched.
	/// </summary>
	public static ReflectDir ClampInField(Vector3 orig, ref Vector3 velocity)
	{
		ReflectDir dir = ReflectDir.None;
		if (velocity.x == 0.0f && velocity.z == 0.0f)
		{
			return dir;
		}

		orig.y = 0.0f;
		velocity.y = 0.0f;

		// X-Axis
		Vector3 dest = orig + velocity;
		if (Mathf.Abs(dest.x) > FieldSize.x)
		{
			// ratio is the share of the step that lies past the edge. Example: orig.x = 20 and
			// velocity.x = 2 give dest.x = 22 and ratio (22 - 21) / 2 = 0.5, so the whole velocity
			// is halved (z as well) and the step ends at x = 21.
			float ratio = (Mathf.Abs(dest.x) - FieldSize.x) / Mathf.Abs(velocity.x);
			velocity = velocity * (1.0f - ratio);
			dir = ReflectDir.XAxis;
		}

		// Z-Axis
		dest = orig + velocity;
		// Checked after the x scaling using the shortened velocity; when both axes overshoot, the
		// result reports ZAxis.
		if (Mathf.Abs(dest.z) > FieldSize.y)
		{
			float ratio = (Mathf.Abs(dest.z) - FieldSize.y) / Mathf.Abs(velocity.z);
			velocity = velocity * (1.0f - ratio);
			dir = ReflectDir.ZAxis;
		}

		return dir;
	}

	/// <summary>
	/// Team 0 is tinted blue, team 1 red and any other ID grey; brightness 1 gives (0.3125, 0.3125,
	/// 1) for team 0 and (1, 0.25, 0.25) for team 1.
	/// </summary>
	public static Color GetTeamColor(int teamID, float brightness)
	{
		switch (teamID)
		{
		case 0:
			{
				var val = 0.3125f * brightness;
				return new Color(val, val, brightness);
			}
		case 1:
			{
				var val = 0.25f * brightness;
				return new Color(brightness, val, val);
			}
		default:
			{
				var val = 0.5f * brightness;
				return new Color(val, val, val);
			}
		}
	}
	#endregion

	#region Prefab
	public GameObject partyPrefab;
	public GameObject outpostPrefab;
	public GameObject powerSpotPrefab;
	public GameObject battleHUDPrefab;
	public GameObject playerController;
	public GameObject spectatorController;
	public GameObject aiManager;
	public GameObject uberFxPrefab;
	public GameObject blobShadowPrefab;
	#endregion

	/// <summary>
	/// Created in Awake from battleHUDPrefab, so it is null until Awake has run.
	/// </summary>
	public BattleHUD hud { get; private set; }
	public PowerSpotBehaviour powerSpot { get; private set; }

	public void CreatePowerSpot()
	{
		powerSpot = Utils.Instantiate<PowerSpotBehaviour>(powerSpotPrefab);
	}

	/// <summary>
	/// Per team: the party that attacked most recently and the BattleTime at which that record
	/// expires.
	/// </summary>
	int[] lastAttackParty = new int[TeamSize];
	float[] lastAttackTimer = new float[TeamSize];

	/// <summary>
	/// A null party is ignored; the record expires 20 seconds of battle time later.
	/// </summary>
	public void SetLastAttackParty(PartyBehaviour party)
	{
		if (party)
		{
			lastAttackParty[party.teamID] = party.partyID;
			lastAttackTimer[party.teamID] = BattleTime.time + 20.0f;
		}
	}

	public int GetLastAttackParty(int teamID)
	{
		// After expiry the answer falls back to party 1. Before any attack the timer is 0, so
		// party 1 is returned from the first moment battle time passes 0.
		return BattleTime.time <= lastAttackTimer[teamID] ? lastAttackParty[teamID] : 1;
	}

	public float timeRemain { get; private set; }

	/// <summary>
	/// Reads the HP of outpost 1, the home base, the same value the end-game check compares.
	/// </summary>
	public int GetTeamHP(int teamID)
	{
		return outposts[teamID, 1].currentHP;
	}

	public bool IsOnmyoUsed(int teamID)
	{
		return isOnmyoUsed[teamID];
	}

	/// <summary>
	/// Indexed [teamID, partyID]; RegisterBattleActor fills slots as actors register, and empty
	/// slots stay null, which the enumerators below skip.
	/// </summary>
	public PartyBehaviour[,] parties;
	public OutpostBehaviour[,] outposts;
	/// <summary>
	/// Maps actorID to actor; the spell-card RPCs resolve casters, counters and targets through it.
	/// </summary>
	Dictionary<int, BattleActor> actorTable = new Dictionary<int, BattleActor>();

	public IEnumerable<BattleActor> allActors
	{
		get { return actorTable.Values; }
	}

	public IEnumerable<PartyBehaviour> allParties
	{
		get
		{
			for (var teamID = 0; teamID < TeamSize; teamID++)
			{
				for (var partyID = 0; partyID < PartySize; partyID++)
				{
					if (parties[teamID, partyID])
					{
						yield return parties[teamID, partyID];
					}
				}
			}
		}
	}

	public IEnumerable<PartyBehaviour> AllParties(int teamID)
	{
		for (var partyID = 0; partyID < PartySize; partyID++)
		{
			if (parties[teamID, partyID])
			{
				yield return parties[teamID, partyID];
			}
		}
	}

	public IEnumerable<OutpostBehaviour> allOutposts
	{
		get
		{
			for (var teamID = 0; teamID < TeamSize; teamID++)
			{
				for (var partyID = 0; partyID < PartySize; partyID++)
				{
					if (outposts[teamID, partyID])
					{
						yield return outposts[teamID, partyID];
					}
				}
			}
		}
	}

	public IEnumerable<OutpostBehaviour> AllOutposts(int teamID)
	{
		for (var partyID = 0; partyID < PartySize; partyID++)
		{
			if (outposts[teamID, partyID])
			{
				yield return outposts[teamID, partyID];
			}
		}
	}

	#region Spell card queries
	/// <summary>
	/// Living parties of the team.
	/// </summary>
	public IEnumerable<BattleActor> GetPeople(int teamID)
	{
		return AllParties(teamID).Where(p => p.isAlive).Cast<BattleActor>();
	}

	/// <summary>
	/// Living parties of the team within radius of center.
	/// </summary>
	public IEnumerable<BattleActor> GetPeople(int teamID, Vector3 center, float radius)
	{
		return GetPeople(teamID).Where(p => (p.position - center).sqrMagnitude <= radius * radius);
	}

	/// <summary>
	/// Living parties of the team in a band of the given length and full width that runs from
	/// origin toward the team's own half of the field (team 0 holds -x, team 1 +x). An absolute
	/// band runs both ways.
	/// </summary>
	public IEnumerable<BattleActor> GetPeople(int teamID, Vector3 origin, float length, bool absoluteForward, float width)
	{
		// Team 0 bands point toward -x and team 1 toward +x, so "forward" is always toward the
		// team's own side.
		var dir = teamID == 0 ? Vector3.left : Vector3.right;
		return GetPeople(teamID).Where(p => BattleActor.IsInBand(p.position - origin, dir, length, absoluteForward, width));
	}

	/// <summary>
	/// The nearest living enemy of actor within range, inside a cone of angle degrees around dir.
	/// </summary>
	public BattleActor GetPerson(BattleActor actor, Vector3 dir, float range, float angle)
	{
		return actor.GetPerson(dir, range, angle);
	}

	/// <summary>
	/// As above, for enemies between minRange and maxRange.
	/// </summary>
	public BattleActor GetPerson(BattleActor actor, Vector3 dir, float minRange, float maxRange, float angle)
	{
		return actor.GetPerson(dir, minRange, maxRange, angle);
	}

	/// <summary>
	/// Summoned creatures and trap objects of both teams.
	/// </summary>
	public IEnumerable<MonoBehaviour> GetAllCreatures()
	{
		// Creatures come from the registered actors; trap objects are found in the scene, and only
		// those with a summoner are kept, since the team filter below reads the summoner's team.
		return allActors.OfType<CreatureBehaviour>().Cast<MonoBehaviour>()
			.Concat(FindObjectsOfType<TrapObjectBehaviour>().Where(t => t.summoner).Cast<MonoBehaviour>());
	}

	/// <summary>
	/// Summoned creatures and trap objects of the team.
	/// </summary>
	public IEnumerable<MonoBehaviour> GetAllCreatures(int teamID)
	{
		return GetAllCreatures().Where(o => o is CreatureBehaviour ?
			(o as CreatureBehaviour).teamID == teamID : (o as TrapObjectBehaviour).summoner.teamID == teamID);
	}

	/// <summary>
	/// Parties on the field (alive and out of base).
	/// </summary>
	public IEnumerable<BattleActor> GetAllActiveParty()
	{
		return allParties.Where(p => p.isAlive).Cast<BattleActor>();
	}

	public IEnumerable<BattleActor> GetAllActiveParty(int teamID)
	{
		return GetPeople(teamID);
	}

	/// <summary>
	/// The team's outpost; 1 is the home base.
	/// </summary>
	public OutpostBehaviour GetOutpost(int teamID, int outpostID = 1)
	{
		return outposts[teamID, outpostID];
	}

	/// <summary>
	/// Mask of the layers the team's actors' colliders are on.
	/// </summary>
	public static int GetLayer(int teamID)
	{
		// ORs one bit per layer of every collider under the team's actors; colliders on layers 8
		// and 9 give 768. Requires a live instance.
		int mask = 0;
		foreach (var actor in instance.allActors.Where(a => a.teamID == teamID))
			foreach (var c in actor.GetComponentsInChildren<Collider>())
				mask |= 1 << c.gameObject.layer;
		return mask;
	}
	#endregion

	/// <summary>
	/// -1 means "no actor" and gives null; any other unknown ID makes the dictionary indexer throw.
	/// </summary>
	public BattleActor GetBattleActorByID(int actorID)
	{
		return actorID == -1 ? null : actorTable[actorID];
	}

	/// <summary>
	/// Next ID to hand out to actors that are neither parties nor outposts; it starts at the Extra
	/// type value and counts up.
	/// </summary>
	int extraID = (int)ActorType.Extra;

	public int RegisterBattleActor(BattleActor actor)
	{
		int actorID;
		if (actor is PartyBehaviour)
		{
			parties[actor.teamID, actor.partyID] = actor as PartyBehaviour;
			// Parties and outposts get a fixed ID from their type, team shifted left by 3, and
			// party index, so each seat has one ID; registering the same seat twice makes
			// Dictionary.Add throw.
			actorID = (int)ActorType.Party | (actor.teamID << 3) | actor.partyID;
		}
		else if (actor is OutpostBehaviour)
		{
			outposts[actor.teamID, actor.partyID] = actor as OutpostBehaviour;
			actorID = (int)ActorType.Outpost | (actor.teamID << 3) | actor.partyID;
		}
		else
		{
			// Other actors get sequential IDs, never reused within a battle.
			actorID = extraID++;
		}

		actorTable.Add(actorID, actor);
		return actorID;
	}

	public void UnregisterBattleActor(BattleActor actor)
	{
		actorTable.Remove(actor.actorID);
	}

	public enum EndGameType
	{
		OpenBattle,
		Team1Won,
		Team2Won,
		DrawGame
	}

	/// <summary>
	/// OpenBattle means the battle is still running; any other value marks the game as over.
	/// </summary>
	EndGameType endGameType;
	public bool isGameOver { get { return endGameType != EndGameType.OpenBattle; } }

	/// <summary>
	/// A cut-in or scripted step; LateUpdate starts Action as a coroutine and moves to the next
	/// queued item only once isDone turns true.
	/// </summary>
	public interface IEventSequence
	{
		bool isDone { get; }

		IEnumerator Action();
	}

	/// <summary>
	/// The sequence now playing; while it is set and not done, LateUpdate does nothing else.
	/// </summary>
	IEventSequence currentEvent;
	Queue<IEventSequence> eventQueue;

	public void QueueEvent(IEventSequence sequence)
	{
		eventQueue.Enqueue(sequence);
	}

	public void QueueRetreatEvent(BattleActor actor)
	{
		QueueEvent(new RetreatSequence(hud.retreatCutin, actor));
	}

	/// <summary>
	/// Per team: current power, its cap, and whether the faster gain rate is on. Allocated in
	/// Awake.
	/// </summary>
	float[] specaPower;
	int[] specaPowerMax;
	bool[] specaPowerBoost;

	public void DecreaseMaxSpecaPower(int teamID)
	{
		if (isGameOver || teamID >= TeamSize)
			return;

		// Lowers the cap first, then trims current power to it: power 12 with cap 12 becomes 11
		// and 11.
		if (--specaPowerMax[teamID] < specaPower[teamID])
		{
			specaPower[teamID] = specaPowerMax[teamID];
		}

		// Only the local player's team is shown on the HUD.
		if (battleData.IsOwnerTeam(teamID))
		{
			hud.SetSpecaPowerMax(specaPowerMax[teamID]);
			hud.SetSpecaPowerValue(specaPower[teamID]);
		}
	}

	public float GetSpecaPower(int teamID)
	{
		return teamID < TeamSize ? specaPower[teamID] : 0.0f;
	}

	public float GetSpecaPowerGain(int teamID)
	{
		// Per-frame gain: 0.15 per second of battle time, or 0.25 when boosted; from empty, a cap
		// of 12 fills in 80 seconds unboosted. Team IDs outside the two teams gain nothing.
		return teamID < TeamSize ? (specaPowerBoost[teamID] ? 0.25f : 0.15f) * BattleTime.deltaTime : 0.0f;
	}

	public void AddSpecaPower(int teamID, float amount)
	{
		// Applied on every peer through the RPC rather than locally, so all peers add the same
		// amount.
		if (teamID < TeamSize)
			NetworkUtility.RPC<int, float>(this, RPCMode.All, AddSpecaPowerRP, teamID, amount);
	}

	[RPC]
	void AddSpecaPowerRP(int teamID, float amount)
	{
		if (isGameOver)
			return;

		// Clamped to [0, cap], so a negative amount spends power but never below zero.
		specaPower[teamID] = Mathf.Clamp(specaPower[teamID] + amount, 0.0f, specaPowerMax[teamID]);
		if (battleData.IsOwnerTeam(teamID))
		{
			hud.SetSpecaPowerValue(specaPower[teamID]);
		}
	}

	public bool GetSpecaPowerBoost(int teamID)
	{
		return teamID < TeamSize ? specaPowerBoost[teamID] : false;
	}

	public void SetSpecaPowerBoost(int teamID, bool active)
	{
		if (teamID >= TeamSize)
			return;

		// The RPC is sent only on a change, which avoids rebroadcasting the same flag every frame.
		if (specaPowerBoost[teamID] != active)
		{
			NetworkUtility.RPC<int, int>(this, RPCMode.All, SetSpecaPowerBoostRP, teamID, active ? 1 : 0);
		}
	}

	[RPC]
	void SetSpecaPowerBoostRP(int teamID, int active)
	{
		if (isGameOver)
			return;

		specaPowerBoost[teamID] = active != 0;
	}

	public void SetSpellCardDisplay(PartyBehaviour caster, bool swapEffect)
	{
		hud.SetSpellCard(caster.leaderChar.speca.specaName, caster.fellowChar.speca.specaName, swapEffect);
		hud.SetSpecaCost(caster.leaderChar.specaCost);
	}

	/// <summary>
	/// isOnmyoUsed is set per team once its onmyo has been used, or in Awake when the team has no
	/// onmyo. isCastingSpellCard blocks further casts from this peer until CastSpellCardRP,
	/// SpellCounter or CancelSpellCardRP clears it.
	/// </summary>
	bool[] isOnmyoUsed = new bool[TeamSize];
	bool isCastingSpellCard;

	/// <summary>
	/// Reference count for the shared uber effect: the first Begin creates it and the matching last
	/// End destroys it.
	/// </summary>
	int currentUberFxCount;
	GameObject currentUberFx;

	public bool CastSpellCard(PartyBehaviour caster, BattleActor[] targets, Vector3 direction, float distance)
	{
		// Entry point for a player cast: it also needs the party to be ready and its current
		// leader to have a spell effect, then fires as that leader.
		if (!caster.isAlive || caster.isFreezing || !caster.isSpecaReady)
			return false;

		if (string.IsNullOrEmpty(caster.leaderChar.speca.specaEffect))
			return false;

		FireSpellCard(caster, caster.currentLeaderIndex, targets, direction, distance);

		return true;
	}

	public void FireSpellCard(PartyBehaviour caster, int charIndex, BattleActor[] targets, Vector3 direction, float distance)
	{
		// Rejected while any cast from this peer is still awaiting its RP, so only one cast is in
		// flight at a time.
		if (!caster.isAlive || caster.isFreezing || isCastingSpellCard)
			return;

		var chara = caster.GetCharByIndex(charIndex);
		var speca = chara.speca;
		if (!speca || string.IsNullOrEmpty(speca.specaEffect))
			return;

		isCastingSpellCard = true;

		if (targets == null)
		{
			targets = new BattleActor[0];
		}

		// Bit 0 is the character index and bits 1–4 the caster ID; receivers mask each ID to 4
		// bits, so only actor IDs 0–15 survive the packet.
		var packet = caster.actorID << 1 | charIndex; // caster(4) + char(1) = 5 bits
		// Packs direction x/z and distance into one Vector3 for the RPC; receivers take distance
		// back from y.
		var dirdis = new Vector3(direction.x, distance, direction.z);
		// Target IDs travel as a colon-separated string; no targets gives an empty string, which
		// receivers turn back into an empty array.
		var targetIDs = string.Join(":", targets.Select(o => o.actorID.ToString()).ToArray());

		// The first living, unfrozen enemy whose counter buff accepts this spell turns the cast
		// into a counter; its ID goes into bits 5–8.
		foreach (var enemy in caster.otherParties.Where(o => o.party.teamID != caster.teamID && o.party.isAlive && !o.party.isFreezing))
		{
			var counter = enemy.party.GetComponent<BuffSpecaCounter>();
			if (counter && counter.Invoke(speca, caster, enemy.sqrDistance))
			{
				packet |= enemy.party.actorID << (BattleActor.ActorIDBit + 1); // counter(4) + caster(4) + char(1) = 9 bits
				if (Network.isClient)
				{
					NetworkUtility.RPC<int, Vector3, string>(this, RPCMode.Server, RequestSpellCounter, packet, dirdis, targetIDs);
				}
				else
				{
					NetworkUtility.RPC<int, Vector3, string>(this, RPCMode.All, SpellCounter, packet, dirdis, targetIDs);
				}
				// A countered cast never also goes out as a normal cast.
				return;
			}
		}

		if (Network.isClient)
		{
			NetworkUtility.RPC<int, Vector3, string>(this, RPCMode.Server, RequestSpellCard, packet, dirdis, targetIDs);
		}
		else
		{
			// On the server or in a local game, the event-script sequence for casting is queued
			// before the cast RPC goes out and the hit sequence after it, both stamped with the
			// current BattleTime.
			if (EventManager.exists)
			{
				var sequence = EventManager.instance.GetCastSpellcardSequence(BattleTime.time, caster);
				if (sequence != null)
				{
					QueueEvent(sequence);
				}
			}

			NetworkUtility.RPC<int, Vector3, string>(this, RPCMode.All, CastSpellCardRP, packet, dirdis, targetIDs);

			if (EventManager.exists)
			{
				var sequence = EventManager.instance.GetHitSpellcardSequence(BattleTime.time, caster, targets);
				if (sequence != null)
				{
					QueueEvent(sequence);
				}
			}
		}
	}

	[RPC]
	void RequestSpellCounter(int packet, Vector3 dirdis, string targetIDs)
	{
		if (isGameOver)
			return;

		// Server side of a client's counter: both the counter and the caster must still be alive,
		// otherwise the other peers are told to cancel so the client can cast again.
		var counterID = (packet >> 5) & 15;
		var counter = actorTable[counterID];
		if (!counter.isAlive)
		{
			NetworkUtility.RPC(this, RPCMode.Others, CancelSpellCardRP);
			return;
		}

		const int filterID = 15; // BattleActor.ActorIDBit (4) //for BattleManager
		var casterID = (packet >> 1) & filterID;

		var caster = actorTable[casterID];
		if (caster.isAlive)
		{
			NetworkUtility.RPC<int, Vector3, string>(this, RPCMode.All, SpellCounter, packet, dirdis, targetIDs);
		}
		else
		{
			NetworkUtility.RPC(this, RPCMode.Others, CancelSpellCardRP);
		}
	}

	[RPC]
	void SpellCounter(int packet, Vector3 dirdis, string targetIDs)
	{
		// Same bit layout as built in FireSpellCard: counter in bits 5–8, caster in 1–4, character
		// in bit 0.
		int counterID = (packet >> 5) & 15; // BattleActor.ActorIDBit (4) //for BattleManager
		int casterID = (packet >> 1) & 15; // BattleActor.ActorIDBit (4) //for BattleManager

		int charIndex = packet & 1; // BattleChar.Capacity (1) //for BattleChar

		var counter = actorTable[counterID] as PartyBehaviour;
		var counterBuff = counter.GetComponent<BuffSpecaCounter>();

		var caster = actorTable[casterID] as PartyBehaviour;

		caster.charRoot[charIndex].LookAt(caster.position);

		var p = new SpecaEffects.Params();
		p.caster = caster;
		p.casterChar = caster.GetCharByIndex(charIndex);
		p.direction = new Vector3(dirdis.x, 0.0f, dirdis.z);
		p.distance = dirdis.y;
		p.targets = string.IsNullOrEmpty(targetIDs) ?
			new BattleActor[0] :
			targetIDs.Split(':').Select(s => actorTable[int.Parse(s)]).ToArray();

		// The cut-in gets the countering character as well, and plays the caster's spell action
		// with the decoded parameters.
		QueueEvent(new SpecaSequence(hud.specaCutin, p.casterChar, counterBuff.casterChar,
			p.casterChar.speca.GetAction(p)));

		// Caster faces the cast direction and the countering leader faces the caster.
		caster.leaderCharRoot.transform.rotation = Quaternion.LookRotation(p.direction);
		counter.leaderCharRoot.transform.LookAt(caster.position);
		
		// Clears the in-flight cast flag on every peer that receives the RPC.
		isCastingSpellCard = false;
	}

	[RPC]
	void RequestSpellCard(int packet, Vector3 dirdis, string targetIDs)
	{
		if (isGameOver)
			return;

		// Server side of a client's cast: it is broadcast only if the caster is still alive,
		// otherwise the other peers get a cancel.
		int casterID = (packet >> 1) & 15; // BattleActor.ActorIDBit (4) //for BattleManager
		
		var caster = actorTable[casterID];
		if (caster.isAlive)
		{
			NetworkUtility.RPC<int, Vector3, string>(this, RPCMode.All, CastSpellCardRP, packet, dirdis, targetIDs);
		}
		else
		{
			NetworkUtility.RPC(this, RPCMode.Others, CancelSpellCardRP);
		}
	}

	/// <summary>
	/// The server refused the client's spell card: the client may cast again.
	/// </summary>
	[RPC]
	void CancelSpellCardRP()
	{
		isCastingSpellCard = false;
	}

	[RPC]
	void CastSpellCardRP(int packet, Vector3 dirdis, string targetIDs)
	{
		int casterID = (packet >> 1) & 15; // BattleActor.ActorIDBit (4) //for BattleManager
		int charIndex = packet & 1; // BattleChar.Capacity (1) //for BattleChar

		var caster = actorTable[casterID] as PartyBehaviour;

		var chara = caster.GetCharByIndex(charIndex);

		var p = new SpecaEffects.Params();
		p.caster = caster;
		p.casterChar = chara;
		p.direction = new Vector3(dirdis.x, 0.0f, dirdis.z);
		p.distance = dirdis.y;
		p.targets = string.IsNullOrEmpty(targetIDs) ? 
			new BattleActor[0] :
			targetIDs.Split(':').Select(s => actorTable[int.Parse(s)]).ToArray();

		// Queued first, so the leech sequences queued below play after the spell cut-in.
		QueueEvent(new SpecaSequence(hud.specaCutin, chara, null, chara.speca.GetAction(p)));

		// Each living party with the leech buff, other than one whose buff belongs to the casting
		// character, gains a leech step at the caster leader's cost.
		foreach (var party in allParties.Where(o => o.isAlive))
		{
			var buff = party.GetComponent<BuffGensokyoEngi>();
			if (buff && buff.casterChar != chara)
			{
				// These two spell effects do not trigger leech while the caster holds the matching
				// buff.
				if (chara.speca.specaEffect == "客星の明るすぎる夜" && caster.GetComponent<BuffSanaMeteor>())
					continue;

				if (chara.speca.specaEffect == "三歩必殺" && caster.GetComponent<BuffSampoHissatsu>())
					continue;

				QueueEvent(new SpecaLeechSequence(party, caster.leaderChar.specaCost));
			}
		}

		caster.leaderCharRoot.transform.rotation = Quaternion.LookRotation(p.direction);
		
		isCastingSpellCard = false;
	}

	public ExtraSpecaAction extraSpecaAction { get; private set; }

	public void ReadyExtraSpecaAction()
	{
		// ExtraSpecaAction is broadcast as its int value and cast back on each peer.
		NetworkUtility.RPC<int>(this, RPCMode.All, SetExtraSpecaActionRP, (int)ExtraSpecaAction.OnReady);
	}

	public void SetExtraSpecaAction(bool value)
	{
		NetworkUtility.RPC<int>(this, RPCMode.All, SetExtraSpecaActionRP, value ? (int)ExtraSpecaAction.True : (int)ExtraSpecaAction.False);
	}

	[RPC]
	void SetExtraSpecaActionRP(int value)
	{
		extraSpecaAction = (ExtraSpecaAction)value;
	}

	public void BeginUberFx()
	{
		// Only the transition from zero creates the effect, and an existing effect object is never
		// duplicated.
		if (currentUberFxCount++ <= 0 && !currentUberFx)
		{
			currentUberFx = Instantiate(uberFxPrefab) as GameObject;
		}
	}

	public void EndUberFx()
	{
		if (--currentUberFxCount <= 0 && currentUberFx)
		{
			Destroy(currentUberFx);
			currentUberFx = null;
		}
	}

	/// <summary>
	/// Returns false once the team's onmyo is used; otherwise it sends the request and returns true
	/// before the RP has marked it used.
	/// </summary>
	public bool UseOnmyoDama(int teamID)
	{
		if (isOnmyoUsed[teamID])
			return false;

		if (Network.isClient)
		{
			NetworkUtility.RPC<int>(this, RPCMode.Server, RequestOnmyoDama, teamID);
		}
		else
		{
			NetworkUtility.RPC<int>(this, RPCMode.All, UseOnmyoDamaRP, teamID);
		}
		return true;
	}

	[RPC]
	void RequestOnmyoDama(int teamID)
	{
		NetworkUtility.RPC<int>(this, RPCMode.All, UseOnmyoDamaRP, teamID);
	}

	[RPC]
	void UseOnmyoDamaRP(int teamID)
	{
		// Marking it used here runs on every peer, so all peers refuse a second use.
		isOnmyoUsed[teamID] = true;
		QueueEvent(new OnmyoSequence(hud.onmyoCutin, teamID, battleData.GetOnmyoAction(teamID)));
	}

	#region Event Sequence
	/// <summary>
	/// First queued event (from Awake): waits for loading, spawns actors, sets up controllers, then
	/// queues the opening cut-in and fades in.
	/// </summary>
	class OpeningSequence : IEventSequence
	{
		BattleManager batman;
		BattleData batdat;

		public bool isDone { get; private set; }

		public IEnumerator Action()
		{
			batman = instance;
			batdat = batman.battleData;
			batman.battleCamera.enabled = false;
			// Waits for the event script, the character data and the network layer; the camera
			// stays off during this time.
			while ((EventManager.exists && !EventManager.instance.isLoaded) || !batdat.isLoaded || NetworkManager.isBusy)
			{
				yield return null;
			}

			if (batdat.overrideBGM != null)
			{
				SoundManager.OverrideDefaultBGM(batdat.overrideIntro, batdat.overrideBGM);
			}

			for (var teamID = 0; teamID < TeamSize; teamID++)
			{
				// In modes below Public every team is spawned on this peer; in Public mode each
				// peer spawns only the teams it owns.
				if (batdat.gameMode < BattleData.GameMode.Public || batdat.IsOwnerTeam(teamID))
				{
					for (var partyID = 0; partyID < PartySize; partyID++)
					{
						// Each party uses two consecutive member slots; with TeamMemberSize slots
						// per team, team 1 party 2 reads slots TeamMemberSize + 4 and + 5. A party
						// with either slot invalid is skipped.
						var dataIndex = BattleData.TeamMemberSize * teamID + 2 * partyID;
						if (!batdat.charDB.isValid(batdat.member[dataIndex]) ||
							!batdat.charDB.isValid(batdat.member[dataIndex + 1]))
						{
							continue;
						}

						// Spawn points are laid out team by team, PartySize per team: team 1 party
						// 0 uses index 3.
						var spawnPoint = batman.spawnPoint[PartySize * teamID + partyID];

						var outpost = NetworkUtility.Instantiate<OutpostBehaviour>(
							batman.outpostPrefab,
							spawnPoint.position, spawnPoint.rotation, NetworkGroupID);
						outpost.Initialize(teamID, partyID);
						
						var party = NetworkUtility.Instantiate<PartyBehaviour>(
							batman.partyPrefab, Vector3.zero, Quaternion.identity, NetworkGroupID);
						party.Initialize(teamID, partyID);
					}
				}
			}

			// Spawn points are destroyed after use, so this sequence must run only once.
			foreach (var sp in batman.spawnPoint)
			{
				Destroy(sp.gameObject);
			}

			switch (batdat.controllerType)
			{
			case BattleData.ControllerType.Player1:
			case BattleData.ControllerType.Player2:
				Utils.Instantiate<PlayerController>(batman.playerController).Initialize(batdat.controllerTeamID);
				// In modes below Public the opposing team is driven by the AI manager.
				if (batdat.gameMode < BattleData.GameMode.Public)
				{
					Utils.Instantiate<AIManager>(batman.aiManager).Initialize(1 - batdat.controllerTeamID);
				}
				break;
			case BattleData.ControllerType.Spectator:
				Utils.Instantiate<SpectatorController>(batman.spectatorController).Initialize();
				break;
			}

			// With an event script, the script starts the battle and may add its own opening;
			// without one, a power spot is created and online games wait up to 10 seconds for the
			// other players.
			if (EventManager.exists)
			{
				EventManager.instance.BeginBattle(batman.AllParties(0), batman.AllParties(1), batman.AllOutposts(1));
				var sequence = EventManager.instance.GetOpenBattleSequence();
				if (sequence != null)
				{
					batman.QueueEvent(sequence);
				}
			}
			else
			{
				batman.CreatePowerSpot();
				if (NetworkManager.isOnline)
				{
					NetworkManager.WaitForOtherPlayers(10.0f);
					while (NetworkManager.isBusy)
					{
						yield return null;
					}
				}
			}

			for (int teamID = 0; teamID < TeamSize; teamID++)
			{
				// The concert gauge is shown only for teams with a party that has the 奏者 skill.
				if (batman.AllParties(teamID).Any(p => p.GetCurrentSkillLevel(SkillType.奏者) > 0))
				{
					batman.hud.concertGauge[teamID].gameObject.SetActive(true);
				}
			}

			// Queued behind this sequence, so the opening cut-in plays after the setup finishes.
			batman.QueueEvent(new EndGameSequence(batman.hud.endGameCutin, EndGameType.OpenBattle));
			FadeManager.Fade(Color.clear, 1.0f);
			isDone = true;
		}
	}

	/// <summary>
	/// Plays the opening or result cut-in; when the battle has really ended it first stops the
	/// clock and broadcasts OnGameOver.
	/// </summary>
	class EndGameSequence : IEventSequence
	{
		private EndGameCutin cutin;
		private EndGameType type;

		public EndGameSequence(EndGameCutin cutin, EndGameType type)
		{
			this.cutin = cutin;
			this.type = type;
		}

		public bool isDone { get; private set; }

		public IEnumerator Action()
		{
			BattleManager batman = instance;
			BattleData batdat = batman.battleData;

			// An OpenBattle cut-in leaves the endGameType unchanged, so this branch is skipped for
			// the opening.
			if (batman.isGameOver)
			{
				BattleTime.isPaused = false;
				BattleTime.Stop();
				batman.BroadcastMessage("OnGameOver", SendMessageOptions.DontRequireReceiver);
			}

			cutin.gameObject.SetActive(true);

			switch (type)
			{
			case EndGameType.OpenBattle:
				cutin.StartCoroutine(cutin.OpenBattleCoroutine());
				break;
			// Team1Won is team 0's win: the Player2 side sees the loss, every other side
			// (including spectators) sees the victory.
			case EndGameType.Team1Won:
				if (batdat.controllerType == BattleData.ControllerType.Player2)
				{
					cutin.StartCoroutine(cutin.LoseCoroutine(1));
				}
				else
				{
					cutin.StartCoroutine(cutin.VictoryCoroutine(0));
				}
				break;
			case EndGameType.Team2Won:
				if (batdat.controllerType == BattleData.ControllerType.Player1)
				{
					cutin.StartCoroutine(cutin.LoseCoroutine(0));
				}
				else
				{
					cutin.StartCoroutine(cutin.VictoryCoroutine(1));
				}
				break;
			case EndGameType.DrawGame:
				cutin.StartCoroutine(cutin.DrawGameCoroutine());
				break;
			}

			// Each cut-in deactivates its own GameObject when finished; that is the signal that
			// the sequence is done.
			while (cutin.gameObject.activeSelf)
			{
				yield return null;
			}

			isDone = true;
		}
	}

	class RetreatSequence : IEventSequence
	{
		private RetreatCutin cutin;
		private BattleActor actor;

		public RetreatSequence(RetreatCutin cutin, BattleActor actor)
		{
			this.cutin = cutin;
			this.actor = actor;
		}

		public bool isDone { get; private set; }

		public IEnumerator Action()
		{
			cutin.gameObject.SetActive(true);
			cutin.StartCoroutine(cutin.ActionCoroutine(actor));

			while (cutin.gameObject.activeSelf)
			{
				yield return null;
			}

			isDone = true;
		}
	}

	/// <summary>
	/// Runs a spell's action inside the spell cut-in; counterChar is null for an uncountered cast.
	/// </summary>
	class SpecaSequence : IEventSequence
	{
		private SpecaCutin cutin;
		private BattleChar battleChar;
		private BattleChar counterChar;
		private IEnumerator action;

		public SpecaSequence(SpecaCutin cutin, BattleChar battleChar, BattleChar counterChar, IEnumerator action)
		{
			this.cutin = cutin;
			this.battleChar = battleChar;
			this.counterChar = counterChar;
			this.action = action;
		}

		public bool isDone { get; private set; }

		public IEnumerator Action()
		{
			cutin.gameObject.SetActive(true);
			cutin.StartCoroutine(cutin.ActionCoroutine(battleChar, counterChar, action));

			while (cutin.gameObject.activeSelf)
			{
				yield return null;
			}

			isDone = true;
		}
	}

	/// <summary>
	/// Runs the team's onmyo action inside the onmyo cut-in.
	/// </summary>
	class OnmyoSequence : IEventSequence
	{
		private OnmyoCutin cutin;
		private IEnumerator action;
		private int teamID;

		public OnmyoSequence(OnmyoCutin cutin, int teamID, IEnumerator action)
		{
			this.cutin = cutin;
			this.teamID = teamID;
			this.action = action;
		}

		public bool isDone { get; private set; }

		public IEnumerator Action()
		{
			cutin.gameObject.SetActive(true);
			cutin.StartCoroutine(cutin.ActionCoroutine(teamID, action));

			while (cutin.gameObject.activeSelf)
			{
				yield return null;
			}

			isDone = true;
		}
	}

	/// <summary>
	/// Applies one leech step; a party that has died or lost the buff since queueing gets nothing.
	/// It completes in a single frame.
	/// </summary>
	class SpecaLeechSequence : IEventSequence
	{
		private BattleActor caster;
		private int specaCost;

		public SpecaLeechSequence(BattleActor caster, int specaCost)
		{
			this.caster = caster;
			this.specaCost = specaCost;
		}

		public bool isDone { get; private set; }

		public IEnumerator Action()
		{
			if (caster && caster.isAlive)
			{
				var buff = caster.GetComponent<BuffGensokyoEngi>();
				if (buff)
				{
					buff.Invoke(specaCost);
				}
			}
			isDone = true;
			yield break;
		}
	}
	#endregion

	#region Battle Attributes

	/// <summary>
	/// Battle length in battle-time seconds; timeRemain counts down from it.
	/// </summary>
	public int time;
	public BattleData battleData;
	public BattleCamera battleCamera;

	/// <summary>
	/// One spawn point per party seat, ordered team by team; destroyed by the opening sequence.
	/// </summary>
	public Transform[] spawnPoint;
	public Transform[] teamRoot;

	

	/// <summary>
	/// Clears the singleton and resets battle time, then unloads whichever data source Awake
	/// loaded.
	/// </summary>
	void OnDestroy()
	{
		instance = null;
		BattleTime.Reset();
		if (EventManager.exists)
		{
			EventManager.instance.UnloadEvent();
		}
		else
		{
			battleData.UnloadChar();
		}
	}

	/// <summary>
	/// Sets up the singleton and every per-battle container, then queues the opening sequence,
	/// which LateUpdate starts on the first frame.
	/// </summary>
	void Awake()
	{
		instance = this;
		BattleTime.Reset();

		// Start with White Screen
		FadeManager.Fade(Color.white, 0.0f);

		// Availability
		if (battleData.gameMode < BattleData.GameMode.Public)
		{
			// Modes below Public are local, so the network view is turned off and the RPCs run
			// only on this peer.
			networkView.enabled = false;
		}
		else
		{
			networkView.group = NetworkGroupID;
		}

		// Onmyo
		for (var teamID = 0; teamID < TeamSize; teamID++)
		{
			// A team without onmyo data is treated as having used it, so UseOnmyoDama always
			// refuses it.
			if (battleData.GetOnmyoData(teamID) == null)
			{
				isOnmyoUsed[teamID] = true;
			}
		}

		// Event mode...
		if (EventManager.exists)
		{
			if (!EventManager.instance.isLoaded)
			{
				EventManager.instance.LoadEvent();
			}

			SaveData.UnlockStage(Application.loadedLevelName, true);
		}
		else if (!battleData.isLoaded)
		{
			battleData.LoadChar(this);
		}

		// Battle Camera
		if (battleCamera == null)
		{
			battleCamera = FindObjectOfType<BattleCamera>();
		}
		
		AliceDollTurretBehaviour.ResetCount();

		hud = Utils.Instantiate<BattleHUD>(battleHUDPrefab);
		hud.transform.SetParent(transform, false);
		hud.SetTeamName(battleData.teamName[0], battleData.teamName[1]);

		outposts = new OutpostBehaviour[TeamSize, PartySize];
		parties = new PartyBehaviour[TeamSize, PartySize];

		// Recreated here, which drops anything in the table from before Awake.
		actorTable = new Dictionary<int, BattleActor>();

		timeRemain = time;
		specaPower = new float[TeamSize];
		specaPowerMax = new[] { MaxSpecaPower, MaxSpecaPower };
		specaPowerBoost = new bool[TeamSize];

		eventQueue = new Queue<IEventSequence>();
		QueueEvent(new OpeningSequence());
	}

	public bool isPaused { get; private set; }

	public void Pause(bool paused)
	{
		isPaused = paused;
	}

	/// <summary>
	/// Per frame: finish the current event or start the next, then (when no event is pending)
	/// advance the clock, check for the game end on the server, add spell power and refresh the
	/// HUD.
	/// </summary>
	void LateUpdate()
	{
		if (NetworkManager.isOnline)
		{
			hud.SetNetStat(NetworkManager.GetLastPing(0), NetworkManager.GetLastPing(1));
		}

		if (currentEvent != null)
		{
			if (!currentEvent.isDone)
				return;

			currentEvent = null;
		}

		if (eventQueue.Count > 0)
		{
			// BattleTime stays paused while queued events play; the resume branch below unpauses
			// it once the queue is empty.
			if (!BattleTime.isPaused)
			{
				BattleTime.isPaused = true;
			}

			currentEvent = eventQueue.Dequeue();
			StartCoroutine(currentEvent.Action());

			return;
		}

		// After the game ends, only queued events keep playing.
		if (isGameOver)
			return;

		// Auto-trigger events are polled only after battle time has started and take priority over
		// advancing the clock this frame.
		if (EventManager.exists && BattleTime.time > 0.0f)
		{
			var sequence = EventManager.instance.GetAutoTrigger(BattleTime.time);
			if (sequence != null)
			{
				QueueEvent(sequence);
				return;
			}
		}

		// Pausing applies only in modes below Public; Time.timeScale is also set to 0 so Unity
		// time stops too.
		if (isPaused && battleData.gameMode < BattleData.GameMode.Public)
		{
			if (!BattleTime.isPaused)
			{
				Time.timeScale = 0.0f;
				BattleTime.isPaused = true;
			}
			return;
		}
		else
		{
			if (BattleTime.isPaused)
			{
				Time.timeScale = 1.0f;
				BattleTime.isPaused = false;
			}
		}

		BattleTime.Update();

		// Example: time 180 and BattleTime 10.2 leave 169.8, shown as 170.
		timeRemain = time - BattleTime.time;
		hud.SetTime(Mathf.CeilToInt(timeRemain));

		// Only the server or a local game decides the result; clients learn it from the EndGame
		// RPC.
		if (!Network.isClient)
		{
			var rhp = outposts[0, 1].currentHP;
			var lhp = outposts[1, 1].currentHP;

			// On time-out the home base with more HP wins; equal HP is a draw. rhp is team 0's
			// base and lhp team 1's.
			if (timeRemain <= 0.0f)
			{
				if (rhp == lhp)
				{
					endGameType = EndGameType.DrawGame;
				}
				else if (rhp > lhp)
				{
					endGameType = EndGameType.Team1Won;
				}
				else if (lhp > rhp)
				{
					endGameType = EndGameType.Team2Won;
				}
			}
			else if (rhp <= 0 && lhp <= 0)
			{
				// Both bases destroyed in the same frame count as a draw; otherwise the side whose
				// base survives wins.
				endGameType = EndGameType.DrawGame;
			}
			else if (lhp <= 0)
			{
				endGameType = EndGameType.Team1Won;
			}
			else if (rhp <= 0)
			{
				endGameType = EndGameType.Team2Won;
			}

			if (isGameOver)
			{
				NetworkUtility.RPC<int>(this, RPCMode.All, EndGame, (int)endGameType);
				return;
			}
		}

		// Power is only added here and in AddSpecaPowerRP, and is capped at the team's current
		// maximum.
		for (var teamID = 0; teamID < TeamSize; teamID++)
		{
			var gain = GetSpecaPowerGain(teamID);
			specaPower[teamID] = Mathf.Min(specaPowerMax[teamID], specaPower[teamID] + gain);
		}

		// Players see their own team's power; spectators do not update it.
		if (battleData.controllerType < BattleData.ControllerType.Spectator)
		{
			hud.SetSpecaPowerValue(specaPower[battleData.controllerTeamID]);
		}

		// Runs once per frame that advances the battle, after all other updates.
		foreach (var actor in actorTable)
		{
			actor.Value.ClearOtherActors();
		}
	}

	/// <summary>
	/// Sets the result on every peer and queues the result cut-in, which stops the clock.
	/// </summary>
	[RPC]
	void EndGame(int type)
	{
		endGameType = (EndGameType)type;
		QueueEvent(new EndGameSequence(hud.endGameCutin, endGameType));
	}

	int frameCount;

	/// <summary>
	/// Sender counts up a frame number and sends it with the battle time; receivers keep only
	/// frames newer than the last one seen.
	/// </summary>
	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		var time = BattleTime.time;
		if (stream.isWriting)
		{
			frameCount++;
			stream.Serialize(ref frameCount);
			stream.Serialize(ref time);
		}
		else
		{
			var fc = frameCount;
			stream.Serialize(ref fc);
			stream.Serialize(ref time);
			if (frameCount < fc)
			{
				frameCount = fc;
				// Adds the transit delay (never negative) so the receiver's clock matches the
				// sender's current time.
				BattleTime.Sync(time + System.Math.Max(0.0, Network.time - info.timestamp));
			}
		}
	}
	#endregion
}
