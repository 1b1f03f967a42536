using UnityEngine;

public sealed partial class SkillLaser
{
	/// <summary>
	/// laserPrefab[2] is the beam; with BuffOnbasira the pillar is specaFx[onbasiraFxID] of the
	/// buff's caster.
	/// </summary>
	const int laserFxIndex = 2;
	const int onbasiraFxID = 1;

	[UnityEngine.RPC]
	void ShootLaser(float yaw)
	{
		Exhaust();
		EndChargeLaser();

		Instantiate(party.laserPrefab[laserFxIndex], party.position, Quaternion.Euler(0, yaw, 0));
	}

	[UnityEngine.RPC]
	void ShootOnbasira(float yaw)
	{
		Exhaust();
		EndChargeLaser();

		var buff = party.GetComponent<BuffOnbasira>();
		Instantiate(buff.casterChar.specaFx[onbasiraFxID], party.position, Quaternion.Euler(0, yaw, 0));
	}
}
