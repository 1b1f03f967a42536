using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Spell cards in an offline battle: cast by the player and the AI, every card of the CharDB, counters.</summary>
public class SpecaTests : GameTest
{
	static BattleManager batman { get { return BattleManager.instance; } }

	/// <summary>Loads the stage with these CharDB entries as the twelve members (or BattleData's own) and runs the opening.</summary>
	static void Open(int[] members = null)
	{
		if (members != null) {
			var data = (BattleData)Resources.LoadAsset("BattleData", typeof(BattleData));
			Array.Copy(members, data.member, members.Length);
		}
		Load("Hakurei");
		Assert.True(RunUntil(() => BattleManager.exists && batman.hud.shown && BattleTime.time > 0f, 10f));
	}

	/// <summary>Leaves the enemy to the test: the AI gives no orders.</summary>
	static void StopAI()
	{
		Object.DestroyImmediate(Object.FindObjectOfType<AIManager>().gameObject);
	}

	/// <summary>Where the test puts a party: in its lane (12 apart, as the outposts), the teams 4 apart across the middle.</summary>
	static Vector3 Spot(PartyBehaviour party)
	{
		return new Vector3(party.teamID == 0 ? -2f : 2f, 0f, 12f - 12f * party.partyID);
	}

	/// <summary>Puts a party on the field at its spot, leader ahead, facing the enemy side, standing still and not shooting.</summary>
	static void Place(PartyBehaviour party)
	{
		if (party.isDead)
			party.Revive(party.maxHP);
		if (party.isInBase)
			party.ExitBase();
		party.SetVelocity(Vector3.zero);
		foreach (var root in party.charRoot)
			foreach (var state in root.GetComponents<BattleCharState>())
				state.ExitState();
		var facing = party.teamID == 0 ? Vector3.right : Vector3.left;
		party.charRoot[0].position = Spot(party);
		party.charRoot[1].position = Spot(party) - facing;
		party.charRoot[0].rotation = party.charRoot[1].rotation = Quaternion.LookRotation(facing);
		party.autoAttack.isActive = false;
		party.autoAttack.target = null;
	}

	/// <summary>Aims the leader's card at a point as the player's controller does; returns the targets it would hit.</summary>
	static BattleActor[] Aim(PartyBehaviour caster, Vector3 at, out Vector3 direction, out float range)
	{
		var speca = caster.leaderChar.speca;
		var offset = at - caster.position;
		var rotation = speca.GetCurrentDir(caster.teamID, caster.rotation, offset, offset.magnitude);
		range = speca.GetCurrentRange(offset.magnitude);
		direction = rotation * Vector3.forward;
		return speca.FilterSpecaTargets(caster, batman.allActors, rotation, range);
	}

	/// <summary>What one cast did, as seen frame by frame.</summary>
	class Cast
	{
		public PartyBehaviour caster;
		public BattleChar chara;
		public BattleActor[] targets;
		public Vector3 start, direction;
		public float range;
		public readonly List<KeyValuePair<BattleActor, BattleActor>> hits = new List<KeyValuePair<BattleActor, BattleActor>>();
		public readonly Dictionary<BattleActor, int> hp = new Dictionary<BattleActor, int>();
		public HashSet<GameObject> before;

		public IEnumerable<BattleActor> enemies { get { return batman.allActors.Where(a => a && a.teamID != caster.teamID); } }
		public IEnumerable<BattleActor> allies { get { return batman.allActors.Where(a => a && a.teamID == caster.teamID); } }
		/// <summary>Objects made since the cast began.</summary>
		public IEnumerable<GameObject> made { get { return Object.FindObjectsOfType<GameObject>().Where(g => !before.Contains(g)); } }
	}

