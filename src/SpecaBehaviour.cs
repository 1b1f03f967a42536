/*
 * Describes one card effect as a Unity component: its cost, text, target area and filter, a
 * cooldown, and the name of the routine that carries out the effect. GetCurrentDir and
 * GetCurrentRange compute a facing and a distance of the kind FilterSpecaTargets takes.
 * FilterSpecaTargets keeps the actors that pass the team and state filter and lie inside the area
 * shape, measured in the caster's rotated local frame. GetAction finds the effect routine by name
 * on SpecaEffects and returns it as a coroutine. SetCooldownTime starts a cooldown that Update
 * counts down on the battle clock, and isReady and cooldownRatio read that state.
 */
using UnityEngine;
using System;
using String = System.String;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

public sealed class SpecaBehaviour : MonoBehaviour
{
    [Serializable]
    public class SpecaArea
    {
        public enum Form { None, All, Square, Circle, Torus, AllySide, EnemySide, BattleField, Cross };
        public Form form;
        public bool directional;
        public float offset;
        /// <summary>
        /// Width of a Square or Cross area, or the outer radius of a Circle or Torus.
        /// </summary>
        public float width_radius;
        /// <summary>
        /// Depth of a Square or Cross area, or the full sweep in degrees of a Circle or Torus
        /// sector, halved before its cosine is taken.
        /// </summary>
        public float height_angle;
        public float freeRange;
        /// <summary>
        /// How far ahead of the caster the card's effect reaches.
        /// </summary>
        public float forward_distance;

        public override bool Equals(object obj)
        {
            return Equals(obj as SpecaArea);
        }

