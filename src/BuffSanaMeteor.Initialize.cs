using UnityEngine;

public partial class BuffSanaMeteor {

	protected override void OnInitialize () {

		batman = BattleManager.instance;
		speca = casterChar.speca;
		// The area grows while power is drained; OnDestroy puts it back.
		defaultRadius = speca.area.width_radius;
		defaultOffset = speca.area.offset;
		gained = 0;

		fxPrefab = casterChar.specaFx[0];
		specaPowerFxPrefab = casterChar.specaFx[1];
		fx = (GameObject)Instantiate(specaPowerFxPrefab);
		victimParty.AddFx(fx, true);

		// Only the controlling side drains power and fires.
		if (caster.isUnderControl) {
			onUpdate += OnUpdate;
		}
	}

	protected override void OnDestroy () {

		if (!BattleManager.exists) {
			return;
		}

		speca.area.width_radius = defaultRadius;
		speca.area.offset = defaultOffset;

		if (fx) {
			victimParty.RemoveFx(fx);
			Destroy(fx);
		}
	}
}
