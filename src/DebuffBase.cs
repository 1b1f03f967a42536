/*
 * Common base for debuffs, which lets BuffRitualBoundary constrain its debuff type parameter.
 */
using UnityEngine;

public abstract class DebuffBase : BuffEffect {
    protected DebuffBase() {
    }
}
