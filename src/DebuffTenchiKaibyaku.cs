/*
 * Freeze with no behaviour beyond DebuffFreeze.
 */
using UnityEngine;

public sealed class DebuffTenchiKaibyaku : DebuffFreeze
{
}
