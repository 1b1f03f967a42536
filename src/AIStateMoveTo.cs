/*
 * Drives a party to destination, reissuing MoveTo until the party is out of base and within about
 * 0.32 units (square root of 0.1), then removes itself.
 */
using UnityEngine;
using System.Collections;

public class AIStateMoveTo : AIState {
	public Vector3 destination;

	private IEnumerator Start()
	{
		while (party.isInBase || (party.position - destination).sqrMagnitude > 0.1f) {
			if(party.isControllable){
				if((party.isInBase && !party.isExiting) || (!party.moveState || party.moveState.destination != destination)){
					party.MoveTo(destination);
				}
			}
			yield return null;
		}

		Destroy (this);
	}

}
