using System.Runtime;
using System.Xml.Serialization;
using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Data logger class.
    /// </summary>
    public class DataLogger
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.DataLogger"/> class.
        /// </summary>
        public DataLogger()
        {
        }

        #endregion
    }
}
