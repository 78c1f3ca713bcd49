using WELVAVEX.Api.Properties;

namespace WELVAVEX.Api.IOs
{
  /// <summary>
  /// Transit-time quantity bound to a typed input, which is exposed as Input.
  /// </summary>
  abstract class CASSYTransitTimeQuantity<TInputClass> : CASSYTransitTimeQuantity where TInputClass : CASSYIO
  {
    #region Fields

    public TInputClass Input { get; }

    #endregion Fields

    protected CASSYTransitTimeQuantity(TInputClass input, string symbol, string comment = "") : base(input, symbol, comment)
    {
      Input = input;
    }
  }

  /// <summary>
  /// Transit time between two signals of an input; the name is the transit time, symbol and comment
  /// tell the signals apart.
  /// </summary>
  abstract class CASSYTransitTimeQuantity : CASSYQuantity
  {
    protected CASSYTransitTimeQuantity(CASSYIO input, string symbol, string comment) : base(input, Resources.QuantityTransitTime, symbol, comment) { }
  }
}