	// What a card promises, checked on every frame of its cast; a promise holds if it held on any frame.
	static bool Hit(Cast c) { return c.hits.Any(h => h.Value == c.caster && h.Key.teamID != c.caster.teamID); }
	static bool Healed(Cast c) { return c.allies.OfType<PartyBehaviour>().Any(a => a.currentHP > c.hp[a]); }
	static bool Moved(Cast c) { return (c.caster.position - c.start).magnitude > 2f; }
	static bool On<T>(IEnumerable<BattleActor> actors) where T : Component { return actors.Any(a => a && a.GetComponent<T>()); }
	static bool OnCaster<T>(Cast c) where T : Component { return c.caster.GetComponent<T>(); }
	static bool OnTarget<T>(Cast c) where T : Component { return On<T>(c.targets); }
	static bool OnEnemy<T>(Cast c) where T : Component { return On<T>(c.enemies); }
	static bool OnAlly<T>(Cast c) where T : Component { return On<T>(c.allies.Where(a => a != c.caster)); }
	/// <summary>A new copy of the character's effect prefab n.</summary>
	static bool Fx(Cast c, int n = 0) { return c.made.Any(g => g.name == c.chara.specaFx[n].name + "(Clone)"); }
	/// <summary>A new effect thrown at a speed.</summary>
	static bool Thrown(Cast c) { return c.made.Any(g => g.GetComponentsInChildren<Rigidbody>().Any(r => r.velocity.magnitude > 1f)); }
	static bool Made<T>(Cast c) where T : Component { return c.made.Any(g => g.GetComponent<T>()); }
	/// <summary>The battle camera looks at the point.</summary>
	static bool Watching(Cast c, Vector3 point) { return (batman.battleCamera.GetPos() - point).magnitude < 0.1f; }

