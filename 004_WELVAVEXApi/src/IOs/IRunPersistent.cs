/*
 * Extends IPersistent with XML elements and index-based Insert, Remove, Select and Accept. It also
 * has Fixup, calibration removal, and a LoadedCount beside Count.
 */
using System.Xml;

namespace WELVAVEX.Api.IOs
{
    public interface IRunPersistent : IPersistent
    {
        int LoadedCount { get; }
        void ReadElements(XmlReader xml);
        void WriteElements(XmlWriter xml);
        int Count { get; }
        void Insert(int index);
        void Remove(int index);
        void Select(int index);
        void Accept(int index);
        void Fixup();
        void RemoveCalibrations();
    }
}
