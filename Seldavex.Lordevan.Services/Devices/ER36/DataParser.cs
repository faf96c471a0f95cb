using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Devices.ER36
{
    /// <summary>
    /// ER36 devices keep their result records in the same form as the Eris family.
    /// </summary>
    public class DataParser : Eris.DataParser
    {
        public DataParser()
            : base(DeviceFamily.ER36)
        {
        }
    }
}
