using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs {
  /// <summary>
  /// Stellt die Default-Kombinationen als Liste dar.
  /// </summary>
  public class DefaultAxes : ReadOnlyCollection<DefaultAxis> {

    private Components.CoordinateSystem coordinateSystem;


    /// <summary>
    /// Gets the type of coordinate system.
    /// </summary>
    /// <value>The type.</value>
    public Components.CoordinateSystem CoordinateSystem {
      get { return this.coordinateSystem; }
    }

    internal DefaultAxes(Components.IQuantity xQuantity, Components.IQuantity yQuantity, Components.CoordinateSystem coordinateSystem)
      : this(xQuantity, yQuantity) {
      this.coordinateSystem = coordinateSystem;
    }

    internal DefaultAxes(Components.IQuantity xQuantity, Components.IQuantity yQuantity)
      : this(new DefaultAxis[] { new DefaultAxis(xQuantity, yQuantity) }) {
    }
    internal DefaultAxes(DefaultAxisMode xMode, Components.IQuantity yQuantity) : this(new DefaultAxis[] { new DefaultAxis(xMode, yQuantity) }) {}
    internal DefaultAxes(IList<DefaultAxis> axes)
      : base(axes) {
    }
    internal DefaultAxes()
      : base(new List<DefaultAxis>()) {
    }

    /// <summary>
    /// Überprüft auf Vorhandensein von Quantity auch mit X-Wert MCA_CH
    /// </summary>
    /// <param name="quantity">Messgröße.</param>
    /// <returns><c>true</c> wenn vorhanden.</returns>
    public bool IsActive(CASSYQuantity quantity) {
      if (quantity.DefaultOpen) {
        foreach (DefaultAxis da in this.Items) {
          // The first pair that matches returns true; a pair whose X quantity is an MCA x-quantity
          // returns true for any quantity.
          if (da.XMode == DefaultAxisMode.Quantity && da.XQuantity == quantity) {
            return true;
          } else {
            if (da.YQuantity == quantity) {
              return true;
            }
            if ((da.XQuantity != null) && (da.XQuantity.IsMcaX)) {
              return true;
            }
          }
        }
      }
      return false;
    }
  }

  /// <summary>
  /// Kombination Yachse abbilden.
  /// </summary>
  public class DefaultAxis {

    private DefaultAxisMode xMode;
    private Components.IQuantity xQuantity;
    private Components.IQuantity yQuantity;

    /// <summary>
    /// Gets the x-Mode.
    /// </summary>
    /// <value>The x-mode.</value>
    public DefaultAxisMode XMode {
      get { return xMode; }
    }
    /// <summary>
    /// Gets the x-axis quantity.
    /// </summary>
    /// <value>The x-axis quantity.</value>
    public Components.IQuantity XQuantity {
      get { return xQuantity; }
    }
    /// <summary>
    /// Gets the y-axis quantity.
    /// </summary>
    /// <value>The y-axis quantity.</value>
    public Components.IQuantity YQuantity {
      get { return yQuantity; }
    }

    internal DefaultAxis(DefaultAxisMode xMode, Components.IQuantity yQuantity) {
      this.xMode = xMode;
      this.yQuantity = yQuantity;
    }

    internal DefaultAxis(Components.IQuantity xQuantity, Components.IQuantity yQuantity) {
      this.xMode = DefaultAxisMode.Quantity;
      this.xQuantity = xQuantity;
      this.yQuantity = yQuantity;
    }
  }

}
