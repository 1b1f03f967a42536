/*
 * Empty base for states passed to a party's AssignExclusiveState; it adds no members.
 */
using UnityEngine;

public abstract class ExclusiveBattleCharState : BattleCharState {

}
