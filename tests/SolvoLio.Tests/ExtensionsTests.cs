/*
 * Checks AddMinutesRoundUp from 10:07, where a step of 15 gives 10:15 and a step of -15 gives
 * 10:00.
 */
using System;
using SolvoLio.Components;
using Xunit;

namespace SolvoLio.Tests
{
    public class ExtensionsTests
    {
        [Theory]
        [InlineData(15, 15)]
        [InlineData(-15, 0)]
        public void AddMinutesRoundUpAlignsThenSteps(int value, int minute)
        {
            Assert.Equal(new DateTime(2025, 1, 1, 10, minute, 0), new DateTime(2025, 1, 1, 10, 7, 0).AddMinutesRoundUp(value));
        }
    }
}
