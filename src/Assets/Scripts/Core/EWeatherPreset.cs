namespace Assets.Scripts.Core
{
	public enum EWeatherPreset
	{
		Clear,
		Rain,
		Sandstorm,
		Fog,
		Overcast,
		Snow,
		Blizzard,
		AmbientDust
	}
}
