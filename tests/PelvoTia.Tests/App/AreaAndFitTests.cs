using System;
using System.Linq;
using Xunit;

namespace PelvoTia.Tests.App
{
    /// <summary>
    /// The areas, sums, line, hyperbola and exponential fits over data whose answer is known (the parabola and
    /// peak fits are in FitTests).
    /// </summary>
    public class AreaAndFitTests
    {
        [Theory]
        [InlineData("xintegral", new double[] { 0, 2, 4, 6, 8 }, 16)]
        [InlineData("peakintegral", new double[] { 3, 4, 5, 4, 3 }, 4)]
        [InlineData("originintegral", new double[] { 2, 2, 2, 2, 2 }, 4)]
        [InlineData("xsum", new double[] { 3, 4, 5, 4, 3 }, 19)]
        [InlineData("peaksum", new double[] { 3, 4, 5, 4, 3 }, 4)]
        public void AreasAndSums(string element, double[] y, double area)
        {
            // x runs 0..4: the area under y, the triangle over the chord of its ends, the triangle seen from the
            // origin, the sum of y and that sum over the chord's
            Assert.Equal(area, Data.Evaluate(element + " a=\"0\"", Data.Steps(0, 4, 1), y).Get("a"), 9);
        }

        [Fact]
        public void LineAndHyperbolaFitsFindTheCoefficients()
        {
            var x = Data.Steps(0, 5, 0.5);
            var line = Data.Evaluate("ylinefit a=\"0\" b=\"0\"", x, x.Select(v => 2 * v + 1).ToArray());
            Assert.Equal(2, line.Get("a"), 9);
            Assert.Equal(1, line.Get("b"), 9);
            Assert.Equal(1.5, Data.Evaluate("olinefit a=\"0\" b=\"0\"", x, x.Select(v => 1.5 * v).ToArray()).Get("a"), 9);
            // scattered points: least squares, Σxy/Σx² = 7/5
            Assert.Equal(1.4, Data.Evaluate("olinefit a=\"0\" b=\"0\"", new double[] { 1, 2 }, new double[] { 1, 3 }).Get("a"), 9);
            // x over y: x = y/2 - 1/2
            var inverse = Data.Evaluate("xlinefit a=\"0\" b=\"0\"", x, x.Select(v => 2 * v + 1).ToArray());
            Assert.Equal(0.5, inverse.Get("a"), 9);
            Assert.Equal(-0.5, inverse.Get("b"), 9);
            // x = 0 is left out
            var hyperbola = Data.Evaluate("hyperbola1fit a=\"0\" b=\"0\"", x, x.Select(v => 6 / v + 2).ToArray());
            Assert.Equal(6, hyperbola.Get("a"), 9);
            Assert.Equal(2, hyperbola.Get("b"), 9);
            hyperbola = Data.Evaluate("hyperbola2fit a=\"0\" b=\"0\"", x, x.Select(v => 8 / v / v - 1).ToArray());
            Assert.Equal(8, hyperbola.Get("a"), 9);
            Assert.Equal(-1, hyperbola.Get("b"), 9);
        }

        [Fact]
        public void ExponentialAndEnvelopeFitsFindAmplitudeAndDecay()
        {
            var x = Data.Steps(0, 6, 0.25);
            var exp = Data.Evaluate("expfit a=\"0\" b=\"0\" c=\"0\"", x, x.Select(v => 3 * Math.Exp(-v / 2)).ToArray());
            Assert.Equal(3, exp.Get("a"), 4);
            Assert.Equal(2, exp.Get("b"), 4);
            // the samples hit the oscillation's maxima and minima
            var envelope = Data.Evaluate("envfit a=\"0\" b=\"0\" c=\"0\"", x, x.Select(v => 3 * Math.Exp(-v / 4) * Math.Sin(2 * Math.PI * v)).ToArray());
            Assert.Equal(3, envelope.Get("a"), 2);
            Assert.Equal(4, envelope.Get("b"), 2);
        }
    }
}
