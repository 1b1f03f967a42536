using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The spell cards a party has taken in during the battle.
/// </summary>
public class AcquiredSkillList : MonoBehaviour
{
	public List<SpecaBehaviour> skills = new List<SpecaBehaviour>();

	public void Add(SpecaBehaviour speca)
	{
		if (!skills.Contains(speca))
			skills.Add(speca);
	}
}
