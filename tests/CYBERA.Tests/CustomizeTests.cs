using System;
using CYBERA;
using Xunit;

namespace CYBERA.Tests
{
    public class CustomizeTests
    {
        [Fact]
        public void VariantIsChosenByAssemblyNameAndUnknownNamesAreRefused()
        {
            // A refused name must throw and leave the static ID chosen by the earlier call
            // unchanged.
            new Customize("StringSlot339");
            Assert.Equal("StringSlot339", Customize.ID);
            Assert.Throws<NotSupportedException>(() => new Customize("NoSuchVariant"));
            Assert.Equal("StringSlot339", Customize.ID);
        }
    }
}
