/*
 * A summoned doll that, on the controlling instance, poisons nearby enemies three times a second,
 * and sets its summoner's speca cooldown to zero when it dies. Each tick gives DebuffMediPoison
 * only to living enemy parties within attack range that do not already carry it, so the debuff is
 * never stacked or refreshed while it lasts.
 */
using PathologicalGames;
using System.Linq;
using UnityEngine;
using JALDADOR;

public sealed class MedicineDollBehaviour : CreatureBehaviour
{
    private const int PoisonAmount = 30;
    private const float PoisonDuration = 45f;

    public ParticleSystem poisonParticle;
    public Renderer circleRenderer;
    /// <summary>
    /// Indexed by teamID, so each array needs an entry for every team.
    /// </summary>
    public UnityEngine.Color[] poisonColor = new UnityEngine.Color[2];
    public UnityEngine.Color[] circleColor = new UnityEngine.Color[2];

    float nextUpdateTime;
    float sqrPoisonRange;

    public override UnityEngine.Vector3 forward
    {
        get { return transform.forward; }
    }

    protected override void OnInitialize()
    {
        nextUpdateTime = BattleTime.time;

        poisonParticle.startColor = poisonColor[teamID];
        circleRenderer.material.SetColor("_TintColor", circleColor[teamID]);

        sqrPoisonRange = Mathf.Pow(status.attackRange, 2f);

        onDead += attacker =>
        {
            summonerChar.speca.SetCooldownTime(0);
        };
    }

    const float UpdateInterval = 0.3333f;
    protected override void OnUpdate()
    {
        if (isUnderControl)
        {
            if (BattleTime.time < nextUpdateTime) return;

            // Advancing from the previous tick rather than from now keeps ticks on a fixed
            // 0.3333-second grid; after a stall it catches up one tick per frame.
            nextUpdateTime += UpdateInterval;

            var enemies = otherParties.Where(o =>
                o.party.teamID != teamID && o.party.isAlive
                && o.sqrDistance <= sqrPoisonRange
                && ! o.party.GetComponent<DebuffMediPoison>()
            ).Select(o => o.party);
            foreach (var enemy in enemies)
            {
                enemy.AddBuff<DebuffMediPoison>(summoner, PoisonAmount, PoisonDuration);
            }
        }
    }
}
