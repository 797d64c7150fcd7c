/// <summary>
/// Rect processing values: None is 0, Level is 1 and MarkUsed is 2.
/// </summary>
public enum eWorldRectProcessingBits
{
	eWorldRectProcessingBits_None,
	eWorldRectProcessingBits_Level,
	eWorldRectProcessingBits_MarkUsed
};
