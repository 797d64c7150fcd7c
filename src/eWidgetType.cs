/// <summary>
/// Widget types from WIDGET_TYPE_NONE, which is 0, and WIDGET_TYPE_NUM is 3.
/// </summary>
public enum eWidgetType
{
	WIDGET_TYPE_NONE = 0,
	WIDGET_TYPE_ALLOCATABLE_GRID,
	WIDGET_TYPE_EQUIPMENT_GRID,
	WIDGET_TYPE_NUM
};
