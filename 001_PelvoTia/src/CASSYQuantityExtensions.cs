using WELVAVEX.Api.IOs;
using System;
using System.Linq;
using Xamarin.Forms;

namespace PelvoTia
{
    public static class CASSYQuantityExtensions
    {
        public static int CalcCharacterCount(this CASSYQuantity quantity)
        {
            // symbol space value/double_dot(max log10 +1 accounting for space) decimal_separator and decimal unit
            return 0 + quantity.Symbol.Length +3 + ((int)(Math.Log10(1.00001*System.Math.Max(System.Math.Abs(quantity.Range.Min), System.Math.Abs(quantity.Range.Max)))) + 1) + (quantity.Dec + 1) + (quantity.Unit.Length + 1);
        }
    }
}
