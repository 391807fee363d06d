/*
 * Device base whose press and release hooks do nothing until overridden.
 */
using Crestron.SimplSharp; 

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECButtonDevice : SOLNOTECBaseDevice
    {
        public virtual void setPress() { } 
        public virtual void setRelease() { } 
    }
}
