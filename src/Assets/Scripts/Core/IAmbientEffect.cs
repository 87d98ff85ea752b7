namespace Assets.Scripts.Core
{
	/// <summary>
	/// Defines methods to provide ambience playback.
	/// </summary>
	public interface IAmbientEffect
	{
		/// <summary>
		/// This is the only member, and the interface gives no way to read the level back.
		/// </summary>
		void SetLevel(float level);
	}
}
