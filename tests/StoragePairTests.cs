/*
 * Checks how StoragePair.IsChanged treats nulls and byte arrays.
 */
using Sellerix.Storage.DAL.Models;
using Xunit;

namespace Storage.DAL.Tests
{
    public class StoragePairTests
    {
        [Fact]
        public void IsChangedComparesBytesAndNulls()
        {
            Assert.False(new StoragePair(1, null, 1).IsChanged(null));
            Assert.True(new StoragePair(1, null, 1).IsChanged(new byte[] { 1 }));
            Assert.True(new StoragePair(1, new byte[] { 1, 2 }, 1).IsChanged(null));
            // Two distinct arrays with the same bytes count as unchanged, so the comparison goes
            // by content, not by reference.
            Assert.False(new StoragePair(1, new byte[] { 1, 2 }, 1).IsChanged(new byte[] { 1, 2 }));
            Assert.True(new StoragePair(1, new byte[] { 1, 2 }, 1).IsChanged(new byte[] { 1, 3 }));
        }
    }
}
