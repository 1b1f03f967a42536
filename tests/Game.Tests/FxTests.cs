using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Summons, traps and onmyo dama in an offline battle against a still enemy.</summary>
public class FxTests : GameTest
{
	static BattleManager batman { get { return BattleManager.instance; } }

	/// <summary>Loads the stage with these CharDB entries first in team 0 and runs the opening; the AI gives no orders.</summary>
	static void Open(params int[] members)
	{
		var data = (BattleData)Resources.LoadAsset("BattleData", typeof(BattleData));
		Array.Copy(members, data.member, members.Length);
		Load("Hakurei");
		Assert.True(RunUntil(() => BattleManager.exists && batman.hud.shown && BattleTime.time > 0f, 10f));
		Object.DestroyImmediate(Object.FindObjectOfType<AIManager>().gameObject);
	}

	/// <summary>Sends team 0's first party and the enemy across its lane onto the field and waits until both stand there.</summary>
	static void Field(float ours, float theirs)
	{
		var party = batman.parties[0, 0];
		var enemy = batman.parties[1, 0];
		party.MoveTo(new Vector3(ours, 0f, 12f));
		enemy.MoveTo(new Vector3(theirs, 0f, 12f));
		Assert.True(RunUntil(() => !party.isInBase && !party.isMoving && !enemy.isInBase && !enemy.isMoving, 20f));
	}

	/// <summary>Every hit the actor takes from now on: attacker and amount.</summary>
	static List<KeyValuePair<BattleActor, int>> Hits(BattleActor actor)
	{
		var hits = new List<KeyValuePair<BattleActor, int>>();
		actor.onDamage += (attacker, amount, actual, critical) => hits.Add(new KeyValuePair<BattleActor, int>(attacker, amount));
		return hits;
	}

	static void Aim(Vector3 at)
	{
		var p = Camera.main.WorldToScreenPoint(at);
		Do("mouse " + p.x + " " + p.y);
	}

	static void Press(string button)
	{
		Do("press " + button);
		Engine.Step();
	}

	/// <summary>The player casts the leader's card of the chosen party at a point and the battle runs again after the cut-in.</summary>
	static T Cast<T>(Vector3 at) where T : Component
	{
		Aim(at);
		Press("SpellCard");
		Assert.True(RunUntil(() => Object.FindObjectOfType<T>() && !BattleTime.isPaused, 10f));
		return Object.FindObjectOfType<T>();
	}

	/// <summary>Sets a summon up as the cards do offline (SpecaEffects.SummonCreature, SetupTrap), for kinds no card carries.</summary>
	static T Summon<T>(string prefab, PartyBehaviour summoner, Vector3 at, Vector3 facing, float time) where T : Component
	{
		var go = (GameObject)Object.Instantiate(Resources.LoadAsset("Fx/" + prefab, typeof(GameObject)), at, Quaternion.LookRotation(facing));
		var creature = go.GetComponent<CreatureBehaviour>();
		if (creature)
			creature.Initialize(summoner, summoner.currentLeaderIndex, time);
		else
			go.GetComponent<TrapObjectBehaviour>().Initialize(summoner, summoner.currentLeaderIndex, time);
		return go.GetComponent<T>();
	}

