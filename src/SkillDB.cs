using UnityEngine;

public class SkillDB : ScriptableObject {
	public Skill[] db;

	/// <summary>
	/// Indexes db by SkillType value, so entries follow enum order.
	/// </summary>
	public Skill this[SkillType type] { get { return this.db[(int)type]; } }
}
