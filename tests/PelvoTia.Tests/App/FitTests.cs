/*
 * Checks each evaluation against a curve whose answer is known: a test samples a formula with
 * Data.Steps, passes the element text and the arrays to Data.Evaluate, and reads the saved
 * attributes back with Data.Get. The last argument of Assert.Equal is the number of decimal places
 * that must agree.
 */
using System;
using System.Linq;
using Xunit;

namespace PelvoTia.Tests.App
{
    /// <summary>
    /// Each evaluation over data whose answer is known, read back from the element it saves.
    /// </summary>
    public class FitTests
    {
        [Fact]
        public void ParabolaFitsFindTheCoefficients()
        {
            // Thirteen points from -3 to 3 in steps of 0.5; y = 2x² - 3x + 1 lies exactly on a
            // parabola, so a, b and c must agree to 9 places.
            var x = Data.Steps(-3, 3, 0.5);
            var free = Data.Evaluate("yparabolafit a=\"0\" b=\"0\" c=\"0\"", x, x.Select(v => 2 * v * v - 3 * v + 1).ToArray());
            Assert.Equal(2, free.Get("a"), 9);
            Assert.Equal(-3, free.Get("b"), 9);
            Assert.Equal(1, free.Get("c"), 9);
            var origin = Data.Evaluate("oparabolafit a=\"0\" b=\"0\" c=\"0\"", x, x.Select(v => 0.5 * v * v).ToArray());
            Assert.Equal(0.5, origin.Get("a"), 9);
        }

        [Fact]
        public void MinMaxValueFindsTheExtremes()
        {
            // The min and max of 3, -1, 4, 1, 5 are -1 and 5, compared without rounding.
            var saved = Data.Evaluate("minmaxvalue min=\"0\" max=\"0\"", new double[] { 0, 1, 2, 3, 4 }, new double[] { 3, -1, 4, 1, 5 });
            Assert.Equal(-1, saved.Get("min"));
            Assert.Equal(5, saved.Get("max"));
        }

        [Fact]
        public void GaussFitAndPeakMeanValueFindTheCentreAndWidthOfAPeak()
        {
            var x = Data.Steps(0, 20, 1);
            // Gauss(v, 500, 10, 2) has area 500, centre 10 and width 2; the 21 points reach 5σ on
            // either side, so n is only required to 1 place.
            var gauss = Data.Evaluate("gaussfit n=\"0\" m=\"0\" s=\"0\"", x, x.Select(v => Data.Gauss(v, 500, 10, 2)).ToArray());
            Assert.Equal(500, gauss.Get("n"), 1);
            Assert.Equal(10, gauss.Get("m"), 6);
            Assert.Equal(2, gauss.Get("s"), 3);
            // The peak stands on a sloping background, which the chord between the ends removes.
            var peak = Data.Evaluate("peakmeanvalue m=\"0\" s=\"0\"", x, x.Select(v => Data.Gauss(v, 500, 10, 2) + 5 + 0.5 * v).ToArray());
            Assert.Equal(10, peak.Get("m"), 3);
            Assert.Equal(2, peak.Get("s"), 2);
        }

        [Fact]
        public void PoissonFitAndPoissonMeanValueFindTheMeanAndItsRoot()
        {
            var k = Data.Steps(0, 25, 1);
            // These are Poisson counts for mean 4, scaled to 1000; for n = 0 the empty Aggregate
            // leaves 0! = 1. The mean 4 and its root 2 are the expected m and s.
            var counts = k.Select(n => 1000 * Math.Pow(4, n) * Math.Exp(-4) / Enumerable.Range(1, (int)n).Aggregate(1.0, (p, i) => p * i)).ToArray();
            var poisson = Data.Evaluate("poissonfit n=\"0\" m=\"0\" s=\"0\"", k, counts);
            Assert.Equal(4, poisson.Get("m"), 6);
            Assert.Equal(2, poisson.Get("s"), 6);
            var mean = Data.Evaluate("poissonmeanvalue m=\"0\" s=\"0\"", k, counts);
            Assert.Equal(4, mean.Get("m"), 6);
            Assert.Equal(2, mean.Get("s"), 6);
        }

        [Theory]
        [InlineData("mgaussfit", 30, 3, 70, 6)]
        [InlineData("wgaussfit", 30, 5, 70, 5)]
        [InlineData("rgaussfit", 30, 3, 60, 6)]
        [InlineData("egaussfit", 30, 4, 70, 5)]
        public void MultiGaussFitsFindEachPeak(string element, double µ1, double σ1, double µ2, double σ2)
        {
            var x = Data.Steps(0, 100, 1);
            // The peaks have areas 1000 and 500 at µ1 and µ2. Each element must report 2 peaks,
            // with the one at µ1 saved first as n0, m0 and s0.
            var saved = Data.Evaluate(element + " count=\"0\"", x, x.Select(v => Data.Gauss(v, 1000, µ1, σ1) + Data.Gauss(v, 500, µ2, σ2)).ToArray());
            Assert.Equal(2, saved.Get("count"));
            Assert.Equal(1000, saved.Get("n0"), 0);
            Assert.Equal(µ1, saved.Get("m0"), 2);
            Assert.Equal(σ1, saved.Get("s0"), 2);
            Assert.Equal(500, saved.Get("n1"), 0);
            Assert.Equal(µ2, saved.Get("m1"), 2);
            Assert.Equal(σ2, saved.Get("s1"), 2);
        }
    }
}
