/*
 * Describes the machine under test: its type, ratings, excitation, connection setup and pole
 * pairs. It also holds lists of MtsMotorType entries and a SelectedMotor. Init and ScanDutID act
 * on the machine, and MotorIDChanged signals a change of motor ID.
 */
using System;
using System.Collections.ObjectModel;

namespace WELVAVEX.Api.IOs
{
    /// <summary>
    /// The values are explicit. Any is -1, outside the 0 to 2 range of the concrete types, so it
    /// stays distinct when stored as an int.
    /// </summary>
    public enum MtsMachineType { Steel = 0, Alu = 1, Elwe = 2, Any = -1 }

    public enum MtsConnectionSetup { None, Delta, Star, DoubleStar }

    public interface IMtsMachine
    {
        bool AutoID { get; }
        MtsMachineType MachineType { get; set; }
        bool Kilowatt { get; }
        bool Generator { get; set; }
        bool DCMachine { get; set; }
        int MachineFrequency { get; set; }
        int GridVoltage { get; set; }
        int Phases { get; set; }
        bool Excitation { get; set; }
        ReadOnlyCollection<MtsMotorType> AllMotorList { get; }
        ReadOnlyCollection<MtsMotorType> MotorList { get; }
        ReadOnlyCollection<MtsMotorType> UniqueMotorList { get; }
        /// <summary>
        /// Unlike the three list properties, this takes a category string and returns a list for
        /// that category.
        /// </summary>
        ReadOnlyCollection<MtsMotorType> GetMotorFunctionList(string cat);
        MtsMotorType SelectedMotor { get; set; }
        double NominalPower { get; set; }
        double NominalVoltage { get; set; }
        double NominalCurrent { get; set; }
        double NominalCosPhi { get; set; }
        double NominalRpm { get; set; }
        /// <summary>
        /// The only nominal value without a setter.
        /// </summary>
        double NominalTorque { get; }
        double NominalFrequency { get; set; }
        /// <summary>
        /// Reuses the Measurement enum instead of a type of its own.
        /// </summary>
        Measurement ExcitationMode { get; set; }
        double NominalExcitationVoltage { get; set; }
        double NominalExcitationCurrent { get; set; }
        MtsConnectionSetup ConnectionSetup { get; set; }
        int PolePairs { get; set; }
        bool Clearance { get; }
        void Init();
        void ScanDutID(bool reloadMtsValues);
        event EventHandler MotorIDChanged;
    }
}
