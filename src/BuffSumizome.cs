/*
 * Adds 14 ATK and 33 damage absorb and shortens the fire interval to 0.6 times. Teardown divides
 * by 0.6, so 1.0 goes to 0.6 and back.
 */
using UnityEngine;

public sealed class BuffSumizome : UberBuff {
	public BuffSumizome () {
		}
		protected override void OnInitialize () {
			base.OnInitialize ();

			victim.status.extraATK += 14;
			victim.status.damageAbsorb += 33;
			victim.status.fireIntervalRate *= 0.6f;
			victimParty.NotifyStatusUpdate();
		}
		protected override void OnDestroy() {
        
			if (!BattleManager.exists) {
				return;
			}
        
			victim.status.extraATK -= 14;
			victim.status.damageAbsorb -= 33;
			victim.status.fireIntervalRate /= 0.6f;
			victimParty.NotifyStatusUpdate();

			base.OnDestroy ();
		}
}
