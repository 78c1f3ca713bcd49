/*
 * Checks Parser on channels built by Data.Channel: a formula's values row by row and as a whole,
 * where a formula error sits, and a free fit of a line.
 */
using System.Linq;
using PelvoTia.Evaluations;
using Xunit;

namespace PelvoTia.Tests.App
{
    public class ParserTests
    {
        [Fact]
        public void FormulaOverAChannelGivesEachRowAndTheValue()
        {
            var x = Data.Channel("x", 0, 1, 2, 3);
            var parser = new Parser { Formula = "2*x+1" };
            parser.AllChannels.Add(x);
            // 2*x+1 over x = 0..3 gives 1, 3, 5, 7, and an ErrorPosition of -1 goes with a formula
            // that parsed.
            Assert.Equal(-1, parser.ErrorPosition);
            Assert.Equal(new[] { 1.0, 3, 5, 7 }, Enumerable.Range(0, 4).Select(i => parser[i]));
            Assert.Equal("2*$x$+1", parser.MathFormula);
            x.Value = 2;
            parser.Formula = "-2^2+sqrt(x*8)/(1+1)";
            // With x = 2, -2^2 is -4 and sqrt(16)/(1+1) is 2, so the sum is -2.
            Assert.Equal(-2, parser.Value, 12);
        }

        [Fact]
        public void ErrorPositionPointsAtUnknownSymbolsAndMissingBrackets()
        {
            var parser = new Parser();
            parser.AllChannels.Add(Data.Channel("x"));
            parser.Formula = "sin(x)*(2+y)";
            // Position 10 is y, the unknown symbol; for "3*(x" it is 4, the end of the text, and
            // Value is then 0.
            Assert.Equal(10, parser.ErrorPosition);
            parser.Formula = "3*(x";
            Assert.Equal(4, parser.ErrorPosition);
            Assert.Equal(0, parser.Value);
        }

        [Fact]
        public void FreeFitFindsTheParametersOfALine()
        {
            var xs = Data.Steps(0, 9, 1);
            var fit = new FreeFitCalculator("A*x+B", new[] { 1.0, 0.0 }, null);
            var result = fit.Calculate(Data.Channel("x", xs), Data.Channel("y", xs.Select(x => 3 * x - 2).ToArray()), 0, 9, 2000);
            Assert.Equal(FreeFitResult.Ok, result);
            Assert.Equal(3, fit.ActualValues[0], 3);
            Assert.Equal(-2, fit.ActualValues[1], 3);
        }
    }
}
