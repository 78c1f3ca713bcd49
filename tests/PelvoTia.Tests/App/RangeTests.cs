/*
 * Checks Range arithmetic as a Channel uses it: zooming within the channel's range, the auto range
 * from its values, and that reading Range gives a copy.
 */
using System;
using Xunit;

namespace PelvoTia.Tests.App
{
    /// <summary>
    /// Range as Channel reckons with it: zoom, auto range and copies.
    /// </summary>
    public class RangeTests
    {
        [Fact]
        public void ZoomScalesAroundThePositionAndStaysInsideTheRange()
        {
            var channel = new Channel { Range = new Range(0, 10) };
            channel.Zoom(0, 0, 0, true);
            channel.Zoom(0.5, 0.5, 0.1, false);
            // From 0..10 the zoom yields 3..8, which is 0.3..0.8 of the range; Relative at 0.5 is
            // its middle, 5.5.
            Assert.Equal(new Range(3, 8), channel.ZoomedRange);
            Assert.Equal(new Range(0.3, 0.8), channel.ZoomedRange / channel.Range);
            Assert.Equal(5.5, Range.Relative(channel.ZoomedRange, 0.5));
            channel.Zoom(0.5, 0.5, 2, false);
            // Zooming out by 2 ends at the range's max of 10 rather than going past it.
            Assert.Equal(new Range(5, 10), channel.ZoomedRange);
        }

        [Fact]
        public void AutoRangeWidensTheDataByAFiftiethOfItsSpan()
        {
            var channel = Data.Channel("y", 2, 0, 10);
            channel.AutoRange = true;
            // The span of 10 widens by 0.5 on each side, which is 5 %. On the log scale, 1..100
            // spans two decades and widens by 0.1 decade each way. With no values, the range that
            // was set stays.
            Assert.Equal(new Range(-0.5, 10.5), channel.Range);
            var log = Data.Channel("y", 1, 100);
            log.LogScale = true;
            log.AutoRange = true;
            Assert.Equal(Math.Pow(100, -0.05), log.Range.Min, 9);
            Assert.Equal(Math.Pow(100, 1.05), log.Range.Max, 9);
            var empty = new Channel { Range = new Range(0, 1) };
            empty.AutoRange = true;
            Assert.Equal(new Range(0, 1), empty.Range);
        }

        [Fact]
        public void ACopyChangesNotTheChannelsRange()
        {
            var channel = new Channel { Range = new Range(2, 6) };
            var range = channel.Range;
            range.Max = 20;
            range -= 1;
            // The copy goes from 2..6 to 2..20, then to 1..19; Normalize(5) is (5 - 2) / 4.
            Assert.Equal(new Range(2, 6), channel.Range);
            Assert.Equal(new Range(1, 19), range);
            Assert.Equal(0.75, channel.Range.Normalize(5));
            Assert.True(range.OutOfRange(channel.Range));
            Assert.False(channel.Range.OutOfRange(range));
        }
    }
}
