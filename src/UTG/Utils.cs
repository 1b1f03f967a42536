namespace UTG
{
	/// <summary>
	/// JALDADOR.Utils と同じもの
	/// </summary>
	public class Utils : JALDADOR.Utils
	{
	}
}
