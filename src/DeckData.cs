/*
 * Holds one named party of six character slots, with copying, equality checks and a cost check
 * against a character database. Clone builds a fresh six-slot deck and fills it through Apply, and
 * Validate asks the database for each slot's status and adds up the costs.
 */
using System.Linq;
/// <summary>
/// デッキのデータ
/// </summary>
[System.Serializable]
public sealed class DeckData {
    public const int DeckNameLength = 10;
    public const int TotalCostLimit = 120;

    public string name;
    public CharID[] member;

    public DeckData() {
        name = string.Empty;
        // There are always six slots, and Apply, CompareTo and Validate index both decks by this
        // array's length.
        member = new []{new CharID(), new CharID(), new CharID(), new CharID(), new CharID(), new CharID()};
    }

    [System.Runtime.Serialization.OnDeserializing]
    void OnDeserializing(System.Runtime.Serialization.StreamingContext context){
        name = string.Empty;
        // Restores the six empty slots before any field is read, so a loaded deck has the same
        // shape the constructor gives.
        member = new []{new CharID(), new CharID(), new CharID(), new CharID(), new CharID(), new CharID()};
    }

    /// <summary>
    /// クローン作る
    /// </summary>
    /// <returns>自分自身のValueCopy</returns>
    public DeckData Clone() {
        return new DeckData().Apply(this);
    }
    /// <summary>
    /// 値のコピー
    /// </summary>
    /// <param name="src">コピー元</param>
    /// <returns>自分自身</returns>
    public DeckData Apply(DeckData src)
    {
        name = src.name;
        for (int i = 0; i < member.Length; ++i)
        {
            // src must have at least as many slots as this deck.
            member[i].Apply(src.member[i]);
        }

        return this;
    }

    /// <summary>
    /// 比較
    /// </summary>
    /// <param name="other">比較対象</param>
    /// <returns>==トゥルー</returns>
    public bool CompareTo(DeckData other)
    {
        if (name != other.name) return false;
        for (int i = 0; i < member.Length; ++i) {
            if (!member[i].Equals(other.member[i])) return false;
        }

        return true;
    }

    public DeckError Validate(CharDB charDB)
    {
        int sumCost = 0;
        var statuses = member.Select(id => charDB.GetCharStatus(id));
        foreach(var st in statuses) {
            // A slot with no status returns NotEnough before any cost is checked.
            if(st == null) return DeckError.NotEnough;
            sumCost += st.cost;
        }
        // A total of exactly 120 passes, while costs 20, 20, 20, 20, 20 and 25 sum to 125 and give
        // CostOver.
        if(sumCost > TotalCostLimit) return DeckError.CostOver;

        return DeckError.NoError;
    }
}
