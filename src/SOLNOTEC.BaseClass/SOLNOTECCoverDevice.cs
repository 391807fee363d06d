/*
 * Tri-state device that adds only a cover category, held in a plain field with no checks on the
 * assigned value.
 */
using Crestron.SimplSharp; 

namespace SOLNOTEC.BaseClass
{
    public class SOLNOTECCoverDevice : SOLNOTECTriStateDevice
    {
        SOLNOTECCoverCat _category;     

        /// <summary>
        /// gets or sets the category
        /// </summary>
        public SOLNOTECCoverCat Category
        {
            get { return _category; }
            set { _category = value; }
        }
    }
}
