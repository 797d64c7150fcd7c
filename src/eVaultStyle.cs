/// <summary>
/// Vault styles, where VaultStyle_None is 0 and three styles follow it.
/// </summary>
public enum eVaultStyle
{
	VaultStyle_None,
	VaultStyle_LowWall,
	VaultStyle_UpToLedge,
	VaultStyle_OverWindowSill
};
