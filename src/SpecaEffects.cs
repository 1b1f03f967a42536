/*
 * Holds the coroutines that play out each spell card once it is cast. Each takes the
 * SpecaBehaviour being cast and a Params bundle: caster party, casting character, aim direction,
 * aim distance and chosen targets. Most share one shape: point the battle camera, wait,
 * instantiate a prefab from casterChar.specaFx, call speca.SetCooldownTime, and apply damage,
 * buffs or summons where param.caster.isUnderControl is true; camera work, waits and cooldowns run
 * on every client that runs the card. SummonCreature and SetupTrap choose a network or local spawn
 * by NetworkManager.isOnline. ApplyMusicEffect is a shared performance that three cards drive by
 * stepping its enumerator and yielding what it yields.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Every member is static and the only fields are constants, so nothing carries over between casts;
/// each coroutine works from the speca and Params it is handed and from BattleManager.instance.
/// </summary>
public static class SpecaEffects
{
	/// <summary>
	/// Cooldown that most cards pass to speca.SetCooldownTime once their effect is under way. Cards
	/// with a lasting buff or summon pass that effect's length instead, and a few pass fixed
	/// values.
	/// </summary>
	public const float InstantCoolDown = 1;
	/// <summary>
	/// DefaultEffectTime is the usual pause between moving the camera and the effect landing. The
	/// three distances go to BattleCamera.SetDistance, and the wider ones serve cards whose effect
	/// spreads out.
	/// </summary>
	private const float
		DefaultEffectTime = 2.5f,
		CamDistSelf = 30,
		CamDistWide = 45,
		CamDistHigh = 60;

	/// <summary>
	/// Arguments for one cast. Most cards place the camera or effect at caster.position + direction
	/// * distance; with distance 10 and direction (0,0,1) that point lies 10 units ahead on z.
	/// </summary>
	public class Params
	{
		/// <summary>
		/// Party that casts the card. Its isUnderControl flag decides, in most cards, whether
		/// damage, buffs and summons are applied on this client.
		/// </summary>
		public PartyBehaviour caster;
		/// <summary>
		/// Character in the party whose specaFx prefabs are spawned. Network calls and summons
		/// carry its index in the party, from GetCharIndex, rather than the object itself.
		/// </summary>
		public BattleChar casterChar;
		/// <summary>
		/// Aim direction, multiplied by distances and passed to Quaternion.LookRotation, so it
		/// needs to be a non-zero vector.
		/// </summary>
		public Vector3 direction;
		/// <summary>
		/// Aim distance from the caster. Some cards use it to place the camera or effect, others
		/// use speca.area.forward_distance instead.
		/// </summary>
		public float distance;
		/// <summary>
		/// Chosen targets. Cards that test Length accept an empty array, while cards that read
		/// targets[0] without a test need at least one entry. Cards that cast targets[0] to
		/// PartyBehaviour throw InvalidCastException if it is a creature.
		/// </summary>
		public BattleActor[] targets;
	}

	/// <summary>
	/// Spawns a summoned creature for the casting character. Online, the caster party sends it over
	/// the network with character index, effect slot, pose and lifetime. Offline, specaFx[fxID] is
	/// instantiated here and Initialize ties it to the caster, the index and the lifetime. Every
	/// caller in this class reaches it only when caster.isUnderControl.
	/// </summary>
	private static void SummonCreature(Params param, int fxID, Vector3 pos, Quaternion rot, float time)
	{
		// Both branches refer to the character by its index in the party, so every client resolves
		// the same casterChar.specaFx slot.
		int charIndex = param.caster.GetCharIndex(param.casterChar);

		if (NetworkManager.isOnline)
			param.caster.InstantiateCreatureOverNetwork(charIndex, fxID, pos, rot, time);
		else
		{
			// The prefab in slot fxID has to carry a CreatureBehaviour, since the result is
			// initialised as one straight away.
			CreatureBehaviour creature = UTG.Utils.Instantiate<CreatureBehaviour>(param.casterChar.specaFx[fxID], pos, rot);
			creature.Initialize(param.caster, charIndex, time);
		}
	}

	/// <summary>
	/// Same split as SummonCreature, but for trap objects. Online the trap goes through the network
	/// call; offline it is instantiated and initialised here, with time as its lifetime.
	/// </summary>
	private static void SetupTrap(Params param, int fxID, Vector3 pos, Quaternion rot, float time)
	{
		// Index of the casting character within the caster party, shared by both branches.
		int charIndex = param.caster.GetCharIndex(param.casterChar);

		if (NetworkManager.isOnline)
			param.caster.InstantiateTrapObjectOverNetwork(charIndex, fxID, pos, rot, time);
		else
		{
			// The prefab in slot fxID has to carry a TrapObjectBehaviour for Initialize to be
			// called on it.
			TrapObjectBehaviour trap = UTG.Utils.Instantiate<TrapObjectBehaviour>(param.casterChar.specaFx[fxID], pos, rot);
			trap.Initialize(param.caster, charIndex, time);
		}
	}

	// base
	public static IEnumerator None(SpecaBehaviour speca, Params param)
	{
		// Fallback card: camera work and a wait only. It spawns no effect object and changes no
		// actor, then sets the short cooldown.
		BattleCamera batcam = BattleManager.instance.battleCamera;
		batcam.SetDistance(CamDistWide);
		batcam.SetPos((param.caster.position + param.direction * param.distance));

		// The cooldown starts only after the presentation wait has passed.
		yield return new WaitForSeconds(DefaultEffectTime);
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 幻想郷縁起見聞録(SpecaBehaviour speca, Params param)
	{
		// Camera work, then an effect spawned 0.2 s later. The method itself touches no actor.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(0.2f);
		// The effect stands speca.area.forward_distance ahead rather than at the aim distance,
		// facing along the aim.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * speca.area.forward_distance, Quaternion.LookRotation(param.direction));

		yield return new WaitForSeconds(DefaultEffectTime);
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 釣瓶落としの怪(SpecaBehaviour speca, Params param)
	{
		// Flight time of the thrown effect. The velocity below is scaled so the effect covers the
		// caster-to-target gap in exactly this time.
		float moveTime = 1.25f;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// The first target is cast to PartyBehaviour, so this card needs a party as targets[0].
		PartyBehaviour targetParty = (PartyBehaviour)param.targets[0];

		// カメラワーク。
		batcam.SetDistance(CamDistHigh);
		// The camera sits halfway between the aim point and the target party. An aim point of
		// (0,0,10) and a target at (0,0,30) put it at (0,0,20).
		batcam.SetPos((param.caster.position + param.direction * param.distance + targetParty.position) / 2);
		yield return new WaitForSeconds(DefaultEffectTime);
		// Spawned after the full effect time, forward_distance ahead of the caster.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * speca.area.forward_distance, Quaternion.LookRotation(param.direction));
		Rigidbody rig = specaFx.GetComponentInChildren<Rigidbody>();
		// Constant velocity that covers the caster-to-target vector in moveTime; a target 25 units
		// away gives 25 / 1.25 = 20 units per second. The effect starts forward_distance ahead, so
		// it ends offset from the target by that same starting offset.
		Vector3 dist = (targetParty.position - param.caster.position) / moveTime;

		// The velocity is written again every frame until the summed frame times pass 1.25 s.
		while (moveTime > 0)
		{
			rig.velocity = dist;
			moveTime -= Time.deltaTime;
			yield return null;
		}

		// The cooldown starts only after the flight has ended.
		speca.SetCooldownTime(InstantCoolDown);
	}
	
	// スペルカードの発動。
	public static IEnumerator キャプチャーウェブ(SpecaBehaviour speca, Params param)
	{
		// Integer division: INT 37 gives 15 + 7 = 22 seconds, used both as the trap's lifetime and
		// as the cooldown.
		int time = 15 + param.caster.status.INT / 5;
		// Trap point at the aim, which is also where the camera looks.
		Vector3 effectPos = param.caster.position + param.direction * param.distance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(effectPos);

		// エフェクトの生成。
		if (param.caster.isUnderControl)
			SetupTrap(param, 0, effectPos, Quaternion.identity, time);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Every client waits and sets the cooldown, but only the controlling client set up the
		// trap above.
		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 大きな葛籠と小さな葛籠(SpecaBehaviour speca, Params param)
	{
		// Integer division: INT 30 gives 20 + 10 = 30 seconds, and INT 32 gives 30 as well. The
		// value is both the creature's lifetime and the cooldown.
		int time = 20 + param.caster.status.INT / 3;
		Vector3 effectPos = param.caster.position + param.direction * param.distance;
		// The summoned creature faces along the aim.
		Quaternion rot = Quaternion.LookRotation(param.direction);
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf, true);
		batcam.SetPos(effectPos);

		// アイテムの生成。
		if (param.caster.isUnderControl)
			SummonCreature(param, 0, effectPos, rot, time);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 丑の刻参り七日目(SpecaBehaviour speca, Params param)
	{
		// Flight time of the effect in seconds, counted down by deltaTime.
		float time = 2;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// targets[0] is required here, and it may be any BattleActor.
		BattleActor target = param.targets[0];

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		// The camera sits halfway between the aim point and the target.
		batcam.SetPos((param.caster.position + param.direction * param.distance + target.position) / 2);
		yield return new WaitForSeconds(DefaultEffectTime);
		// The effect spawns at the aim point, turned to look from the target back toward the
		// caster.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance,
			Quaternion.LookRotation(param.caster.position - target.position));
		// Horizontal direction to the target. y is zeroed before normalising so that a height
		// difference does not tilt it.
		Vector3 dist = target.position - param.caster.position;
		dist.y = 0;
		// The end point is 3 units past the target along that flat line, and the velocity covers
		// the caster-to-end vector in time seconds. A target 20 units ahead on flat ground gives
		// (20 + 3) / 2 = 11.5 units per second.
		dist = (target.position + dist.normalized * 3 - param.caster.position) / time;

		Rigidbody rig = specaFx.GetComponentInChildren<Rigidbody>();

		while (time > 0)
		{
			rig.velocity = dist;
			time -= Time.deltaTime;
			yield return null;
		}

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 怪力乱神(SpecaBehaviour speca, Params param)
	{
		// After the effect appears, every chosen target receives BuffKairiki for 16 seconds.
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance,
			Quaternion.LookRotation(param.direction));

		// Every client sets the cooldown, and it is set before the buffs are applied.
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
		{
			// No team filter is applied, so whatever actors param.targets holds are buffed.
			foreach (BattleActor target in param.targets)
				target.AddBuff<BuffKairiki>(param.caster, 0, 16);
		}
	}

	// スペルカードの発動。
	public static IEnumerator 三歩必殺(SpecaBehaviour speca, Params param)
	{
		// Length of the effect's run in seconds, counted down per frame.
		float time = 2;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance,
			Quaternion.LookRotation(param.direction));
		// The destination is three aim distances ahead, flattened to the caster's height; an aim
		// distance of 10 puts it 30 units out.
		Vector3 afterPos = param.caster.position + param.direction * param.distance * 3;
		afterPos.y = param.caster.position.y;
		speca.SetCooldownTime(InstantCoolDown);
		// Velocity covering that gap in time seconds: 30 units over 2 s gives 15 per second. The
		// effect starts one aim distance out, so on flat ground with distance 10 it ends near 40
		// units ahead.
		Vector3 dist = (afterPos - param.caster.position) / time;
		Rigidbody rig = specaFx.GetComponentInChildren<Rigidbody>();

		while (time > 0)
		{
			rig.velocity = dist;
			time -= Time.deltaTime;
			yield return null;
		}

		// The buff casts the card again every 2.5 s from the caster; those casts do not add
		// another one.
		if (param.caster.isUnderControl && !param.caster.FindBuff<BuffSampoHissatsu>())
			param.caster.AddBuff<BuffSampoHissatsu>(param.caster, param.caster.GetCharIndex(param.casterChar), 16);
	}

	// スペルカードの発動。
	public static IEnumerator サードアイの明察(SpecaBehaviour speca, Params param)
	{
		// Float division, then truncation: INT 23 gives (int)(9 + 4.6) = 13 seconds of
		// BuffSpecaCounterSatori on the caster.
		int time = (int)(9 + param.caster.status.INT / 5.0f);
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance,
			Quaternion.LookRotation(param.direction));

		// The cooldown is the short one; the buff's length does not feed into it.
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
			param.caster.AddBuff<BuffSpecaCounterSatori>(param.caster, 0, time);
	}

	// スペルカードの発動。
	public static IEnumerator 恐怖催眠術(SpecaBehaviour speca, Params param)
	{
		// Alias of param.caster, used for the team ID below.
		PartyBehaviour caster = param.caster;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// targets[0] must be a party; a creature in that slot throws InvalidCastException.
		PartyBehaviour target = (PartyBehaviour)param.targets[0];

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos((param.caster.position + param.direction * param.distance + target.position) / 2);

		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance,
			Quaternion.LookRotation(param.direction));

		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
		{
			// The target's BuffMindWash receives the caster's team ID as its value. The caster
			// gets the paired BuffMindWasher through AddActorBuff on its GameObject, and both last
			// 15 seconds.
			target.AddBuff<BuffMindWash>(param.caster, caster.teamID, 15);
			param.caster.gameObject.AddActorBuff<BuffMindWasher>(param.caster, 0, 15);
		}
	}

	// スペルカードの発動。
	public static IEnumerator ゾンビフェアリー(SpecaBehaviour speca, Params param)
	{
		// Flight time. The velocity is scaled so the effect covers the caster-to-target gap in 1.3
		// s.
		float time = 1.3f;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		PartyBehaviour targetParty = (PartyBehaviour)param.targets[0];

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos((param.caster.position + param.direction * param.distance + targetParty.position) / 2);
		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance,
			Quaternion.LookRotation(param.direction));
		Transform fairyTrans = specaFx.transform;
		// A target 26 units away gives 26 / 1.3 = 20 units per second.
		Vector3 dist = (targetParty.position - param.caster.position) / time;
		Rigidbody rig = specaFx.GetComponentInChildren<Rigidbody>();

		while (time > 0)
		{
			// The yield comes first, so the first velocity is written one frame after the effect
			// spawns.
			yield return null;
			rig.velocity = dist;
			time -= Time.deltaTime;
			// Each frame pins the effect to the caster's height and turns it along the travel
			// vector, so it skims flat even when the target stands higher or lower.
			fairyTrans.position = new Vector3(fairyTrans.position.x, param.caster.position.y, fairyTrans.position.z);
			fairyTrans.rotation = Quaternion.LookRotation(dist);
		}

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 火焔の車輪(SpecaBehaviour speca, Params param)
	{
		// Three strikes half a second apart. Each one hits whatever GetPerson returns at that
		// moment for the caster, the aim direction and the numbers 90 and 20.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;
		int strikesLeft = 3;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance,
			Quaternion.LookRotation(param.direction));

		// strikesLeft is decremented before the wait, so the loop runs three times.
		while (strikesLeft > 0)
		{
			strikesLeft--;
			yield return new WaitForSeconds(0.5f);
			// The target is picked again for each strike, so it can change, or be null, between
			// strikes.
			BattleActor target = batman.GetPerson(param.caster, param.direction, 90, 20);

			// The cooldown is set again on every pass with the same value.
			speca.SetCooldownTime(InstantCoolDown);

			// A null target skips the strike. The controlling client deals 120 damage and sends
			// effect slot 1 to the target's position over the network.
			if (param.caster.isUnderControl && target != null)
			{
				target.Damage(param.caster, 120, false);
				param.caster.InstantiateSpecaFxOverNetwork(
					param.caster.GetCharIndex(param.casterChar), 1, target.position, Quaternion.identity, true);
			}
		}
	}

	// スペルカードの発動。
	public static IEnumerator ニュークリアフュージョン(SpecaBehaviour speca, Params param)
	{
		// Lands a blast on the first target party after a doubled wait. Damage falls off with
		// squared distance from that party's position.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		PartyBehaviour targetParty = (PartyBehaviour)param.targets[0];

		// カメラワーク。
		batcam.SetDistance(CamDistHigh);
		// The camera centres on the target party, not on the aim point.
		batcam.SetPos(targetParty.position);
		// Twice the usual effect time, 5 seconds, passes before the blast resolves.
		yield return new WaitForSeconds(DefaultEffectTime * 2);

		if (param.caster.isUnderControl)
		{
			// teamID ^ 1 flips team 0 to 1 and team 1 to 0. This gathers the opposing team within
			// twice the card's forward distance of the target party.
			foreach (BattleActor target in batman.GetPeople(param.caster.teamID ^ 1, targetParty.position, speca.area.forward_distance * 2))
			{
				// Vector from this actor to the blast centre.
				Vector3 diff = targetParty.position - target.position;
				// Linear falloff on squared distance that reaches zero at 5 units. At 3 units, 1 -
				// 9/25 = 0.64, so damage is floor(230 * 0.64) = 147; at 5 units or beyond it is 0.
				float falloff = Mathf.Max(0, 1 - diff.sqrMagnitude / 25);
				target.Damage(param.caster, Mathf.FloorToInt(230 * falloff), false);
				// Negating diff gives a direction from the blast centre to the actor, so Reborn
				// receives a push of length 20 away from the centre. An actor standing exactly on
				// the centre has a zero diff, and its normalised vector is zero.
				target.Reborn(-diff.normalized * 20);
			}

			// Effect slot 0 is spawned through the network call, after all damage has been dealt.
			param.caster.InstantiateSpecaFxOverNetwork(
				param.caster.GetCharIndex(param.casterChar), 0, targetParty.position, Quaternion.identity, true);
		}

		yield return new WaitForSeconds(0.5f);
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator サブタレイニアンサン(SpecaBehaviour speca, Params param)
	{
		// After the wait, every chosen target is stunned and damaged at once; no effect object is
		// placed locally before that.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Every client sets the cooldown, and it comes before the effect.
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
		{
			foreach (BattleActor target in param.targets)
			{
				// For each target: DebuffStup with value 2.0 for 20 seconds, then 150 damage.
				target.AddBuff<DebuffStup>(param.caster, 2.0f, 20);
				target.Damage(param.caster, 150, false);
			}

			// The network effect is placed at the caster, with false as the last flag where other
			// cards pass true.
			param.caster.InstantiateSpecaFxOverNetwork(
				param.caster.GetCharIndex(param.casterChar), 0, param.caster.position, Quaternion.identity, false);
		}
	}

	// スペルカードの発動。
	public static IEnumerator 無意識の凶弾(SpecaBehaviour speca, Params param)
	{
		// Only the camera distance changes; the camera is not moved to a new position.
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(0.4f);

		// Spawned forward_distance ahead after 0.4 s; the method applies nothing to actors itself.
		GameObject specaFx = (GameObject)Object.Instantiate(
			param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * speca.area.forward_distance,
			Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator イドの解放(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistHigh);
		// The camera sits halfway between the aim point and targets[0], which must exist.
		batcam.SetPos((param.caster.position + param.direction * param.distance + param.targets[0].position) / 2);

		// Hearts are collected before the wait, so hearts summoned during the wait are not sent.
		KoishiHeartBehaviour[] hearts = batman.GetAllCreatures().OfType<KoishiHeartBehaviour>()
			.Where(o => o.summoner == param.caster).ToArray();

		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(
			param.casterChar.specaFx[0].gameObject, param.caster.position, Quaternion.identity);

		// Each heart's Disappear receives the target's position as read after the wait.
		foreach (KoishiHeartBehaviour o in hearts)
			o.Disappear(param.targets[0].position);

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator スーパーエゴ(SpecaBehaviour speca, Params param)
	{
		// Launches the caster's own hearts outward, then removes them after the effect time.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);

		yield return new WaitForSeconds(0.4f);

		// hearts and hearts2 are built by the same query in the same frame, so they start with the
		// same members.
		KoishiHeartBehaviour[] hearts = batman.GetAllCreatures().OfType<KoishiHeartBehaviour>()
			.Where(o => o.summoner == param.caster).ToArray();
		KoishiHeartBehaviour[] hearts2 = batman.GetAllCreatures().OfType<KoishiHeartBehaviour>()
			.Where(o => o.summoner == param.caster).ToArray();

		float timeWait = 0.25f; 

		Vector3 position;

		// Online the aim point is forward_distance ahead. Offline it is the first target's
		// position, so offline this card needs a target.
		if (NetworkManager.isOnline)
			position = param.caster.position + param.direction * speca.area.forward_distance;
		else
			position = param.targets[0].position;

		// Horizontal vector from the caster to that point.
		Vector3 vel = new Vector3(position.x - param.caster.position.x, 0, position.z - param.caster.position.z);

		if (param.caster.isUnderControl)
			foreach (KoishiHeartBehaviour o in hearts)
				o.SetVelocity(vel.normalized * Mathf.Max(40, vel.magnitude), timeWait);

		yield return new WaitForSeconds(timeWait);

		// Together with the previous wait, 0.25 + 2.5 = 2.75 s pass before the hearts are removed.
		yield return new WaitForSeconds(DefaultEffectTime);

		if (param.caster.isUnderControl)
			foreach (KoishiHeartBehaviour o in hearts2)
				Object.Destroy(o.gameObject, 0);

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator リトルバグストーム(SpecaBehaviour speca, Params param)
	{
		// (int)(20 + INT / 2f): INT 15 gives 27, used for both the buff and the cooldown.
		int time = (int)(20 + param.caster.status.INT / 2f);
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistHigh);

		yield return new WaitForSeconds(0.6f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.identity);
		speca.SetCooldownTime(time);

		if (param.caster.isUnderControl)
		{
			param.caster.AddBuff<BuffLittleBugStorm>(param.caster, 0, time);
			// The card itself is added to the caster's AcquiredSkillList.
			param.caster.GetComponent<AcquiredSkillList>().Add(speca);
		}
	}

	// スペルカードの発動。
	public static IEnumerator 夜雀の歌(SpecaBehaviour speca, Params param)
	{
		// Camera work and a wait only; no effect object is spawned.
		BattleManager batman = BattleManager.instance;
		float time = 3;
		BattleCamera batcam = batman.battleCamera;
		BattleActor[] others = batman.allParties.OfType<BattleActor>()
			.Concat(batman.GetAllCreatures().OfType<BattleActor>())
			.Where(o => o != param.caster).ToArray();

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		// The camera looks at a point half the card's forward distance ahead.
		batcam.SetPos(param.caster.position + param.direction * speca.area.forward_distance / 2);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 真夜中のコーラスマスター(SpecaBehaviour speca, Params param)
	{
		// Music-timed card. After the intro, every other actor is held in place each frame while
		// the music plays, then a closing blow lands.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;
		// Every party and creature except the caster, fixed at cast time.
		BattleActor[] others = batman.allParties.OfType<BattleActor>()
			.Concat(batman.GetAllCreatures().OfType<BattleActor>())
			.Where(b => b != param.caster).ToArray();

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance / 2);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction, Quaternion.LookRotation(param.direction));
		// The effect's MusicTimer supplies the beat length (pace) and the start offset used below.
		MusicTimer timer = specaFx.GetComponent<MusicTimer>();

		// The cooldown covers four paces plus two seconds; a pace of 1.5 gives 8.
		speca.SetCooldownTime((float)timer.pace * 4 + 2);

		if (param.caster.isUnderControl)
		{
			// Music and effects begin only once the timer's start offset has passed.
			yield return new WaitForSeconds((float)timer.start);

			timer.PrepareSoundPlayer();

			// The caster's TimedRotation is kept so its position can later be moved to the closing
			// target.
			TimedRotation rot = (TimedRotation)param.caster.AddActorBuff<TimedRotation>(param.caster, 36, 3.6f);

			foreach (BattleActor o in others)
			{
				// Each other actor gets a fresh BuffHitDamage for 30 seconds, whose second value
				// serves below as a time marker.
				o.AddActorBuff<BuffHitDamage>(param.caster, 0, 30);
			}

			float time = 0;
			// PlayMusic advances time through ref, so the loop lasts four paces of music time
			// rather than a fixed number of frames.
			while (time <= timer.pace * 4)
			{
				timer.PlayMusic(ref time);

				foreach (BattleActor o in others)
				{
					// Parties have their absolute flight time reset every frame.
					if (o is PartyBehaviour)
						((PartyBehaviour)o).ResetAbsoluteFlightTime();

					// A 0.2 s move debuff is reapplied every frame, which keeps actors held as
					// long as the loop runs and for 0.2 s after.
					o.AddDebuffMove(param.caster, 0, 0.2f);

					// The marker is updated once at least 20 time units have passed since it was
					// stored. A stored 0 and a time of 20.3 give a new value of 20; the next
					// update comes at 40.
					if (o.FindBuff<BuffHitDamage>().GetValue2() + 20 <= time)
						o.FindBuff<BuffHitDamage>().SetValue2(Mathf.FloorToInt(time));
				}

				yield return null;
			}

			// Nobody may stand in the cone; the caster then stays where it faces.
			BattleActor person = batman.GetPerson(param.caster, param.direction, 20, 50, 120);

			// When no actor is found, rot.position keeps its previous value.
			if (person != null)
				rot.position = person.position;

			foreach (BattleActor o in others)
			{
				// Actors that died during the performance are skipped.
				if (!o.isAlive)
					continue;

				// Each living actor takes 170 from the caster, then 15 Blow damage from
				// rot.position.
				o.Damage(param.caster, 170, false);
				o.Damage(rot.position, 15, AttackType.Blow, false);
			}
		}
	}

	// スペルカードの発動。
	public static IEnumerator 玄妙な歴史修正(SpecaBehaviour speca, Params param)
	{
		// Aim point, used for both the camera and the effect.
		Vector3 frontPos = param.caster.position + param.direction * param.distance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(frontPos);

		yield return new WaitForSeconds(DefaultEffectTime);

		if (param.caster.isUnderControl)
		{
			// Here the effect object is created only on the controlling client.
			GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
				frontPos, Quaternion.LookRotation(param.direction));
			// Squared half of the collider height, floored: a height of 10 gives 25.
			int sqrRange = Mathf.FloorToInt(Mathf.Pow(speca.colliderHack.height / 2, 2));
			// The duration is int.MaxValue, so the buff does not run out with time.
			param.caster.AddBuff<BuffSpecaCounterKeine>(param.caster, sqrRange, int.MaxValue);
		}

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 一条戻り橋(SpecaBehaviour speca, Params param)
	{
		// (int)(6 + INT / 5.0f): INT 22 gives 10 seconds, used for every buff and for the
		// cooldown.
		int time = (int)(6 + param.caster.status.INT / 5.0f);
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Every client sets the cooldown before the effect appears; observers stop at the control
		// check below.
		speca.SetCooldownTime(time);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));

		if (!param.caster.isUnderControl)
			yield break;

		// Each active party is sorted by team. Opponents get DebuffAbsorb with value 50. Same-team
		// parties get the canvas buff and, depending on their character, one of three chaser buffs
		// with time as both value and length.
		foreach (PartyBehaviour pb in BattleManager.instance.GetAllActiveParty())
		{
			if (pb.teamID != param.caster.teamID)
				pb.AddBuff<DebuffAbsorb>(param.caster, 50, time);
			else
			{
				if (pb.teamID == param.caster.teamID)
					pb.AddBuff<BuffPunishmentChaserCanvas>(param.caster, 0, time);

				// Characters not named in these checks receive only the canvas buff.
				if (pb.character == Character.reimu || pb.character == Character.satoriHuman || pb.character == Character.satoriKokoro || pb.character == Character.satoriKomeiji)
					pb.AddBuff<BuffPunishmentChaser>(param.caster, time, time);
				else if (pb.character == Character.marisaHuman || pb.character == Character.marisaSaitama || pb.character == Character.marisaWitch
					|| pb.character == Character.kaguya)
					pb.AddBuff<BuffShadowFollower>(param.caster, time, time);
				else if (pb.character == Character.chen || pb.character == Character.ran || pb.character == Character.ran || pb.character == Character.momiji)
					pb.AddBuff<BuffPersuer>(param.caster, time, time);
			}
		}
	}

	// スペルカードの発動。
	public static IEnumerator ハリけーねミキサー(SpecaBehaviour speca, Params param)
	{
		// A sweep along the aim direction that runs only on the controlling client. Repeated
		// passes hand Lerp.Normal a callback that damages targets near a moving point and
		// stretches the effect.
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Spawned at the aim point with identity rotation.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.identity);
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
		{
			// totalTime bounds the outer loop in accumulated deltaTime seconds; range is the
			// length of the sweep.
			const float totalTime = 2;
			const float range = 30;
			float llerpTime = 0;

			while (llerpTime <= totalTime)
			{
				// The start point and scale are read again on each outer pass. Each pass therefore
				// sweeps from the caster's current position and stretches from the current scale.
				Vector3 startPos = param.caster.position;
				Vector3 startScale = specaFx.transform.localScale;

				yield return Lerp.Normal(llerpTime, 0, 1, true, t =>
				{
					// For a parameter t, the probe point lies range * t along the aim from the
					// start point, so t = 0.5 probes 15 units out. Targets within 3.7 of it take
					// 41 damage on each callback.
					foreach (BattleActor target in param.targets
						.Where(p => (startPos + param.direction * range * t - p.position).magnitude < 3.7f))
					{
						target.Damage(param.caster, 41, false);
					}

					// As t runs from 0 to 1, the z scale goes from its start value to 4 * range,
					// that is 120 units, beyond it.
					specaFx.transform.localScale = new Vector3(
						startScale.x, startScale.y, Mathf.Lerp(startScale.z, 4 * range + startScale.z, t));
				});

				// The outer timer grows by one frame's deltaTime per pass.
				llerpTime += Time.deltaTime;
				yield return null;
			}
		}
	}

	// スペルカードの発動。
	public static IEnumerator フラスターエスケープ(SpecaBehaviour speca, Params param)
	{
		// Once the effect appears, opposing actors in front of the caster are put to sleep. This
		// runs on every client, with no control check.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(1.75f);

		// The effect sits at the caster, facing along the aim.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		ParticleSystem[] psList = specaFx.GetComponentsInChildren<ParticleSystem>();

		speca.SetCooldownTime(InstantCoolDown);

		// The whole area pass runs once for each ParticleSystem found in the effect.
		foreach (ParticleSystem ps in psList)
			foreach (BattleActor target in batman.GetPeople(
				param.caster.teamID ^ 1, param.caster.position, speca.area.forward_distance,
				param.caster.absoluteForward, speca.area.width_radius))
			{
				// DebuffSleep with value 0 for 1.5 s on each enemy found within the forward
				// distance and width radius around absoluteForward.
				target.AddBuff<DebuffSleep>(param.caster, 0, 1.5f);
			}
	}

	// スペルカードの発動。
	public static IEnumerator 幻視調律(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistHigh);

		yield return new WaitForSeconds(1.75f);

		GameObject specaFx = (GameObject)Object.Instantiate(
			param.casterChar.specaFx[0].gameObject, param.caster.position, Quaternion.identity);
		speca.SetCooldownTime(InstantCoolDown);

		// On the controlling client, each chosen target sleeps for 2.5 s with value 2.5.
		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets)
				target.AddBuff<DebuffSleep>(param.caster, 2.5f, 2.5f);
	}

	// スペルカードの発動。
	public static IEnumerator 幻朧月睨(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// Needs targets[0]; both the camera and the effect go to its position.
		BattleActor target = param.targets[0];

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(target.position);

		yield return new WaitForSeconds(0.5f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			target.position, Quaternion.identity);

		if (param.caster.isUnderControl)
		{
			// Sleep for 8 s, together with BuffSpecaCounterKaguya valued 31 for the same 8 s.
			target.AddBuff<DebuffSleep>(param.caster, 0, 8);
			target.AddBuff<BuffSpecaCounterKaguya>(param.caster, 31, 8);
		}
	}

	// スペルカードの発動。
	public static IEnumerator 赤月下(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(0.1f);
		// The effect is placed 23 units ahead after 0.1 s; no actor is touched here.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * 23, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 天才薬師の教え(SpecaBehaviour speca, Params param)
	{
		// Sends one moving effect per other actor along the aim line; any opposing party that
		// touches one has its character swapped.
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(30, true);

		// Every party and creature except the caster, fixed for the whole cast.
		BattleActor[] others = BattleManager.instance.allParties.OfType<BattleActor>()
			.Concat(BattleManager.instance.GetAllCreatures().OfType<BattleActor>())
			.Where(a => a != param.caster).ToArray();

		// Arrays kept parallel to others: index i holds the TimedRotation and the effect object
		// for the same actor.
		TimedRotation[] rots = new TimedRotation[others.Count()];
		GameObject[] sponInfs = new GameObject[others.Count()];

		// The effects are created at once at the prefab's own pose and moved later.
		for (int i = 0; i < others.Count(); i++)
			sponInfs[i] = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject);

		yield return new WaitForSeconds(1.0f);

		for (int i = 0; i < others.Count(); i++)
		{
			BattleActor target = others[i];
			GameObject sponInf = sponInfs[i];
			// Trigger callback for this actor's effect. The layer test shifts 1 by the collider's
			// layer and masks it with the opposing team's layers; a collider on layer 9 passes
			// when bit 9 (value 512) is set in the mask.
			BattleCallBack.Function<Collider> trigger = collision =>
				{
					bool b = ((1 << collision.gameObject.layer) &
						BattleManager.GetLayer(param.caster.teamID ^ 1)) != 0;

					if (!b)
						return;

					// The actor is looked up on the collider's parent transform, so a collider
					// must sit one level below its BattleActor.
					BattleActor a = collision.transform.parent.GetComponent<BattleActor>();

					// A party that enters is swapped to index 7 plus the caster's character value;
					// a caster value of 2 gives 9.
					if (a is PartyBehaviour)
						((PartyBehaviour)a).SwapCharacter(7 + (int)param.caster.character);
				};
			BattleCallBack callBack = sponInf.AddComponent<BattleCallBack>();

			// Each actor is slowed with DebuffSPD 2.5 for 2.5 s. It also gets a 2.5 s
			// TimedRotation whose position the loop below drives.
			target.AddBuff<DebuffSPD>(param.caster, 2.5f, 2.5f);
			callBack.onTriggerEnter += trigger;
			rots[i] = (TimedRotation)target.AddActorBuff<TimedRotation>(param.caster, 36, 2.5f);
		}

		// Length of the sweep along the aim direction.
		const float distance = 30;

		// i advances by 30 times deltaTime per outer step, but each inner step yields one frame,
		// so an outer step takes as many frames as there are actors. At 60 fps with 4 actors, i
		// grows 0.5 per step: about 61 steps of 4 frames, roughly 4 seconds. With no actors the
		// loop ends within one frame.
		for (float i = 0; i <= distance; i += Time.deltaTime * distance)
			for (int j = 0; j < others.Count(); j++)
			{
				// Each actor's rotation point and its effect move together to the same point on
				// the aim line, measured from the caster's current position.
				rots[j].position = param.caster.position + param.direction * i;
				sponInfs[j].transform.position = rots[j].position;
				sponInfs[j].transform.rotation = Quaternion.LookRotation(param.direction);
				yield return null;
			}

		// The effects are removed once the sweep ends, which also removes their trigger callbacks.
		for (int i = 0; i < others.Count(); i++)
			Object.Destroy(sponInfs[i]);

		yield return new WaitForSeconds(1.0f);
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator オモイカネブレイン(SpecaBehaviour speca, Params param)
	{
		// Waits 0.2 s for each heart the caster has summoned, then sets the cooldown; three hearts
		// make 0.6 s.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(0.3f);

		KoishiHeartBehaviour[] hearts = batman.GetAllCreatures().OfType<KoishiHeartBehaviour>()
			.Where(o => o.summoner == param.caster).ToArray();

		for (int i = 0; i < hearts.Length; i++)
		{
			yield return new WaitForSeconds(0.2f);
		}

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 金閣寺の一枚天井(SpecaBehaviour speca, Params param)
	{
		// Damages actors whose direction toward the caster's home base matches the caster's
		// direction, then shows a stretched beam for one second.
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		// The camera sits halfway between the caster and its team's home-base outpost.
		batcam.SetPos((param.caster.position + batman.outposts[param.caster.teamID, OutpostBehaviour.HomebaseID].position) / 2);

		// All parties and creatures, the caster included.
		BattleActor[] others = batman.allParties.OfType<BattleActor>()
			.Concat(batman.GetAllCreatures().OfType<BattleActor>()).ToArray();

		// This runs at once, before any wait and without a control check. Every actor whose
		// ToDirection toward the home base equals the caster's direction takes 13 damage.
		foreach (BattleActor p in others)
			if (param.caster.direction == p.ToDirection(batman.GetOutpost(param.caster.teamID, OutpostBehaviour.HomebaseID)))
				p.Damage(param.caster, 13, false);

		const float distance = 50;
		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		// The beam's length comes from setting the z scale to 50 while x and y keep their values.
		specaFx.transform.localScale = new Vector3(specaFx.transform.localScale.x,
			specaFx.transform.localScale.y, distance);

		Vector3 pos = param.caster.position;
		Quaternion rot = Quaternion.LookRotation(param.direction);
		speca.SetCooldownTime(InstantCoolDown);

		yield return new WaitForSeconds(1.0f);

		// The beam is removed one second after it appears.
		Object.Destroy(specaFx);
	}

	// スペルカードの発動。
	public static IEnumerator 姫君の哄笑(SpecaBehaviour speca, Params param)
	{
		// Turns matching actors away from the home base, drives the caster forward, and runs a
		// circle effect out and back over three seconds.
		BattleManager batman = BattleManager.instance;
		float time = 3f;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// Camera distance 55, between the wide and high presets.
		batcam.SetDistance(55);

		BattleActor[] others = batman.allActors.ToArray();

		// An actor whose ToDirection toward outpost 0 of the caster's team equals the caster's
		// direction is turned to face away from the home base. It also gets a move debuff for 1.5
		// s, with false as the last flag.
		foreach (BattleActor o in others)
			if (param.caster.direction == o.ToDirection(batman.GetOutpost(param.caster.teamID, 0)))
			{
				o.transform.rotation = Quaternion.LookRotation(o.position -
					batman.GetOutpost(param.caster.teamID, OutpostBehaviour.HomebaseID).position);
				o.AddDebuffMove(param.caster, 0, time / 2, false);
			}

		// The destination is 0.8 of the forward distance ahead; a forward distance of 30 gives 24
		// units.
		Vector3 afterPos = param.caster.position + param.direction * speca.area.forward_distance / 1.25f;
		// The caster's velocity covers that in 3 s: 24 / 3 = 8 units per second.
		Vector3 vel = (afterPos - param.caster.position) / time;

		param.caster.SetVelocity(vel);
		CircleBehaviour speFx = ((GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * 5, Quaternion.identity)).GetComponent<CircleBehaviour>();

		float llerpTime = 0;

		while (llerpTime <= time / 2)
		{
			yield return null;
			// Outbound speed grows as time runs out, vel / ((3 - t) / 2). At t = 0 the divisor is
			// 1.5, giving vel * 0.67; at t = 1.5 it is 0.75, giving vel * 1.33.
			speFx.speed = vel / Mathf.Max(0.01f, (time - llerpTime) / 2);
			llerpTime += Time.deltaTime;
		}

		// The effect halts between the two phases.
		speFx.speed = new Vector3();

		while (llerpTime <= time)
		{
			yield return null;
			// The return phase is negative and halved, with the same shrinking divisor floored at
			// 0.01. At t = 1.5 this gives -vel * 0.67; near t = 3 the floor makes it -vel * 50.
			speFx.speed = -vel / 2 / Mathf.Max(0.01f, (time - llerpTime) / 2);
			llerpTime += Time.deltaTime;
		}

		speFx.speed = new Vector3();

		yield return new WaitForSeconds(0.5f);
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator フェニックス再誕(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// Base dash speed, scaled by SPD over 69: SPD 69 gives 70 units per second and SPD 138
		// gives 140.
		float speed = 70;
		batcam.SetDistance(CamDistSelf);

		yield return new WaitForSeconds(0.3f);

		param.caster.SetVelocity(param.direction * param.caster.status.SPD / 69 * speed);
		GameObject specaFx = (GameObject)Object.Instantiate(
			param.casterChar.specaFx[0].gameObject, param.caster.position, Quaternion.identity);
		// Parented so the effect rides along with the dash.
		specaFx.transform.parent = param.caster.transform;
		speca.SetCooldownTime(InstantCoolDown);

		int lastRot = 0;

		while (true)
		{
			// The positions before and after one frame give that frame's movement.
			Vector3 pos1 = param.caster.position;
			yield return null;
			Vector3 pos2 = param.caster.position;
			// The cross product with forward has a y equal to minus the x component. nowRot is
			// therefore -1 when moving toward +x, +1 toward -x, and 0 with no x movement.
			int nowRot = System.Math.Sign(Vector3.Cross((pos2 - pos1).normalized, Vector3.forward).y);
			int sum = nowRot + lastRot;

			// lastRot takes the x direction of the first moving frame. The dash ends on the first
			// moving frame whose x direction is opposite to it, after bouncing off the field's
			// edge. pos1 != pos2 keeps a stationary frame from stopping it.
			if (lastRot != 0 && sum == 0 && pos1 != pos2)
			{
				param.caster.SetVelocity(new Vector3());
				// The effect is released where it stands.
				specaFx.transform.parent = null;
				break;
			}

			if (lastRot == 0)
				lastRot = nowRot;
		}
	}

	// スペルカードの発動。
	public static IEnumerator フジヤマヴォルケイノ(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		float time = 1.2f;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance / 2);

		// スペカの宣言からの経過時間。
		float llerpTime = 0;
		// The loop lasts 1.2n + 0.5n + 0.5 = 1.7n + 0.5 seconds for n targets. Three targets give
		// 5.6 s; no targets give 0.5 s.
		float totalTime = time * param.targets.Length + param.targets.Length * 0.5f + 0.5f;

		while (llerpTime <= totalTime)
		{
			// A target becomes eligible at 1.7 × index (its place among the targets) + 0.5 s. Index
			// 2 starts at 3.9 s, and only if it is within 8 units of the point 3.5 past the
			// collider's forward reach.
			foreach (BattleActor target in param.targets
				.Where(a => Mathf.Max(0, time * System.Array.IndexOf(param.targets, a) + System.Array.IndexOf(param.targets, a) * 0.5f + 0.5f) <= llerpTime &&
					(param.caster.position + param.direction * speca.colliderHack.forward_distance +
					param.direction * 3.5f - a.position).magnitude < 8f))
			{
				// Each window closes at 1.7 × index + 2, so it lasts 1.5 s; index 0 runs from 0.5
				// to 2.0 s. The 3 s burn is reapplied on every frame inside the window, and a
				// target listed twice shares the first index IndexOf finds.
				if (llerpTime < time * System.Array.IndexOf(param.targets, target) + System.Array.IndexOf(param.targets, target) * 0.5f + 2f)
				{
					target.AddBuff<DebuffBurn>(param.caster, 0, 3f);
				}
			}

			// This runs on every client. The timer grows before the yield, so the first frame is
			// checked with llerpTime 0.
			llerpTime += Time.deltaTime;
			yield return null;
		}
	}

	// スペルカードの発動。
	public static IEnumerator 月の兎(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(0.2f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		if (param.caster.isUnderControl)
			param.caster.AddBuff<BuffSpecaCounterTewi>(param.caster, 2500 * 5, 5);
	}

	// スペルカードの発動。
	public static IEnumerator 祇園様の力(SpecaBehaviour speca, Params param)
	{
		// Curses the first target if there is one; with no target, only the camera moves. The
		// cooldown is 14 s either way.
		BattleCamera batcam = BattleManager.instance.battleCamera;
		batcam.SetDistance(CamDistSelf, true);

		// スペルカードの対象が存在するか。
		if (param.targets.Length > 0)
		{
			BattleActor target = param.targets[0];

			// カメラワーク。
			batcam.SetPos(target.position);

			yield return new WaitForSeconds(0.25f);

			if (param.caster.isUnderControl)
				target.AddBuff<DebuffGionSama>(param.caster, 0, 7f);
		}
		else
		{
			// カメラワーク。
			batcam.SetPos(param.caster.position + param.direction * param.distance);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(14);
	}

	// スペルカードの発動。
	public static IEnumerator 天宇受売命(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// Needs targets[0], and the camera goes straight to it.
		BattleActor targetActor = param.targets[0];
		batcam.SetDistance(CamDistSelf, true);

		// カメラワーク。
		batcam.SetPos(targetActor.position);
		yield return new WaitForSeconds(0.25f);

		if (param.caster.isUnderControl)
		{
			// The 5 s crazy dance and the effect facing the caster are both created only on the
			// controlling client.
			targetActor.AddBuff<DebuffCrazyDance>(param.caster, 0, 5);
			GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
				targetActor.position, Quaternion.LookRotation(param.caster.position - targetActor.position));
		}

		yield return new WaitForSeconds(DefaultEffectTime);
		// Fixed 20 s cooldown after the effect time.
		speca.SetCooldownTime(20);
	}

	// スペルカードの発動。
	public static IEnumerator 天照大神(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(1.0f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		// Actors are handled one after another, five pulses 0.33 s apart for each. n actors
		// therefore take about 1.65n seconds. Enemies take 66 per pulse, same-team parties heal
		// 33, and same-team creatures get neither branch.
		if (param.caster.isUnderControl)
			foreach (BattleActor target in BattleManager.instance.allActors)
				for (int i = 0; i < 5; i++)
				{
					yield return new WaitForSeconds(0.33f);

					if (target.teamID != param.caster.teamID)
						target.Damage(param.caster, 66, false);
					else if (target.teamID == param.caster.teamID && target is PartyBehaviour)
						target.Heal(param.caster, 33);
				}
	}

	// スペルカードの発動。
	public static IEnumerator 光風霽月(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
		{
			float llerpTime = 0;

			// For 1.6 s, every frame, each actor's CircleRange of radius 10 all around is checked.
			// Enemies inside take 30 and same-team parties heal 10. An actor inside several
			// actors' circles is hit once per circle each frame.
			while (llerpTime <= 1.6f)
			{
				foreach (BattleActor item in BattleManager.instance.allActors)
				{
					foreach (BattleActor target in item.CircleRange(param.direction, 10, 360))
						if (target.teamID != param.caster.teamID)
							target.Damage(param.caster, 30, false);
						else if (target.teamID == param.caster.teamID && target is PartyBehaviour)
							target.Heal(param.caster, 10);
				}

				llerpTime += Time.deltaTime;
				yield return null;
			}
		}
	}

	// スペルカードの発動。
	public static IEnumerator 狂いの落葉(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// 15 + INT / 2: INT 21 gives 25 seconds, the buff's length and the cooldown.
		int time = 15 + param.caster.status.INT / 2;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);

		// 即時効果。
		if (param.caster.isUnderControl)
		{
			// Squared width radius, floored: 6.5 gives 42.25, stored as 42.
			int sqrRange = Mathf.FloorToInt(
				Mathf.Pow(speca.area.width_radius, 2));
			param.caster.AddBuff<BuffSizuhaBoundary>(param.caster, sqrRange, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 秋の空と乙女の心(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// Same formula as above: INT 21 gives 25 seconds.
		int time = 15 + param.caster.status.INT / 2;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);

		if (param.caster.isUnderControl)
		{
			int sqrRange = Mathf.FloorToInt(
				Mathf.Pow(speca.area.width_radius, 2));
			param.caster.AddBuff<BuffMinoriBoundary>(param.caster, sqrRange, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 厄神様のバイオリズム(SpecaBehaviour speca, Params param)
	{
		// The cooldown becomes the longest debuff applied, with 1 as the floor when there are no
		// targets.
		float longestTime = 1;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		batcam.SetDistance(CamDistSelf, true);

		// カメラワーク。
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		// スペルカードの対象が存在するか。
		if (param.targets.Length > 0)
		{
			foreach (BattleActor target in param.targets)
			{
				// Integer division truncates toward zero, with a floor of 5. Caster INT 30 against
				// target INT 10 gives 12 + 10 = 22; caster 10 against target 30 gives 12 - 10 = 2,
				// raised to 5.
				int time = Mathf.Max(5, 12 + (param.caster.status.INT - target.status.INT) / 2);

				if (longestTime < time)
					longestTime = time;

				if (param.caster.isUnderControl)
					target.AddBuff<DebuffYakujinSama>(param.caster, 0, time);
			}

			// The sound plays on every client once there is at least one target.
			SoundManager.PlaySE(param.casterChar.specaFx[0].audio.clip);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(longestTime);
	}

	// スペルカードの発動。
	public static IEnumerator 河童のポロロッカ(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets)
				target.AddBuff<DebuffKappaPorolocca>(param.caster, 8, 3);
	}

	// スペルカードの発動。
	public static IEnumerator ハイドロカモフラージュ(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// (int)(12 + INT / 3.0f): INT 20 gives 18 seconds, the buff's length and the cooldown. The
		// buff is applied at once, before the wait.
		int time = (int)(12 + param.caster.status.INT / 3.0f);

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		if (param.caster.isUnderControl)
			param.caster.AddBuff<BuffSpecaCounterNitori>(param.caster, 0, time);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator レイビーズバイト(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets)
			{
				// On the controlling client, each target is held by a 2.5 s move debuff and takes
				// 180 damage.
				target.AddDebuffMove(param.caster, 0, 2.5f);
				target.Damage(param.caster, 180, false);
			}
	}

	// スペルカードの発動。
	public static IEnumerator サモンタケミナカタ(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);
		// Circles summoned by this caster, taken as one snapshot.
		CircleBehaviour[] others = batman
			.GetAllCreatures().OfType<CircleBehaviour>().Where(p => p.summoner == param.caster).ToArray();

		// Only circles within 100 units are retargeted at targets[0]. The index is read only when
		// a circle qualifies, so an empty targets array throws only in that case.
		foreach (var item in others)
			if ((item.position - param.caster.position).magnitude < 100)
				item.SetTarget(param.targets[0]);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator エクスパンデッドオンバシラ(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf, true);

		yield return new WaitForSeconds(DefaultEffectTime);

		// The effect is placed 5 units ahead; on the controlling client the caster gets
		// BuffOnbasira for 8 s.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * 5, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
			param.caster.AddBuff<BuffOnbasira>(param.caster, 0, 8);
	}

	// スペルカードの発動。
	public static IEnumerator 軍神信仰(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		// There is no wait before the first hit. Each target takes six hits of 53, 0.4 s apart,
		// one target after another: 2.4 s per target.
		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets)
				for (int i = 0; i < 6; i++)
				{
					target.Damage(param.caster, 53, false);
					yield return new WaitForSeconds(0.4f);
				}
	}

	// スペルカードの発動。
	public static IEnumerator ミシャグジさま(SpecaBehaviour speca, Params param)
	{
		// Same scheme as the other curse card: the cooldown is the longest curse applied, at least
		// 1.
		float longestTime = 1;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		// スペルカードの対象が存在するか。
		if (param.targets.Length > 0)
		{
			foreach (BattleActor target in param.targets)
			{
				// Truncating division with a floor of 5; caster INT 25 against target INT 20 gives
				// 12 + 2 = 14.
				int time = Mathf.Max(5, 12 + (param.caster.status.INT - target.status.INT) / 2);

				if (longestTime < time)
					longestTime = time;

				if (param.caster.isUnderControl)
					target.AddBuff<DebuffMishagujiSama>(param.caster, 0, time);
			}

			SoundManager.PlaySE(param.casterChar.specaFx[0].audio.clip);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(longestTime);
	}

	// スペルカードの発動。
	public static IEnumerator 洩矢の鉄の輪(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// targets[0] must be a party.
		PartyBehaviour target = (PartyBehaviour)param.targets[0];

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			target.position, Quaternion.LookRotation(param.direction));

		// The effect follows the target for as long as its first ParticleSystem's duration.
		float moveTime = specaFx.GetComponentInChildren<ParticleSystem>().main.duration;
		while (moveTime > 0)
		{
			// Only x and z follow the target; the effect keeps its own height.
			specaFx.transform.position = new Vector3(target.position.x,
				specaFx.transform.position.y, target.position.z);
			yield return null;
			moveTime -= Time.deltaTime;
		}
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator エレキテルの龍宮(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		// スペカの対象が存在するか。
		if (param.targets.Length > 0)
		{
			// The character index is read once and reused for each strike's network effect.
			int casterCharID = param.caster.GetCharIndex(param.casterChar);

			// Three strikes one second apart. Every client waits; only the controlling client
			// strikes.
			for (int i = 0; i < 3; i++)
			{
				if (param.caster.isUnderControl)
				{
					// The integer Random.Range excludes its upper bound, so every index can come
					// up, and the same target can be struck more than once.
					BattleActor target = param.targets[Random.Range(0, param.targets.Length)];
					// 220 plus three times the INT gap, never below 220. Caster INT 40 against 30
					// gives 250; caster 20 against 30 stays at 220.
					int damage = Mathf.Max(220, 220 + (param.caster.status.INT - target.status.INT) * 3);
					target.Damage(param.caster, damage, false);
					param.caster.InstantiateSpecaFxOverNetwork(
						casterCharID, 0, target.position, Quaternion.identity, true);
				}

				yield return new WaitForSeconds(1.0f);
			}

			// One more second after the last strike; with no targets the card waits 2.5 s instead.
			yield return new WaitForSeconds(1.0f);
		}
		else
		{
			yield return new WaitForSeconds(DefaultEffectTime);
		}

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 天女の檄雷(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;
		// Radius the ring expands toward; it also sets the camera offset.
		const float range = 30;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * range / 2);

		// Every actor, including the caster and its team.
		BattleActor[] debuffTargets = batman.allActors.ToArray();
		// Opposing actors, which take the strike damage.
		BattleActor[] damageTargets = debuffTargets.Where(t => t.teamID != param.caster.teamID).ToArray();
		// Same-team parties, which receive a distance-scaled ATK debuff.
		BattleActor[] killTargets = debuffTargets.Where(
			t => t.teamID == param.caster.teamID && t is PartyBehaviour).ToArray();

		// Applied at once on every client, before the wait and without a control check: palsy and
		// a 2.5 SPD debuff for 5 s on every actor.
		foreach (BattleActor target in debuffTargets)
		{
			target.AddBuff<DebuffPalsyModoki>(param.caster, 0, 5);
			target.AddBuff<DebuffSPD>(param.caster, 2.5f, 5);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		// ps = 0.5 / 1.5 * 46, about 15.33, and kp = -1/15.
		const float ps = 0.5f / 1.5f * 46;
		const float kp = -1f / 15f;
		float startTime = ps / range;
		float llerpTime = 0;

		while (llerpTime <= 1.5f)
		{
			// The loop ends at 1.5 s, below ps, so the first branch always holds. s = llerpTime /
			// 15.33 * 30, about 1.96 times llerpTime, peaking near 2.9. On the first frame s is 0.
			float s = llerpTime <= ps ? llerpTime / ps * range : 0;

			// A ring extending 3.5 on either side of radius s: actors whose distance from the
			// caster is within 3.5 of s get DebuffATK 5 for 2 s.
			foreach (BattleActor target in debuffTargets)
				if (param.caster.isUnderControl && s > 0 &&
					System.Math.Abs(s - (target.position - param.caster.position)
					.magnitude) < 3.5f)
				{
					target.AddBuff<DebuffATK>(param.caster, 5f, 2f);
				}

			// A narrower band of 3 decides who takes the strike damage.
			foreach (BattleActor target in damageTargets)
				if (param.caster.isUnderControl && s > 0 &&
					System.Math.Abs(s - (target.position - param.caster.position)
					.magnitude) < 3f)
				{
					// The ring strikes in the last 0.2 s of the loop.
					if (1.5f - llerpTime < 0.2f)
						target.Damage(param.caster, 18, false);
				}

			// A point check rather than a ring: same-team parties within 3.7 of the spot s ahead.
			// The value 2 * kp * s + 1 equals 1 - 2s/15, so s = 1.5 gives 0.8 and s = 0 gives 1.
			// This pass has no s > 0 test.
			foreach (BattleActor target in killTargets)
				if (param.caster.isUnderControl && (param.caster.position + param.direction * s - target.position).magnitude < 3.7f)
					target.AddBuff<DebuffATK>(param.caster, 2 * kp * s + 1, 2f);

			// Time advances after the yield, so the first frame runs with llerpTime 0.
			yield return null;
			llerpTime += Time.deltaTime;
		}
	}

	// スペルカードの発動。
	public static IEnumerator 雷雲棘魚(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// Reach of the probe for this card.
		const float range = 25;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * range / 2);
		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * 15, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		// ps = 0.5 / 1.5 * 25, about 8.33.
		const float ps = 0.5f / 1.5f * 25;

		if (param.caster.isUnderControl)
		{
			float startTime = ps / range;
			float llerpTime = 0;

			while (llerpTime <= 1.5f)
			{
				// llerpTime stays at or under 1.5, so s = llerpTime / 8.33 * 25 = 3 * llerpTime,
				// reaching 4.5.
				float s = llerpTime <= ps ? llerpTime / ps * range : 0;
				// At most one actor per frame, picked by GetPerson from the caster, the aim, the
				// current s and 5.
				BattleActor target = batman.GetPerson(param.caster, param.direction, s, 5);

				if (target != null)
				{
					// The SPD debuff is reapplied on every frame the probe finds someone, except
					// when s is 0.
					if (s != 0)
						target.AddBuff<DebuffSPD>(param.caster, 2.5f, 5f);

					// The probe strikes in the last 0.15 s of the loop.
					if (1.5f - llerpTime < 0.15f)
						target.Damage(param.caster, 33, false);
				}

				yield return null;
				llerpTime += Time.deltaTime;
			}
		}
	}

	// スペルカードの発動。
	public static IEnumerator 天地開闢プレス(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetPos((batman.outposts[param.caster.teamID, 0].position +
			batman.outposts[param.caster.teamID, 1].position +
			batman.outposts[param.caster.teamID, 2].position) / 3);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Created at the prefab's own pose; its BattleCallBack is queried below.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject);
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
			foreach (BattleActor target in batman.GetPeople(param.caster.teamID ^ 1,
				param.caster.position, speca.area.forward_distance,
				param.caster.absoluteForward, speca.area.width_radius))
			{
				// Actors for which the effect's BattleCallBack reports a running event on their
				// GameObject are skipped. The rest get SPD 2.5 for 20 s and a 2.5 s move debuff.
				if (specaFx.GetComponent<BattleCallBack>().IsRunningEvent(target.gameObject))
					continue;

				target.AddBuff<DebuffSPD>(param.caster, 2.5f, 20);
				target.AddDebuffMove(param.caster, 0, 2.5f);
			}
	}

	// スペルカードの発動。
	public static IEnumerator 緋想の剣(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets)
				for (int i = 0; i < 3; i++)
				{
					// Per target, three rounds 0.35 s apart of a 2.5 s SPD debuff and 47 damage,
					// one target after another.
					target.AddBuff<DebuffSPD>(param.caster, 2.5f, 2.5f);
					target.Damage(param.caster, 47, false);
					yield return new WaitForSeconds(0.35f);
				}
	}

	// スペルカードの発動。
	public static IEnumerator 仙人様のお説教(SpecaBehaviour speca, Params param)
	{
		// Float time, not truncated: INT 20 gives 11.67 s for both the debuff and the cooldown.
		float time = 5 + param.caster.status.INT / 3.0f;
		// Squared width radius, floored, passed as the debuff's value.
		int range = Mathf.FloorToInt(speca.area.width_radius * speca.area.width_radius);
		BattleCamera batcam = BattleManager.instance.battleCamera;
		PartyBehaviour target = (PartyBehaviour)param.targets[0];

		// カメラワーク。
		batcam.SetPos((param.caster.position + target.position) / 2);
		// The camera distance follows the target's distance field, plus 25.
		batcam.SetDistance(target.distance + 25);

		yield return new WaitForSeconds(0.25f);

		speca.SetCooldownTime(time);

		if (param.caster.isUnderControl)
			target.AddBuff<DebuffOsekkyou>(param.caster, range, time);

		GameObject speFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			target.position, Quaternion.identity);
	}

	// スペルカードの発動。
	public static IEnumerator 天狗颪(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(InstantCoolDown);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));

		// Runs on every client without a control check. Each enemy in the forward area gets SPD
		// value 0 for 3 s, 48 Blow damage, and a push along the aim of random length 30 to 40.
		foreach (BattleActor target in batman.GetPeople(
			param.caster.teamID ^ 1, param.caster.position, speca.area.forward_distance,
			param.caster.absoluteForward, speca.area.width_radius))
		{
			target.AddBuff<DebuffSPD>(param.caster, 0, 3);
			target.Damage(param.caster, 48, AttackType.Blow, false);
			target.Reborn(param.direction * UnityEngine.Random.Range(30f, 40f));
		}
	}

	// スペルカードの発動。
	public static IEnumerator 幻想風靡(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.identity);
		speca.SetCooldownTime(InstantCoolDown);
		// Parented after creation, so the effect follows the caster.
		specaFx.transform.parent = param.caster.transform;

		if (param.caster.isUnderControl)
		{
			int sqrRange = Mathf.FloorToInt(
				speca.area.width_radius * speca.area.width_radius);
			// BuffBoundary is attached to the effect object rather than to the caster, with the
			// squared radius and 16 s.
			BuffBoundary bounday = (BuffBoundary)specaFx.AddActorBuff<BuffBoundary>(param.caster, sqrRange, 16);
		}
	}

	// スペルカードの発動。
	public static IEnumerator ラピッドショット(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		const float range = 35;
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// The target is picked before the wait, within 35 units, with 15 as the other GetPerson
		// argument.
		BattleActor target = param.caster.GetPerson(param.direction, range, 15);

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(InstantCoolDown);

		GameObject specaFx = (GameObject)Object.Instantiate(
			param.casterChar.specaFx[0].gameObject, param.caster.position, Quaternion.identity);
		// Up to 40 hits of 13 damage, one per 0.125 s: at most 5 s and 520 damage.
		int count = 0;

		// With no target at cast time, no hits happen on this client.
		if (param.caster.isUnderControl && target != null)
			while (true)
			{
				// target != null uses Unity's object check, so a destroyed actor also ends the
				// loop.
				if (target != null && count < 40)
				{
					yield return new WaitForSeconds(0.125f);
					target.Damage(param.caster, 13, false);
					count++;
				}
				else
				{
					specaFx.transform.parent = null;
					// On exit the effect is released and its layer is set to 24.
					specaFx.SetLayerRecursive(24);
					break;
				}

				specaFx.transform.SetPosition(param.caster.position);

				// Squared distance is compared with 35 * 35 = 1225. Once the target is out of
				// reach a new one is picked, and a null result ends the loop on the next pass.
				if ((target.position - param.caster.position).sqrMagnitude > range * range)
					target = param.caster.GetPerson(param.direction, range, 15);
			}
	}

	// スペルカードの発動。
	public static IEnumerator 天狗サイコグラフィ(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// The effect moves for 1 s at forward_distance per second, so it travels one forward
		// distance past its spawn point.
		float time = 1f;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * speca.area.forward_distance,
			Quaternion.LookRotation(param.direction));
		Rigidbody rig = specaFx.GetComponentInChildren<Rigidbody>();
		Vector3 dist = param.direction * speca.area.forward_distance;

		speca.SetCooldownTime(InstantCoolDown);

		while (time > 0)
		{
			rig.velocity = dist;
			time -= Time.deltaTime;
			yield return null;
		}
	}

	// スペルカードの発動。
	public static IEnumerator イントゥデリリウム(SpecaBehaviour speca, Params param)
	{
		// Multiply before divide: INT 21 gives 15 + 105 / 7 = 30 seconds for the creature and the
		// cooldown.
		int time = 15 + param.caster.status.INT * 5 / 7;
		Vector3 effectPos = param.caster.position + param.direction * param.distance;
		Quaternion rot = Quaternion.LookRotation(param.direction);
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf, true);
		batcam.SetPos(effectPos);

		if (param.caster.isUnderControl)
		{
			SummonCreature(param, 0, effectPos, rot, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 元祖マスタースパーク(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(0.2f);

		int nowCharID = param.caster.GetCharIndex(param.casterChar);
		GameObject specaFx = null;

		// The beam object exists offline, or online only on the client where the caster has
		// partyID 0. Elsewhere specaFx stays null, and the damage loop still runs.
		if (!NetworkManager.isOnline)
			specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
				param.caster.position, Quaternion.identity);
		else if (param.caster.partyID == 0)
			specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
				param.caster.position, Quaternion.identity);

		if (specaFx != null)
		{
			specaFx.transform.parent = param.caster.transform;
			Vector3 pos = specaFx.transform.GetPosition();
			// Keeps the effect's x and z but sets its height to the caster's.
			specaFx.transform.SetPosition(new Vector3(pos.x, param.caster.position.y, pos.z));
		}

		float llerpTime = 0;
		// (5,0,0) turned by the aim rotation, that is 5 units to the right of the aim; only its x
		// component is used below.
		Vector3 lightWing = new Vector3(5, 0, 0);
		lightWing = Quaternion.LookRotation(param.direction) * lightWing;

		speca.SetCooldownTime(InstantCoolDown);

		// Every party and creature except the caster.
		BattleActor[] others = BattleManager.instance.allParties.OfType<BattleActor>()
			.Concat(BattleManager.instance.GetAllCreatures().OfType<BattleActor>())
			.Where(b => b != param.caster).ToArray();

		// For 2.5 s, every frame: team 0 hits actors at or beyond caster.x + lightWing.x, and team
		// 1 hits those at or below it. Damage is 16 per frame in the first 0.5 s, then 8. At 60
		// fps that is about 30 × 16 + 120 × 8 = 1440 per actor in range, and the total scales with
		// frame rate.
		while (llerpTime <= 2.5f)
		{
			foreach (BattleActor target in others)
			{
				if (param.caster.teamID == 0 && target.position.x >= param.caster.position.x + lightWing.x)
					target.Damage(param.caster, llerpTime < 0.5f ? 16 : 8, false);
				else if (param.caster.teamID == 1 && target.position.x <= param.caster.position.x + lightWing.x)
					target.Damage(param.caster, llerpTime < 0.5f ? 16 : 8, false);
			}

			llerpTime += Time.deltaTime;
			yield return null;
		}

		if (specaFx != null)
		{
			specaFx.transform.parent = null;
			// After the beam, the effect is released and given layer 300.
			specaFx.SetLayerRecursive(300);
		}
	}

	// スペルカードの発動。
	public static IEnumerator 天花無双(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);

		yield return new WaitForSeconds(0.4f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.identity);
		speca.SetCooldownTime(InstantCoolDown);

		// On the controlling client, the caster gets BuffTenkaMusou for 1.85 s.
		if (param.caster.isUnderControl)
			param.caster.AddBuff<BuffTenkaMusou>(param.caster, 0, 1.85f);
	}

	// スペルカードの発動。
	public static IEnumerator 三途川の仁王(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(1.25f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		ParticleSystem[] pss = specaFx.GetComponentsInChildren<ParticleSystem>();

		speca.SetCooldownTime(InstantCoolDown);

		// Spin time taken from the first ParticleSystem's duration.
		float moveTime = pss[0].main.duration;

		while (moveTime > 0)
		{
			foreach (ParticleSystem ps in pss)
				ps.transform.Rotate(new Vector3(0, Time.deltaTime * 270, 0));
			yield return null;
			moveTime -= Time.deltaTime;
		}

		// After the spin, on the controlling client, each living party of the other team gets a
		// move debuff of -30 for 2 s and 260 damage.
		foreach (PartyBehaviour target in BattleManager.instance.GetAllActiveParty())
			if (param.caster.isUnderControl)
				if (param.caster.teamID != target.teamID && target.isAlive)
				{
					target.AddDebuffMove(param.caster, -30, 2);
					target.Damage(param.caster, 260, false);
				}
	}

	// スペルカードの発動。
	public static IEnumerator 死者選別の鎌(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(0.3f);

		Vector3 pos;

		// Online the effect goes 25 units ahead; offline it goes on the first target, which must
		// then exist.
		if (NetworkManager.isOnline)
			pos = param.caster.position + param.direction * 25;
		else
			pos = param.targets[0].position;

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject, pos, Quaternion.identity);
		// Fixed 10 s cooldown.
		speca.SetCooldownTime(10);

		// Targets carrying, on themselves or their children, a BuffDarksideEmbodiment summoned by
		// this caster die. This pass has no control check.
		foreach (BattleActor target in param.targets.Where(t => EnumerableExtension.Contains(t.gameObject
			.GetComponentsInChildren<BuffDarksideEmbodiment>().Select(n => n.summoner), param.caster)))
			target.Die(param.caster);

		// On the controlling client, targets carrying the caster's BuffSanaKon die.
		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets.Where(t => EnumerableExtension.Contains(t
				.gameObject.GetComponentsInChildren<BuffSanaKon>().Select(n => n.summoner), param.caster)))
				target.Die(param.caster);

		// Then every BuffSanaKon and BuffDarksideEmbodiment on each target is destroyed, whoever
		// summoned it.
		if (param.caster.isUnderControl)
		{
			foreach (BattleActor target in param.targets)
			{
				foreach (BuffSanaKon buf in target.gameObject.GetComponentsInChildren<BuffSanaKon>())
					Object.Destroy(buf);
				foreach (BuffDarksideEmbodiment buf in target.gameObject.GetComponentsInChildren<BuffDarksideEmbodiment>())
					Object.Destroy(buf);
			}
		}
	}

	// スペルカードの発動。
	public static IEnumerator 浄玻璃の鏡(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// targets[0] must be a party.
		PartyBehaviour target = (PartyBehaviour)param.targets[0];

		// カメラワーク。
		batcam.SetPos((param.caster.position + target.position) / 2);
		batcam.SetDistance(target.distance + 25);

		yield return new WaitForSeconds(0.25f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			target.position + param.direction * 10, Quaternion.identity);

		if (param.caster.isUnderControl)
		{
			// Each actor that BattleRange returns from the caster, in the target's direction with
			// range 400 and absolute mode, is blinded for 16 s. The caster then gets its counter
			// buff for 16 s.
			foreach (BattleActor other in param.caster.BattleRange(target.direction, range: 400, absolute: true))
				other.AddBuff<BuffBlind>(param.caster, 0f, 16f);

			param.caster.AddBuff<BuffSpecaCounterKomachi>(param.caster, 0, 16);
		}

		yield return new WaitForSeconds(1.5f);

		// The 16 s cooldown is set 1.75 s after the cast.
		speca.SetCooldownTime(16f);
	}

	// スペルカードの発動。
	public static IEnumerator ラストジャッジメント(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		yield return new WaitForSeconds(1.0f);
	}

	// スペルカードの発動。
	public static IEnumerator 夢想封印(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;
		// Each projectile's damage window. It drains at twice real time, so it lasts 0.75 s.
		float time = 1.5f;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position);

		yield return new WaitForSeconds(DefaultEffectTime);

		// The cooldown comes from a constant of another card class.
		speca.SetCooldownTime(ReimuSpecaHakureiBarrier.InstantCoolDown);

		// Three volleys. In each, targets are handled one after another, each with its own
		// projectile.
		for (int i = 0; i < 3; i++)
			foreach (BattleActor target in param.targets)
			{
				GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
					param.caster.position, Quaternion.LookRotation(param.direction));
				Rigidbody rig = specaFx.GetComponentInChildren<Rigidbody>();
				// Direction to the target at spawn, at speed 40; the projectile does not steer
				// afterwards.
				Vector3 dist = target.position - param.caster.position;
				dist.Normalize();
				dist *= 40;

				while (time >= 0)
				{
					// 33 / 2 is integer division, giving 16 per frame with no control check. About
					// 45 frames at 60 fps give about 720 per volley, and the total depends on
					// frame rate.
					target.Damage(param.caster, 33 / 2, false);
					rig.velocity = dist;
					time -= Time.deltaTime * 2;
					yield return null;
				}

				yield return new WaitForSeconds(0.1f);
				// The timer is restored after a 0.1 s gap, ready for the next target.
				time = 1.5f;
			}
	}

	// スペルカードの発動。
	public static IEnumerator 博麗大結界(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		// (int)(8 + INT / 3.0f): INT 20 gives 14 seconds for the barrier and the cooldown.
		int time = (int)(8 + param.caster.status.INT / 3.0f);
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);
		batcam.SetPos(batman.outposts[param.caster.teamID, OutpostBehaviour.HomebaseID].position);

		// スペルカードの効果。
		if (param.caster.isUnderControl)
			foreach (OutpostBehaviour o in batman.AllOutposts(param.caster.teamID).Where(o => o.isAlive))
				o.AddBuff<BuffDaikekkai>(param.caster, 0, time);

		SoundManager.PlaySE(param.casterChar.specaFx[0].audio.clip);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 妖怪退治のエキスパート(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		Vector3 pos = param.caster.position;
		Quaternion rot = Quaternion.LookRotation(param.direction);
		// Uses the second prefab slot, created at once without a wait.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[1].gameObject, pos, rot);
		CircleBehaviour speFx = specaFx.GetComponent<CircleBehaviour>();

		// The circle's height is set to the caster's.
		speFx.position = new Vector3(speFx.position.x, param.caster.position.y, speFx.position.z);
		speca.SetCooldownTime(InstantCoolDown);

		yield return new WaitForSeconds(DefaultEffectTime);

		yield return new WaitForSeconds(0.5f);

		// Destroyed after 2.5 + 0.5 = 3 s.
		Object.Destroy(specaFx);
	}

	// スペルカードの発動。
	public static IEnumerator スターダストレヴァリエ(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		// On the controlling client, each target takes five Thunder hits of 45, 0.3 s apart, one
		// target after another: 1.5 s per target.
		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets)
				for (int i = 0; i < 5; i++)
				{
					target.Damage(param.caster, 45, AttackType.Thunder, false);
					yield return new WaitForSeconds(0.3f);
				}
	}

	// スペルカードの発動。
	public static IEnumerator 借りてくぜっ(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		int teamID = param.caster.teamID;
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		// The effect rides on the caster.
		specaFx.transform.parent = param.caster.transform;
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
		{
			int sqrRange = Mathf.FloorToInt(
				speca.area.width_radius * speca.area.width_radius);
			// BuffKaritekuZe with the squared width radius for 50 s.
			param.caster.AddBuff<BuffKaritekuZe>(param.caster, sqrRange, 50);
		}
	}

	// スペルカードの発動。
	public static IEnumerator マスタースパーク(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(0.2f);

		int nowCharID = param.caster.GetCharIndex(param.casterChar);
		GameObject specaFx = null;

		// Online, only the client where the caster's partyID is 0 creates the beam object; without
		// it, only the debuff and damage run.
		if (!NetworkManager.isOnline)
			specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
				param.caster.position, Quaternion.identity);
		else if (param.caster.partyID == 0)
			specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
				param.caster.position, Quaternion.identity);

		if (specaFx != null)
		{
			specaFx.transform.parent = param.caster.transform;
			Vector3 pos = specaFx.transform.GetPosition();
			specaFx.transform.SetPosition(new Vector3(pos.x, param.caster.position.y, pos.z));
		}

		float llerpTime = 0;
		Vector3 lightWing = new Vector3(5, 0, 0);
		lightWing = Quaternion.LookRotation(param.direction) * lightWing;

		speca.SetCooldownTime(InstantCoolDown);

		// A single 2.5 s move debuff on everyone in the area when the beam starts.
		foreach (BattleActor target in param.caster.BattleRange(
			param.caster.direction, speca.area.forward_distance,
			param.caster.absoluteForward, speca.area.width_radius))
			target.AddDebuffMove(param.caster, 0, 2.5f);

		while (llerpTime <= 2.5f)
		{
			// The range is evaluated again every frame from the caster's current place and facing.
			// Damage is 16 per frame for the first 0.5 s and 8 after.
			foreach (BattleActor target in param.caster.BattleRange(param.caster.direction, speca.area.forward_distance, param.caster.absoluteForward, speca.area.width_radius))
				target.Damage(param.caster, llerpTime < 0.5f ? 16 : 8, false);

			llerpTime += Time.deltaTime;
			yield return null;
		}

		if (specaFx != null)
		{
			specaFx.transform.parent = null;
			specaFx.SetLayerRecursive(300);
		}
	}

	// スペルカードの発動。
	public static IEnumerator ナイトバード(SpecaBehaviour speca, Params param)
	{
		// INT 21 gives 20 + 10 = 30 seconds for the buff and the cooldown.
		int time = 20 + param.caster.status.INT / 2;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf, true);

		if (param.caster.isUnderControl)
			param.caster.AddBuff<BuffNightBird>(param.caster, 0, time);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 大妖精の息吹(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Fixed 3.6 s cooldown, set before the effect.
		speca.SetCooldownTime(3.6f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));

		if (!param.caster.isUnderControl)
			yield break;

		// 60 ticks 0.05 s apart, 3 s in total; each living target takes 8 per tick, at most 480.
		for (int i = 0; i < 60; i++)
		{
			foreach (BattleActor target in param.targets)
				if (target.isAlive)
					target.Damage(param.caster, 8, false);

			yield return new WaitForSeconds(0.05f);
		}
	}

	// スペルカードの発動。
	public static IEnumerator アイシクルフォール(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		// One effect per frame, each 0.08 units further out. A forward distance of 20 takes 250
		// frames, about 4 s at 60 fps.
		for (float i = 0; i < speca.area.forward_distance;)
		{
			GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
				param.caster.position + param.direction * i, Quaternion.LookRotation(param.direction));
			i += 0.08f;
			yield return null;
		}

		// Then, on every client, a move debuff with value 2000 for 2.5 s on everything in the
		// caster's forward area.
		foreach (BattleActor target in param.caster.BattleRange(
			param.caster.direction, speca.area.forward_distance,
			param.caster.absoluteForward, speca.area.width_radius))
			target.AddDebuffMove(param.caster, 2000, 2.5f);

		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator あたいったら最強ね(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
		{
			int sqrRange = Mathf.FloorToInt(
				speca.area.width_radius * speca.area.width_radius);
			// BuffSaikyou with the squared width radius for 20 s.
			param.caster.AddBuff<BuffSaikyou>(param.caster, sqrRange, 20);
		}
	}

	// スペルカードの発動。
	public static IEnumerator 気を使う程度の能力(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (!param.caster.isUnderControl)
			yield break;

		// 40 ticks 0.1 s apart, 4 s in total; each living target takes 7 Fire damage per tick, at
		// most 280.
		for (int i = 0; i < 40; i++)
		{
			foreach (BattleActor target in param.targets)
				if (target.isAlive)
					target.Damage(param.caster, 7, AttackType.Fire, false);

			yield return new WaitForSeconds(0.1f);
		}
	}

	// スペルカードの発動。
	public static IEnumerator 極彩颱風(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// Dash time of the effect object.
		float time = 1.5f;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(0.3f);

		speca.SetCooldownTime(1.5f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance,
			Quaternion.LookRotation(param.direction));
		Rigidbody rig = specaFx.GetComponentInChildren<Rigidbody>();
		// This reduces to direction × SPD, so the effect moves at the caster's SPD for 1.5 s; SPD
		// 40 gives 60 units.
		Vector3 dist = (param.caster.position + param.direction *
			param.caster.status.SPD * 1.5f - param.caster.position) / time;

		if (!param.caster.isUnderControl)
			yield break;

		while (time >= 0)
		{
			rig.velocity = dist;
			time -= Time.deltaTime;
			yield return null;
		}

		// The caster drifts forward at 30% of its SPD until the check below stops it.
		param.caster.SetVelocity(param.direction * param.caster.status.SPD * 0.3f);
		// lastRot starts at 1 and refrect at false, so the first frame can never stop the dash.
		int lastRot = 1;
		bool refrect = false;

		while (true)
		{
			Vector3 pos1 = param.caster.position;
			yield return null;
			Vector3 pos2 = param.caster.position;
			// As in the phoenix dash, nowRot is minus the sign of the frame's x movement.
			int nowRot = System.Math.Sign(Vector3.Cross((pos2 - pos1).normalized, Vector3.forward).y);
			int sum = nowRot + lastRot;

			// From the second frame on, lastRot is cleared and then set to this frame's nowRot, so
			// each frame compares with the previous frame's value. On the second frame, sum still
			// uses the starting 1.
			if (refrect)
				lastRot = 0;

			// The dash stops on a moving frame whose nowRot is opposite to the previous one, or
			// when two moving frames in a row have no x movement.
			if (sum == 0 && refrect && pos1 != pos2)
			{
				param.caster.SetVelocity(new Vector3());
				break;
			}

			if (lastRot == 0)
				lastRot = nowRot;

			refrect = true;
		}
	}

	// スペルカードの発動。
	public static IEnumerator 小悪魔の悪戯(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (!param.caster.isUnderControl)
			yield break;

		// Each target is lifted 3 up and pushed 10 to 13 along the aim, five times 0.2 s apart,
		// before the next target starts.
		foreach (BattleActor target in param.targets)
			for (int i = 0; i < 5; i++)
			{
				target.Reborn(Vector3.up * 3 +
					param.direction.normalized * UnityEngine.Random.Range(10f, 13f));
				yield return new WaitForSeconds(0.2f);
			}
	}

	// スペルカードの発動。
	public static IEnumerator 賢者の石(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets)
				for (int i = 0; i < 6; i++)
				{
					// On the controlling client, each target takes six Obscuration hits of 45,
					// 0.35 s apart.
					target.Damage(param.caster, 45, AttackType.Obscuration, false);
					yield return new WaitForSeconds(0.35f);
				}
	}

	// スペルカードの発動。
	public static IEnumerator ロイヤルフレア(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (param.caster.isUnderControl)
		{
			BattleActor target = param.targets[0];
			// Damage equals the first target's INT, and only that target is hit.
			target.Damage(param.caster, target.status.INT, AttackType.Fire, false);
		}
	}

	// スペルカードの発動。
	public static IEnumerator ザワールド(SpecaBehaviour speca, Params param)
	{
		// Time is stopped while the clock effect stands: SpecaFxTheWorld keeps it 6.6 s and takes
		// 0.4 s to shrink away, both in battle time.
		const float TheWorldTime = 7;
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;
		// Enemy creatures and parties are gathered at cast time, before the wait.
		BattleActor[] enemyActors = batman.GetAllCreatures(param.caster.teamID ^ 1).OfType<BattleActor>()
			.Concat(batman.AllParties(param.caster.teamID ^ 1).OfType<BattleActor>()).ToArray();

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Fixed 24 s cooldown.
		speca.SetCooldownTime(24);

		SpecaFxTheWorld specaFx = ((GameObject)Object.Instantiate(param.casterChar.specaFx[0],
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction)))
			.GetComponentInChildren<SpecaFxTheWorld>();

		if (!param.caster.isUnderControl)
			yield break;

		// On the controlling client, each gathered enemy gets DebuffLunaClock for 7 s.
		foreach (BattleActor o in enemyActors)
			o.AddBuff<DebuffLunaClock>(param.caster, 0, TheWorldTime);
	}

	// スペルカードの発動。
	public static IEnumerator 夜霧の幻影殺人鬼(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * 23, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (!param.caster.isUnderControl)
			yield break;

		foreach (BattleActor target in param.targets)
		{
			// Each target takes 111 damage and 4 s of silence.
			target.Damage(param.caster, 111, false);
			target.AddBuff<DebuffSilence>(param.caster, 0, 4.0f);
		}
	}

	// スペルカードの発動。
	public static IEnumerator メイドのたしなみ(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		// Float time: INT 20 gives 15.67 s. The cooldown is set before the camera work.
		float time = 9 + param.caster.status.INT / 3.0f;
		BattleCamera batcam = batman.battleCamera;
		speca.SetCooldownTime(time);
		// Direction from the caster toward its own team's outpost.
		Vector3 backVector = param.caster.ToDirection(batman.GetOutpost(param.caster.teamID));

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + backVector * speca.area.forward_distance / 2, Quaternion.LookRotation(backVector));
		ParticleSystem clock = specaFx.GetComponent<ParticleSystem>();

		if (!param.caster.isUnderControl)
			yield break;
		param.caster.AddBuff<BuffMaidsModesty>(param.caster, 0, time);
	}

	// スペルカードの発動。
	public static IEnumerator 吸血鬼のカリスマ(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance * 3 / 4, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (!param.caster.isUnderControl)
			yield break;

		// On the controlling client, each target gets DebuffATK 15 for 2 s.
		foreach (BattleActor target in param.targets)
			target.AddBuff<DebuffATK>(param.caster, 15.0f, 2.0f);
	}

	// スペルカードの発動。
	public static IEnumerator スピアザグングニル(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		Vector3 effPos = param.caster.position + param.direction * param.distance / 2;
		Quaternion effRot = Quaternion.LookRotation(param.direction);

		// Offline the effect is also created locally; the network call follows on every client.
		if (!NetworkManager.isOnline)
			Object.Instantiate(param.casterChar.specaFx[0].gameObject, effPos, effRot);

		param.caster.InstantiateSpecaFxOverNetwork(
			param.caster.GetCharIndex(param.casterChar), 0, effPos, effRot, true);

		if (param.caster.isUnderControl)
			param.caster.AddBuff<BuffGungnir>(param.caster, 0, 45f);

		speca.SetCooldownTime(21);
	}

	// スペルカードの発動。
	public static IEnumerator 不夜城レッド(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + 23 * param.direction, Quaternion.LookRotation(param.direction));
		CircleBehaviour cBehav = specaFx.GetComponent<CircleBehaviour>();
		cBehav.Delete(2.55f);
		// Speed 25 along the aim; over the 2.55 s passed to Delete that covers 63.75 units.
		cBehav.speed = param.direction * 25;
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator そして誰もいなくなるか(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject endWorldTrap = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.identity);
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 遊んでくれるの(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Fixed 17 s cooldown, set before the effect.
		speca.SetCooldownTime(17);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		SpecaFxAsonde asonde = specaFx.GetComponent<SpecaFxAsonde>();
		// The effect flies at 42 units per second along the aim, with time 2.7.
		asonde.speed = param.direction * 42;
		asonde.time = 2.7f;

		// The thrown effect ties the caster to the first enemy party it reaches, and stays with the tether.
		while (asonde)
		{
			// 1 - teamID picks the other team for IDs 0 and 1. The first selectable enemy party
			// within width_radius of the effect becomes the victim. The loop also ends once the
			// effect object is gone.
			PartyBehaviour victim = BattleManager.instance.AllParties(1 - param.caster.teamID).FirstOrDefault(
				p => p.IsSelectable(param.caster.teamID) && (p.position - specaFx.transform.position).magnitude < speca.area.width_radius);

			if (victim)
			{
				// The effect stops and is bound to the caster and the victim for 17 s.
				asonde.speed = Vector3.zero;
				asonde.time = 0;
				asonde.Initialize(param.caster, victim, 17);
				yield break;
			}

			yield return null;
		}
	}

	// スペルカードの発動。
	public static IEnumerator 客星の明るすぎる夜(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistHigh);

		yield return new WaitForSeconds(DefaultEffectTime);

		// A cast by hand puts the charging buff on the caster. The cast the buff fires once charged
		// finds it there, and ends it after the star has fallen.
		BuffSanaMeteor buf = param.caster.FindBuff<BuffSanaMeteor>();
		// Records whether the buff was already present when the card resolved.
		bool isCharged = buf;

		// A hand cast on the controlling client adds the buff with value 0 and reads it back.
		if (!buf && param.caster.isUnderControl)
		{
			param.caster.AddBuff<BuffSanaMeteor>(param.caster, 0);
			buf = param.caster.FindBuff<BuffSanaMeteor>();
		}

		// Fixed 30 s cooldown.
		speca.SetCooldownTime(30);

		// The star lands half the forward distance ahead.
		Vector3 pos = param.caster.position + param.direction * speca.area.forward_distance / 2;
		// A random yaw of 0 to 359 (integer Range) is applied to the aim before LookRotation.
		Quaternion rot = Quaternion.LookRotation(Quaternion.Euler(0, UnityEngine.Random.Range(0, 360), 0) * (param.direction * 20));
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject, pos, rot);

		bool casterReached = false;

		float llerpTime = 0;

		// Ten seconds of checks; time advances after each frame's yield.
		while (llerpTime <= 10)
		{
			Vector3 pos1;

			// Offline, or on the controlling client, the check follows the effect's live position;
			// observers use the fixed landing point.
			if (!NetworkManager.isOnline)
				pos1 = specaFx.transform.GetPosition();
			else if (param.caster.isUnderControl)
				pos1 = specaFx.transform.GetPosition();
			else
				pos1 = pos;

			// An actor counts when it is alive and within 7.5 units of that point.
			System.Func<BattleActor, bool> criteria = a => (a.position - pos1).magnitude < 7.5f && a.isAlive;

			// Same-team parties other than the caster's own partyID take 175 and die, for as long
			// as the star has not yet reached the caster.
			foreach (BattleActor target in batman.GetAllActiveParty().Where(
				a => a is PartyBehaviour && a.teamID == param.caster.teamID && a.partyID != param.caster.partyID))
				if (criteria(target) && !casterReached)
				{
					target.Damage(param.caster, 175, false);
					target.Die(param.caster);
				}

			// Observers only run the friendly pass, then wait a frame.
			if (!param.caster.isUnderControl)
			{
				yield return null;
				llerpTime += Time.deltaTime;
				continue;
			}

			// Enemy parties and outposts; this part needs buf to be present.
			foreach (BattleActor target in batman.GetAllActiveParty().Where(
				a => (a is PartyBehaviour || a is OutpostBehaviour) && a.teamID != param.caster.teamID))
			{
				if (buf && criteria(target))
				{
					// Targets facing the same direction value as the caster also get
					// DebuffStatusEcneica 175 for 5 s.
					if (target.direction == param.caster.direction)
						target.AddBuff<DebuffStatusEcneica>(param.caster, 175, 5);

					// Parties die outright, while outposts take 175 damage.
					if (target is PartyBehaviour)
						target.Die(param.caster);
					else
						target.Damage(param.caster, 175, false);
				}
			}

			// Once the star comes within 7.5 units of the living caster, the same-team pass stops
			// for the rest of the cast.
			if (criteria(param.caster))
				casterReached = true;

			yield return null;
			llerpTime += Time.deltaTime;
		}

		if (isCharged && param.caster.isUnderControl)
			param.caster.DismissBuff(buf);
	}

	// スペルカードの発動。
	public static IEnumerator リンガリングコールド(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// Float: INT 18 gives 18 s, which is both the cooldown and the loop's countdown.
		float llerpTime = 12 + param.caster.status.INT / 3.0f;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(llerpTime);
		// HP baseline for the first comparison.
		int lastHP = param.caster.currentHP;

		while (llerpTime >= 0)
		{
			// HP is read before the yield, so each comparison is between the readings taken at the
			// start of consecutive passes.
			int nowHP = param.caster.currentHP;
			// The effect is kept at the aim point in front of the caster every frame.
			specaFx.transform.position = param.caster.position + param.direction * param.distance;
			llerpTime -= Time.deltaTime;
			yield return null;

			// Observers keep the effect moving but skip the HP logic and never update lastHP.
			if (!param.caster.isUnderControl)
				continue;

			// Nothing happens while the caster stays at or below 0 HP across both readings.
			if (lastHP <= 0 && nowHP <= 0)
				continue;
			else if (lastHP > nowHP)
			{
				// Any HP loss, however small, makes each target within param.distance of the
				// caster take 35; any gain heals each of them by 8.
				foreach (BattleActor target in param.targets.Where(t =>
					Vector3.Distance(param.caster.position, t.position) <= param.distance))
					target.Damage(param.caster, 35, false);
			}
			else if (lastHP < nowHP)
			{
				foreach (BattleActor target in param.targets.Where(t =>
					Vector3.Distance(param.caster.position, t.position) <= param.distance))
					target.Heal(param.caster, 8);
			}

			lastHP = nowHP;
		}
	}

	// スペルカードの発動。
	public static IEnumerator コールドスナップ(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// INT 21 gives 20 + 105 / 7 = 35 seconds for the boundary and the cooldown.
		int time = 20 + param.caster.status.INT * 5 / 7;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);

		// スペルカードの効果。
		if (param.caster.isUnderControl)
		{
			int sqrRange = Mathf.FloorToInt(
				Mathf.Pow(speca.area.width_radius, 2));
			param.caster.AddBuff<BuffColdsnapBoundary>(param.caster, sqrRange, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 式走る(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject fx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * param.distance, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		if (!param.caster.isUnderControl)
			yield break;

		// People from GetPeople(0) and GetPeople(1), covering both teams; each one without
		// BuffArsonist gets DebuffLethalBurns for 5 s.
		foreach (PartyBehaviour target in BattleManager.instance.GetPeople(0)
			.Concat(BattleManager.instance.GetPeople(1)).Where(t => t.FindBuff<BuffArsonist>() == null))
			target.AddBuff<DebuffLethalBurns>(param.caster, 0, 5);
	}

	// スペルカードの発動。
	public static IEnumerator 飛翔毘沙門天(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.identity);
		// Push of 600 along the aim; the flag is true on observers.
		param.caster.AddVeryTimedDebuffMove(param.direction * 600, !param.caster.isUnderControl);
		// Homing lasts height / 600 * 2.5 seconds; a collider height of 120 gives 0.5 s.
		param.caster.AddActorBuff<BuffBoundHoming>(param.caster, 0, speca.colliderHack.height / 600 * 2.5f);
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 七色の人形(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		// INT 20 gives 25 + 5 = 30 seconds of creature lifetime.
		int time = 25 + param.caster.status.INT / 4;
		Vector3 effectPos = param.caster.position + param.direction * param.distance;
		Quaternion rot = Quaternion.LookRotation(param.direction);

		// カメラワーク。
		batcam.SetDistance(CamDistSelf, true);
		batcam.SetPos(effectPos);

		if (param.caster.isUnderControl)
		{
			SummonCreature(param, 0, effectPos, rot, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);
	}

	/// <summary>
	/// Summons the creature for a fixed 25 s, which is also the cooldown; INT plays no part.
	/// </summary>
	public static IEnumerator アーティフルサクリファイス(SpecaBehaviour speca, Params param)
	{
		int time = 25;
		Vector3 effectPos = param.caster.position + param.direction * param.distance;
		Quaternion rot = Quaternion.LookRotation(param.direction);
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf, true);
		batcam.SetPos(effectPos);

		if (param.caster.isUnderControl)
		{
			SummonCreature(param, 0, effectPos, rot, time);
		}

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 春を告げる程度の能力(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		// Each target takes 15 damage once per entry of the five-entry array, all in the same
		// frame: 75 in total.
		if (param.caster.isUnderControl)
			foreach (BattleActor target in param.targets)
				foreach (Character cha in new Character[]
				{
					Character.shou, Character.shou, Character.kogasa,
					Character.kogasa2, Character.byakuren
				})
					target.Damage(param.caster, 15, false);
	}

	/// <summary>
	/// Shared performance for three cards. After the effect time it spawns the music effect and
	/// waits 0.85 s. Then every 1/16 s it picks the same-team party or creature nearest the aim
	/// point and calls action with a level that rises over the first notes. The callers forward its
	/// yields, so its waits run inside their coroutines.
	/// </summary>
	private static IEnumerator ApplyMusicEffect(
		SpecaBehaviour speca, Params param, System.Action<BattleActor, int> action)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		batcam.SetDistance(CamDistSelf);
		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject fx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		MusicTimer timer = fx.GetComponent<MusicTimer>();

		// The effect's TimedRotation is given the caster.
		fx.GetComponent<TimedRotation>().caster = param.caster;

		float 演奏開始 = 0.85f;
		// The performance ends at four paces of the timer.
		float 演奏終了 = (float)timer.pace * 4;
		float 演奏間隔 = 1f / 16f;

		yield return new WaitForSeconds(演奏開始);

		if (param.caster.isUnderControl)
		{
			// 演奏開始。
			timer.PrepareSoundPlayer();

			// 始まる前に演奏者を指定する。
			BattleActor caster = param.caster;
			System.Func<BattleActor, bool> criteria = target =>
				target is PartyBehaviour &&
				target.teamID == param.caster.teamID;
			System.Collections.Generic.IEnumerable<BattleActor> partyMembers =
				BattleManager.instance.allParties
					.OfType<BattleActor>()
					.Where(criteria)
				.Concat(
					BattleManager.instance.GetAllCreatures()
					.OfType<BattleActor>()
					.Where(criteria)
				);

			// There are ceil((end - 0.85) * 16) notes: a pace of 2 gives (8 - 0.85) × 16 = 114.4,
			// so 115 notes. The caster starts as the previous target, but no chord fires on the
			// first note.
			BattleActor target = caster;

			// 効果音を鳴らす。
			for (int i = 0; i < (演奏終了 - 演奏開始) / 演奏間隔; i++)
			{
				// マトリョーシカ対策に前回ターゲットの上に生成する。
				if (i != 0)
				{
					// The chord is fired at the previous target's position and parented to it.
					Vector3 loc = target.position;
					if (target is MatryoshkaBehaviour)
						loc.y += 3.0f;
					(SpecaFxChord.Fire(param.caster.GetCharIndex(param.casterChar), loc)).transform.parent = target.transform;
				}

				// バフをかける。
				yield return new WaitForSeconds(演奏間隔);
				// Picks the member nearest the aim point by straight distance. The query is
				// deferred, so new or removed members and current positions count each time; First
				// throws if nothing matches.
				target = partyMembers.OrderBy(
					p => (
						p.position -
						(
							param.caster.position +
							param.direction * param.distance
						)
					).magnitude
				).First();
				// Clamp(i − 1, 0, 3) gives level 0 for the first two notes, 1 for the third, 2 for
				// the fourth and 3 from then on.
				action(target, Mathf.Clamp(i - 1, 0, 3));
			}
		}
	}

	// スペルカードの発動。
	public static IEnumerator グァルネリデルジェス(SpecaBehaviour speca, Params param)
	{
		// An int here: INT 14 gives 7 + 70 / 7 = 17 s, used for every buff and for the cooldown.
		var time = 7 + param.caster.status.INT * 5 / 7;
		IEnumerator coroutine = ApplyMusicEffect(speca, param, (target, level) =>
		{
			// Level 3, from the fifth note on, grants BuffGuarneri; level 2 gives ATK 6, and
			// levels 0 and 1 give ATK 3.
			if (level >= 3)
				target.AddBuff<BuffGuarneri>(param.caster, 0, time);
			else if (level == 2)
				target.AddBuff<BuffATK>(param.caster, 6, time);
			else
				target.AddBuff<BuffATK>(param.caster, 3, time);
		});
		// Steps the shared routine and yields whatever it yields, so its waits happen here; the
		// cooldown follows the whole performance.
		while (coroutine.MoveNext())
			yield return coroutine.Current;

		speca.SetCooldownTime(time);
	}
	/// <summary>
	/// Same performance as the ATK card but with absorb buffs: 10 below level 2, 15 at level 2, and
	/// BuffHinoPhantasm at level 3.
	/// </summary>
	public static IEnumerator ヒノファンタズム(SpecaBehaviour speca, Params param)
	{
		var time = 7 + param.caster.status.INT * 5 / 7;
		IEnumerator coroutine = ApplyMusicEffect(speca, param, (target, level) =>
		{
			if (level >= 3)
				target.AddBuff<BuffHinoPhantasm>(param.caster, 0, time);
			else if (level == 2)
				target.AddBuff<BuffAbsorb>(param.caster, 15, time);
			else
				target.AddBuff<BuffAbsorb>(param.caster, 10, time);
		});
		while (coroutine.MoveNext())
			yield return coroutine.Current;

		speca.SetCooldownTime(time);
	}

	/// <summary>
	/// Healing version: level 3 heals 250 with true as the flag and adds BuffFazioli; level 2 heals
	/// 150 and adds regeneration 15; lower levels add regeneration only.
	/// </summary>
	public static IEnumerator ファツィオーリ冥奏(SpecaBehaviour speca, Params param)
	{
		var time = 7 + param.caster.status.INT * 5 / 7;
		IEnumerator coroutine = ApplyMusicEffect(speca, param, (target, level) =>
		{
			if (level >= 3)
			{
				target.Heal(param.caster, 250, true);
				target.AddBuff<BuffFazioli>(param.caster, 0, time);
			}
			else if (level == 2)
			{
				target.Heal(param.caster, 150, false);
				target.AddBuff<BuffRegene>(param.caster, 15, time);
			}
			else
				target.AddBuff<BuffRegene>(param.caster, 15, time);
		});
		while (coroutine.MoveNext())
			yield return coroutine.Current;

		speca.SetCooldownTime(time);
	}

	// スペルカードの発動。
	public static IEnumerator 斬れぬものなどあんまり無い(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		// Given targets each take 50 on every client, with no control check. With no targets, the
		// controlling client hits its forward area instead.
		if (param.targets.Length > 0)
			foreach (BattleActor target in param.targets)
				target.Damage(param.caster, 50, false);
		else
		{
			if (param.caster.isUnderControl)
				foreach (BattleActor target in param.caster.BattleRange(
					param.caster.direction, speca.area.forward_distance,
					param.caster.absoluteForward, speca.area.width_radius))
					target.Damage(param.caster, 50, false);
		}
	}

	// スペルカードの発動。
	public static IEnumerator 未来永劫斬(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 閃々散華(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = batman.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 完全なる墨染の桜(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		// The effect is placed half the forward distance ahead, and its CircleBehaviour is given 6
		// for Delete.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * speca.area.forward_distance / 2,
			Quaternion.LookRotation(param.direction));
		CircleBehaviour speFx = specaFx.GetComponent<CircleBehaviour>();
		speFx.Delete(6);
		speca.SetCooldownTime(InstantCoolDown);
	}

	// スペルカードの発動。
	public static IEnumerator 反魂蝶(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		// The effect sits 13 units ahead and 2.5 below along the caster's up axis, then is
		// parented so it rides with the dash.
		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position + param.direction * 13 - param.caster.transform.up * 2.5f,
			Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);
		specaFx.transform.parent = param.caster.transform;

		// Second effect 23 units ahead. It stays in place on the controlling client and is made to
		// follow the caster on observers.
		GameObject spe2 = (GameObject)Object.Instantiate(param.casterChar.specaFx[1].gameObject,
			param.caster.position + param.direction * 23, Quaternion.LookRotation(param.direction));
		// Push of 1300 along the aim, followed by homing for 12 / 1300, about 0.0092 s, and
		// DebuffPainting for 15 s.
		param.caster.AddVeryTimedDebuffMove(param.direction * 1300);
		param.caster.AddActorBuff<BuffBoundHoming>(param.caster, 0, 12 / 1300f);
		param.caster.AddActorBuff<DebuffPainting>(param.caster, 0, 15);
		int time = 0;

		if (param.caster.isUnderControl)
			while (true)
			{
				// Each frame, for enemy parties within 20 units: 30 damage, then 31 hits (time 0
				// to 30) of random 10 to 59 Cut damage in the same frame, about 1100 on average.
				foreach (BattleActor target in BattleManager.instance
					.AllParties(param.caster.teamID ^ 1))
					if ((param.caster.position - target.position).magnitude <= 20f)
					{
						target.Damage(param.caster, 30, false);
						time = 0;

						while (time <= 30)
						{
							target.Damage(param.caster,
								UnityEngine.Random.Range(10, 60), AttackType.Cut, false);
							time++;
						}

						// Releasing the effect is what ends the loop after this frame's yield; its
						// layer becomes 24.
						specaFx.transform.parent = null;
						specaFx.SetLayerRecursive(24);
					}

				yield return null;

				// The loop ends once the effect no longer rides on the caster (the party's own
				// children stay).
				if (specaFx.transform.parent != param.caster.transform)
					break;
			}
		else
			while (true)
			{
				// Observers move the second effect onto the caster each frame, facing the aim.
				spe2.transform.position = param.caster.position;
				spe2.transform.rotation = Quaternion.LookRotation(param.direction);

				yield return null;

				// Non-controlling clients just make the second effect follow the caster, until the
				// effect leaves the caster in the same way.
				if (specaFx.transform.parent != param.caster.transform)
				{
					Object.Destroy(spe2);
					break;
				}
			}
	}

	// スペルカードの発動。
	public static IEnumerator 八千万枚護摩(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);
		batcam.SetPos(param.caster.position + param.direction * param.distance);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.LookRotation(param.direction));
		speca.SetCooldownTime(InstantCoolDown);

		// Enemy parties one after another: an SPD debuff, then 17 damage every 0.2 s until i
		// passes 2.4, about 2.4 s per party.
		if (param.caster.isUnderControl)
			foreach (BattleActor target in BattleManager.instance.GetAllActiveParty(
				param.caster.teamID ^ 1))
			{
				target.AddBuff<DebuffSPD>(param.caster, 2.5f, 2.5f);

				for (float i = 0; i <= 2.4f;)
				{
					yield return new WaitForSeconds(0.2f);
					i += 0.2f;

					// A destroyed party ends its ticks early, and the next party begins.
					if (target != null)
						target.Damage(param.caster, 17, false);
					else
						break;
				}
			}
	}

	// スペルカードの発動。
	public static IEnumerator プリンセス天狐(SpecaBehaviour speca, Params param)
	{
		BattleManager batman = BattleManager.instance;
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.identity);
		specaFx.transform.parent = param.caster.transform;
		speca.SetCooldownTime(InstantCoolDown);


		// Squared width radius, floored.
		int sqrRange = Mathf.FloorToInt(
			speca.area.width_radius * speca.area.width_radius);
		// The buff is added to the effect object and then initialised again with the same caster,
		// range and 18 s; there is no control check.
		BuffGensokyoYukariStyle bounday = (BuffGensokyoYukariStyle)specaFx.AddActorBuff<BuffGensokyoYukariStyle>(
			param.caster, sqrRange, 18);
		bounday.Initialize(param.caster, sqrRange, 18);
	}

	// スペルカードの発動。
	public static IEnumerator 弾幕結界(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistSelf);

		yield return new WaitForSeconds(0.25f);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.identity);
		specaFx.transform.parent = param.caster.transform;
		speca.SetCooldownTime(InstantCoolDown);

		int sqrRange = Mathf.FloorToInt(
			speca.area.width_radius * speca.area.width_radius);
		if (param.caster.isUnderControl)
			param.caster.AddBuff<BuffDanmakuKekkai>(param.caster, sqrRange, 18);

		// Enemies in the forward area take 58 on every client.
		foreach (BattleActor target in param.caster.BattleRange(
			param.caster.direction, speca.area.forward_distance,
			param.caster.absoluteForward, speca.area.width_radius))
			if (target.teamID != param.caster.teamID)
				target.Damage(param.caster, 58, false);
	}

	// スペルカードの発動。
	public static IEnumerator 八雲紫の神隠し(SpecaBehaviour speca, Params param)
	{
		PartyBehaviour target = (PartyBehaviour)param.targets[0];
		BattleCamera batcam = BattleManager.instance.battleCamera;

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.identity);
		speca.SetCooldownTime(InstantCoolDown);

		if (!param.caster.isUnderControl)
			yield break;

		// On the controlling client, the first target, which must be a party, is frozen for 1 s
		// and made sleepy for 3.5 s.
		target.AddVeryTimedFreeze(param.caster, 1.0f);
		target.AddBuff<DebuffSleepy>(param.caster, 0, 3.5f);
	}

	// スペルカードの発動。
	public static IEnumerator ミッシングパワー(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;

		// カメラワーク。
		batcam.SetDistance(CamDistWide);
		batcam.SetPos(param.caster.position);

		yield return new WaitForSeconds(DefaultEffectTime);

		GameObject specaFx = (GameObject)Object.Instantiate(param.casterChar.specaFx[0].gameObject,
			param.caster.position, Quaternion.identity);
		speca.SetCooldownTime(InstantCoolDown);

		if (!param.caster.isUnderControl)
			yield break;

		int sqrRange = Mathf.FloorToInt(
			speca.area.width_radius * speca.area.width_radius);
		// BuffMissingPower with the squared radius for 16 s; enemies in the forward area then spin
		// for 8 s.
		param.caster.AddBuff<BuffMissingPower>(param.caster, sqrRange, 16);

		foreach (BattleActor target in param.caster.BattleRange(
			param.caster.direction, speca.area.forward_distance,
			param.caster.absoluteForward, speca.area.width_radius))
			if (target.teamID != param.caster.teamID)
				target.AddBuff<DebuffRaceSpin>(param.caster, 0, 8);
	}

	// スペルカードの発動。
	public static IEnumerator 百万同一鬼(SpecaBehaviour speca, Params param)
	{
		BattleCamera batcam = BattleManager.instance.battleCamera;
		Vector3 pos = param.caster.position + param.direction * param.distance;

		// カメラワーク。
		batcam.SetDistance(CamDistWide, true);
		batcam.SetPos(pos);

		// The trap lives 4 s, and the cooldown stays short.
		if (param.caster.isUnderControl)
			SetupTrap(param, 0, pos, Quaternion.identity, 4f);

		yield return new WaitForSeconds(DefaultEffectTime);

		speca.SetCooldownTime(InstantCoolDown);
	}
}
