/*
 * Shows the caster's second speca effect on the victim party until destroyed; BuffSpecaReplace
 * dismisses it when that buff ends.
 */
using UnityEngine;

public class DebuffSpecaReplace : BuffEffect
{
    GameObject fx;

    /// <summary>
    /// Exposes amount under this name without change.
    /// </summary>
    public int replacedCharIndex { get { return amount; } }

    protected override void OnInitialize()
    {
        fx = (GameObject)Instantiate(casterChar.specaFx[1]);
        victimParty.AddFx(fx, true);
    }

    protected override void OnDestroy()
    {
        if (!BattleManager.exists)
            return;

        if (fx)
        {
            victimParty.RemoveFx(fx);
            Destroy(fx);
        }
    }
}
