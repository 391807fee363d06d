/*
 * Declares enumerations registered with the Crestron entity model under the type identifier given
 * in each EntityDataType attribute, so that battery size, battery state and command function
 * values can be exposed as typed data.
 */
using Crestron.SimplSharp;
using System;
using Crestron.DeviceDrivers.SDK.EntityModel.Attributes;
using SOLNOTEC.SDK;

namespace SOLNOTEC.SDK.Definitions
{
	#region Type Definitions
	[EntityDataType(Id = "batteryInformation:BatterySize")]
	public enum BatteryInformationBatterySize
	{
		Aaa,
		Aa,
		C,
		D,
		N,
		NineVolt,
		Proprietary,
		Other
	}
	[EntityDataType(Id = "batteryInformation:BatteryState")]
	public enum BatteryInformationBatteryState
	{
		Unknown,
		Good,
		Low,
		Critical
	}
	[EntityDataType(Id = "crestron:CommandFunction")]
	public enum CommandFunction
	{
		Pulse,
		High,
		Low
	}
	#endregion
}
