/// <summary>
/// Identifies a player by a random GUID and a display name capped at eleven characters. Equality
/// and hashing use only the GUID, so two records with the same GUID but different names count as
/// equal.
/// </summary>
[System.Serializable]
public sealed class PlayerData : System.IEquatable<PlayerData>
{
    public const int PlayerNameLength = 11;

    public string guid;
    public string name;

    public PlayerData()
    {
        // Format N gives 32 hex digits without hyphens.
        guid = System.Guid.NewGuid().ToString("N");
        name = string.Empty;
    }
    public PlayerData(string guid, string name)
    {
        this.guid = guid;
        // Longer names are cut to their first 11 characters.
        this.name = (name.Length > PlayerNameLength) ? name.Substring(0, PlayerNameLength) : name;
    }

    public string teamName
    {
        get { return name + "軍"; }
    }

    #region IEquatable<PlayerData> メンバ
    public bool Equals(PlayerData other)
    {
        if (System.Object.ReferenceEquals(other, null))
            return false;

        if (System.Object.ReferenceEquals(other, this))
            return true;

        return (guid == other.guid);
    }
    #endregion

    #region override object

    public override bool Equals(object obj)
    {
        if (System.Object.ReferenceEquals(obj, null))
            return false;

        if (System.Object.ReferenceEquals(obj, this))
            return true;

        var other = obj as PlayerData;
        if(other == null)
            return false;

        return (guid == other.guid);
    }
    public override int GetHashCode()
    {
        // Matches Equals, which compares only guid.
        return guid.GetHashCode();
    }

    #endregion
}
