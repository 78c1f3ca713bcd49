using System.Runtime.CompilerServices;
using WELVAVEX.Api.IOs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PelvoTia
{
    public static class QuantityExtension
    {
        /// <summary>
        /// Time is recognised only by the exact, case-sensitive symbol "t"; any other symbol, or no
        /// quantity, counts as not time.
        /// </summary>
        public static bool IsTime(this CASSYQuantity quantity)
        {
            return quantity != null && quantity.Symbol=="t";
        }
        public static bool IsTime(this CASSYQuantitiyNotifyer quantity)
        {
            return quantity.Symbol == "t";
        }
    }
}
