/*
 * Tags a skill class with its SkillType; subclasses don't inherit the tag.
 */
using System;

[AttributeUsage(AttributeTargets.Class, Inherited=false)]
public class SkillTypeAttribute : Attribute
{
	public SkillTypeAttribute(SkillType type)
	{
		this.type = type;
	}

	public SkillType type { get; private set; }
}
