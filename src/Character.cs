/// <summary>
/// スペルカードが見分けるキャラクター (CharType とは別の、見た目・形態ごとの区別)
/// </summary>
public enum Character
{
	reimu,
	satoriHuman, satoriKokoro, satoriKomeiji,
	marisaHuman, marisaSaitama, marisaWitch,
	kaguya,
	chen, ran, momiji,
	shou, kogasa, kogasa2, byakuren,
}
