/// <summary>
/// Weather styles with explicit values that cover 0 to 13, each used once. They are not declared in
/// value order: eWeatherStyle_MostlyCloudy, which is 11, comes before Cloudy (9) and Butterflies
/// (10).
/// </summary>
public enum eWeatherStyle
{
	eWeatherStyle_None=0,
	eWeatherStyle_Foggy=1,
	eWeatherStyle_LightRain=2,
	eWeatherStyle_HeavyRain=3,
	eWeatherStyle_PartlyCloudy1=4,
	eWeatherStyle_PartlyCloudy2=5,
	eWeatherStyle_PartlyCloudy3=6,
	eWeatherStyle_MostlyClear1=7,
	eWeatherStyle_MostlyClear2=8,
	eWeatherStyle_MostlyCloudy = 11,
	eWeatherStyle_Cloudy=9,
	eWeatherStyle_Butterflies = 10,
	eWeatherStyle_HeavyRainNoThunder=12,
	eWeatherStyle_FallingLeaves = 13,
};
