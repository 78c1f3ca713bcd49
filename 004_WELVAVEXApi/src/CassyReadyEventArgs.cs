using System;

namespace WELVAVEX.Api
{
    /// <summary>
    /// Contains the CASSY ready event args.
    /// </summary>
    public class CASSYReadyEventArgs : EventArgs
    {
        #region Public properties
        /// <summary>
        /// Gets or sets the CASSY that is ready.
        /// </summary>
        public CASSY CASSY { get; set; }
        #endregion
    }
}
