using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs {
  /// <summary>
  /// Represents the dummy box.
  /// </summary>
  /// <remarks>Used for XML only.</remarks>
  public class BoxDummy : CASSYIO {

    /// <summary>
    /// Gets a <see cref="T:ReadOnlyCollection`1"/> containing the <see cref="T:CASSYTypes"/> the input is compatible with.
    /// </summary>
    /// <value>Representing the <see cref="T:CASSYTypes"/>s the input is compatible with.</value>
    public override ReadOnlyCollection<CASSYTypes> CompatibleCASSYs {
      get { return CASSYIO.SensorsCollection; }
    }

    /// <summary>
    /// Initializes a new instance of this class.
    /// </summary>
    public BoxDummy() : base(null, 0, 0) { }
  }
}
