using UnityEngine;

/// <summary>
/// Puts a buff on any object, on this peer only; the caster's current leader counts as the casting
/// character.
/// </summary>
public static class BuffExtensions
{
    public static BuffEffect AddActorBuff<T>(this GameObject gameObject, PartyBehaviour caster, int amount, float duration) where T : BuffEffect
    {
        var buff = gameObject.AddComponent<T>();
        buff.Initialize(caster, amount, duration);
        return buff;
    }

    public static BuffEffect AddActorBuff<T>(this BattleActor actor, PartyBehaviour caster, int amount, float duration) where T : BuffEffect
    {
        return actor.gameObject.AddActorBuff<T>(caster, amount, duration);
    }
}
