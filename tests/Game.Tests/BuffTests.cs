using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Buffs and debuffs on the parties of a running offline battle, added through BattleActor.AddBuff.</summary>
public class BuffTests : GameTest
{
	static BattleManager batman { get { return BattleManager.instance; } }

	/// <summary>Opens the stage and leaves the enemy to the test: the AI gives no orders.</summary>
	static void Open()
	{
		Load("Hakurei");
		Assert.True(RunUntil(() => BattleManager.exists && batman.hud.shown && BattleTime.time > 0f, 10f));
		Object.DestroyImmediate(Object.FindObjectOfType<AIManager>().gameObject);
	}

	/// <summary>Sends a party out of its base to a spot and waits until it stands there.</summary>
	static void Send(PartyBehaviour party, Vector3 spot)
	{
		party.MoveTo(spot);
		Assert.True(RunUntil(() => !party.isInBase && (party.position - spot).magnitude < 0.1f, 30f));
	}

	/// <summary>Points the mouse at a place on the field and presses a button for one frame, as the player does.</summary>
	static void Press(string button, Vector3 at)
	{
		var p = Camera.main.WorldToScreenPoint(at);
		Do("mouse " + p.x + " " + p.y);
		Do("press " + button);
		Engine.Step();
	}

	[Fact]
	public void AStatBuffAndAStatDebuffChangeStatusAndTheHPLabelsWhileTheyLastAndGiveTheValuesBackWhenTheyEndOrAreDismissed()
	{
		Open();
		var party = batman.parties[0, 1];
		var status = party.status;
		var hp = party.partyHP;
		int atk = status.ATK, intel = status.INT, rng = status.RNG, spd = status.SPD;
		var rate = status.fireIntervalRate;
		var labelATK = hp.statATK.text;
		var labelINT = hp.statINT.text;
		var size = hp.statATK.fontSize;

		// ATK +10 for 3 s: the ATK label shows it, larger.
		party.AddBuff<BuffATK>(batman.parties[0, 0], 10, 3f);
		Assert.Equal(atk + 10, status.ATK);
		Assert.Equal((atk + 10).ToString(), hp.statATK.text);
		Assert.True(hp.statATK.fontSize > size);
		Assert.True(party.buffFx.isPlaying);

		// 天才薬師の教え's debuff from the enemy: ATK -10, INT -5, RNG -2, SPD -2, fire interval ×1.4.
		party.AddBuff<DebuffTensaiYakusi>(batman.parties[1, 1], 0, 10f);
		Assert.Equal(atk, status.ATK);
		Assert.Equal(intel - 5, status.INT);
		Assert.Equal(rng - 2, status.RNG);
		Assert.Equal(spd - 2, status.SPD);
		Assert.Equal(rate * 1.4f, status.fireIntervalRate);
		Assert.Equal(atk.ToString(), hp.statATK.text);
		Assert.Equal((intel - 5).ToString(), hp.statINT.text);
		Assert.True(party.debuffFx.isPlaying);

		// The buff runs out after its 3 s; the debuff stays.
		var start = BattleTime.time;
		Assert.True(RunUntil(() => !party.GetComponent<BuffATK>(), 4f));
		Assert.Equal(3f, BattleTime.time - start, 1);
		Assert.Equal(atk - 10, status.ATK);
		Assert.Equal((atk - 10).ToString(), hp.statATK.text);
		Assert.Equal(size, hp.statATK.fontSize);
		Assert.False(party.buffFx.isPlaying);
		Assert.True(party.debuffFx.isPlaying);

		// Dismissed early: everything is as before.
		party.DismissBuff(party.GetComponent<DebuffTensaiYakusi>());
		Assert.Null(party.GetComponent<DebuffTensaiYakusi>());
		Assert.Equal(atk, status.ATK);
		Assert.Equal(intel, status.INT);
		Assert.Equal(rng, status.RNG);
		Assert.Equal(spd, status.SPD);
		Assert.Equal(rate, status.fireIntervalRate);
		Assert.Equal(labelATK, hp.statATK.text);
		Assert.Equal(labelINT, hp.statINT.text);
		Assert.Equal(size, hp.statATK.fontSize);
		Assert.False(party.debuffFx.isPlaying);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void PoisonAndRegenerationTickEveryOneAndAHalfSecondsUntilTheyEnd()
	{
		Open();
		var party = batman.parties[0, 1];
		var enemy = batman.parties[1, 1];
		Send(party, new Vector3(-10f, 0f, -10f));
		Assert.Equal(0, party.GetCurrentSkillLevel(SkillType.治癒));
		var hp = party.currentHP;

		// Poison 30 for 5 s: a 30 damage tick every 1.5 s, three in all.
		party.AddBuff<DebuffMediPoison>(enemy, 30, 5f);
		Assert.True(party.poisonFx.isPlaying);
		Run(1.45f);
		Assert.Equal(hp, party.currentHP);
		Run(0.1f);
		Assert.Equal(hp - 30, party.currentHP);
		Run(1.5f);
		Assert.Equal(hp - 60, party.currentHP);
		Run(1.5f);
		Assert.Equal(hp - 90, party.currentHP);
		Assert.True(RunUntil(() => !party.GetComponent<DebuffPoison>(), 0.5f));
		Assert.False(party.poisonFx.isPlaying);
		Assert.Equal(0, party.regeneration);
		Run(3f);
		Assert.Equal(hp - 90, party.currentHP);

		// Regeneration 25 for 4 s: two heals.
		party.AddBuff<BuffRegene>(party, 25, 4f);
		Assert.True(party.regeneFx.isPlaying);
		Run(4.2f);
		Assert.Null(party.GetComponent<BuffRegene>());
		Assert.False(party.regeneFx.isPlaying);
		Assert.Equal(hp - 40, party.currentHP);
		Run(3f);
		Assert.Equal(hp - 40, party.currentHP);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AColdsnapBoundaryHandsOutItsBuffAndDebuffInItsRingOnceASecondAndTakesThemBackWhenItEnds()
	{
		// Letty leads the second party: コールドスナップ rings her with a boundary.
		var data = (BattleData)Resources.LoadAsset("BattleData", typeof(BattleData));
		data.member[2] = data.charDB.GetCharIndex(new CharID(CharType.Letty, 1));
		Open();
		var letty = batman.parties[0, 1];
		var ally = batman.parties[0, 0];
		var enemy = batman.parties[1, 1];
		letty.MoveTo(new Vector3(0f, 0f, -10f));
		ally.MoveTo(new Vector3(-3f, 0f, -10f));
		enemy.MoveTo(new Vector3(12f, 0f, -10f));
		Assert.True(RunUntil(() => new[] { letty, ally, enemy }.All(p => !p.isInBase && !p.isMoving), 30f));
		var spd = enemy.status.SPD;
		int lettyAbsorb = letty.status.damageAbsorb, allyAbsorb = ally.status.damageAbsorb;

		// A ring of radius 4 (16 squared) for 6 s: at once Letty and the ally in it get BuffColdsnap (absorb +40).
		letty.AddBuff<BuffColdsnapBoundary>(letty, 16, 6f);
		Engine.Step();
		Assert.Equal(lettyAbsorb + 40, letty.status.damageAbsorb);
		Assert.Equal(allyAbsorb + 40, ally.status.damageAbsorb);
		Assert.Null(enemy.GetComponent<DebuffColdsnap>());

		// An enemy put into the ring gets DebuffColdsnap (SPD -3) at the next second, not before.
		Run(0.3f);
		enemy.JumpTo(new Vector3(2f, 0f, -10f));
		Run(0.6f);
		Assert.Equal(spd, enemy.status.SPD);
		Run(0.2f);
		Assert.Equal(spd - 3, enemy.status.SPD);
		Assert.True(enemy.debuffFx.isPlaying);

		// Out of the ring again, it loses the debuff at the next second.
		enemy.JumpTo(new Vector3(12f, 0f, -10f));
		Assert.True(RunUntil(() => !enemy.GetComponent<DebuffColdsnap>(), 1.1f));
		Assert.Equal(spd, enemy.status.SPD);

		// When the boundary ends, everything it gave is taken back.
		Assert.True(RunUntil(() => !letty.GetComponent<BuffColdsnapBoundary>(), 5f));
		Assert.Null(ally.GetComponent<BuffColdsnap>());
		Assert.Null(letty.GetComponent<BuffColdsnap>());
		Assert.Equal(lettyAbsorb, letty.status.damageAbsorb);
		Assert.Equal(allyAbsorb, ally.status.damageAbsorb);
		Assert.False(letty.buffFx.isPlaying);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void SleepStopsMovesAndChargeUntilAHitBindOnlyHoldsThePartyAndABarredPartyWaitsAtItsBaseUntilReleased()
	{
		Open();
		var party = batman.parties[0, 1];
		var enemy = batman.parties[1, 1];
		Send(party, new Vector3(-6f, 0f, -10f));
		var player = Object.FindObjectOfType<PlayerController>();
		Do("press Party 2");
		Engine.Step();
		Assert.Same(party, player.focusedActor);

		// Asleep (a freeze): the move order is taken, but the party neither walks nor charges its dash, and the
		// HP bar shows the prohibit mark, until a hit wakes it.
		party.AddBuff<DebuffSleep>(enemy, 0, 10f);
		var spot = new Vector3(-6f, 0f, -2f);
		Press("Move", spot);
		Assert.True(party.moveState);
		party.dashSkill.Exhaust();
		var at = party.position;
		Run(1f);
		Assert.Equal(at, party.position);
		Assert.Equal(0f, party.dashSkill.charge);
		Assert.True(party.partyHP.prohibitMark.enabled);
		party.Damage(enemy, 10, false);
		Assert.False(party.isFreezing);
		Assert.Null(party.GetComponent<DebuffSleep>());
		Run(0.5f);
		Assert.True(party.dashSkill.charge > 0f);
		Assert.NotEqual(at, party.position);

		// Bound for 2 s: the party stays put, though its dash charges, until the bind ends; then it walks on.
		party.AddBuff<DebuffBind>(enemy, 0, 2f);
		Assert.True(party.bindFx.isPlaying);
		at = party.position;
		var charge = party.dashSkill.charge;
		Run(1.5f);
		Assert.Equal(at, party.position);
		Assert.True(party.dashSkill.charge > charge);
		Assert.True(RunUntil(() => !party.dontMove, 1f));
		Assert.False(party.bindFx.isPlaying);
		Assert.True(RunUntil(() => (party.position - at).magnitude > 1f, 2f));

		// Barred from the base: sent home, it waits at the gate, and goes in once the debuff is dismissed.
		party.AddBuff<DebuffDontEnterBase>(enemy, 0, 60f);
		Press("Target", batman.outposts[0, 2].position);
		Assert.True(RunUntil(() => party.followState && party.followState.isInRange, 15f));
		Run(1f);
		Assert.False(party.isInBase);
		party.DismissBuff(party.GetComponent<DebuffDontEnterBase>());
		Assert.False(party.dontEnterBase);
		Assert.True(RunUntil(() => party.isInBase, 0.5f));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ANewTauntReplacesTheOlderOneAndSharedEffectsStopOnlyWithTheirLastHolder()
	{
		Open();
		var party = batman.parties[0, 1];
		var first = batman.parties[1, 0];
		var second = batman.parties[1, 2];
		party.MoveTo(new Vector3(-4f, 0f, 0f));
		first.MoveTo(new Vector3(8f, 0f, 6f));
		second.MoveTo(new Vector3(8f, 0f, -6f));
		Assert.True(RunUntil(() => !party.isInBase && !first.isInBase && !second.isInBase, 10f));

		// Taunts: the second one takes the place of the first; when it ends the party's own target comes back.
		var target = party.autoAttack.target;
		party.AddBuff<DebuffAsondeTaunt>(first, 0, 10f);
		Assert.Same(first, party.tauntTarget);
		Assert.Same(first, party.autoAttack.target);
		party.AddBuff<DebuffSanzugawa>(second, 0, 2f);
		Assert.IsType<DebuffSanzugawa>(Assert.Single(party.GetComponents<DebuffTaunt>()));
		Assert.Same(second, party.tauntTarget);
		Assert.Same(second, party.autoAttack.target);
		Assert.True(RunUntil(() => !party.isTaunted, 2.5f));
		Assert.Null(party.GetComponent<DebuffTaunt>());
		Assert.Same(target, party.autoAttack.target);

		// Two buffs share the party's buff effect: it plays until the later one ends.
		party.AddBuff<BuffATK>(party, 5, 2f);
		party.AddBuff<BuffINT>(party, 5, 4f);
		Assert.True(RunUntil(() => !party.GetComponent<BuffATK>(), 2.5f));
		Assert.True(party.buffFx.isPlaying);
		Assert.True(RunUntil(() => !party.GetComponent<BuffINT>(), 2.5f));
		Assert.False(party.buffFx.isPlaying);

		// Spell-card buffs on two parties share the screen's uber effect: it goes with the last of them.
		party.AddBuff<BuffKoishiHeart>(party, 1, 2f);
		first.AddBuff<BuffGuarneri>(first, 0, 4f);
		var uber = Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == "UberFx(Clone)");
		Assert.NotNull(uber);
		Assert.True(RunUntil(() => !party.GetComponent<UberBuff>(), 2.5f));
		Assert.False(party.uberFx.isPlaying);
		Assert.True(first.uberFx.isPlaying);
		Run(0.1f);
		Assert.True(uber);
		Assert.True(RunUntil(() => !uber, 2.5f));
		Assert.Null(first.GetComponent<UberBuff>());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void NightBirdBitesOnlyTheEnemiesBesideItAndHealsByWhatItBit()
	{
		// Rumia leads the second party: ナイトバード turns her into a biting sphere.
		var data = (BattleData)Resources.LoadAsset("BattleData", typeof(BattleData));
		data.member[2] = data.charDB.GetCharIndex(new CharID(CharType.Rumia, 0));
		Open();
		var rumia = batman.parties[0, 1];
		var ally = batman.parties[0, 0];
		var enemy = batman.parties[1, 1];
		rumia.MoveTo(new Vector3(0f, 0f, -10f));
		ally.MoveTo(new Vector3(-0.6f, 0f, -10f));
		enemy.MoveTo(new Vector3(0.6f, 0f, -10f));
		Assert.True(RunUntil(() => new[] { rumia, ally, enemy }.All(p => !p.isInBase && !p.isMoving), 30f));
		Assert.Equal(0, rumia.GetCurrentSkillLevel(SkillType.治癒));
		var bitten = new System.Collections.Generic.List<BattleActor>();
		ally.onDamage += (attacker, amount, actual, critical) => { if (attacker == rumia) bitten.Add(ally); };
		enemy.onDamage += (attacker, amount, actual, critical) => { if (attacker == rumia) bitten.Add(enemy); };
		rumia.Damage(enemy, 300, false);
		var hp = rumia.currentHP;

		rumia.AddBuff<BuffNightBird>(rumia, 0, 10f);
		Assert.True(RunUntil(() => bitten.Count > 0, 2f));
		Assert.Equal(new BattleActor[] { enemy }, bitten);
		Assert.Equal(hp + 20, rumia.currentHP);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void SensensangeEndingBeforeMissingPowerGivesBackItsRampageSoTheMeleeCalmsDownWithTheLast()
	{
		Open();
		var party = batman.parties[0, 2];
		var melee = party.meleeSkill;
		Assert.False(melee.isRampage);
		party.AddBuff<BuffMissingPower>(party, 0, 5f);
		party.AddBuff<BuffSensensange>(party, 0, 2f);
		Assert.True(melee.isRampage && melee.isMissingPower);

		// Sensensange ends first: Missing Power still holds the rampage and the missing-power melee.
		Assert.True(RunUntil(() => !party.GetComponent<BuffSensensange>(), 2.5f));
		Assert.True(melee.isRampage && melee.isMissingPower);
		Assert.True(RunUntil(() => !party.GetComponent<BuffMissingPower>(), 3.5f));
		Assert.False(melee.isRampage);
		Assert.False(melee.isMissingPower);
		Assert.Equal(1f, party.status.fireIntervalRate);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void StarDustTakenDuringADashLetsTheDashEndAndTheNextDashCarriesItsEffect()
	{
		Open();
		var party = batman.parties[0, 1];
		Send(party, new Vector3(-8f, 0f, -3f));
		Assert.True(RunUntil(() => party.dashSkill.isReady, 30f));
		party.MoveTo(new Vector3(-8f, 0f, 8f));
		party.dashSkill.Dash();
		Engine.Step();
		party.AddBuff<BuffStarDust>(party, 0, 60f);
		Assert.True(RunUntil(() => !party.dashSkill.isDashing, 5f));
		Assert.Empty(Engine.exceptions);

		Assert.True(RunUntil(() => party.dashSkill.isReady, 10f));
		party.MoveTo(new Vector3(-8f, 0f, -3f));
		party.dashSkill.Dash();
		Engine.Step();
		Assert.Contains(Object.FindObjectsOfType<GameObject>(), g => g.name == party.leaderChar.specaFx[1].name + "(Clone)");
		Assert.True(RunUntil(() => !party.dashSkill.isDashing, 5f));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EnteringTheBaseCuresPoisonAndDeathTakesEveryEffectOffWithItsValues()
	{
		Open();
		var party = batman.parties[0, 1];
		var enemy = batman.parties[1, 1];
		var atk = party.status.ATK;
		Send(party, new Vector3(-8f, 0f, 0f));

		party.AddBuff<DebuffMediPoison>(enemy, 20, 60f);
		party.BeginEnterBase(batman.outposts[0, 1]);
		Assert.True(RunUntil(() => party.isInBase, 15f));
		Assert.Null(party.GetComponent<DebuffPoison>());
		Assert.Equal(0, party.regeneration);
		Assert.False(party.poisonFx.isPlaying);

		party.AddBuff<BuffATK>(party, 10, 60f);
		party.AddBuff<BuffRegene>(party, 10, 60f);
		party.AddBuff<DebuffBind>(enemy, 0, 60f);
		party.Damage(enemy, party.currentHP, false);
		Assert.True(party.isDead);
		Assert.Null(party.GetComponent<BuffEffect>());
		Assert.Equal(atk, party.status.ATK);
		Assert.Equal(atk.ToString(), party.partyHP.statATK.text);
		Assert.Equal(0, party.regeneration);
		Assert.False(party.dontMove);
		Assert.False(party.buffFx.isPlaying || party.regeneFx.isPlaying || party.bindFx.isPlaying);
		Assert.Empty(Engine.exceptions);
	}
}
