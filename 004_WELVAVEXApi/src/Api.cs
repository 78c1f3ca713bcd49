using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;

namespace WELVAVEX.Api {
  #region Enumerations

  /// <summary>
  /// Gibt an, welche Box eingesteckt und von welcher die Messwerte abgefragt werden.
  /// </summary>
  enum Boxes {
        
    /// <summary>
    /// Unbekannte Box. Werte von Band 1 werden angezeigt.
    /// </summary>
    DefaultBox,
        
    /// <summary>
    /// Unbekannter Sensor in S. Werte von Band 2 werden angezeigt.
    /// </summary>
    DefaultSensorS,

    /// <summary>
    /// Unbekannter Sensor in E, S und UI. Werte von B3 werden angezeigt.
    /// </summary>
    DefaultSensorM,

    /// <summary>
    /// 2*4mm Box.
    /// </summary>
    Two4mmBox,

    /// <summary>
    /// 2*4mm Sensor in S und UI.
    /// </summary>
    Two4mmSensorS,

    /// <summary>
    /// DIN Box.
    /// </summary>
    DinBox,

    /// <summary>
    /// DIN Sensor in S.
    /// </summary>
    DinSensorS,

    /// <summary>
    /// Druck Sensor in S.
    /// </summary>
    PressureSensorS,

    /// <summary>
    /// Unbekannte Box.
    /// </summary>
    UnknownBox,
  };

  /// <summary>
  /// Specifies the different boards available. Defines the position of the user quantity
  /// if output channels are supported.
  /// </summary>
  public enum BoardTypes {

    /// <summary>
    /// Invalid board.
    /// </summary>
    Unknown = -1,

    /// <summary>
    /// Board does not control any output.
    /// </summary>
    None = 0,

    /// <summary>
    /// Signal generator output.
    /// </summary>
    PowerAnalyserDAC,

    /// <summary>
    /// Fast-CASSY-Input / Pendulum (Power Amplifier).
    /// </summary>
    FCIO,

    /// <summary>
    /// Magnetic field trigger (Measuring Tape).
    /// </summary>
    MTS,

    /// <summary>
    /// Power Analyser extended with Test Channel.
    /// </summary>
    PowerAnalyserTest = 7,



  }
  #endregion
}
