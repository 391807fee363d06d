using System;

namespace SOLNOTEC.SDK.Extension
{
	public partial class CPLLCSDKExtensionUIStatusButton
	{
		/// <summary>
		/// constructor with specific identifiers, as for any button
		/// </summary>
		/// <param name="owner">The cover that owns the device</param>
		/// <param name="type">SDK or Extension type</param>
		/// <param name="id">ID of the command</param>
		/// <param name="button">The CPLLCSDKUIXButton that respresents the status button</param>
		public CPLLCSDKExtensionUIStatusButton(ICPLLCOwner owner, String type, int id, CPLLCSDKUIXButton button) : base(owner, type, id, button)
		{
		}
	}
}
