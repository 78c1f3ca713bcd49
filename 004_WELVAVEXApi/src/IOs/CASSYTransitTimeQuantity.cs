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
}