        /// <summary>
        /// Compares form, directional, offset, width_radius, height_angle and freeRange with exact
        /// float equality.
        /// </summary>
        public bool Equals(SpecaArea area)
        {
            if (area == null)
                return false;
            if (ReferenceEquals(this, area))
                return true;
            if (area.form != form)
                return false;
            if (area.directional != directional)
                return false;
            if (area.offset != offset)
                return false;
            if (area.width_radius != width_radius)
                return false;
            if (area.height_angle != height_angle)
                return false;
            if (area.freeRange != freeRange)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    /// <summary>
    /// Size of the card's hit volume, set on the prefab for the cards that measure with it.
    /// </summary>
    [Serializable]
    public class ColliderHack
    {
        public float height;
        public float forward_distance;
    }

    public enum EffectType
    {
        None, Buff, Debuff, Damage, Heal, Dispel, Purify, Summon, Revive, Music
    }

    public enum FilterType
    {
        None, All, Self, 
        AllyParty, AllyInBase, AllyOutpost, AllyPartyAndSummon, AllyPartyAndOutpost, 
        EnemyParty, EnemyInBase, EnemyOutpost, EnemyPartyAndSummon, EnemyPartyAndOutpost, 
        DeadAlly, DeadEnemy
    }

    public int cost;
    public string specaName = System.String.Empty;
    [TextArea(3, 3)]
    public string specaDesc = System.String.Empty;
    /// <summary>
    /// Holds the name of a public static method on SpecaEffects, which GetAction looks up by
    /// reflection.
    /// </summary>
    [SpecaEffects]
    public string specaEffect = System.String.Empty;
    public SpecaArea area;
    public ColliderHack colliderHack = new ColliderHack();
    public FilterType filter;
    public EffectType effectType;
    public bool isRandomTarget;
    public bool isSuperSpell;

    /// <summary>
    /// Zero means no cooldown is running; while it is positive, cooldownTimer holds the seconds
    /// elapsed on the battle clock.
    /// </summary>
    private float cooldownTime = 0.0f;
    private float cooldownTimer = 0.0f;

    public bool isReady { get { return cooldownTime == 0.0f; } }
    /// <summary>
    /// Fraction of the cooldown that has elapsed, and 1 once ready; for example, a 4 second
    /// cooldown with 1 second elapsed gives 0.25.
    /// </summary>
    public float cooldownRatio { get { return cooldownTime == 0.0f ? 1.0f : cooldownTimer / cooldownTime; } }

    /// <summary>
    /// Restarts the count from zero; a time of 0 leaves the card ready at once.
    /// </summary>
    public void SetCooldownTime(float time)
    {
        cooldownTime = time;
        cooldownTimer = 0.0f;
    }

    /// <summary>
    /// Returns the rotation the area is measured in. Directional shapes face the aim direction,
    /// non-directional shapes face the enemy side, and whole-field forms keep the given rotation.
    /// </summary>
    public Quaternion GetCurrentDir(int teamID, Quaternion rotation, Vector3 direction, float distance)
    {
        switch (area.form)
        {
            case SpecaArea.Form.None:
            case SpecaArea.Form.All: 
                return rotation;
            case SpecaArea.Form.Square:
            case SpecaArea.Form.Circle:
            case SpecaArea.Form.Torus:
            case SpecaArea.Form.Cross:
                if (area.directional)
                    return (Mathf.Approximately(distance, 0.0f)) ? rotation : Quaternion.LookRotation(direction);
                else
                    goto case SpecaArea.Form.EnemySide;
            case SpecaArea.Form.EnemySide: 
                // Team 0 faces +x toward the enemy and every other team faces -x; AllySide below
                // uses the reverse.
                return Quaternion.LookRotation((teamID == 0) ? Vector3.right : Vector3.left);
            case SpecaArea.Form.AllySide: 
                return Quaternion.LookRotation((teamID == 0) ? Vector3.left : Vector3.right);
            case SpecaArea.Form.BattleField: 
                return rotation;
            default: return rotation;
        }
    }

    /// <summary>
    /// Keeps the range within freeRange of offset; for example, offset 3 and freeRange 1 turn a
    /// distance of 6 into 4 and a distance of 2.5 into 2.5. A freeRange of 0 always gives offset.
    /// </summary>
    public float GetCurrentRange(float distance)
    {
        return area.offset + Mathf.Clamp(distance - area.offset, -area.freeRange, area.freeRange);
    }

    static bool IsMatch(BattleActor caster, BattleActor target, FilterType filter)
    {
        // Unity's bool conversion also rejects destroyed actors.
        if (!caster || !target)
            return false;

        bool isAlly = (caster.teamID == target.teamID);

        // An enemy carrying a BuffSumizome is excluded under every filter.
        if (!isAlly && target.GetComponent<BuffSumizome>() != null)
            return false;

        switch (filter)
        {
            case FilterType.None: return false;
            case FilterType.All: return target.isAlive;
            case FilterType.Self: return (target.isAlive && target == caster);
            case FilterType.AllyParty: return (isAlly && target.isAlive && target is PartyBehaviour);
            case FilterType.AllyInBase: return (isAlly && target.isDead == false && target is PartyBehaviour && (target as PartyBehaviour).isInBase);
            case FilterType.AllyOutpost: return (isAlly && target.isAlive && target is OutpostBehaviour);
            case FilterType.AllyPartyAndSummon: return (isAlly && target.isAlive && ((target is PartyBehaviour) || (target is CreatureBehaviour)));
            case FilterType.AllyPartyAndOutpost: return (isAlly && target.isAlive && ((target is PartyBehaviour) || (target is OutpostBehaviour)));
            case FilterType.EnemyParty: return (!isAlly && target.isAlive && target is PartyBehaviour);
            case FilterType.EnemyInBase: return (!isAlly && target.isDead == false && target is PartyBehaviour && (target as PartyBehaviour).isInBase);
            case FilterType.EnemyOutpost: return (!isAlly && target.isAlive && target is OutpostBehaviour);
            case FilterType.EnemyPartyAndSummon: return (!isAlly && target.isAlive && ((target is PartyBehaviour) || (target is CreatureBehaviour)));
            case FilterType.EnemyPartyAndOutpost: return (!isAlly && target.isAlive && ((target is PartyBehaviour) || (target is OutpostBehaviour)));
            // The dead filters only match party actors that are in base.
            case FilterType.DeadAlly: return (isAlly && target.isDead && target is PartyBehaviour && (target as PartyBehaviour).isInBase);
            case FilterType.DeadEnemy: return (!isAlly && target.isDead && target is PartyBehaviour && (target as PartyBehaviour).isInBase);
            default: return false;
        }
    }

    static bool IsInRect(Vector3 point, Rect rect)
    {
        // The point is already in local space, so x is across and z is ahead; y is dropped.
        return rect.Contains(new Vector2(point.x, point.z));
    }

    /// <summary>
    /// The point is relative to the shape's centre. It must lie between inner and outer radius, and
    /// its angle from local forward must fit the sector: delta is the cosine of the half-angle, so
    /// a 90 degree sweep needs a dot of about 0.707 or more, and a 360 degree sweep passes
    /// everything.
    /// </summary>
    static bool IsInCircle(Vector3 point, float outer, float inner, float delta)
    {
        float radius = point.magnitude;
        // A point at the centre is treated as straight ahead, so it always passes the angle test.
        Vector3 unit = Mathf.Approximately(0.0f, radius) ? Vector3.forward : (point / radius);
        float dir = Vector3.Dot(Vector3.forward, unit);

        return ((inner <= radius) && (radius <= outer)) && (dir >= delta);
    }

    static bool IsInSideField(Vector3 point, int teamID)
    {
        // Team 0's side is negative x; EnemySide reaches the other half by passing 1 - teamID.
        return ((teamID == 0) ? (point.x < 0.0f) : (point.x > 0.0f));
    }

    static bool IsInBattleField(PartyBehaviour party)
    {
        if (party == null)
            return false;
        // Needs the party out of base and more than 5.2 units from the world origin, compared as
        // squared lengths (27.04). Non-party actors reach here as null and fail.
        return (party.isInBase == false && party.position.sqrMagnitude > Mathf.Pow(5.2f, 2.0f));
    }

    public BattleActor[] FilterSpecaTargets(BattleActor caster, IEnumerable<BattleActor> actors, Quaternion direction, float distance)
    {
        BattleActor[] targets = null;

        // Music cards cast on Self ignore the area. They take every living musician party on the
        // caster's team, with the caster first and the rest in partyID order.
        if (filter == FilterType.Self && effectType == EffectType.Music)
        {
            targets = actors.Select(a => a as PartyBehaviour).Where(p => p && p.isAlive && p.teamID == caster.teamID && (p.leaderChar.isMusician || p.fellowChar.isMusician)).OrderBy(p => (p == caster) ? 0 : (1 + p.partyID)).ToArray();
        }
        else
        {
            // Multiplying by the inverse rotation turns each actor's offset from the caster into a
            // frame where the facing is +z.
            Quaternion inv = Quaternion.Inverse(direction);
            Vector3 pivot = caster.position;

            switch (area.form)
            {
                case SpecaArea.Form.None:
                case SpecaArea.Form.All:
                    targets = actors.Where(a => IsMatch(caster, a, filter)).ToArray(); break;

                case SpecaArea.Form.Square:
                    // The rect is centred across x and on distance ahead; for example, width 2,
                    // depth 4 and distance 3 cover about -1 to 1 across and 1 to 5 ahead.
                    Rect rect = new Rect(-area.width_radius * 0.5f, -area.height_angle * 0.5f + distance, area.width_radius, area.height_angle);
                    targets = actors.Where(a => IsMatch(caster, a, filter) && IsInRect(inv * (a.position - pivot), rect)).ToArray(); break;

                case SpecaArea.Form.Circle:
                    float r1 = area.width_radius;
                    // The circle's centre sits distance ahead, and its sector angle is measured
                    // around that shifted centre.
                    Vector3 c1 = Vector3.forward * distance;
                    float d1 = Mathf.Cos(area.height_angle * 0.5f * Mathf.Deg2Rad);
                    targets = actors.Where(a => IsMatch(caster, a, filter) && IsInCircle(inv * (a.position - pivot) - c1, r1, 0.0f, d1)).ToArray(); break;

                case SpecaArea.Form.Torus:
                    // The ring is centred on the caster itself, ignores distance, and uses offset
                    // as its inner radius.
                    float r2 = area.width_radius, r3 = area.offset;
                    float d2 = Mathf.Cos(area.height_angle * 0.5f * Mathf.Deg2Rad);
                    targets = actors.Where(a => IsMatch(caster, a, filter) && IsInCircle(inv * (a.position - pivot), r2, r3, d2)).ToArray(); break;

                case SpecaArea.Form.AllySide:
                    targets = actors.Where(a => IsMatch(caster, a, filter) && IsInSideField(a.position, caster.teamID)).ToArray(); break;

                case SpecaArea.Form.EnemySide:
                    targets = actors.Where(a => IsMatch(caster, a, filter) && IsInSideField(a.position, 1 - caster.teamID)).ToArray(); break;

                case SpecaArea.Form.BattleField:
                    targets = actors.Where(a => IsMatch(caster, a, filter) && IsInBattleField(a as PartyBehaviour)).ToArray(); break;

                case SpecaArea.Form.Cross:
                    // A plus shape: the square's rect united with the same rect turned 90 degrees,
                    // both centred distance ahead.
                    Rect rectHorz = new Rect(-area.width_radius * 0.5f, -area.height_angle * 0.5f + distance, area.width_radius, area.height_angle);
                    Rect rectVert = new Rect(-area.height_angle * 0.5f, -area.width_radius * 0.5f + distance, area.height_angle, area.width_radius);
                    targets = actors.Where(a => IsMatch(caster, a, filter) && ((IsInRect(inv * (a.position - pivot), rectHorz)) || (IsInRect(inv * (a.position - pivot), rectVert)))).ToArray(); break;

                default: return new BattleActor[0];
            }
        }

        int targetCount = targets.Length;
        // Picks one target from the battle clock, changing every tenth of a second; for example,
        // time 2.37 with 3 targets gives 23 % 3 = index 2.
        if (isRandomTarget && targetCount > 1)
            targets = new BattleActor[] { targets[Mathf.FloorToInt(BattleTime.time * 10.0f) % targetCount] };

        return targets;
    }

    public IEnumerator GetAction(SpecaEffects.Params param)
    {
        // An empty name or a name with no public static match falls back to SpecaEffects.None.
        MethodInfo mi = (String.IsNullOrEmpty(specaEffect)) ? null : typeof(SpecaEffects).GetMethod(specaEffect, BindingFlags.Static | BindingFlags.Public);
        // The found method is invoked with this component and param, and its result is cast to
        // IEnumerator.
        return ((mi != null) ? (mi.Invoke(null, new object[]{ this, param }) as IEnumerator) : SpecaEffects.None(this, param));
    }

    void Update()
    {
        // Counts only while a cooldown runs, using BattleTime.deltaTime so the cooldown follows
        // the battle clock; any time past the end is dropped when both fields reset.
        if (cooldownTime > 0.0f)
        {
            cooldownTimer += BattleTime.deltaTime;

            if (cooldownTimer >= cooldownTime)
            {
                cooldownTime = 0.0f;
                cooldownTimer = 0.0f;
            }
        }
    }
}
