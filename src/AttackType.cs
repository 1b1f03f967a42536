/// <summary>
/// スペルカードの攻撃の種類
/// </summary>
public enum AttackType
{
	Blow,
	Thunder,
	Fire,
	Obscuration,
	Cut,
}
