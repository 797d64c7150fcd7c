/// <summary>
/// Two kinds of window break: Window is 0 and Blind is 1.
/// </summary>
public enum eWindowBreakType
{
	eWindowBreakType_Window,
	eWindowBreakType_Blind
}
