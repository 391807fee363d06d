/*
 * Declares the category and state enumerations shared by device code: cover and light kinds, light
 * colour mode, the motion states of a moving cover, and switch kinds.
 */
namespace SOLNOTEC.BaseClass
{
	public enum SOLNOTECCoverCat
	{
		unknown,
		shade,
		curtain,
		garagedoor,
		door,
		gate
	}
	public enum SOLNOTECLightCat
	{
		unknown,
		switched,
		dimmable,
		dimmableTunable,
		colorHSV,
		colorHSVTunable
	}
	public enum SOLNOTECLightMode
	{
		hsv,
		cct
	}
	public enum SOLNOTECMoveState
	{
		unknown,
		closed,
		opening,
		opened,
		closing,
		stopped
	}
	public enum SOLNOTECSwitchCat
	{
		unknown,
		switched,
		outlet
	}
}
