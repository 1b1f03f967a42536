/*
 * Charges a meteor each update by eating twice the team's spell power gain. While power lasts, it
 * drains 1.5 times that amount, widens and pushes out the spell area, and holds the cooldown. When
 * power runs short, it fires once and pays 12, or dismisses itself if the caster is dead or
 * frozen.
 */
using UnityEngine;
using System;

public partial class BuffSanaMeteor : BuffEffect {
	
	GameObject fx;
	GameObject specaPowerFxPrefab;
	BattleManager batman;
	SpecaBehaviour speca;
	float defaultRadius;
	float defaultOffset;

	public float gained { get; private set; }
	public GameObject fxPrefab { get; private set; }
	
	public BuffSanaMeteor() {
	}
	
	void OnUpdate () {

		float eatPower = batman.GetSpecaPowerGain (caster.teamID) * 2;
		gained += eatPower;
		
		if (batman.GetSpecaPower (caster.teamID) > eatPower) {
			// For example, a gain of 0.1 gives eatPower 0.2, so power drops by 0.3, the radius
			// grows by 0.2 and the offset by 0.1.
			batman.AddSpecaPower (caster.teamID, -(eatPower * 1.5f));
			speca.area.width_radius += eatPower;
			speca.area.offset += eatPower / 2;
			speca.SetCooldownTime(999);
		} else if (caster.isAlive && !caster.isFreezing) {
			onUpdate -= OnUpdate;
			var dir = caster.rotation;
			var offset = speca.area.offset;
			var p = UnityEngine.Object.FindObjectOfType<PlayerController>();
			if (p && p.teamID == caster.teamID) {
				var direction = p.cursorPosition - caster.position;
				dir = speca.GetCurrentDir(caster.teamID, dir, direction, direction.magnitude);
			}
			var targets = speca.FilterSpecaTargets(caster, batman.allActors, dir, offset);
			batman.FireSpellCard(caster, caster.GetCharIndex(casterChar), targets, dir * Vector3.forward, offset);
			batman.AddSpecaPower(caster.teamID, -12);
		} else {
			onUpdate -= OnUpdate;
			caster.DismissBuff<BuffSanaMeteor>(this);
		}
	}
}
