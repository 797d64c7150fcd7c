/// <summary>
/// Names three chop styles, where CHOP_NONE is 0 and therefore the default.
/// </summary>
public enum eChopStyle
{
	CHOP_NONE,
	CHOP_SLOW,
	CHOP_FAST
}