	[Fact]
	public void ASummonedDollCountsDownOnTheHUDAndBlowsUpOnTheEnemyATurretShootsItUntilItsTimeEndsAndAKilledShadowCountersItsKiller()
	{
		// Alice1 (アーティフルサクリファイス: a bomb doll) leads Alice0 (七色の人形: a turret).
		Open(23, 22);
		var party = batman.parties[0, 0];
		var enemy = batman.parties[1, 0];
		Field(-6f, 8f);
		var hits = Hits(enemy);
		batman.AddSpecaPower(0, 100f);
		Press("Party 1");

		// The bomb doll lives 25 s; its seconds left show on the HUD while the battle runs.
		var doll = Cast<AliceDollBombBehaviour>(new Vector3(-3f, 0f, 12f));
		Assert.Equal(0, doll.teamID);
		Engine.Step();
		var count = Object.FindObjectOfType<CreatureCountDown>().GetComponent<UILabel>();
		Assert.Same(batman.hud.transform, count.transform.parent);
		Assert.True(count.enabled);
		Assert.Equal("25", count.text);
		Run(1f);
		Assert.Equal("24", count.text);

		// It walks to the enemy and blows up on it: 550 + INT × 5/3 of the summoner; the doll and its count are gone and
		// the card is ready again.
		Assert.True(RunUntil(() => !doll, 10f));
		Assert.Single(hits);
		Assert.IsType<AliceDollBombBehaviour>(hits[0].Key);
		Assert.Equal(550 + party.status.INT * 5 / 3, hits[0].Value);
		Engine.Step();
		Assert.Null(Object.FindObjectOfType<CreatureCountDown>());
		Assert.True(party.leaderChar.speca.isReady);

		// The turret lives 25 + INT/4 s and shoots the enemy in range for its ATK, until its time ends.
		Press("Change Leader");
		hits.Clear();
		var turret = Cast<AliceDollTurretBehaviour>(new Vector3(2f, 0f, 12f));
		var summoned = BattleTime.time;
		var life = 25 + party.status.INT / 4;
		Assert.Equal(life, turret.timeRemain);
		Assert.True(RunUntil(() => hits.Count >= 2, 4f));
		Assert.All(hits, h => Assert.Equal(turret.status.ATK, h.Value));
		Assert.All(hits, h => Assert.Same(turret, h.Key));
		Assert.True(RunUntil(() => !turret, life + 1f));
		Assert.Equal(life, BattleTime.time - summoned, 0);

		// Parsee's shadow (no card of the CharDB carries it) shoots the enemy near it; killed by the enemy's hits, it
		// strikes the killer back for its MaxHP while the counter plays, and is gone.
		enemy.MoveTo(new Vector3(1f, 0f, 12f));
		Assert.True(RunUntil(() => !enemy.isMoving, 10f));
		enemy.Heal(null, enemy.maxHP);
		hits.Clear();
		var shadow = Summon<ParseeShadowBehaviour>("ParseeShadow", party, party.position + Vector3.right * 2f, Vector3.right, 30f);
		Assert.True(RunUntil(() => hits.Any(h => h.Key == shadow), 5f));
		bool critical = false;
		while (shadow.isAlive)
			shadow.Damage(enemy, shadow.CalcDamage(enemy, ref critical), critical);
		Assert.Equal(new KeyValuePair<BattleActor, int>(party, party.status.MaxHP / 2), hits.Last());
		Engine.Step();
		Assert.False(shadow);
		Assert.True(RunUntil(() => BattleTime.isPaused && BattleCamera.main.blockMove, 0.1f));
		Assert.True(RunUntil(() => !BattleTime.isPaused, 6f));
		Assert.False(BattleCamera.main.blockMove);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheBombDollsBlastSparesItsOwnTeam()
	{
		// Alice1 (アーティフルサクリファイス: a bomb doll) leads Alice0; their second party and its turret stand by the enemy.
		Open(23, 22);
		var party = batman.parties[0, 0];
		var enemy = batman.parties[1, 0];
		Field(-6f, 8f);
		var ally = batman.parties[0, 1];
		ally.MoveTo(enemy.position + new Vector3(-2f, 0f, -1f));
		Assert.True(RunUntil(() => !ally.isInBase && !ally.isMoving, 20f));
		var turret = Summon<AliceDollTurretBehaviour>("AliceDollTurret", ally, enemy.position + Vector3.forward * 2f, Vector3.right, 30f);
		var hits = Hits(enemy);
		var ours = Hits(ally);
		batman.AddSpecaPower(0, 100f);
		Press("Party 1");
		var doll = Cast<AliceDollBombBehaviour>(new Vector3(-3f, 0f, 12f));
		Assert.True(RunUntil(() => !doll, 10f));
		Assert.Contains(hits, h => h.Key == doll);
		Assert.True(turret.isAlive);
		Assert.DoesNotContain(ours, h => h.Key == doll);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheWebSlowsAnEnemyInsideItAndTheFireballBlastsTheEnemyAtItsSightEachEndingOnItsTime()
	{
		// Lilywhite (キャプチャーウェブ as her other card) leads Suika1 (百万同一鬼).
		Open(24, 68);
		var party = batman.parties[0, 0];
		var enemy = batman.parties[1, 0];
		Field(-6f, 8f);
		var hits = Hits(enemy);
		batman.AddSpecaPower(0, 100f);
		Press("Party 1");

		// The web (radius 5, 15 + INT/5 s): an enemy inside is slowed by 3; out of it, it is free again.
		party.leaderChar.SwapSpeca();
		var spd = enemy.status.SPD;
		var life = 15 + party.status.INT / 5;
		var web = Cast<CaptureWebBehaviour>(new Vector3(5f, 0f, 12f));
		var summoned = BattleTime.time;
		Assert.True(RunUntil(() => enemy.GetComponent<DebuffCaptureWeb>(), 0.5f));
		Assert.Equal(spd - 3, enemy.status.SPD);
		enemy.MoveTo(new Vector3(8f, 0f, 0f));
		Assert.True(RunUntil(() => !enemy.GetComponent<DebuffCaptureWeb>(), 10f));
		Assert.Equal(spd, enemy.status.SPD);
		enemy.MoveTo(new Vector3(6f, 0f, 12f));
		Assert.True(RunUntil(() => enemy.GetComponent<DebuffCaptureWeb>(), 10f));

		// When its time ends the web is gone and takes its slow with it.
		Assert.True(RunUntil(() => !web, life + 1f));
		Assert.Equal(life, BattleTime.time - summoned, 0);
		Assert.Null(enemy.GetComponent<DebuffCaptureWeb>());
		Assert.Equal(spd, enemy.status.SPD);
		Assert.Empty(hits);

		// The fireball flies 4 s from the summoner to the sight set on the enemy and blasts everyone within 6 of it for
		// 550 + ATK × 4; the summoner far away is not hit.
		Press("Change Leader");
		Assert.True(RunUntil(() => !enemy.isMoving, 10f));
		var ours = Hits(party);
		var fireball = Cast<HyakumanBehaviour>(enemy.position);
		summoned = BattleTime.time;
		Assert.True(RunUntil(() => !fireball, 5f));
		Assert.Equal(4f, BattleTime.time - summoned, 0);
		Assert.Equal(new[] { new KeyValuePair<BattleActor, int>(party, 550 + party.status.ATK * 4) }, hits);
		Assert.Empty(ours);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheRingTheVolcanoTheSunAndTheHeartActOnAnEnemyInsideAndEndOnTheirTime()
	{
		// Traps no card of the CharDB carries, set up as the cards set theirs up, by team 0's first party (Reimu0).
		Open();
		var party = batman.parties[0, 0];
		var enemy = batman.parties[1, 0];
		Field(-6f, 8f);
		var hits = Hits(enemy);

		// The iron ring rolls from the summoner toward the enemy, strikes it once for 25 + INT with its hit effect, and ends.
		var ring = Summon<MoriyaRingBehaviour>("MoriyaRing", party, party.position, Vector3.right, 10f);
		Assert.True(RunUntil(() => hits.Any(), 5f));
		Assert.Equal(new[] { new KeyValuePair<BattleActor, int>(party, 25 + party.status.INT) }, hits);
		Assert.Contains(Object.FindObjectsOfType<GameObject>(), g => g.name == party.leaderChar.specaFx[2].name + "(Clone)");
		Engine.Step();
		Assert.False(ring);
		// Thrown where no enemy is, it rolls until its time ends.
		ring = Summon<MoriyaRingBehaviour>("MoriyaRing", party, party.position, -Vector3.forward, 2f);
		Assert.True(RunUntil(() => !ring, 2.5f));
		Assert.Single(hits);

		// The volcano hits one enemy inside every 1 to 4 s for 100 to 200; the sun each enemy inside every second for 70 to 99.
		foreach (var kind in new[] { "VolcanoFire", "SubterraneanSun" }) {
			hits.Clear();
			var trap = Summon<TrapObjectBehaviour>(kind, party, enemy.position, Vector3.right, 6f);
			Assert.True(RunUntil(() => !trap.isAlive, 6.1f));
			Assert.InRange(hits.Count, kind == "VolcanoFire" ? 2 : 5, 6);
			Assert.All(hits, h => Assert.Same(party, h.Key));
			Assert.All(hits, h => Assert.InRange(h.Value, kind == "VolcanoFire" ? 100 : 70, kind == "VolcanoFire" ? 200 : 99));
			// Its fire dies down, then it is gone.
			Assert.True(trap);
			Assert.True(RunUntil(() => !trap, 2f));
		}

		// The heart keeps a tether to its summoner and is gone when its time ends.
		var heart = Summon<KoishiHeartBehaviour>("KoishiHeart", party, enemy.position, Vector3.right, 3f);
		Engine.Step();
		Assert.True(heart.line.enabled);
		Assert.True(RunUntil(() => !heart, 3.1f));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void SoulsRiseOverTheHakugyokuStagesEveryOneToThreeSecondsAndFadeAway()
	{
		foreach (var stage in new[] { "Hakugyoku Stair", "Hakugyoku Ro" }) {
			Load(stage);
			var souls = new Dictionary<GameObject, float>();
			var gone = 0;
			for (float t = 0f; t < 30f; t += Time.step) {
				Engine.Step();
				foreach (var soul in Object.FindObjectsOfType<GameObject>().Where(g => g.name == "Soul(Clone)"))
					if (!souls.ContainsKey(soul))
						souls[soul] = BattleTime.time;
				gone = souls.Keys.Count(s => !s);
			}
			var times = souls.Values.OrderBy(t => t).ToArray();
			Assert.True(times.Length > 5, stage + " " + times.Length);
			for (int i = 1; i < times.Length; i++)
				Assert.InRange(times[i] - times[i - 1], 1f - Time.step, 3f + 2f * Time.step);
			Assert.True(gone >= times.Length - 3);
		}
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheYinDamasBuffIsOnThePartiesAndBackAfterARevivalTheYanDamaUsedFromTheHUDRunsThroughTheCutinAndIsSpent()
	{
		// The player's pair, as the matching menu writes it into BattleData: 勇武 (ATK +5) and 三宝荒神 (5 % of max HP to
		// every enemy party on the field).
		var data = (BattleData)Resources.LoadAsset("BattleData", typeof(BattleData));
		data.onmyoDama[0].yin = 0;
		data.onmyoDama[0].yan = 0;
		Open();
		var yin = data.onmyoDB.dbYin[0];
		var yan = data.onmyoDB.dbYan[0];
		var party = batman.parties[0, 0];
		var buffed = party.status.ATK;
		Assert.True(Shows(yan.name));
		Assert.All(batman.AllParties(0), p => Assert.NotNull(p.GetComponent<Buff勇武>()));
		Assert.All(batman.AllParties(1), p => Assert.Null(p.GetComponent<OnmyoBuff>()));

		// Death takes the buff off; the revival puts it back.
		party.Damage(batman.parties[1, 0], party.currentHP, false);
		Assert.True(party.isDead);
		Assert.Null(party.GetComponent<Buff勇武>());
		Assert.Equal(buffed - yin.param1, party.status.ATK);
		Assert.True(RunUntil(() => !party.isDead, 30f));
		Assert.NotNull(party.GetComponent<Buff勇武>());
		Assert.Equal(buffed, party.status.ATK);

		// The yan dama from the HUD: the cut-in shows its name and text with the battle paused, then every enemy party
		// on the field takes 5 % of its max HP, the yin buffs end and the dama leaves the HUD.
		var enemies = batman.AllParties(1).ToArray();
		foreach (var enemy in enemies)
			enemy.MoveTo(enemy.position + Vector3.left * 8f);
		Assert.True(RunUntil(() => enemies.All(e => !e.isInBase && !e.isMoving), 20f));
		var hits = enemies.Select(e => Hits(e)).ToArray();
		var cutin = batman.hud.onmyoCutin;
		Press("OnmyoDama");
		Assert.True(RunUntil(() => cutin.panel.activeSelf, 1f));
		Assert.True(BattleTime.isPaused);
		Assert.Equal(yan.name, cutin.panelName.text);
		Assert.Equal(yan.descriptionText, cutin.panelDesc.text);
		Assert.All(hits, h => Assert.Empty(h));
		Assert.True(RunUntil(() => !cutin.gameObject.activeSelf, 10f));
		for (int i = 0; i < enemies.Length; i++)
			Assert.Equal(new[] { new KeyValuePair<BattleActor, int>(enemies[i], Mathf.CeilToInt(enemies[i].maxHP * 0.05f)) }, hits[i]);
		Assert.All(batman.AllParties(0), p => Assert.Null(p.GetComponent<OnmyoBuff>()));
		Assert.Equal(buffed - yin.param1, party.status.ATK);
		Assert.False(batman.hud.onmyoDisplay.activeSelf);
		Assert.True(batman.IsOnmyoUsed(0));

		// Spent: it cannot be used again, and a revival brings no buff any more.
		Press("OnmyoDama");
		Run(1f);
		Assert.False(cutin.gameObject.activeSelf);
		party.Damage(batman.parties[1, 0], party.currentHP, false);
		Assert.True(RunUntil(() => !party.isDead, 30f));
		Assert.Null(party.GetComponent<OnmyoBuff>());
		Assert.Empty(Engine.exceptions);
	}
	[Fact]
	public void ATeamHoldsThreeTurretsTheCardWaitingMeanwhileAndAFrozenSummonOutlivesItsTimeUntilTheFreezeEnds()
	{
		// Alice0 leads: 七色の人形 puts a turret where it is aimed.
		Open(22, 23);
		var party = batman.parties[0, 0];
		Field(-6f, 8f);
		var card = party.leaderChar.speca;
		Press("Party 1");

		// Under three turrets the card is ready again a second after each; the third makes it wait.
		for (int n = 1; n <= 3; n++) {
			batman.AddSpecaPower(0, 100f);
			Aim(new Vector3(-6f + 2f * n, 0f, 9f));
			Press("SpellCard");
			Assert.True(RunUntil(() => Object.FindObjectsOfType<AliceDollTurretBehaviour>().Length == n && !BattleTime.isPaused, 10f));
			Assert.Equal(n < 3, RunUntil(() => card.isReady, 1.1f));
		}
		batman.AddSpecaPower(0, 100f);
		Press("SpellCard");
		Run(3f);
		Assert.Equal(3, Object.FindObjectsOfType<AliceDollTurretBehaviour>().Length);
		Assert.False(card.isReady);

		// A frozen turret does not expire while the others do; once the freeze ends it goes, and the card is free.
		var frozen = Object.FindObjectsOfType<AliceDollTurretBehaviour>().First();
		frozen.isFreezing = true;
		Assert.True(RunUntil(() => Object.FindObjectsOfType<AliceDollTurretBehaviour>().Length == 1, 40f));
		Run(5f);
		Assert.True(frozen);
		Assert.Equal(1, frozen.timeRemain);
		frozen.isFreezing = false;
		Engine.Step();
		Assert.True(RunUntil(() => !frozen, 0.1f));
		Assert.True(card.isReady);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void The撃滅YinGoesOnceOnTheOutpostOfEachPartyRevivalsAddNoneAndItEndsWithTheYan()
	{
		var data = (BattleData)Resources.LoadAsset("BattleData", typeof(BattleData));
		data.onmyoDama[0].yin = 5;
		data.onmyoDama[0].yan = 6;
		Open();
		var party = batman.parties[0, 0];
		var outpost = batman.outposts[0, 0];
		Assert.All(batman.AllOutposts(0), o => Assert.Single(o.GetComponents<Buff撃滅>()));
		Assert.Null(party.GetComponent<OnmyoBuff>());
		party.Damage(batman.parties[1, 0], party.currentHP, false);
		Assert.True(RunUntil(() => !party.isDead, 30f));
		Assert.Single(outpost.GetComponents<Buff撃滅>());
		Press("OnmyoDama");
		Assert.True(RunUntil(() => batman.IsOnmyoUsed(0) && !batman.hud.onmyoCutin.gameObject.activeSelf, 10f));
		Assert.All(batman.AllOutposts(0), o => Assert.Null(o.GetComponent<OnmyoBuff>()));
		Assert.Empty(Engine.exceptions);
	}
}
