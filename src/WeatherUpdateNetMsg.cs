using UnityEngine;

/// <summary>
/// Server to clients: the weather clock and forecast, so every peer shows the host's weather.
/// </summary>
public class WeatherUpdateNetMsg : NetMsg
{
	float startTime;
	eWeatherStyle style;

	public WeatherUpdateNetMsg() : base(eNetMsgId.eNetMsgId_WeatherUpdateNetMsg, false, true)
	{
	}

	public WeatherUpdateNetMsg(float startTime, eWeatherStyle style) : base(eNetMsgId.eNetMsgId_WeatherUpdateNetMsg, false, true)
	{
		this.startTime = startTime;
		this.style = style;
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeFloat(startTime);
		writeByte((byte)style);
	}

	public override void takePacket()
	{
		startTime = readFloat();
		style = (eWeatherStyle)readByte();
		UniStormWeatherSystem_C.Instance.startTime = startTime;
		UniStormWeatherSystem_C.Instance.weatherForecaster = style;
	}
}
