using System;
using Intel.PVT.Common.Exceptions;
using Xunit;
using static Intel.PVT.Tests.SimulationTestHelpers;

namespace Intel.PVT.Tests
{
    /// <summary>
    /// The path rules that the detection Test.cs fixture states, asked through the dispatcher as
    /// the conformance engine joins it.
    /// </summary>
    public class DispatcherTests
    {
        [Fact]
        public void ValuesConvertToTheTypeAsked()
        {
            var d = NewDispatcher();
            Assert.True(d.DetectIngredient<bool>("/Test/TestBool"));
            Assert.Equal("foo", d.DetectIngredient<string>("/Test/TestString"));
            Assert.Equal(42UL, d.DetectIngredient<ulong>("/Test/TestUlong"));
            Assert.Equal(42m, d.DetectIngredient<decimal>("/Test/TestUlong"));
            Assert.Equal("42", d.DetectIngredient<string>("/Test/TestUlong"));
            Assert.Equal(42UL, d.DetectIngredient<ulong>("/Test/BogusArray"));
            Assert.Equal(10, d.DetectIngredient<ulong[]>("/Test/TestArray").Length);
            // a value that does not convert
            Assert.Throws<DetectionException>(() => d.DetectIngredient<Version>("/Test/TestString"));
        }

        [Fact]
        public void CountablePathsGiveCountAndNestedElements()
        {
            var d = NewDispatcher();
            Assert.Equal(10UL, d.DetectIngredient<ulong>("/Test/InstanceArray/Count"));
            Assert.Equal(43UL, d.DetectIngredient<ulong>("/Test/InstanceArray[0]/testUlong"));
            Assert.Equal(10UL, d.DetectIngredient<ulong>("/Test/InstanceArray[9]/InstanceArray/Count"));
            Assert.Equal(44UL, d.DetectIngredient<ulong>("/Test/InstanceArray[1]/InstanceArray[2]/testUlong"));
            Assert.Equal(45UL, d.DetectIngredient<ulong>("/Test/InstanceArray[3]/InstanceArray[4]/InstanceArray[5]/testUlong"));
        }

        [Theory]
        [InlineData("/Test/InstanceArray[10]/testUlong")]           // index out of range
        [InlineData("/Test/InstanceArray[0]/NoSuchPath")]           // not a path of the element
        [InlineData("/Test/BogusArray/Count")]                      // Countable, but not a collection
        [InlineData("/Test/TestArray[0]")]                          // a collection, but not Countable
        [InlineData("/BogusTestClass/BadClass")]                    // no static Instance
        [InlineData("/BogusTestClass2/BadClass")]                   // Instance is not of the class
        [InlineData("/Test/NoSuchProperty")]                        // claimed by no detector
        public void BadPathsAreDetectionExceptions(string path)
        {
            Assert.Throws<DetectionException>(() => NewDispatcher().DetectIngredient<ulong>(path));
        }
    }
}
