/*
 * Typed variant of the integration quantity that keeps the source quantity's input under its
 * concrete input type while the base does the integration.
 */
using WELVAVEX.Components;

namespace WELVAVEX.Api.IOs {
  internal abstract class CASSYIntegrationQuantity<TInputClass> : CASSYIntegrationQuantity where TInputClass : CASSYIO {
    private TInputClass input;

    public TInputClass Input {
      get { return input; }
    }

    protected CASSYIntegrationQuantity(CASSYQuantity<TInputClass> sourceQuantity, string name, string symbol)
      : this(sourceQuantity, name, symbol, "") {}

    protected CASSYIntegrationQuantity(CASSYQuantity<TInputClass> sourceQuantity, string name, string symbol, string comment)
      : base(sourceQuantity, name, symbol, comment) {
      input = sourceQuantity.Input;
    }
  }
}
