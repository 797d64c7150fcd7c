/// <summary>
/// The stance an animation choice is for; standing unless the choice is flagged crouched.
/// </summary>
public enum eMovementMode
{
	eMovementMode_Standing,
	eMovementMode_Crouched
}
