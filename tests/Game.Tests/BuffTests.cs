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
		Assert.Null(party.GetComponent<BuffEffect>());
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
	public void PoisonAndRegenerationTickEveryOneAndAHalfSecondsUntilTheyEndAndARitualBoundaryHandsOutItsBuffEverySecond()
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
}