	/// <summary>The 110 cards by kind, and what each promises.</summary>
	static readonly Dictionary<string, KeyValuePair<string, Func<Cast, bool>>> promises = Kinds(
		Kind("effect only",
			Card("幻想郷縁起見聞録", c => Fx(c)), Card("無意識の凶弾", c => Fx(c)), Card("赤月下", c => Fx(c)),
			Card("ラストジャッジメント", c => Fx(c)), Card("未来永劫斬", c => Fx(c)), Card("閃々散華", c => Fx(c)),
			Card("そして誰もいなくなるか", c => Fx(c)), Card("金閣寺の一枚天井", c => Fx(c)),
			Card("完全なる墨染の桜", c => Made<CircleBehaviour>(c)), Card("妖怪退治のエキスパート", c => Made<CircleBehaviour>(c)),
			Card("洩矢の鉄の輪", c => Fx(c)), Card("イドの解放", c => Fx(c) && !Object.FindObjectOfType<KoishiHeartBehaviour>())),
		Kind("camera only",
			Card("夜雀の歌", c => Watching(c, c.start + c.direction * c.chara.speca.area.forward_distance / 2)),
			Card("オモイカネブレイン", c => Watching(c, c.start + c.direction * c.range))),
		Kind("thrown effect",
			Card("釣瓶落としの怪", Thrown), Card("丑の刻参り七日目", Thrown), Card("ゾンビフェアリー", Thrown),
			Card("天狗サイコグラフィ", Thrown), Card("夢想封印", c => Thrown(c) && Hit(c)),
			Card("三歩必殺", c => Thrown(c) && OnCaster<BuffSampoHissatsu>(c)),
			Card("不夜城レッド", c => c.made.Any(g => g.GetComponent<CircleBehaviour>() && g.GetComponent<CircleBehaviour>().speed.magnitude > 1f)),
			Card("遊んでくれるの", c => OnCaster<BuffAsondeUp>(c) && OnEnemy<DebuffAsondeTaunt>(c))),
		Kind("damage",
			Card("火焔の車輪", Hit), Card("ニュークリアフュージョン", Hit), Card("レイビーズバイト", c => Hit(c) && OnTarget<DebuffMove>(c)),
			Card("軍神信仰", Hit), Card("エレキテルの龍宮", Hit), Card("スターダストレヴァリエ", Hit), Card("賢者の石", Hit),
			Card("ロイヤルフレア", Hit), Card("気を使う程度の能力", Hit), Card("大妖精の息吹", Hit), Card("春を告げる程度の能力", Hit),
			Card("斬れぬものなどあんまり無い", Hit), Card("ラピッドショット", Hit), Card("ハリけーねミキサー", Hit),
			Card("元祖マスタースパーク", Hit), Card("マスタースパーク", c => Hit(c) && OnEnemy<DebuffMove>(c)),
			Card("三途川の仁王", c => Hit(c) && OnEnemy<DebuffMove>(c)),
			Card("サブタレイニアンサン", c => Hit(c) && OnTarget<DebuffStup>(c)), Card("緋想の剣", c => Hit(c) && OnTarget<DebuffSPD>(c)),
			Card("八千万枚護摩", c => Hit(c) && OnEnemy<DebuffSPD>(c)), Card("天狗颪", c => Hit(c) && OnEnemy<DebuffSPD>(c)),
			Card("夜霧の幻影殺人鬼", c => Hit(c) && OnTarget<DebuffSilence>(c)),
			Card("真夜中のコーラスマスター", c => Hit(c) && OnEnemy<BuffHitDamage>(c)),
			Card("弾幕結界", c => Hit(c) && OnCaster<BuffDanmakuKekkai>(c)),
			Card("リンガリングコールド", Hit)),
		Kind("damage and heal",
			Card("天照大神", c => Hit(c) && Healed(c)), Card("光風霽月", c => Hit(c) && Healed(c))),
		Kind("summon",
			Card("大きな葛籠と小さな葛籠", c => Made<CreatureBehaviour>(c)), Card("イントゥデリリウム", c => Made<CreatureBehaviour>(c)),
			Card("七色の人形", c => Made<CreatureBehaviour>(c)), Card("アーティフルサクリファイス", c => Made<CreatureBehaviour>(c))),
		Kind("trap",
			Card("キャプチャーウェブ", c => Made<CaptureWebBehaviour>(c)), Card("百万同一鬼", c => Made<HyakumanBehaviour>(c))),
		Kind("command summons",
			Card("スーパーエゴ", c => !Object.FindObjectOfType<KoishiHeartBehaviour>()),
			Card("サモンタケミナカタ", c => Object.FindObjectsOfType<CircleBehaviour>().Any(o => o.speed.magnitude > 1f &&
				Vector3.Dot(o.speed.normalized, (c.targets[0].position - o.position).normalized) > 0.99f))),
		Kind("buff on the caster",
			Card("サードアイの明察", OnCaster<BuffSpecaCounterSatori>), Card("玄妙な歴史修正", OnCaster<BuffSpecaCounterKeine>),
			Card("月の兎", OnCaster<BuffSpecaCounterTewi>), Card("ハイドロカモフラージュ", OnCaster<BuffSpecaCounterNitori>),
			Card("浄玻璃の鏡", c => OnCaster<BuffSpecaCounterKomachi>(c) && OnEnemy<BuffBlind>(c)),
			Card("リトルバグストーム", OnCaster<BuffLittleBugStorm>), Card("狂いの落葉", OnCaster<BuffSizuhaBoundary>),
			Card("秋の空と乙女の心", OnCaster<BuffMinoriBoundary>), Card("コールドスナップ", OnCaster<BuffColdsnapBoundary>),
			Card("エクスパンデッドオンバシラ", OnCaster<BuffOnbasira>), Card("借りてくぜっ", OnCaster<BuffKaritekuZe>),
			Card("ナイトバード", OnCaster<BuffNightBird>), Card("あたいったら最強ね", OnCaster<BuffSaikyou>),
			Card("メイドのたしなみ", OnCaster<BuffMaidsModesty>), Card("スピアザグングニル", OnCaster<BuffGungnir>),
			Card("天花無双", OnCaster<BuffTenkaMusou>), Card("ミッシングパワー", c => OnCaster<BuffMissingPower>(c) && OnEnemy<DebuffRaceSpin>(c)),
			Card("幻想風靡", c => Made<BuffBoundary>(c)), Card("プリンセス天狐", c => Made<BuffGensokyoYukariStyle>(c)),
			Card("客星の明るすぎる夜", OnCaster<BuffSanaMeteor>)),
		Kind("buff on allies",
			Card("博麗大結界", c => c.allies.OfType<OutpostBehaviour>().All(o => o.GetComponent<BuffDaikekkai>())),
			Card("一条戻り橋", c => OnAlly<BuffPunishmentChaserCanvas>(c) && OnEnemy<DebuffAbsorb>(c)),
			Card("怪力乱神", OnTarget<BuffKairiki>),
			Card("グァルネリデルジェス", c => OnAlly<BuffATK>(c) || OnCaster<BuffATK>(c)),
			Card("ヒノファンタズム", c => OnAlly<BuffAbsorb>(c) || OnCaster<BuffAbsorb>(c)),
			Card("ファツィオーリ冥奏", c => OnAlly<BuffRegene>(c) || OnCaster<BuffRegene>(c))),
		Kind("debuff on enemies",
			Card("恐怖催眠術", c => OnTarget<BuffMindWash>(c) && OnCaster<BuffMindWasher>(c)),
			Card("フラスターエスケープ", OnEnemy<DebuffSleep>), Card("幻視調律", OnTarget<DebuffSleep>),
			Card("幻朧月睨", c => OnTarget<DebuffSleep>(c) && OnTarget<BuffSpecaCounterKaguya>(c)),
			Card("祇園様の力", OnTarget<DebuffGionSama>), Card("天宇受売命", OnTarget<DebuffCrazyDance>),
			Card("厄神様のバイオリズム", OnTarget<DebuffYakujinSama>), Card("ミシャグジさま", OnTarget<DebuffMishagujiSama>),
			Card("河童のポロロッカ", OnTarget<DebuffKappaPorolocca>), Card("吸血鬼のカリスマ", OnTarget<DebuffATK>),
			Card("ザワールド", c => OnEnemy<DebuffLunaClock>(c) && Made<SpecaFxTheWorld>(c)),
			Card("式走る", OnEnemy<DebuffLethalBurns>), Card("フジヤマヴォルケイノ", OnTarget<DebuffBurn>),
			Card("アイシクルフォール", OnEnemy<DebuffMove>), Card("天地開闢プレス", OnEnemy<DebuffSPD>),
			Card("八雲紫の神隠し", c => OnTarget<DebuffSleepy>(c) && OnTarget<DebuffVeryTimedFreeze>(c)),
			Card("仙人様のお説教", OnTarget<DebuffOsekkyou>),
			Card("天女の檄雷", c => OnEnemy<DebuffPalsyModoki>(c) && OnEnemy<DebuffSPD>(c)),
			Card("雷雲棘魚", OnEnemy<DebuffSPD>), Card("天才薬師の教え", c => OnEnemy<DebuffSPD>(c) && OnEnemy<TimedRotation>(c)),
			Card("死者選別の鎌", c => c.targets.All(t => !t.isAlive))),
		Kind("caster moves",
			Card("フェニックス再誕", Moved), Card("姫君の哄笑", c => Moved(c) && Made<CircleBehaviour>(c)),
			Card("極彩颱風", c => Moved(c) && Thrown(c)), Card("飛翔毘沙門天", c => Moved(c) && OnCaster<BuffBoundHoming>(c)),
			Card("反魂蝶", c => Moved(c) && Hit(c)),
			Card("小悪魔の悪戯", c => c.targets.Any(t => (t.position - Spot((PartyBehaviour)t)).magnitude > 2f))));

