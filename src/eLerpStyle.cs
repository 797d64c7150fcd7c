/// <summary>
/// How a network position fix is applied: jump to it, ease towards it, or move at a constant speed.
/// </summary>
public enum eLerpStyle
{
	eLerpStyle_Exact,
	eLerpStyle_Lerp,
	eLerpStyle_Constant_Velocity
}
