using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The offline battle on a stage: the match from BattleData against the AI, as the player plays it.</summary>
public class BattleTests : GameTest
{
	static BattleManager batman { get { return BattleManager.instance; } }

	/// <summary>Loads a stage and runs the opening until the clock runs and the HUD is shown.</summary>
	static void Open(string stage = "Hakurei")
	{
		Load(stage);
		Assert.True(RunUntil(() => BattleManager.exists && batman.hud.shown && BattleTime.time > 0f, 10f));
	}

	[Fact]
	public void ABattleFromBattleDataOpensWithSixPartiesAndOutpostsAndRunsTheClockWithHPShown()
	{
		Open();
		var data = batman.battleData;
		Assert.Equal(BattleData.GameMode.SingleTest, data.gameMode);
		for (int team = 0; team < 2; team++)
			for (int slot = 0; slot < 3; slot++) {
				var party = batman.parties[team, slot];
				var outpost = batman.outposts[team, slot];
				Assert.True(party && outpost);
				Assert.Same(data.GetCharStatus(6 * team + 2 * slot), party.leaderChar.status);
				Assert.Same(data.GetCharStatus(6 * team + 2 * slot + 1), party.fellowChar.status);
				Assert.Equal(party.leaderChar.status.HP + party.fellowChar.status.HP, party.maxHP);
				Assert.Equal(party.maxHP, party.currentHP);
				Assert.Equal(slot == 1 ? 1000 : 250, outpost.maxHP);
				Assert.Same(batman.teamRoot[team], party.transform.parent);
				// The party shows its HP above it: the first 1000 in the base bar, the rest in the top bar.
				Assert.Equal(Mathf.Min(1000, party.maxHP) / 1000f, party.partyHP.gaugeHP.fillAmount, 3);
				Assert.Equal((party.maxHP % 1000) / 1000f, party.partyHP.gaugeEx.fillAmount, 3);
				Assert.Equal((slot + 1).ToString(), party.partyHP.partyNo.text);
			}
		Assert.NotNull(Object.FindObjectOfType<PlayerController>());
		Assert.NotNull(Object.FindObjectOfType<AIManager>());
		Assert.NotNull(batman.powerSpot);
		Assert.True(Shows("博麗神社") && Shows("紅魔館"));

		// The clock counts down from the stage's time; the home bases' gauges are full.
		var start = BattleTime.time;
		Run(3f);
		Assert.Equal(3f, BattleTime.time - start, 1);
		Assert.Equal(Mathf.CeilToInt(batman.time - BattleTime.time).ToString(), batman.hud.time.text);
		Assert.True(Shows(batman.hud.time.text));
		Assert.Equal(1f, batman.hud.teamGauge[0].fillAmount);
		Assert.Equal(1f, batman.hud.teamGauge[1].fillAmount);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>Points the mouse at a place on the field, as seen through the main camera.</summary>
	static void Aim(Vector3 at)
	{
		var p = Camera.main.WorldToScreenPoint(at);
		Do("mouse " + p.x + " " + p.y);
	}

	/// <summary>Presses a button for one frame.</summary>
	static void Press(string button)
	{
		Do("press " + button);
		Engine.Step();
	}

	/// <summary>Leaves the enemy to the test: the AI gives no orders.</summary>
	static void StopAI()
	{
		Object.DestroyImmediate(Object.FindObjectOfType<AIManager>().gameObject);
	}

	[Fact]
	public void ThePlayerChoosesMovesFollowsStopsTargetsEntersAndLeavesBaseSiegesChangesLeaderDashesFiresALaserZoomsAndFlies()
	{
		Open();
		StopAI();
		var player = Object.FindObjectOfType<PlayerController>();
		var camera = batman.battleCamera;

		// Choose a party: the camera follows the one chosen.
		Press("Party 1");
		Assert.Same(batman.parties[0, 0], player.focusedActor);
		Assert.Same(batman.parties[0, 0], camera.target);
		Press("Party 2");
		var party = batman.parties[0, 1];
		Assert.Same(party, player.focusedActor);
		Assert.True(party.isInBase);

		// Zoom in with the wheel, then to the bird's-eye view and back.
		var birdview = camera.isBirdviewMode;
		Press("Birdview");
		Assert.NotEqual(birdview, camera.isBirdviewMode);
		Engine.Step();
		Press("Birdview");
		Assert.Equal(birdview, camera.isBirdviewMode);
		Run(2f);
		var far = camera.mainCamera.transform.localPosition.z;
		Do("axis Camera Zoom 0.5");
		Engine.Step();
		Do("axis Camera Zoom 0");
		Run(2f);
		Assert.True(camera.mainCamera.transform.localPosition.z > far + 1f);

		// Move: the party leaves its base after the 5 s countdown and walks to the spot.
		var spot = new Vector3(-8f, 0f, -3f);
		Aim(spot);
		Press("Move");
		Assert.True(party.isExiting);
		Assert.Equal(spot.x, party.moveState.destination.x, 1);
		Assert.Equal(spot.z, party.moveState.destination.z, 1);
		Assert.True(RunUntil(() => !party.isInBase, 6f));
		Assert.True(RunUntil(() => (party.position - spot).magnitude < 0.1f, 10f));

		// Stop: a new order is dropped at once.
		Aim(new Vector3(0f, 0f, -3f));
		Press("Move");
		Assert.True(party.moveState);
		Press("Stop");
		Assert.False(party.moveState);

		// Change leader: the fellow takes the lead and its spell card shows first.
		var fellow = party.fellowChar;
		Press("Change Leader");
		Assert.Same(fellow, party.leaderChar);
		Assert.Equal(fellow.speca.specaName, batman.hud.specaGaugeLabel[0].text);

		// Dash, while moving, once the skill has charged since leaving the base.
		Assert.True(RunUntil(() => party.dashSkill.isReady, 30f));
		Aim(new Vector3(-8f, 0f, 8f));
		Press("Move");
		Press("Use Skill");
		Assert.True(party.dashSkill.isDashing);
		Assert.False(party.dashSkill.isReady);
		Press("Stop");

		// Laser: held to charge, let go to fire.
		Assert.True(RunUntil(() => party.laserSkill.isReady && !party.dashSkill.isDashing, 30f));
		Aim(party.position + Vector3.right * 5f);
		for (int i = 0; i < 90; i++)
			Press("Use Skill");
		Assert.True(party.laserSkill.isCharging);
		Assert.True(RunUntil(() => !party.laserSkill.isCharging, 0.1f));
		Assert.False(party.laserSkill.isReady);
		Assert.Contains(Object.FindObjectsOfType<GameObject>(), g => g.name == "LaserBeam(Clone)");

		// Target an enemy and follow it: the auto attack hits for what CalcDamage gives.
		var enemy = batman.parties[1, 1];
		enemy.MoveTo(party.position + Vector3.right * 10f);
		Assert.True(RunUntil(() => !enemy.isInBase && !enemy.isMoving, 15f));
		var hits = new System.Collections.Generic.List<int>();
		enemy.onDamage += (attacker, amount, actual, critical) => {
			if (attacker == party)
				hits.Add(critical ? -amount : amount);
		};
		Aim(enemy.position);
		Press("Target");
		Assert.Same(enemy, party.autoAttack.target);
		Aim(enemy.position);
		Press("Move");
		Assert.Same(enemy, party.followState.target);
		Assert.True(RunUntil(() => hits.Count >= 2, 10f));
		// ATK × 3 × 1.2–1.5 + 15–29, a quarter more on a critical hit; 0 on a graze.
		var atk = party.status.ATK * 3;
		foreach (var hit in hits)
			Assert.True(hit == 0 || (hit > 0 ? hit >= Mathf.CeilToInt(atk * 1.2f + 15) && hit <= Mathf.CeilToInt(atk * 1.5f + 29)
				: -hit >= Mathf.CeilToInt((atk * 1.2f + 15) * 1.25f) && -hit <= Mathf.CeilToInt((atk * 1.5f + 29) * 1.25f)), "damage " + hit);
		Assert.Equal(enemy.maxHP - hits.Sum(h => Mathf.Abs(h)), enemy.currentHP);
		Press("Stop");

		// Enter the base by targeting an own outpost; leave it again by a move order.
		var home = batman.outposts[0, 1];
		Aim(home.position);
		Press("Target");
		Assert.True(RunUntil(() => party.isInBase, 15f));
		Aim(new Vector3(-10f, 0f, 12f));
		Press("Move");
		Assert.True(RunUntil(() => !party.isInBase, 6f));

		// Siege an enemy outpost: the party walks there and the charge breaks into it.
		var target = batman.outposts[1, 0];
		Aim(target.position);
		Press("Target");
		Assert.True(RunUntil(() => party.isSieging, 20f));
		Assert.True(RunUntil(() => target.currentHP < target.maxHP, 10f));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>The spell card area a SpecaAreaRenderer is set to draw, or null when cleared.</summary>
	static object DrawnSpeca(SpecaAreaRenderer area)
	{
		return typeof(SpecaAreaRenderer).GetField("speca", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(area);
	}

	[Fact]
	public void TheChosenPartysDeathClearsItsSpellCardAreaAndASleepingPartyOrderedIntoBaseUnderModoribashiDropsTheOrder()
	{
		Open();
		StopAI();
		var party = batman.parties[0, 1];
		var enemy = batman.parties[1, 1];
		Press("Party 2");
		party.MoveTo(new Vector3(-8f, 0f, -3f));
		Assert.True(RunUntil(() => !party.isInBase, 6f));
		Aim(Vector3.zero);
		Engine.Step();
		Assert.NotNull(DrawnSpeca(batman.battleCamera.specaAreaRenderer));
		Assert.NotNull(DrawnSpeca(batman.hud.specaAreaRenderer));

		// Killed while chosen: once the retreat is over, the aiming overlay is gone.
		party.Damage(enemy, party.currentHP, false);
		Engine.Step();
		Assert.True(RunUntil(() => !BattleTime.isPaused, 10f));
		Engine.Step();
		Assert.Null(DrawnSpeca(batman.battleCamera.specaAreaRenderer));
		Assert.Null(DrawnSpeca(batman.hud.specaAreaRenderer));

		// A party sent toward outpost 0 by 戻り橋 and put to sleep is ordered into the home base: the follow is
		// refused, and the order is dropped without an error.
		var other = batman.parties[0, 2];
		other.MoveTo(new Vector3(-8f, 0f, 8f));
		Assert.True(RunUntil(() => !other.isInBase, 6f));
		other.AddBuff<DebuffModoribashi>(enemy, 0, 60f);
		other.AddBuff<DebuffSleep>(enemy, 0, 10f);
		other.BeginEnterBase(batman.outposts[0, 1]);
		Run(0.5f);
		Assert.False(other.followState);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ASpellCardWithNoEffectFiredForTheFellowLeavesTheLeadersCardFreeToCast()
	{
		Open();
		StopAI();
		var party = batman.parties[0, 1];
		party.MoveTo(new Vector3(-8f, 0f, -3f));
		Assert.True(RunUntil(() => !party.isInBase, 6f));
		party.fellowChar.ReplaceSpeca(new GameObject("Blank Spell Card").AddComponent<SpecaBehaviour>());
		batman.FireSpellCard(party, party.GetCharIndex(party.fellowChar), null, Vector3.forward, 1f);
		batman.AddSpecaPower(0, 12f);
		Press("Party 2");
		Aim(party.position + Vector3.right * 3f);
		Press("SpellCard");
		Assert.True(RunUntil(() => batman.hud.specaCutin.gameObject.activeSelf, 1f));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void PartiesDieRetreatRepopAndHealInBaseOutpostsFeedTheHomeBaseTheIronWallHoldsThePowerSpotBoostsAndMusiciansPlay()
	{
		// Team 1's first party is two musicians; Meirin (鉄壁) guards the enemy home base.
		var data = (BattleData)Resources.LoadAsset("BattleData", typeof(BattleData));
		data.member[0] = data.charDB.GetCharIndex(new CharID(CharType.Runasa, 0));
		data.member[1] = data.charDB.GetCharIndex(new CharID(CharType.Meruran, 0));
		Open();
		StopAI();
		var musicians = batman.parties[0, 0];
		var party = batman.parties[0, 1];
		var enemy = batman.parties[1, 0];
		var enemyHome = batman.outposts[1, 1];
		Assert.Equal(1, enemyHome.ironwall);
		Assert.True(enemyHome.ironwallBarrier.activeSelf);
		Assert.True(batman.hud.concertGauge[0].gameObject.activeSelf);
		Assert.False(batman.hud.concertGauge[1].gameObject.activeSelf);

		// A hurt party in its base heals 35 every half second.
		var resting = batman.parties[0, 2];
		resting.Damage(enemy, 300, false);
		Assert.Equal(resting.maxHP - 300, resting.currentHP);
		Run(0.55f);
		Assert.True(resting.isHealing);
		Assert.Equal(resting.maxHP - 265, resting.currentHP);

		// Damage to a side outpost is passed on to the home base, and both gauges show it.
		batman.outposts[0, 0].Damage(enemy, 40, false);
		Assert.Equal(210, batman.outposts[0, 0].currentHP);
		Assert.Equal(960, batman.outposts[0, 1].currentHP);
		Assert.Equal(210 / 250f, batman.hud.teamSubGauge1[0].fillAmount, 3);
		Assert.Equal(0.96f, batman.hud.teamGauge[0].fillAmount, 3);

		// Holding the power spot opens it; then spell power grows 0.25 a second instead of 0.15.
		party.MoveTo(Vector3.zero);
		Assert.True(RunUntil(() => batman.powerSpot.isOpen, 30f));
		Assert.True(batman.GetSpecaPowerBoost(0));
		Assert.False(batman.GetSpecaPowerBoost(1));
		var power = batman.GetSpecaPower(0);
		Run(1f);
		Assert.Equal(0.25f, batman.GetSpecaPower(0) - power, 2);

		// A musician's spell card starts the team's concert: its cost goes up by the music level until the
		// 25 s of music are over.
		musicians.MoveTo(new Vector3(-12f, 0f, 10f));
		Assert.True(RunUntil(() => !musicians.isInBase, 6f));
		batman.AddSpecaPower(0, 12f);
		Press("Party 1");
		var musician = musicians.leaderChar;
		var cost = musician.speca.cost;
		Assert.Equal(cost, musician.specaCost);
		Aim(new Vector3(-10f, 0f, 5f));
		Press("SpellCard");
		Assert.True(RunUntil(() => MusicTimer.Find(0).level == 1, 5f));
		Assert.Equal(cost + 1, musician.specaCost);
		Assert.True(RunUntil(() => !batman.hud.specaCutin.gameObject.activeSelf, 10f));
		Assert.True(RunUntil(() => MusicTimer.Find(0).level == 0, 30f));
		Assert.Equal(cost, musician.specaCost);

		// The iron wall takes the first full siege; the next one hits the home base.
		party.BeginSiege(enemyHome);
		Assert.True(RunUntil(() => enemyHome.ironwall == 0, 25f));
		Assert.Equal(1000, enemyHome.currentHP);
		Assert.False(enemyHome.ironwallBarrier.activeSelf);
		Assert.True(RunUntil(() => enemyHome.currentHP < 1000, 10f));

		// Death: the retreat cut-in plays with the battle paused, the party goes back to its base and, after
		// its repop time (10 s with one 復活), comes back with full HP.
		party.Damage(enemy, party.currentHP, false);
		Assert.True(party.isDead);
		Engine.Step();
		Assert.True(batman.hud.retreatCutin.gameObject.activeSelf);
		Assert.True(BattleTime.isPaused);
		// The party leaves the field once, when the cut-in's camera has reached it.
		Assert.False(party.isInBase);
		Assert.True(RunUntil(() => party.isInBase, 0.5f));
		Assert.Equal(2, Object.FindObjectsOfType<GameObject>().Count(g => g.name == "DeadParticle(Clone)"));
		Assert.True(RunUntil(() => !batman.hud.retreatCutin.gameObject.activeSelf, 5f));
		Assert.True(RunUntil(() => !BattleTime.isPaused, 0.1f));
		var died = BattleTime.time;
		Assert.True(RunUntil(() => party.partyHP.repopCount.gameObject.activeSelf, 1.5f));
		Assert.Equal((party.repopTime - 1).ToString(), party.partyHP.repopCount.text);
		Assert.True(RunUntil(() => !party.isDead, 15f));
		Assert.Equal(party.repopTime, BattleTime.time - died, 0);
		Assert.Equal(party.maxHP, party.currentHP);
		Assert.True(party.isInBase);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AFallenHomeBaseOrTheTimeLimitEndsTheBattleInVictoryLossOrDrawAndTheMenuPausesResumesAndAborts()
	{
		// The enemy home base falls: victory, the base sinks and the last attacker's leader speaks.
		Open();
		StopAI();
		var cutin = batman.hud.endGameCutin;
		var attacker = batman.parties[0, 2];
		batman.outposts[1, 1].Damage(attacker, 1000, false);
		Assert.True(RunUntil(() => batman.isGameOver, 0.1f));
		Assert.True(RunUntil(() => cutin.victorySprite.gameObject.activeSelf, 0.5f));
		Assert.Null(Object.FindObjectOfType<PlayerController>());
		Assert.True(RunUntil(() => Shows(attacker.leaderChar.victoryText), 6f));
		Assert.True(Shows("博麗神社"));
		Assert.True(RunUntil(() => batman.outposts[1, 1].position.y < -2.9f, 5f));
		Run(1f);
		Assert.Equal(-3f, batman.outposts[1, 1].position.y, 1);
		Assert.False(cutin.loseSprite.gameObject.activeSelf);

		// Our home base falls: the loss.
		Open();
		StopAI();
		batman.outposts[0, 1].Damage(batman.parties[1, 0], 1000, false);
		Assert.True(RunUntil(() => batman.hud.endGameCutin.loseSprite.gameObject.activeSelf, 0.5f));
		Assert.False(batman.hud.endGameCutin.victorySprite.gameObject.activeSelf);

		// Time is up: the side whose home base has more HP wins; equal HP is a draw.
		Open();
		StopAI();
		batman.time = Mathf.CeilToInt(BattleTime.time) + 2;
		Assert.True(RunUntil(() => batman.isGameOver, 3f));
		Assert.Equal("0", batman.hud.time.text);
		Assert.True(RunUntil(() => batman.hud.endGameCutin.drawGameSprite.gameObject.activeSelf, 0.5f));
		Open();
		StopAI();
		batman.outposts[0, 0].Damage(batman.parties[1, 0], 10, false);
		batman.time = Mathf.CeilToInt(BattleTime.time) + 2;
		Assert.True(RunUntil(() => batman.hud.endGameCutin.loseSprite.gameObject.activeSelf, 4f), "result " + batman.isGameOver + " " + batman.outposts[0, 1].currentHP + " " + batman.outposts[1, 1].currentHP);

		// The menu button pauses the battle and the menu resumes it; abort goes back to the title.
		Open();
		var menu = Object.FindObjectOfType<SystemMenu>();
		Press("Menu");
		Assert.True(menu.pause.activeSelf);
		Run(0.1f);
		Assert.True(BattleTime.isPaused);
		var paused = BattleTime.time;
		Run(2f);
		Assert.Equal(paused, BattleTime.time);
		Do("send SystemMenu.ResumeBattle");
		Assert.False(menu.pause.activeSelf);
		Run(1f);
		Assert.Equal(1f, BattleTime.time - paused, 1);
		Press("Menu");
		Run(0.1f);
		Do("send SystemMenu.AbortBattle");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Title", 5f));
		Assert.False(BattleManager.exists);
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheBattleClockSlowsWithTheTimeScaleFromTheChangeOnAndNeverRunsBack()
	{
		Open();
		StopAI();
		Run(2f);
		var before = BattleTime.time;
		Time.timeScale = 0.5f;
		Engine.Step();
		Assert.True(BattleTime.deltaTime >= 0f);
		Assert.True(BattleTime.time >= before);
		Run(2f);
		Assert.Equal(before + 1f, BattleTime.time, 1);
		Assert.Empty(Engine.exceptions);
	}
}
