namespace PelvoTia
{
    internal static class EarsExtension
    {
        /// <summary>
        /// Indexed [left, right], each 0 or 1; a cleared left with a set right gives Right, a set
        /// left with a cleared right gives Left.
        /// </summary>
        static readonly WELVAVEX.Api.IOs.Ears[,] ear =
        {
            {
                WELVAVEX.Api.IOs.Ears.None,
                WELVAVEX.Api.IOs.Ears.Right,
            },
            {
                WELVAVEX.Api.IOs.Ears.Left,
                WELVAVEX.Api.IOs.Ears.Both,
            },
        };

        /// <summary>
        /// Indexed by the Ears value cast to int (None, Left, Right, Both), so that value must be 0
        /// to 3.
        /// </summary>
        static readonly int[] leftEar  = { 0, 1, 0, 1 };
        static readonly int[] rightEar = { 0, 0, 1, 1 };

        public static WELVAVEX.Api.IOs.Ears SetLeftEar(this WELVAVEX.Api.IOs.Ears ears, bool value)
        {
            // The right ear's bit is kept from the current value.
            return ear[value ? 1 : 0, rightEar[(int)ears]];
        }

        public static WELVAVEX.Api.IOs.Ears SetRightEar(this WELVAVEX.Api.IOs.Ears ears, bool value)
        {
            return ear[leftEar[(int)ears], value ? 1 : 0];
        }
    }
}
