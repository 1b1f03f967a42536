using UnityEngine;
using System.Linq;
using JALDADOR;

public sealed partial class PartyBehaviour
{
	[RPC]
	void InitializeRP(int coded)
	{
		// coded = teamID << 2 | partyID (see Initialize).
		teamID = coded >> 2;
		partyID = coded & 3;
		actorID = batman.RegisterBattleActor(this);
		transform.SetParent(batman.teamRoot[teamID], false);

		// Team t, party p: the leader is member 6t+2p and the fellow the next one.
		var battleData = batman.battleData;
		var memberIndex = BattleData.TeamMemberSize * teamID + 2 * partyID;
		battleChar = new BattleChar[2];
		charRenderers = new SkinnedMeshRenderer[2];
		turrets = new ParticleSystem[2];
		for (var i = 0; i < 2; i++)
		{
			battleChar[i] = battleData.CreateBattleChar(memberIndex + i);
			PlaceBattleChar(i, i);
			charRenderers[i] = battleChar[i].GetComponentInChildren<SkinnedMeshRenderer>();
			turrets[i] = Utils.Instantiate<ParticleSystem>(bulletPrefab[teamID]);
			turrets[i].transform.SetParent(charRoot[i], false);
		}
		currentLeaderIndex = 0;

		status = new Status(battleChar[0].status, battleChar[1].status);
		maxHP = status.MaxHP;
		currentHP = maxHP;

		partyHP = NGUITools.AddChild(batman.hud.gameObject, partyHpPrefab).GetComponent<PartyHP>();
		partyHP.Initialize(this, battleChar[0].status.faceIcon, battleChar[1].status.faceIcon);

		autoAttack = gameObject.AddComponent<AutoAttackBehaviour>();
		// 復活: 15 s, 10 s at level 1, 5 s at level 2.
		baseRepopTime = 15 - 5 * status.GetBaseSkillLevel(SkillType.復活);

		var meleeLevel = status.GetBaseSkillLevel(SkillType.格闘);
		if (meleeLevel > 0) AddSkill<SkillMelee>(meleeLevel);
		var dashLevel = status.GetBaseSkillLevel(SkillType.ダッシュ);
		if (dashLevel > 0) AddSkill<SkillDash>(dashLevel);
		var laserLevel = status.GetBaseSkillLevel(SkillType.レーザー);
		if (laserLevel > 0) AddSkill<SkillLaser>(laserLevel);

		// 鉄壁 guards the outpost of the same slot.
		var outpost = batman.outposts[teamID, partyID];
		if (outpost)
			outpost.SetIronWall(status.GetBaseSkillLevel(SkillType.鉄壁));

		foreach (var chara in battleChar.Where(o => o.option))
			chara.option.Initialize(chara, this);

		renderers.AddRange(GetComponentsInChildren<Renderer>());
		projectors.AddRange(GetComponentsInChildren<Projector>());

		// 陰の玉の効果 (死んで戻るたびにも掛かる)
		if (!batman.IsOnmyoUsed(teamID))
			battleData.ApplyOnmyoBuff(this);

		// The party starts in base at its own outpost; the first order sends it out (ExitBase).
		JumpToBase(partyID);
		EnterBase();
	}

	[RPC]
	void InstantiateSpecaFxRP(int coded, Vector3 position, Quaternion rotation)
	{
		// coded = charIndex | playSE << 1 | fxID << 2 (see InstantiateSpecaFxOverNetwork).
		var fxPrefab = GetCharByIndex(coded & 1).specaFx[coded >> 2];
		Instantiate(fxPrefab, position, rotation);
		if ((coded & 2) != 0)
			SoundManager.PlaySE(fxPrefab.audio.clip);
	}
}
