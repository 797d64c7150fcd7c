/// <summary>
/// How GrassBubbleManager shows grass around the player: pooled clumps (Custom) or terrain detail
/// layers (Hybrid).
/// </summary>
public enum eGrassRenderStyle
{
	eGrassRenderStyle_Custom,
	eGrassRenderStyle_Hybrid
}
