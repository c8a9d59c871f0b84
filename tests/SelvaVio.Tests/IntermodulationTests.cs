using Wpf_SelvaVio.Intermodulation;
using Xunit;

namespace SelvaVio.Tests
{
    public class IntermodulationTests
    {
        private static Intermodulation Make(double spread32, double spread33, params double[] solutionsKHz)
        {
            var interm = new Intermodulation { Spread_Ch32 = spread32, Spread_Ch33 = spread33 };
            foreach (double f in solutionsKHz)
                interm.AddSolution(f);
            return interm;
        }

        [Fact]
        public void TwoTxThirdOrderProductFlagsTheHitFrequencyOnly()
        {
            var dict = Make(150, 50, 500000, 500300, 500700, 510000).CalcConflicts2();

            // 2 x 500300 - 500000 = 500600 lies 100 kHz from 500700.
            var c = Assert.Single(dict[500700]);
            Assert.Equal(500300, c.F1);
            Assert.Equal(500000, c.F2);
            Assert.Equal(500600, c.Product);
            Assert.False(c.IsThreeTx);
            // 500000 + 510000 - 500300 = 509700 is near 510000, but 510000 is one of its generators.
            Assert.Empty(dict[510000]);
            Assert.Empty(dict[500300]);
        }

        [Fact]
        public void ThreeTxProductIsCheckedAgainstItsOwnSpread()
        {
            var dict = Make(150, 150, 500000, 501000, 503000, 504050).CalcConflicts2();

            // 500000 + 504050 - 501000 = 503050 lies 50 kHz from 503000.
            var c = Assert.Single(dict[503000]);
            Assert.True(c.IsThreeTx);
            Assert.Equal(503050, c.Product);
            Assert.Equal(50, c.Distance);
            // At the 50 kHz limit the product no longer counts.
            Assert.Empty(Make(150, 50, 500000, 501000, 503000, 504050).CalcConflicts2()[503000]);
        }
    }
}
