/*
 * Checks that CustomIntComparer gives the right sign for ints whose difference would overflow, and
 * that CustomStringComparer puts null before any string.
 */
using MediaController.ViewUtils;
using Xunit;

namespace MediaController.Tests
{
    public class ComparerTests
    {
        [Fact]
        public void IntComparerKeepsTheSignForValuesFarApart()
        {
            CustomIntComparer comparer = new CustomIntComparer();
            comparer.SetFunc(o => (int)o);

            // int.MaxValue minus -1 would wrap to int.MinValue, so a result taken from a plain
            // subtraction would be negative here.
            Assert.True(comparer.Compare(int.MaxValue, -1) > 0);
            Assert.True(comparer.Compare(int.MinValue, 1) < 0);
            Assert.Equal(0, comparer.Compare(7, 7));
        }

        [Fact]
        public void StringComparerSortsANullValueFirst()
        {
            CustomStringComparer comparer = new CustomStringComparer();
            comparer.SetFunc(o => (string)o);

            Assert.True(comparer.Compare(null, "a") < 0);
            Assert.True(comparer.Compare("b", null) > 0);
            Assert.True(comparer.Compare("a", "b") < 0);
        }
    }
}
