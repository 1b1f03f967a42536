/// <summary>
/// The kind bits of an actor ID (BattleManager.RegisterBattleActor): parties and outposts pack
/// team and slot below 16; every other actor takes an ID from Extra up.
/// </summary>
public enum ActorType
{
	Party = 0,
	Outpost = 4,
	Extra = 16,
}
