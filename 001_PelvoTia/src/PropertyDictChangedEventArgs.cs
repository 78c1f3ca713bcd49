/*
 * Property-change event arguments that also carry the CASSYQuantity the change belongs to, set
 * only through the constructor.
 */
namespace PelvoTia
{
    public class PropertyDictChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
    {
        public PropertyDictChangedEventArgs(WELVAVEX.Api.IOs.CASSYQuantity quantity, string propertyName)
            : base(propertyName)
        {
            Quantity = quantity;
        }

        public WELVAVEX.Api.IOs.CASSYQuantity Quantity
        {
            get;
            private set;
        }
    }
}
