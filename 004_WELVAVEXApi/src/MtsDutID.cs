/*
 * Splits a 64-bit device ID into checksum, temperature and serial fields, building a category
 * string only when the checksum byte is 1.
 */
using System;

namespace WELVAVEX.Api
{
    public struct MtsDutID
    {
        public readonly long DutID;
        public readonly int CheckSum;
        public readonly int Temperature;
        public readonly int SerialNumber;
        public readonly string Cat;

        public bool Valid { get { return CheckSum == 1; } }

        public MtsDutID(long dutID)
        {
            this.DutID = dutID;
            int dutLsi = (int)dutID;
            int dutMsi = (int)(dutID >> 32);

            CheckSum = dutLsi & 0x000000FF;
            // The shift pair sign-extends bits 8–15, so byte 0xFF gives -1.
            Temperature = ((dutLsi << 16) >> 24);
            SerialNumber = ((dutMsi & 0x000000FF) << 16) | ((dutLsi >> 16) & 0x0000FFFF);
            Cat = "";
            if (Valid)
            {
                int cat = (dutMsi >> 8) & 0x00FFFFFF;
                // Bits 20–21 choose NA (01) or SA (10); the low 20 bits follow a leading 7.
                string NA_SA = (cat & 0x300000) == (1 << 20) ? "NA" : (cat & 0x300000) == (2 << 20) ? "SA" : "";
                Cat = String.Format("7{0}{1}", (cat & 0xFFFFF) % 1000000, NA_SA);
            }
        }
    }
}
