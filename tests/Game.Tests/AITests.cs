using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The AI opponent: the game's AIManager drives a team in an offline battle, at the level BattleData sets.</summary>
public class AITests : GameTest
{
	static BattleManager batman { get { return BattleManager.instance; } }

	/// <summary>Loads a stage and runs the opening until the clock runs and the HUD is shown.</summary>
	static void Open(string stage = "Hakurei")
	{
		Load(stage);
		Assert.True(RunUntil(() => BattleManager.exists && batman.hud.shown && BattleTime.time > 0f, 10f));
	}

	[Fact]
	public void AnAIAgainstAIBattleMovesAttacksSiegesRetreatsToHealCastsCardsAndEndsByTheGamesOwnCheck()
	{
		Open();
		// Our team under the AI as well, made as BattleManager makes the enemy's; the player stays idle.
		JALDADOR.Utils.Instantiate<AIManager>(batman.aiManager).Initialize(0);
		Assert.Equal(2, Object.FindObjectsOfType<AIManager>().Length);
		// A shorter match, in the stage's time limit: with the cut-ins' pauses a 300 s match takes over 400 s of play.
		batman.time = 150;

		var parties = batman.allParties.ToArray();
		var hits = new HashSet<int>();
		var sieges = new HashSet<int>();
		foreach (var party in parties)
			party.onDamage += (attacker, amount, actual, critical) => {
				var p = attacker as PartyBehaviour;
				if (p && p.teamID != party.teamID && actual > 0)
					hits.Add(p.teamID);
			};
		foreach (var outpost in batman.AllOutposts(0).Concat(batman.AllOutposts(1)))
			outpost.onDamage += (attacker, amount, actual, critical) => {
				var p = attacker as PartyBehaviour;
				if (p && p.isSieging && p.teamID != outpost.teamID)
					sieges.Add(p.teamID);
			};
		var outOfBase = new HashSet<PartyBehaviour>();
		var retreats = new List<string>();
		var ownSieges = new List<string>();
		var statesOfTheDead = new List<string>();
		var cards = new List<string>();
		var casts = new List<float[]>();
		var power = new[] { batman.GetSpecaPower(0), batman.GetSpecaPower(1) };
		var cutinShown = false;

		Assert.True(RunUntil(() => {
			foreach (var party in parties) {
				if (!party.isInBase && !party.isDead)
					outOfBase.Add(party);
				// Going home to heal: a hurt party that left its base is back in it, alive, under the heal order.
				var heal = party.GetComponent<AIStateHealInBase>();
				if (heal && outOfBase.Contains(party) && party.isInBase && !party.isDead && party.currentHP < heal.goal)
					retreats.Add(party.name + " " + party.currentHP);
				// Sieges go to the other team's outposts; a party's death drops its AI states (event cards aside).
				if (party.isSieging && party.followState.target.teamID == party.teamID)
					ownSieges.Add(party.name);
				if (party.isDead && party.GetComponents<AIState>().Any(st => !(st is AIStateSpeca) || !((AIStateSpeca)st).isEventSpeca))
					statesOfTheDead.Add(party.name);
			}
			var panel = batman.hud.specaCutin.specaPanel.activeSelf;
			if (panel && !cutinShown)
				cards.Add(batman.hud.specaCutin.specaName.text);
			cutinShown = panel;
			for (int team = 0; team < 2; team++) {
				var now = batman.GetSpecaPower(team);
				if (now < power[team] - 0.5f)
					casts.Add(new[] { team, power[team], power[team] - now });
				power[team] = now;
			}
			return batman.isGameOver;
		}, 300f), "clock " + BattleTime.time + (BattleTime.isPaused ? " paused" : "") + ", " + string.Join("; ", Engine.exceptions.Select(e => e.Message + e.StackTrace.Split('\n')[0])));

		Assert.Equal(parties.Length, outOfBase.Count);
		Assert.Equal(new[] { 0, 1 }, hits.OrderBy(t => t));
		Assert.NotEmpty(sieges);
		Assert.Empty(ownSieges);
		Assert.Empty(statesOfTheDead);
		Assert.NotEmpty(retreats);
		// Cards are cast from the power the team has: the cut-in shows an AI member's card and the power drops by its cost.
		Assert.NotEmpty(cards);
		var names = parties.SelectMany(p => new[] { p.leaderChar, p.fellowChar }).Select(c => c.speca.specaName).ToArray();
		Assert.All(cards, name => Assert.Contains(name, names));
		Assert.NotEmpty(casts);
		Assert.All(casts, c => Assert.True(c[1] >= c[2], "team " + c[0] + " cast for " + c[2] + " with " + c[1]));

		// The result is the game's: the fallen home base, else the home base with more HP at the time limit.
		var home0 = batman.outposts[0, 1].currentHP;
		var home1 = batman.outposts[1, 1].currentHP;
		Assert.True(home0 <= 0 || home1 <= 0 || BattleTime.time >= batman.time - 0.1f);
		var cutin = batman.hud.endGameCutin;
		var shown = home0 == home1 ? cutin.drawGameSprite : home0 > home1 ? cutin.victorySprite : cutin.loseSprite;
		Assert.True(RunUntil(() => shown.gameObject.activeSelf, 1f), "home bases " + home0 + " " + home1);
		Assert.Empty(Object.FindObjectsOfType<AIManager>());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>Sends our parties out to our side of the field and puts the AI behind (its home base 100 down), so the
	/// AI holds the power spot; once one of its parties is out of base, it is hurt down to 150 HP.</summary>
	static PartyBehaviour HurtOnTheWayToThePowerSpot(int level)
	{
		var data = (BattleData)Resources.LoadAsset("BattleData", typeof(BattleData));
		data.AIDifficulty = level;
		Open();
		Assert.Equal(level, Object.FindObjectOfType<AIManager>().difficulty);
		for (int slot = 0; slot < 3; slot++)
			batman.parties[0, slot].MoveTo(new Vector3(-11f, 0f, 8f - 8f * slot));
		batman.outposts[1, 1].Damage(batman.parties[0, 1], 100, false);
		PartyBehaviour hurt = null;
		Assert.True(RunUntil(() => (hurt = batman.AllParties(1).FirstOrDefault(p => !p.isInBase && p.position.x < 10f)) != null, 15f));
		Assert.NotNull(hurt.GetComponent<AITacticsKeepPowerSpot>());
		hurt.Damage(batman.parties[0, 1], hurt.currentHP - 150, false);
		return hurt;
	}

	[Fact]
	public void AtLevelTenAHurtPartyGoesHomeToHealAtLevelOneItKeepsToThePowerSpot()
	{
		// Level 10: above level 1 a party in danger is sent home to heal; it heals there and goes out again.
		var hurt = HurtOnTheWayToThePowerSpot(10);
		Assert.True(RunUntil(() => hurt.GetComponent<AITacticsHeal>(), 1f));
		Assert.True(RunUntil(() => hurt.isInBase, 5f));
		Assert.False(hurt.isDead);
		// Meanwhile the others open the power spot; holding it, the AI turns to the offensive (it thinks again every
		// second at level 10).
		var ai = Object.FindObjectOfType<AIManager>();
		Assert.True(RunUntil(() => batman.powerSpot.isOpen, 15f));
		Assert.False(ai.GetComponent<AIStrategyOffense>());
		Assert.True(RunUntil(() => ai.GetComponent<AIStrategyOffense>(), 2f));
		Assert.True(RunUntil(() => !hurt.GetComponent<AIStateHealInBase>(), 20f));
		Assert.True(hurt.currentHP >= hurt.maxHP - 35 * 2 * hurt.exitTime);
		Assert.True(RunUntil(() => !hurt.isInBase, 20f));

		// Level 1: the hurt party is never sent home; it goes on to the power spot and stays in the field.
		hurt = HurtOnTheWayToThePowerSpot(1);
		var start = hurt.position;
		Assert.False(RunUntil(() => hurt.GetComponent<AITacticsHeal>() || hurt.isInBase, 10f));
		Assert.True(hurt.position.x < start.x - 3f);
		Assert.True(hurt.position.sqrMagnitude < 50f);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>Points the mouse at a place on the field, as seen through the main camera.</summary>
	static void Aim(Vector3 at)
	{
		var p = Camera.main.WorldToScreenPoint(at);
		Do("mouse " + p.x + " " + p.y);
	}

	[Fact]
	public void TheDebuggingControllerTakesTheAIsPartiesToTheirOutpostsAndAnswersItsKeys()
	{
		Open();
		// The controller in place of the AI's own thinking: the AI's loop is stopped before it gives an order, and the
		// state is put on each of its parties as the AI puts its states, through AIState.Execute.
		var aiman = Object.FindObjectOfType<AIManager>();
		aiman.StopAllCoroutines();
		Assert.Empty(aiman.GetComponents<AIStrategy>());
		var parties = batman.AllParties(1).ToArray();
		foreach (var party in parties)
			AIState.Execute<AIStateTest>(aiman, party);
		// One of ours goes out, to be the target of their cards.
		batman.parties[0, 1].MoveTo(new Vector3(-8f, 0f, 0f));

		// Each party leaves its base for 2 in front of its lane's outpost, its auto attack off.
		Assert.True(RunUntil(() => parties.All(p => !p.isInBase && !p.isMoving), 15f));
		foreach (var party in parties) {
			var outpost = batman.outposts[1, party.partyID];
			Assert.Equal(0f, (party.position - (outpost.position + outpost.forward * 2)).magnitude, 0);
			Assert.False(party.autoAttack.isActive);
		}

		// 5 selects the second party and changes its leader; 7 then turns its auto attack on.
		var second = parties[1];
		var leaders = parties.Select(p => p.leaderChar).ToArray();
		Do("key Alpha5");
		Engine.Step();
		Assert.NotSame(leaders[1], second.leaderChar);
		Assert.Same(leaders[0], parties[0].leaderChar);
		Assert.Same(leaders[2], parties[2].leaderChar);
		Do("key Alpha7");
		Engine.Step();
		Assert.True(second.autoAttack.isActive);
		Assert.False(parties[0].autoAttack.isActive || parties[2].autoAttack.isActive);

		// Shift and Move: the selected party walks to the cursor.
		var spot = new Vector3(8f, 0f, -4f);
		Aim(spot);
		Engine.Step();
		Do("key LeftShift");
		Do("press Move");
		Engine.Step();
		Assert.Equal(spot.x, second.moveState.destination.x, 0);
		Assert.Equal(spot.z, second.moveState.destination.z, 0);
		Assert.True(RunUntil(() => !second.isMoving, 10f));

		// Backspace fires its leader's spell card: the cut-in shows it.
		var card = second.leaderChar.speca.specaName;
		Do("key Backspace");
		Assert.True(RunUntil(() => batman.hud.specaCutin.specaPanel.activeSelf && batman.hud.specaCutin.specaName.text == card, 5f));
		Assert.True(RunUntil(() => !batman.hud.specaCutin.gameObject.activeSelf && !BattleTime.isPaused, 15f));

		// Backslash takes it back into the base of its nearest outpost.
		Do("key Backslash");
		Assert.True(RunUntil(() => second.isInBase, 10f));
		Assert.False(second.isDead);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void APartySentHomeToHealFromBesideItsOwnOutpostGoesIn()
	{
		Open();
		var aiman = Object.FindObjectOfType<AIManager>();
		aiman.StopAllCoroutines();
		// A party of theirs stands by its own outpost, following it (as when it chased an enemy besieging it).
		var party = batman.parties[1, 1];
		var outpost = batman.outposts[1, 1];
		party.MoveTo(new Vector3(10f, 0f, 0f));
		Assert.True(RunUntil(() => !party.isInBase && !party.isMoving, 15f));
		party.Follow(outpost);
		Assert.True(RunUntil(() => party.followState && party.followState.isInRange, 10f));
		party.Damage(batman.parties[0, 1], party.currentHP - 300, false);

		// Sent home to heal, it goes into the base at once and heals there up to its goal.
		var heal = AIState.Execute<AIStateHealInBase>(aiman, party);
		heal.goal = party.maxHP;
		Assert.True(RunUntil(() => party.isInBase, 1f));
		Assert.True(RunUntil(() => !heal, 30f));
		Assert.Equal(party.maxHP, party.currentHP);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ADefenseOrSiegeGivenNoOutpostGivesWayInsteadOfFailingEveryFrame()
	{
		Open();
		var aiman = Object.FindObjectOfType<AIManager>();
		aiman.StopAllCoroutines();
		// Tactics made as the strategies make them, through AITactics.Execute, whose outpost is not set.
		var defense = AITactics.Execute<AITacticsDefense>(aiman, batman.parties[1, 0]);
		var siege = AITactics.Execute<AITacticsSiege>(aiman, batman.parties[1, 2]);
		Run(0.5f);
		Assert.False(defense);
		Assert.False(siege);
		Assert.Empty(Engine.exceptions);
	}
}
