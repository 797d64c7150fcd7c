/// <summary>
/// The sight of a gun, as LootEntry.scope gives it: 0 none, 1 scope, 2 tactical scope.
/// </summary>
public enum eScopeType
{
	None = 0,
	Iron = 1,
	Tactical = 2
}
