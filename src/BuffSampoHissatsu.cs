/*
 * While the caster is under control, fires the caster character's spell card every 2.5 seconds and
 * passes amount to FireSpellCard. It aims at the local player's cursor when that player is on the
 * caster's team. Fellows stay hidden meanwhile, and the spell area's saved height angle is
 * restored on teardown.
 */
using UnityEngine;
using System;

public class BuffSampoHissatsu : UberBuff {
    public const float CastInterval = 2.5f;
    float nextCastTime;
    BattleManager batman;
    SpecaBehaviour speca;
    float defaultAngle;

    public int count { get; private set; }
    public float lastSpecaPower { get; private set; }

    public BuffSampoHissatsu () {
    }
    public void CountUp() {
        count++;
    }

	protected override void OnInitialize () {

		base.OnInitialize ();
		count = 0;
		nextCastTime = BattleTime.time + CastInterval;
		batman = BattleManager.instance;
		speca = casterChar.speca;
		defaultAngle = speca.area.height_angle;
		if (caster.isUnderControl) {
			onUpdate += OnUpdate;
		}

		caster.HideFellow (true);
	}

	protected override void OnDestroy() {

		speca.area.height_angle = defaultAngle;
		caster.HideFellow (false);

		base.OnDestroy ();
	}

	void OnUpdate() {

		if (!BattleManager.exists) {
						return;
				}
				// Being in base or frozen pushes the timer back by each frame's time, which pauses
				// the countdown. Adding CastInterval to the old time keeps a steady cadence:
				// starting at 10, casts fall at 12.5, 15 and 17.5.
				if (caster.isInBase || caster.isFreezing) {
						nextCastTime += BattleTime.deltaTime;
				} else if (nextCastTime <= BattleTime.time) {

						nextCastTime += CastInterval;
						lastSpecaPower = batman.GetSpecaPower (caster.teamID);
						var dir = caster.rotation;
						var offset = speca.area.offset;

						var p = UnityEngine.Object.FindObjectOfType<PlayerController> ();
						if (p && p.teamID == caster.teamID) {
								var direction = p.cursorPosition - caster.position;
								dir = speca.GetCurrentDir (caster.teamID, dir, direction, direction.magnitude);
						}
						var targets = speca.FilterSpecaTargets (caster, batman.allActors, dir, offset);
						batman.FireSpellCard (caster, amount, targets, dir * Vector3.forward, offset);

				}
		}
}