	static KeyValuePair<string, Func<Cast, bool>> Card(string name, Func<Cast, bool> promise)
	{
		return new KeyValuePair<string, Func<Cast, bool>>(name, promise);
	}

	static KeyValuePair<string, KeyValuePair<string, Func<Cast, bool>>[]> Kind(string kind, params KeyValuePair<string, Func<Cast, bool>>[] cards)
	{
		return new KeyValuePair<string, KeyValuePair<string, Func<Cast, bool>>[]>(kind, cards);
	}

	static Dictionary<string, KeyValuePair<string, Func<Cast, bool>>> Kinds(params KeyValuePair<string, KeyValuePair<string, Func<Cast, bool>>[]>[] kinds)
	{
		return kinds.SelectMany(k => k.Value.Select(c => new { name = c.Key, kind = k.Key, promise = c.Value }))
			.ToDictionary(c => c.name, c => new KeyValuePair<string, Func<Cast, bool>>(c.kind, c.promise));
	}

	/// <summary>Points the mouse at a place on the field, as seen through the main camera.</summary>
	static void MouseAt(Vector3 at)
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

	static int Member(CharType type, int rank)
	{
		return ((BattleData)Resources.LoadAsset("BattleData", typeof(BattleData))).charDB.GetCharIndex(new CharID(type, rank));
	}

