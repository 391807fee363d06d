/*
 * Declares a three-way off, on or auto setting for device code.
 */
namespace SOLNOTEC.Devices
{
	public enum RensaNoMode
    {
        off,
        on,
        auto
    }
}
