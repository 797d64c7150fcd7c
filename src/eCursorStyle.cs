/// <summary>
/// Names nine cursor styles, where CursorStyle_Unset is 0 and the default, separate from
/// CursorStyle_None at 1.
/// </summary>
public enum eCursorStyle
{
	CursorStyle_Unset,
	CursorStyle_None,
	CursorStyle_Menu,
	CursorStyle_Carry,
	CursorStyle_Drag,
	CursorStyle_Door,
	CursorStyle_Crosshair,
	CursorStyle_Scope,
	CursorStyle_ScopeTactical
}
