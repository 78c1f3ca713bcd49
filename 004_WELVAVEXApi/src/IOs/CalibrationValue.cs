/*
 * Holds one calibration value stored in a CASSY input's I2C memory as a header word that points to
 * a word holding a 32-bit float. Reading decodes the header at the given address and then the
 * value it points to. Writing goes through WriteValue, which records the value's address, and then
 * WriteHeader, which packs that address, so the order matters.
 */
using System;

namespace WELVAVEX.Api.IOs {
  public class CalibrationValue {
    private CASSYIO input;
    private int version;
    private int rangeMask;
    private CalibrationValueType valueType;
    private double val;
    private int valueAddress;

    public int Version {
      get { return version; }
    }

    public int RangeMask {
      get { return rangeMask; }
    }

    public CalibrationValueType ValueType {
      get { return valueType; }
    }

    public double Value {
      get { return val; }
    }

    public CalibrationValue(CASSYIO input, int address, int version) {
      this.input = input;
      this.version = version;
      rangeMask = 0;
      valueType = CalibrationValueType.None;
      val = double.NaN;
      // On a device error the fields keep their defaults: mask 0, type None, value NaN.
      try {
        int header = input.CASSY.GetI2CData(input.AB, address);
        // The header layout is bits 0-7 range mask, 8-15 value type and 16-31 value address, so
        // 0x00050203 gives mask 3, type 2, address 5.
        rangeMask = header & 0xFF;
        valueType = (CalibrationValueType)(header >> 8 & 0xFF);
        valueAddress = header >> 16 & 0xFFFF;
        byte[] bytes = BitConverter.GetBytes(input.CASSY.GetI2CData(input.AB, valueAddress));
        val = BitConverter.ToSingle(bytes, 0);
      } catch (CASSYException) {}
    }

    public CalibrationValue(int rangeMask, CalibrationValueType type, double value) {
      version = -1;
      this.rangeMask = rangeMask;
      valueType = type;
      val = value;
    }

    public int WriteValue(CASSYIO input, int address) {
      this.input = input;
      valueAddress = address;
      byte[] bytes = BitConverter.GetBytes((float)val);
      input.CASSY.SetI2CData(input.AB, valueAddress, BitConverter.ToInt32(bytes, 0));
      return address + 1;
    }

    public int WriteHeader(CASSYIO input, int address) {
      int header = rangeMask | (int)valueType << 8 | valueAddress << 16;
      input.CASSY.SetI2CData(input.AB, address, header);
      return address + 1;
    }

    public void Rewrite(double value) {
      val = value;
      WriteValue(input, valueAddress);
    }
  }
}
