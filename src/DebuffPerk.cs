/*
 * Debuff plays the party's debuff effect when it starts, and stops it on teardown once no other
 * Debuff remains. Each subclass applies fixed or amount-sized penalties in OnInitialize and undoes
 * them in OnDestroy. Subclasses call the base first when starting and last when ending, after
 * returning early if no BattleManager exists. In that case, neither the stats nor the effect are
 * restored.
 */
using UnityEngine;

public abstract class Debuff : DebuffBase {

    protected Debuff() {
    }

    protected override void OnInitialize() {
        // victimParty is null when the victim is not a PartyBehaviour, and the effect is then
        // skipped.
        if (victimParty != null){
            victimParty.debuffFx.Play();
        }
    }
    protected override void OnDestroy() {
        // GetComponents counts every Debuff subclass, so one remaining DebuffATK keeps the effect
        // running after a DebuffSPD ends.
        if (victimParty != null && !IsExistOther<Debuff>()) {
            victimParty.debuffFx.Stop();
        }
    }
}

public sealed class DebuffATK : Debuff {

    public DebuffATK () {
    }
    
    protected override void OnInitialize() {
        base.OnInitialize();
        // amount is only set in Initialize, so amount 5 takes 5 ATK here and OnDestroy returns
        // exactly 5.
        victim.status.extraATK -= amount;
        victim.NotifyStatusUpdate();
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }

        victim.status.extraATK += amount;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}
public sealed class DebuffINT : Debuff {
    
    public DebuffINT () {
    }
    
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraINT -= amount;
        victim.NotifyStatusUpdate();
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }
        
        victim.status.extraINT += amount;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class DebuffRNG : Debuff {
    
    public DebuffRNG () {
    }
    
    protected override void OnInitialize() {
        base.OnInitialize();
        // Unlike DebuffATK and DebuffINT, no NotifyStatusUpdate follows this change.
        victim.status.extraRNG -= amount;
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }
        
        victim.status.extraRNG += amount;

        base.OnDestroy();
    }
}

public sealed class DebuffSPD : Debuff {
    
    public DebuffSPD () {
    }
    
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.extraSPD -= amount;
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }
        
        victim.status.extraSPD += amount;

        base.OnDestroy();
    }
}

public sealed class DebuffAbsorb : Debuff {
    
    public DebuffAbsorb () {
    }
    
    protected override void OnInitialize() {
        base.OnInitialize();
        victim.status.damageAbsorb -= amount;
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }
        
        victim.status.damageAbsorb += amount;

        base.OnDestroy();
    }
}

public sealed class DebuffExitTime : Debuff {
    
    public DebuffExitTime () {
    }
    
    protected override void OnInitialize() {
        base.OnInitialize();
        // Adds a fixed 4 to the party's exit time penalty regardless of amount, so victimParty
        // must be set here.
        victimParty.exitTimePenalty += 4;
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }
        
        victimParty.exitTimePenalty -= 4;

        base.OnDestroy();
    }
}

public sealed class DebuffLingeringCold : Debuff {
    public DebuffLingeringCold () {
    }
    protected override void OnInitialize() {
        base.OnInitialize();
        // The fixed penalties of 14 ATK and 3 SPD ignore amount.
        victim.status.extraATK -= 14;
        victim.status.extraSPD -= 3;
        victim.NotifyStatusUpdate();
    }
    protected override void OnDestroy() {
        
        if (!BattleManager.exists) {
            return;
        }
        
        victim.status.extraATK += 14;
        victim.status.extraSPD += 3;
        victim.NotifyStatusUpdate();

        base.OnDestroy();
    }
}

public sealed class DebuffColdsnap : Debuff {
	public DebuffColdsnap () {
	}
	protected override void OnInitialize() {
		base.OnInitialize();

		// Only speed is lowered, by 3, with no status notification.
		victim.status.extraSPD -= 3;
	}

	protected override void OnDestroy() {
        
		if (!BattleManager.exists) {
			return;
		}
        
		victim.status.extraSPD += 3;
		
		base.OnDestroy();
	}
}

public sealed class DebuffChoirsMaster : Debuff {
	public DebuffChoirsMaster () {
	}
	protected override void OnInitialize() {
		base.OnInitialize();
		
		// amount picks a tier from 1 to 3 with growing penalties; any other value changes no stat
		// but still notifies. Tier 2, for example, takes 4 ATK and 5 RNG.
		switch (amount) {
		case 1:
			victim.status.extraRNG -= 3;
			break;
		case 2:
			victim.status.extraATK -= 4;
			victim.status.extraRNG -= 5;
			break;
		case 3:
			victim.status.extraATK -= 8;
			victim.status.extraSPD -= 2;
			victim.status.extraRNG -= 6;
			break;
		}
		victimParty.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		
		if (!BattleManager.exists) {
			return;
		}
		
		// Undoes exactly the tier chosen at start, since amount is only set in Initialize.
		switch (amount) {
		case 1:
			victim.status.extraRNG += 3;
			break;
		case 2:
			victim.status.extraATK += 4;
			victim.status.extraRNG += 5;
			break;
		case 3:
			victim.status.extraATK += 8;
			victim.status.extraSPD += 2;
			victim.status.extraRNG += 6;
			break;
		}
		victimParty.NotifyStatusUpdate();
		
		base.OnDestroy();
	}
}

public sealed class DebuffTensaiYakusi : Debuff {
	public DebuffTensaiYakusi () {
	}
	protected override void OnInitialize() {
		base.OnInitialize();
		// These are fixed penalties across ATK, INT, SPD and RNG, none depending on amount.
		victim.status.extraATK -= 10;
		victim.status.extraINT -= 5;
		victim.status.extraSPD -= 2;
		victim.status.extraRNG -= 2;
		// Multiplying by 1.4 lengthens the fire interval, for example from 1.0 to 1.4, and the
		// division in OnDestroy brings it back.
		victim.status.fireIntervalRate *= 1.4f;
		victim.NotifyStatusUpdate();
	}
	protected override void OnDestroy() {
		
		if (!BattleManager.exists) {
			return;
		}

		victim.status.extraATK += 10;
		victim.status.extraINT += 5;
		victim.status.extraSPD += 2;
		victim.status.extraRNG += 2;
		victim.status.fireIntervalRate /= 1.4f;
		victim.NotifyStatusUpdate();
		
		base.OnDestroy();
	}
}
public sealed class DebuffPrincessLaugh : Debuff {
	public DebuffPrincessLaugh () {
	}
	protected override void OnInitialize() {
		base.OnInitialize();
		victim.status.extraATK -= 6;
		victim.status.extraSPD -= 2;
		victim.status.damageAbsorb -= 30;
		// Dividing by 0.75 lengthens the interval by a third, from 1.0 to about 1.333, and
		// OnDestroy multiplies by 0.75 to undo it.
		victim.status.fireIntervalRate /= 0.75f;
		victim.NotifyStatusUpdate();
	}
	
	protected override void OnDestroy() {
		
		if (!BattleManager.exists) {
			return;
		}
		
		victim.status.extraATK += 6;
		victim.status.extraSPD += 2;
		victim.status.damageAbsorb += 30;
		victim.status.fireIntervalRate *= 0.75f;
		victim.NotifyStatusUpdate();
		
		base.OnDestroy();
	}
}
