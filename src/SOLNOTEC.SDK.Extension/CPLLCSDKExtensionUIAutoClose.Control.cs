namespace SOLNOTEC.SDK.Extension
{
	public partial class CPLLCSDKExtensionUIAutoClose
	{
		#region Properties
		/// <summary>The button that starts the timed close: the owner shows the count-down on its label.</summary>
		internal CPLLCSDKExtensionUIButton Control
		{
			// Built once in the constructor with id + 1, the second consumed id.
			get {
			return _control(); }
		}
		#endregion
	}
}
