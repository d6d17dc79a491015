/*
 * Unit checks for two shared helpers: how NumericalFormatter shortens numbers with suffixes and
 * truncation, and how EventManager tracks listeners for each event name.
 */
using System;
using mobi.garnodor;
using Xunit;

namespace Tests
{
    public class RulesTests
    {
        [Fact]
        public void NumericalFormatterCutsToOneDecimalPerThousand()
        {
            // Values are cut, not rounded: 0.9 shows as 0, 999.99 as 999, 999999 as 999.9K and
            // 7.19e12 as 7.1T.
            Assert.Equal("0", NumericalFormatter.Format(0.9));
            Assert.Equal("999", NumericalFormatter.Format(999.99));
            Assert.Equal("1K", NumericalFormatter.Format(1000));
            Assert.Equal("1.5K", NumericalFormatter.Format(1500));
            Assert.Equal("999.9K", NumericalFormatter.Format(999999));
            Assert.Equal("1M", NumericalFormatter.Format(1e6));
            Assert.Equal("1B", NumericalFormatter.Format(1e9));
            Assert.Equal("7.1T", NumericalFormatter.Format(7.19e12));
            // Past T the suffixes become letter pairs, one step per thousand: 1e15 is aa, 1e90 is
            // az and 1e93 rolls over to ba.
            Assert.Equal("1aa", NumericalFormatter.Format(1e15));
            Assert.Equal("2.5az", NumericalFormatter.Format(2.5e90));
            Assert.Equal("1ba", NumericalFormatter.Format(1e93));
            Assert.Equal("-1.5K", NumericalFormatter.Format(-1500));
        }

        [Fact]
        public void EventManagerCallsOnlyTheListenersStillAdded()
        {
            // A fresh name keeps other tests' listeners out of the count, and triggering or
            // removing before any add must leave it at zero.
            string name = "rules-" + Guid.NewGuid();
            int calls = 0;
            Action count = () => calls++;
            EventManager.TriggerEvent(name);
            EventManager.RemoveListener(name, count);
            EventManager.AddListener(name, count);
            EventManager.TriggerEvent(name);
            Assert.Equal(1, calls);
            EventManager.RemoveListener(name, count);
            EventManager.TriggerEvent(name);
            Assert.Equal(1, calls);
        }
    }
}
