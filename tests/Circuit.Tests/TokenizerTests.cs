/*
 * Checks that StringTokenizer's defaulting readers still consume a bad token: NextInt(7) returns 7
 * for x, 3.5 is then read, and nextInt throws once the tokens run out.
 */
using Circuit;
using Xunit;

namespace Circuit.Tests
{
    public class TokenizerTests
    {
        [Fact]
        public void DefaultsStillConsumeTheirToken()
        {
            var st = new StringTokenizer("12 x 3.5");
            Assert.Equal(12, st.nextInt());
            Assert.Equal(7, st.NextInt(7));
            Assert.Equal(3.5, st.NextDouble(0));
            Assert.False(st.hasMoreTokens());
            Assert.Throws<System.FormatException>(() => st.nextInt());
        }
    }
}
