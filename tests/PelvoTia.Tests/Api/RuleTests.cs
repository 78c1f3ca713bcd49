/*
 * Checks the link and rule layer against ScriptedStream, which records each frame a SensorCASSY
 * writes and queues a canned reply of sequence byte, status and data. Two tests use it to check
 * LAN-mode escaping and how reply status bits set the range and button flags. The other tests need
 * no link and build IO objects directly through CASSYIO.Create. They check which box class a CASSY
 * and box number yield, how a box's quantities limit each other, what a conversion carries over
 * and how unit prefixes scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WELVAVEX.Api;
using WELVAVEX.Api.IOs;
using WELVAVEX.Communication;
using Xunit;

namespace PelvoTia.Tests.Api
{
    /// <summary>
    /// A link that answers every frame at once: sequence byte, the status byte set by the test, then data.
    /// </summary>
    internal class ScriptedStream : DeviceStream
    {
        /// <summary>
        /// Reply bytes waiting to be read: Read hands out at most count of them and removes them,
        /// and DiscardInBuffer drops them all.
        /// </summary>
        private readonly List<byte> pending = new List<byte>();
        public readonly List<byte[]> Written = new List<byte[]>();
        public byte Status = 1;
        /// <summary>
        /// Added to the echoed sequence byte, so a nonzero shift makes the reply answer a different
        /// frame than the one just sent.
        /// </summary>
        public int SequenceShift;
        public byte[] Data = { 1, 1 };

        public override bool IsOpen => true;

        public override void Flush() { }

        public override void DiscardInBuffer()
        {
            lock (pending)
                pending.Clear();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (pending)
            {
                int n = Math.Min(count, pending.Count);
                pending.CopyTo(0, buffer, offset, n);
                pending.RemoveRange(0, n);
                return n;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] frame = buffer.Skip(offset).Take(count).ToArray();
            Written.Add(frame);
            lock (pending)
            {
                // frame[3] is the sequence byte after the LAN marker 1B FF 1B, as the first test
                // expects; echoing it lets the sender pair reply and frame.
                pending.Add((byte)(frame[3] + SequenceShift));
                pending.Add(Status);
                pending.AddRange(Data);
                // Trailing zeros, so a read of more bytes than Data holds still finds bytes to
                // take.
                pending.AddRange(new byte[16]);
            }
        }
    }

    public class RuleTests
    {
        private static (SensorCASSY, ScriptedStream) Link()
        {
            var stream = new ScriptedStream();
            // There is no CASSY parent, so the Node alone carries the WiFi connection and the
            // scripted stream.
            var cassy = new SensorCASSY((CASSY)null) { Node = new DeviceNode(NodeType.CASSY, ConnectionType.WiFi, "127.0.0.1", "S") { Stream = stream } };
            Assert.Equal(CASSYTypes.Sensor, cassy.CASSYType);
            return (cassy, stream);
        }

        [Fact]
        public void FramesAreEscapedInLanMode()
        {
            var (cassy, stream) = Link();
            using (var buffer = new CASSYBuffer(cassy, 0x1B, 2))
            {
                buffer.AddByte(0x1B);
                buffer.AddInt16(0x1B00);
                Assert.True(buffer.Send());
            }
            byte[] frame = stream.Written.Last();
            Assert.Equal(new byte[] { 0x1B, 0xFF, 0x1B }, frame.Take(3));
            Assert.InRange(frame[3], 0x20, 0x3F);
            // After the sequence byte come address FF, command 1B doubled, the byte 1B doubled,
            // then the Int16 0x1B00 with its high byte first and that byte doubled.
            Assert.Equal(new byte[] { 0x1B, 0xFF, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x1B, 0x00 }, frame.Skip(4));
        }

        [Fact]
        public void ReplyStatusBitsAreParsed()
        {
            var (cassy, stream) = Link();
            bool Send(byte status, int shift = 0)
            {
                stream.Status = status;
                stream.SequenceShift = shift;
                using (var buffer = new CASSYBuffer(cassy, 0x12, 3))
                    return buffer.Send();
            }
            Assert.True(Send(0x02));
            Assert.True(cassy.OverRange && !cassy.UnderRange && !cassy.OverRangeB);
            Assert.True(Send(0x0B));
            Assert.True(cassy.UnderRange && cassy.UnderRange3 && cassy.OverRangeB && !cassy.OverRange);
            Assert.True(Send(0x14));
            Assert.True(cassy.UnderRange3 && !cassy.UnderRange && cassy.UnderRangeB && cassy.UnderRangeB3);
            Assert.False(cassy.ButtonPressed);
            Assert.True(Send(0x81));
            // Each Send replaces the flags with those of its own status, so after 0x81 the flags
            // set by 0x0B and 0x14 are clear again.
            Assert.True(cassy.ButtonPressed && !cassy.OverRange && !cassy.UnderRange3);
            // A status of 00 fails the send, and so does a reply whose sequence byte is one more
            // than the frame's.
            Assert.False(Send(0x00));
            Assert.False(Send(0x01, shift: 1));
        }

        [Fact]
        public void CreateChoosesTheBoxClassForTheCASSY()
        {
            var sensor = new SensorCASSY((CASSY)null);
            // 524044 is a box for the Sensor CASSY and gets its own class on index 0.
            Assert.IsType<Box524044>(CASSYIO.Create(sensor, 0, 524044, false));
            // A box made for other CASSYs, or one without a class, leaves the socket's own input, not valid.
            foreach (int box in new[] { 524442, 524999 })
            {
                CASSYIO io = CASSYIO.Create(sensor, 1, box, false);
                Assert.IsType<Box524010>(io);
                Assert.False(io.SensorBoxValid);
            }
            // With no box (-1), a PowerAnalyser gets the DAC class on index 5 and the relay class
            // on index 4.
            Assert.IsType<Dac727100>(CASSYIO.Create(new PowerAnalyser(), 5, -1, false));
            Assert.IsType<Relay727100>(CASSYIO.Create(new PowerAnalyser(), 4, -1, false));
        }

        [Fact]
        public void EachLevelRangeAndWeightingSwitchesTheSoundBoxOtherwise()
        {
            var box = Assert.IsType<Box524442>(CASSYIO.Create(new MobileCASSY2(), 0, 524442, false));
            // Range1 of every range of both level quantities; four distinct values mean no two
            // ranges set the box alike.
            var bits = new[] { box.QuantityLA, box.QuantityL }.SelectMany(q => q.Ranges).Select(r => r.Range1);
            Assert.Equal(4, bits.Distinct().Count());
        }

        [Fact]
        public void SelectingAllKeepsTwoQuantitiesOffOneSocket()
        {
            // the climate box's second temperature and illuminance share its right socket
            var box = Assert.IsType<Box524057>(CASSYIO.Create(new SensorCASSY((CASSY)null), 0, 524057, false));
            foreach (CASSYQuantity quantity in new[] { box.QuantityRH, box.QuantityT1, box.QuantityT2, box.QuantityE, box.QuantityP })
                quantity.Selected = true;
            Assert.False(box.QuantityT2.Selected && box.QuantityE.Selected);
        }

        [Fact]
        public void ConvertCarriesSettingsToTheNewQuantity()
        {
            var sensor = new SensorCASSY((CASSY)null);
            CASSYIO from = CASSYIO.Create(sensor, 0, 524044, false), to = CASSYIO.Create(sensor, 0, 524044, false);
            CASSYQuantity old = from.First(), fresh = to.First();
            old.Selected = true;
            old.RangeIndex = old.Ranges.Count - 1;
            var list = new CASSYIO.ConversionList();
            list.Convert(old, fresh);
            // A null source adds nothing, so the list keeps only the first conversion.
            list.Convert(null, fresh);
            Assert.Single(list);
            Assert.True(fresh.Selected);
            Assert.Equal(old.RangeIndex, fresh.RangeIndex);
            Assert.Equal(old.Measurement, fresh.Measurement);

        }

        [Fact]
        public void UnitFactorScalesBetweenPrefixes()
        {
            Assert.Equal(0.001, Units.GetUnitFactor(Units.Milli + Units.Volt, Units.Volt), 12);
            Assert.Equal(1000, Units.GetUnitFactor(Units.Joule, Units.Milli + Units.Joule), 9);
            Assert.Equal(1e-6, Units.GetUnitFactor(Units.Micro + Units.Ampere, Units.Ampere), 15);
            // Units that differ in more than a prefix give a factor of 1 rather than an error.
            Assert.Equal(1, Units.GetUnitFactor(Units.Volt, Units.Ampere));
        }
    }
}
