namespace SOLNOTEC.SDK.Extension
{
	public partial class CPLLCSDKExtensionUIAutoClose
	{
		#region Properties
		/// <summary>The button that starts the timed close: the owner shows the count-down on its label.</summary>
		internal CPLLCSDKExtensionUIButton Control
		{
			get {
			return _control(); }
		}
		#endregion

		#region Accessors
		/// <summary>The owner, settings and name under the names this class calls them (they hide the base's members of the same names).</summary>
		new ICPLLCOwner _owner() { return getOwner(); }
		new CPLLCSDKDeviceSettings _settings() { return getSettings(); }
		new string _name() { return name(); }
		#endregion
	}
}