	[Fact]
	public void ThePlayerCastsTheLeadersCardAtTheAimedEnemyPowerIsSpentTheCutinPlaysTheCardHitsAndCoolsDown()
	{
		Open();
		StopAI();
		foreach (var p in batman.allParties)
			Place(p);
		batman.AddSpecaPower(0, 10f);
		var party = batman.parties[0, 0];
		var enemy = batman.parties[1, 0];
		var speca = party.leaderChar.speca;
		Assert.Equal("夢想封印", speca.specaEffect);
		Press("Party 1");
		var power = batman.GetSpecaPower(0);
		var hp = enemy.currentHP;

		// The spell card button casts the leader's card at the enemy under the mouse: the battle stands still for the
		// cut-in, which names the card and takes its cost from the team's power.
		MouseAt(enemy.position);
		Press("SpellCard");
		var cutin = batman.hud.specaCutin;
		Assert.True(cutin.gameObject.activeSelf);
		Assert.True(RunUntil(() => cutin.specaPanel.activeSelf, 3f));
		Assert.Equal(speca.specaName, cutin.specaName.text);
		Assert.True(BattleTime.isPaused);
		Assert.Equal(speca.cost, power - batman.GetSpecaPower(0), 2);

		// Then the card runs: 夢想封印 strikes the enemy it was aimed at (it falls), and the battle goes on.
		Assert.True(RunUntil(() => enemy.currentHP < hp, 5f));
		Assert.True(RunUntil(() => !cutin.gameObject.activeSelf, 10f));
		Assert.True(RunUntil(() => !BattleTime.isPaused, 5f));

		// The card cools down: the button does nothing until its time (1 s of battle) has passed.
		Assert.False(speca.isReady);
		Assert.False(party.isSpecaReady);
		batman.AddSpecaPower(0, 10f);
		MouseAt(enemy.position);
		Press("SpellCard");
		Assert.False(cutin.gameObject.activeSelf);
		var cooling = BattleTime.time;
		Assert.True(RunUntil(() => speca.isReady, 2f));
		Assert.Equal(ReimuSpecaHakureiBarrier.InstantCoolDown, BattleTime.time - cooling, 1);
		MouseAt(enemy.position);
		Press("SpellCard");
		Assert.True(cutin.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheAIOrdersACardAndItsPartyCastsItAtThePlayersPartyWithTheTeamsPower()
	{
		Open();
		var aiman = Object.FindObjectOfType<AIManager>();
		foreach (var p in batman.allParties)
			Place(p);
		batman.AddSpecaPower(1, 10f);
		var target = batman.parties[0, 0];
		var party = batman.parties[1, 0];
		var speca = party.leaderChar.speca;
		Assert.Equal("アイシクルフォール", speca.specaEffect);

		// The AI orders a damage card against the player's party; its party beside the target takes the order.
		Assert.True(RunUntil(() => aiman.OrderSpellCard(SpecaBehaviour.EffectType.Damage, target), 1f));
		var state = party.GetComponent<AIStateSpeca>();
		Assert.Same(speca, state.speca);
		var power = batman.GetSpecaPower(1);

		// The party casts it: the cut-in names it, the team pays for it, the icicles hold the target still.
		var cutin = batman.hud.specaCutin;
		Assert.True(RunUntil(() => cutin.gameObject.activeSelf, 5f));
		Assert.False(party.GetComponent<AIStateSpeca>());
		Assert.True(RunUntil(() => cutin.specaPanel.activeSelf, 3f));
		Assert.Equal(speca.specaName, cutin.specaName.text);
		Assert.Equal(speca.cost, power - batman.GetSpecaPower(1), 1);
		Assert.True(RunUntil(() => target.GetComponent<DebuffMove>(), 10f));
		Assert.True(RunUntil(() => !cutin.gameObject.activeSelf, 10f));
		Assert.False(speca.isReady);
		Assert.True(RunUntil(() => speca.isReady, 2f));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ACounterCardTurnsTheEnemysCastBackTheCounterersCardHitsTheCasterInstead()
	{
		Open(new[] { Member(CharType.Reimu, 0), Member(CharType.Marisa, 0), Member(CharType.Reimu, 1), Member(CharType.Marisa, 1), Member(CharType.Cirno, 0), Member(CharType.Rumia, 0),
			Member(CharType.Nitori, 0), Member(CharType.Momiji, 0), Member(CharType.Cirno, 1), Member(CharType.Daiyousei, 0), Member(CharType.Meirin, 0), Member(CharType.Koakuma, 0) });
		StopAI();
		Watch();
		var player = batman.parties[0, 0];
		var nitori = batman.parties[1, 0];

		// Nitori takes cover: ハイドロカモフラージュ puts her in a counter stance; her card is 河童のポロロッカ again after it.
		Reset();
		nitori.leaderChar.SwapSpeca();
		Assert.Equal("ハイドロカモフラージュ", nitori.leaderChar.speca.specaEffect);
		Cast c;
		Assert.True(CastAcross(nitori, OnCaster<BuffSpecaCounterNitori>, out c));
		nitori.leaderChar.SwapSpeca();
		var counterCard = nitori.leaderChar.speca;
		Assert.Equal("河童のポロロッカ", counterCard.specaEffect);

		// The player casts 夢想封印 at her: the cut-in turns to her card, the player's team still pays, and her card hits the
		// caster while 夢想封印 never strikes.
		Assert.True(RunUntil(() => !BattleTime.isPaused, 1f));
		Press("Party 1");
		var power = batman.GetSpecaPower(0);
		var hp = nitori.currentHP;
		MouseAt(nitori.position);
		Press("SpellCard");
		var cutin = batman.hud.specaCutin;
		Assert.True(cutin.gameObject.activeSelf);
		Assert.True(RunUntil(() => cutin.specaPanel.activeSelf, 5f));
		Assert.Equal(counterCard.specaName, cutin.specaName.text);
		Assert.Equal(player.leaderChar.speca.cost, power - batman.GetSpecaPower(0), 2);
		Assert.True(RunUntil(() => !cutin.gameObject.activeSelf, 10f));
		Assert.True(player.GetComponent<DebuffKappaPorolocca>());
		Assert.Equal(hp, nitori.currentHP);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheSecondCharactersCardSpawnsItsOwnEffectsNotTheFirstCharacters()
	{
		// Sakuya's effect (the clock) is another prefab than Mokou's; Mokou is the party's second character.
		var sakuya = Member(CharType.Sakuya, 0);
		Open(new[] { sakuya, Member(CharType.Mokou, 1), sakuya, Member(CharType.Mokou, 0), sakuya, sakuya, sakuya, sakuya, sakuya, sakuya, sakuya, sakuya });
		StopAI();
		Watch();
		foreach (var party in new[] { batman.parties[0, 0], batman.parties[0, 1] }) {
			Reset();
			party.ChangeLeader();
			party.leaderChar.SwapSpeca();
			Cast c;
			Assert.True(CastAcross(party, x => Hit(x) && Fx(x), out c), party.leaderChar.speca.specaEffect);
			Assert.DoesNotContain(c.made, g => g.name == party.fellowChar.specaFx[0].name + "(Clone)");
		}
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void MusicReachesItsTopTierThunderStrikesTheEnemyItReachesTheLightHurtsNoAllyAndThePartyAndOutpostFilterSkipsSummons()
	{
		Open(new[] { Member(CharType.Runasa, 0), Member(CharType.Udonge, 0), Member(CharType.Meruran, 0), Member(CharType.Udonge, 1), Member(CharType.Ririka, 0), Member(CharType.Toyohime, 0) });
		StopAI();
		Watch();
		Cast c;
		// A full note loop of each music card ends on its top tier.
		foreach (var party in batman.AllParties(0).ToArray()) {
			Reset();
			Assert.True(CastAcross(party, x => On<BuffGuarneri>(x.allies) || On<BuffHinoPhantasm>(x.allies) || On<BuffFazioli>(x.allies), out c), party.leaderChar.speca.specaEffect);
		}
		// 天女の檄雷's ring and 雷雲棘魚's probe strike the enemy across the lane.
		foreach (var party in new[] { batman.parties[0, 0], batman.parties[0, 1] }) {
			Reset();
			party.ChangeLeader();
			party.leaderChar.SwapSpeca();
			Assert.True(CastAcross(party, Hit, out c), party.leaderChar.speca.specaEffect);
		}
		// 光風霽月 hurts enemies and heals allies, whoever stands beside them.
		var toyohime = batman.parties[0, 2];
		toyohime.ChangeLeader();
		Reset();
		Assert.True(CastAcross(toyohime, x => Hit(x) && Healed(x), out c));
		Assert.DoesNotContain(c.hits, h => h.Value == toyohime && h.Key.teamID == 0);

		// 天女の檄雷 (the whole field) with the enemy party-and-outpost filter takes neither a summon of the enemy's nor
		// anything of the caster's team.
		var speca = batman.parties[0, 0].leaderChar.speca;
		speca.filter = SpecaBehaviour.FilterType.EnemyPartyAndOutpost;
		var turret = ((GameObject)Object.Instantiate(Resources.LoadAsset("Fx/AliceDollTurret", typeof(GameObject)))).GetComponent<CreatureBehaviour>();
		turret.Initialize(batman.parties[1, 0], 0, 30f);
		var targets = speca.FilterSpecaTargets(batman.parties[0, 0], batman.allActors, Quaternion.identity, 0f);
		Assert.Equal(batman.allActors.Where(a => a.teamID == 1 && a.isAlive && (a is PartyBehaviour || a is OutpostBehaviour)).OrderBy(a => a.actorID),
			targets.OrderBy(a => a.actorID));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>What a card works on that the field does not hold by itself: hurt allies to heal, the caster's hearts and
	/// circles to command, marks to reap, and an enemy who hits the caster while its cold lingers.</summary>
	static readonly Dictionary<string, Action<Cast>> setups = new Dictionary<string, Action<Cast>> {
		{ "天照大神", c => { foreach (var a in c.allies.OfType<PartyBehaviour>()) a.Damage(null, 200, false); } },
		{ "光風霽月", c => { foreach (var a in c.allies.OfType<PartyBehaviour>()) a.Damage(null, 200, false); } },
		{ "イドの解放", c => Heart(c.caster) },
		{ "スーパーエゴ", c => Heart(c.caster) },
		{ "サモンタケミナカタ", c => {
			var circle = ((GameObject)Object.Instantiate(Resources.LoadAsset("Fx/Circle", typeof(GameObject)), c.caster.position + Vector3.forward * 4f, Quaternion.identity)).GetComponent<CircleBehaviour>();
			circle.Initialize(c.caster, c.caster.currentLeaderIndex, 30f);
			circle.speed = Vector3.forward * 5f;
		} },
		{ "死者選別の鎌", c => { foreach (var t in c.targets) t.AddBuff<BuffSanaKon>(c.caster, 0, 30f); } },
	};

	/// <summary>A heart (Koishi's trap) of the caster's, beside it.</summary>
	static void Heart(PartyBehaviour caster)
	{
		var go = new GameObject("Heart");
		go.transform.position = caster.position + Vector3.forward * -3f;
		go.AddComponent<NetworkView>();
		var heart = go.AddComponent<KoishiHeartBehaviour>();
		heart.line = go.AddComponent<LineRenderer>();
		heart.Initialize(caster, caster.currentLeaderIndex, 30f);
	}

	static Cast current;

	/// <summary>Records every hit for the cast under way.</summary>
	static void Watch()
	{
		foreach (var actor in batman.allActors.ToArray()) {
			var victim = actor;
			victim.onDamage += (attacker, amount, actual, critical) => {
				if (current != null)
					current.hits.Add(new KeyValuePair<BattleActor, BattleActor>(victim, attacker));
			};
		}
	}

	/// <summary>Clears the field for the next cast: the battle runs (no cut-in or retreat under way), summons and traps are
	/// gone, every actor is rid of its buffs and healed, the parties stand at their spots, the caster's team has power.</summary>
	static void Reset()
	{
		// The hit numbers of the last card would stay while the battle stands still and 1.4 s more.
		foreach (var number in Object.FindObjectsOfType<DamageDisplay>())
			Object.Destroy(number.gameObject);
		Assert.True(RunUntil(() => !BattleTime.isPaused, 30f));
		foreach (var creature in Object.FindObjectsOfType<CreatureBehaviour>())
			creature.Die();
		foreach (var trap in Object.FindObjectsOfType<TrapObjectBehaviour>())
			if (trap.summoner)
				trap.Die();
		foreach (var actor in batman.allActors.ToArray()) {
			actor.ClearBuff();
			if (actor is PartyBehaviour)
				Place((PartyBehaviour)actor);
			actor.Heal(null, actor.maxHP);
		}
		batman.AddSpecaPower(0, 100f);
		batman.AddSpecaPower(1, 100f);
		Engine.Step();
	}

	/// <summary>Casts the caster's leader card at the enemy across its lane through FireSpellCard, as the controllers do, and runs
	/// until the cut-in is over (and a moment more); returns whether the promise held on some frame.</summary>
	static bool CastAcross(PartyBehaviour caster, Func<Cast, bool> promise, out Cast cast)
	{
		bool over;
		var kept = CastAcross(caster, promise, out cast, out over);
		Assert.True(over, caster.leaderChar.speca.specaEffect + " did not end");
		return kept;
	}

	/// <summary>As above; over tells whether the cut-in ended (a card that never ends holds up the battle for good).</summary>
	static bool CastAcross(PartyBehaviour caster, Func<Cast, bool> promise, out Cast cast, out bool over)
	{
		var chara = caster.leaderChar;
		chara.speca.SetCooldownTime(0f);
		var enemy = batman.parties[1 - caster.teamID, caster.partyID];
		Vector3 direction;
		float range;
		var c = cast = new Cast { caster = caster, chara = chara, start = caster.position };
		c.targets = Aim(caster, enemy.position, out direction, out range);
		c.direction = direction;
		c.range = range;
		Action<Cast> setup;
		if (setups.TryGetValue(chara.speca.specaEffect, out setup))
			setup(c);
		foreach (var a in batman.allActors)
			c.hp[a] = a.currentHP;
		c.before = new HashSet<GameObject>(Object.FindObjectsOfType<GameObject>());
		current = c;
		var cutin = batman.hud.specaCutin.gameObject;
		bool started = false, kept = false;
		int frame = 0;
		batman.FireSpellCard(caster, caster.currentLeaderIndex, c.targets, direction, range);
		over = RunUntil(() => {
			started |= cutin.activeSelf;
			// An enemy hits the caster now and then while the card runs.
			if (chara.speca.specaEffect == "リンガリングコールド" && ++frame % 30 == 0)
				caster.Damage(enemy, 5, false);
			kept |= promise(c);
			return started && !cutin.activeSelf;
		}, 40f);
		if (!over) {
			current = null;
			return kept;
		}
		// What the card set going shows once the battle runs again (a summon steered toward its target).
		kept = kept || RunUntil(() => promise(c), 0.6f);
		current = null;
		return kept;
	}

	[Fact]
	public void EveryCardOfTheCharDBCastInABattleKeepsItsPromise()
	{
		// The 110 cards, each with its promise, and each on the card of some CharDB entry.
		var names = AllCards();
		Assert.Equal(110, names.Length);
		Assert.Equal(names.OrderBy(n => n), promises.Keys.OrderBy(n => n));
		var db = ((BattleData)Resources.LoadAsset("BattleData", typeof(BattleData))).charDB.db;
		var carriers = Enumerable.Range(0, db.Length).Where(i => db[i].specaPrefab || db[i].specaPrefabAlt).ToArray();
		Assert.Empty(names.Except(carriers.SelectMany(i => new[] { db[i].specaPrefab, db[i].specaPrefabAlt })
			.Where(s => s).Select(s => s.specaEffect)));

		// Twelve carriers a battle; each character leads in turn and casts its card, then its other card. A card that never
		// ends holds up its battle for good: the casters after it go on in the next battle.
		var failed = new List<string>();
		var cast = new HashSet<string>();
		var queue = new List<int>(carriers);
		while (queue.Count > 0) {
			var members = queue.Take(12).ToList();
			queue.RemoveRange(0, members.Count);
			var own = members.Count;
			while (members.Count < 12)
				members.Add(carriers[members.Count]);
			Open(members.ToArray());
			StopAI();
			Watch();
			var stuck = false;
			for (int m = 0; m < own && !stuck; m++) {
				var party = batman.parties[m / 6, m % 6 / 2];
				for (int alt = 0; alt < 2 && !stuck; alt++) {
					if (alt == 1 && !party.GetCharByIndex(m % 2).specaAlt)
						break;
					Reset();
					if (party.currentLeaderIndex != m % 2)
						party.ChangeLeader();
					var chara = party.leaderChar;
					Assert.Same(party.GetCharByIndex(m % 2), chara);
					if (alt == 1)
						chara.SwapSpeca();
					var name = chara.speca.specaEffect;
					var promise = promises[name];
					var exceptions = Engine.exceptions.Count;
					Cast c;
					bool over;
					var kept = CastAcross(party, promise.Value, out c, out over);
					cast.Add(name);
					var cooled = !chara.speca.isReady || NoCooldown.Contains(name);
					var whole = party.charRoot.All(r => r) && party.transform.Cast<Transform>().Count() >= party.charRoot.Length;
					// The card's buffs and summons end here, and may throw as they go.
					if (over)
						Reset();
					var threw = Engine.exceptions.Count > exceptions ? " threw " + Engine.exceptions[exceptions].Message : "";
					var who = promise.Key + ": " + name + " (" + db[members[m]].assetName + ")";
					if (!over) {
						failed.Add(who + " did not end" + threw);
						stuck = true;
						queue.InsertRange(0, members.Skip(m + 1).Take(own - m - 1));
					} else if (!kept || !cooled || !whole || threw != "")
						failed.Add(who + (kept ? "" : " broke its promise") + (cooled ? "" : " set no cooldown")
							+ (whole ? "" : " broke up the caster's party") + threw);
				}
			}
		}
		Assert.True(failed.Count == 0, string.Join("\n", failed.OrderBy(f => f)));
		Assert.Empty(names.Except(cast));
	}

	/// <summary>Cards that set no cooldown (as in the first commit): ready again at once, the power is what holds them back.</summary>
	static readonly string[] NoCooldown = { "幻朧月睨", "フジヤマヴォルケイノ", "月の兎", "レイビーズバイト", "軍神信仰", "春を告げる程度の能力" };

	/// <summary>The 110 names: every public card coroutine of SpecaEffects but None.</summary>
	static string[] AllCards()
	{
		return typeof(SpecaEffects).GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
			.Where(m => m.ReturnType == typeof(System.Collections.IEnumerator) && m.Name != "None").Select(m => m.Name).ToArray();
	}
}
