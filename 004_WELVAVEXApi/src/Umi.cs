using System.Diagnostics;
using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Specialized CASSY class for all devices which uses Umi(graphic display) firmware.
    /// </summary>
    public class Umi : CASSY
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WELVAVEX.Api.Umi"/> class.
        /// </summary>
        /// <param name="pid">Process identifier.</param>
        public Umi(Pids pid) : base(pid)
        {
        }

        #endregion
    }
}
