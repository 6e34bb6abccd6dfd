/*
 * Checks that ShiftElement moves one element to a new index and slides the elements between by one
 * place.
 */
using Port;
using Xunit;

namespace Normevio.Tests
{
    public class ArrayExtensionsTests
    {
        [Fact]
        public void ShiftElementMovesOneElement()
        {
            string[] array = { "a", "b", "c", "d", "e" };
            // The element at index 3 ("d") lands at index 1, and "b" and "c" slide right.
            array.ShiftElement(3, 1);
            Assert.Equal(new[] { "a", "d", "b", "c", "e" }, array);
            array.ShiftElement(1, 4);
            Assert.Equal(new[] { "a", "b", "c", "e", "d" }, array);
            array.ShiftElement(2, 2);
            Assert.Equal(new[] { "a", "b", "c", "e", "d" }, array);
        }
    }
}
