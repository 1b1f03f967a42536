/*
 * Adds SkillDash to the party with amount clamped to 1 to 2 (0 gives 1, 5 gives 2), and removes it
 * on teardown.
 */
using UnityEngine;

public sealed class BuffSkillDash : BuffBase {
    public BuffSkillDash () {
    }
    protected override void OnInitialize () {
        victimParty.AddSkill <SkillDash>(Mathf.Clamp(amount, 1, 2));
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }
        
        victimParty.RemoveSkill<SkillDash>();
    }
}
