/*
 * On an RPC, calls Exhaust, puts fxPrefab at the party with actorID, then raises onAttack with it.
 */
using UnityEngine;

public sealed partial class SkillMelee
{
	[UnityEngine.RPC]
	void AttachMeleeEffect(int actorID)
	{
		Exhaust();

		var target = BattleManager.instance.GetBattleActorByID(actorID) as PartyBehaviour;
		Instantiate(fxPrefab, target.position, party.rotation);

		if (onAttack != null)
			onAttack(target);
	}
}
