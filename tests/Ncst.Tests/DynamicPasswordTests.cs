/*
 * Checks that DynamicPassword.Verify rejects both an empty string and a plainly wrong code at the
 * current time.
 */
using System;
using Ncst.Core;
using Xunit;

namespace Ncst.Tests
{
    public class DynamicPasswordTests
    {
        [Fact]
        public void Verify_RefusesEmptyAndWrongInput()
        {
            Assert.False(DynamicPassword.Verify("", DateTime.Now));
            Assert.False(DynamicPassword.Verify("wrong", DateTime.Now));
        }
    }
}
