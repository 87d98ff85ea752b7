namespace Assets.Scripts.Core
{
	/// <summary>
	/// Describes methods to enhance children behavior
	/// </summary>
	public interface IOnChildRenderReceiver
	{
		/// <summary>
		/// The method has no parameters, so the receiver cannot tell which child rendered.
		/// </summary>
		void ChildRendered();
	}
}
