/// <summary>
/// Twelve skill kinds, valued 0 to 11; member names stay as written.
/// </summary>
public enum SkillType
{
    カリスマ,
    復活,
    治癒,
    術式,
    鉄壁,
    格闘,
    バラマキ,
    ダッシュ,
    レーザー,
    奏者,
    狙撃,
    回避
}
