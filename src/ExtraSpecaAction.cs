/// <summary>
/// Three states; OnReady, True and False alias NotYet, Yes and No.
/// </summary>
public enum ExtraSpecaAction
{
	NotYet,
	Yes,
	No,
	OnReady = NotYet,
	True = Yes,
	False = No,
}
