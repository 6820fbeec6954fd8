/*
 * Checks IsCallNumberIPMode: an @ host, a ## suffix or a bare IP address counts as address mode,
 * while a plain number or an empty string does not.
 */
using EasyVideoWin.Model;
using Xunit;

namespace EasyVideoWin.Tests
{
    public class CallNumberTests
    {
        [Theory]
        [InlineData("1001@127.0.0.1", true)]
        [InlineData("1001##8888", true)]
        [InlineData("127.0.0.1", true)]
        [InlineData("1001", false)]
        [InlineData("", false)]
        public void IsCallNumberIPMode_TellsAddressesFromPlainNumbers(string callNumber, bool expected)
        {
            Assert.Equal(expected, CallController.Instance.IsCallNumberIPMode(callNumber));
        }
    }
}
