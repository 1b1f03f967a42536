/*
 * Static effect routines, each driven by an OnmyoData whose param1, param2 and fxPrefab they read.
 * The per-actor methods attach a buff component to one target, or for 撃滅 to that party's outpost,
 * and initialize it with param1. The team-wide methods are iterators: they pick one team's
 * parties, spawn fxPrefab at each, apply the effect only where isUnderControl is true, play the
 * prefab's clip once, then wait. Their bodies run only when stepped, for example as coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public static class OnmyoEffects
{
	/// <summary>
	/// Seconds each team-wide routine waits after its effect before it finishes.
	/// </summary>
	const float DefaultEffectTime = 1.5f;
	
	// 勇武
	public static void 勇武 (BattleActor target, OnmyoData data)
	{
		target.gameObject.AddComponent<Buff勇武> ().Initialize (null, null, data.param1);
	}
	
	// 堅牢
	public static void 堅牢 (BattleActor target, OnmyoData data)
	{
		target.gameObject.AddComponent<Buff堅牢> ().Initialize (null, null, data.param1);
	}
	
	// 叡智
	public static void 叡智 (BattleActor target, OnmyoData data)
	{
		target.gameObject.AddComponent<Buff叡智> ().Initialize (null, null, data.param1);
	}

	// 機先
	public static void 機先 (BattleActor target, OnmyoData data)
	{
		target.gameObject.AddComponent<Buff機先> ().Initialize (null, null, data.param1);
	}
	
	// 捷疾
	public static void 捷疾 (BattleActor target, OnmyoData data)
	{
		target.gameObject.AddComponent<Buff捷疾> ().Initialize (null, null, data.param1);
	}
	
	// 撃滅
	public static void 撃滅 (BattleActor target, OnmyoData data)
	{
		OutpostBehaviour outpost = BattleManager.instance.outposts [target.teamID, target.partyID];
		// The Unity bool test skips a missing or destroyed outpost, and an outpost that already
		// holds Buff撃滅 gets no second copy.
		if (outpost && outpost.isAlive && !outpost.GetComponent<Buff撃滅> ()) {
			// Both params are packed into one value: param1 30 and param2 2 give 30 + 200 = 230.
			outpost.gameObject.AddComponent<Buff撃滅> ().Initialize (null, null, data.param1 + data.param2 * 100);
		}
	}
		
	// 康寧
	public static void 康寧 (BattleActor target, OnmyoData data)
	{
		target.gameObject.AddComponent<Buff康寧> ().Initialize (null, null, data.param1);
	}
	
	// 三宝荒神
	public static IEnumerator 三宝荒神 (int teamID, OnmyoData data)
	{
		int effected = 0;
		// Targets the other team (1 - teamID turns 0 into 1 and 1 into 0), filtered by isAlive
		// where the other routines filter by !isDead.
		foreach (PartyBehaviour party in BattleManager.instance.AllParties(1-teamID).Where(p => p.isAlive)) {
			effected++;
			
			// ダメージ演出
			Object.Instantiate (data.fxPrefab, party.position, Quaternion.identity);
			
			// 敵がコントロールしていたらダメージを与える
			if (party.isUnderControl) {
				// param1 is a percentage of max HP, rounded up: maxHP 333 and param1 10 give 33.3,
				// so 34.
				int damage = Mathf.CeilToInt (party.maxHP * 0.01f * data.param1);
				party.Damage (party, damage, false);
			}
		}
		// The clip plays once for the whole team rather than per party, and is skipped when no
		// party matched.
		if (effected>0) SoundManager.PlaySE (data.fxPrefab.audio.clip);
		yield return new WaitForSeconds (DefaultEffectTime);
	}

	// 炎帝
	public static IEnumerator 炎帝 (int teamID, OnmyoData data)
	{
		int effected = 0;
		foreach (PartyBehaviour party in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead)) {
			effected++;
			
			// 召喚演出
			Object.Instantiate (data.fxPrefab, party.position, Quaternion.identity);
			
			// 攻撃力補正
			if (party.isUnderControl) party.AddBuff<BuffATK> (null, data.param2, data.param1);
		}
		if (effected>0) SoundManager.PlaySE (data.fxPrefab.audio.clip);
		yield return new WaitForSeconds (DefaultEffectTime);
	}
	
	// 蒼帝
	public static IEnumerator 蒼帝 (int teamID, OnmyoData data)
	{
		int effected = 0;
		foreach (PartyBehaviour party in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead)) {
			effected++;
			
			// 召喚演出
			Object.Instantiate (data.fxPrefab, party.position, Quaternion.identity);
			
			// HP吸収付与
			if (party.isUnderControl) party.AddBuff<BuffAbsorb> (null, data.param2, data.param1);
		}
		if (effected>0) SoundManager.PlaySE (data.fxPrefab.audio.clip);
		yield return new WaitForSeconds (DefaultEffectTime);
	}

	// 玄帝
	public static IEnumerator 玄帝 (int teamID, OnmyoData data)
	{
		int effected = 0;
		foreach (PartyBehaviour party in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead)) {
			effected++;
			
			// 召喚演出
			Object.Instantiate (data.fxPrefab, party.position, Quaternion.identity);
			
			// 知力補正
			if (party.isUnderControl) party.AddBuff<BuffINT> (null, data.param2, data.param1);
		}
		if (effected>0) SoundManager.PlaySE (data.fxPrefab.audio.clip);
		yield return new WaitForSeconds (DefaultEffectTime);
	}

	// 白帝
	public static IEnumerator 白帝 (int teamID, OnmyoData data)
	{
		int effected = 0;
		foreach (PartyBehaviour party in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead)) {
			effected++;
			
			// 召喚演出
			Object.Instantiate (data.fxPrefab, party.position, Quaternion.identity);
			
			// 移動速度補正
			if (party.isUnderControl) party.AddBuff<BuffSPD> (null, data.param2, data.param1);
		}
		if (effected>0) SoundManager.PlaySE (data.fxPrefab.audio.clip);
		yield return new WaitForSeconds (DefaultEffectTime);
	}
	
	// 険隘
	public static IEnumerator 険隘 (int teamID, OnmyoData data)
	{
		int effected = 0;
		foreach (PartyBehaviour party in BattleManager.instance.AllParties(1-teamID).Where(p => !p.isDead)) {
			effected++;
			
			// 召喚演出
			Object.Instantiate (data.fxPrefab, party.position, Quaternion.identity);
			
			// 移動速度補正
			if (party.isUnderControl) party.AddBuff<DebuffSPD> (null, data.param2, data.param1);
		}
		if (effected>0) SoundManager.PlaySE (data.fxPrefab.audio.clip);
		yield return new WaitForSeconds (DefaultEffectTime);
	}

	// 金城
	public static IEnumerator 金城 (int teamID, OnmyoData data)
	{
		OutpostBehaviour outpost = BattleManager.instance.outposts [teamID, OutpostBehaviour.HomebaseID];
		// Nothing happens at full HP; below it, only the controlling instance heals while every
		// instance plays the sound. Example: maxHP 1000 and param1 5 heal 50.
		if (outpost.currentHP < outpost.maxHP) {
			if (outpost.isUnderControl) {
				int amount = Mathf.CeilToInt (outpost.maxHP * 0.01f * data.param1);
				outpost.Heal (null, amount, false);
			}
			SoundManager.PlaySE (data.fxPrefab.audio.clip);
		}
		yield return new WaitForSeconds (DefaultEffectTime);
	}

	// 四時
	public static IEnumerator 四時 (int teamID, OnmyoData data)
	{
		SoundManager.PlaySE (data.fxPrefab.audio.clip);
		
		BattleManager batman = BattleManager.instance;
		int time = 0;
		int power = 0;
		// Less remaining time gives a bigger reward: 150 seconds left falls in the second band,
		// adding 20 seconds and 2 power, and 40 or fewer adds 40 and 4. Power goes to the team in
		// modes before Community, or when it is the owner team.
		if (batman.timeRemain > 180) {
			time = 10;
			power = 1;
		} else if (batman.timeRemain > 110) {
			time = 20;
			power = 2;
		} else if (batman.timeRemain > 40) {
			time = 30;
			power = 3;
		} else {
			time = 40;
			power = 4;
		}
		
		// 祝力追加
		if (batman.battleData.gameMode < BattleData.GameMode.Community || batman.battleData.IsOwnerTeam (teamID))
			batman.AddSpecaPower (teamID, power);
		
		// 残り時間を追加する演出
		float displayedTime = batman.timeRemain;
		// For two seconds the HUD counts up from the current time; the stored time is not changed
		// until the loop ends.
		float endTime = Time.time + 2;
		while (Time.time < endTime) {
			batman.hud.SetTime (Mathf.CeilToInt (displayedTime));
			// Adds time/2 per second, so over two seconds the shown value rises by about time:
			// adding 20 seconds counts up 10 per second.
			displayedTime += time * Time.deltaTime / 2;
			yield return null;
		}
		
		// 時間追加
		batman.time += time;
		batman.hud.SetTime (Mathf.CeilToInt (batman.timeRemain + time));
		yield return new WaitForSeconds (0.25f);
	}
	
	// 恢癒
	public static IEnumerator 恢癒 (int teamID, OnmyoData data)
	{
		int effected = 0;
		// Heals living parties of the caster's team by a flat param1, not a percentage, passing
		// true where the damage routines pass false.
		foreach (PartyBehaviour party in BattleManager.instance.AllParties(teamID).Where(p => !p.isDead)) {
			effected++;
			
			// 召喚演出
			Object.Instantiate (data.fxPrefab, party.position, Quaternion.identity);
			
			// HP回復
			if (party.isUnderControl) party.Heal (party, data.param1, true);
		}
		if (effected>0) SoundManager.PlaySE (data.fxPrefab.audio.clip);
		yield return new WaitForSeconds (DefaultEffectTime);
	}
}
