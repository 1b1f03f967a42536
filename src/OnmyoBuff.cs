/// <summary>
/// Onmyo buffs each change the victim's status or party when they start. Most of them add an amount
/// to a status field on initialize and subtract the same amount on destroy, so the status goes back
/// to its earlier value. Some also notify the victim so that displayed stats refresh.
/// </summary>
public abstract class OnmyoBuff : BuffEffect {
}

// 「勇武」攻撃力上昇
public sealed class Buff勇武 : OnmyoBuff {
	protected override void OnInitialize() {
		victim.status.extraATK += amount;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy() {
		victim.status.extraATK -= amount;
		victim.NotifyStatusUpdate();
	}
}

// 「堅牢」防御上昇（ダメージ減算効果）
public sealed class Buff堅牢 : OnmyoBuff {
	protected override void OnInitialize() {
		victim.status.damageAbsorb += amount;
	}

	protected override void OnDestroy() {
		victim.status.damageAbsorb -= amount;
	}
}

// 「叡智」術力上昇
public sealed class Buff叡智 : OnmyoBuff {
	protected override void OnInitialize() {
		victim.status.extraINT += amount;
		victim.NotifyStatusUpdate();
	}

	protected override void OnDestroy() {
		victim.status.extraINT -= amount;
		victim.NotifyStatusUpdate();
	}
}

// 「機先」命中上昇 & 射撃間隔短縮
public sealed class Buff機先 : OnmyoBuff {
	protected override void OnInitialize() {
		victim.status.extraRNG += amount;
		// The fire interval is multiplied by 0.95 and later divided by 0.95, so stacked copies
		// compound and can be removed in any order.
		victim.status.fireIntervalRate *= 0.95f;
	}

	protected override void OnDestroy() {
		victim.status.extraRNG -= amount;
		victim.status.fireIntervalRate /= 0.95f;
	}
}

// 「捷疾」速度上昇
public sealed class Buff捷疾 : OnmyoBuff {
	protected override void OnInitialize() {
		victim.status.extraSPD += amount;
	}

	protected override void OnDestroy() {
		victim.status.extraSPD -= amount;
	}
}

// 「撃滅」攻撃力上昇 & プラス防御上昇 onmyoparam = 攻撃力 + 防御力x100
public sealed class Buff撃滅 : OnmyoBuff {
	protected override void OnInitialize() {
		// The amount packs two values. For example, 1520 gives extraATK 20 and damageAbsorb 15.
		var extraATK = amount%100;
		var absorb   = amount/100;

		victim.status.extraATK      += extraATK;
		victim.status.damageAbsorb  += absorb;
	}

	protected override void OnDestroy() {
		var extraATK = amount%100;
		var absorb   = amount/100;

		victim.status.extraATK      -= extraATK;
		victim.status.damageAbsorb  -= absorb;
	}
}

// 「康寧」リスポーン短縮
public sealed class Buff康寧 : OnmyoBuff {
	protected override void OnInitialize() {
		// The respawn time is cut once, and nothing is undone on destroy.
		victimParty.DecreaseRepopTime(amount);
	}

	protected override void OnDestroy() {}
}
