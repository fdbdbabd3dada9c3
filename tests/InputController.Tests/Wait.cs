namespace DalraDex.Tests
{
    using System;
    using System.Threading;
    using Xunit;

    static class Wait
    {
        // Polls the condition until it holds; fails after five seconds.
        public static void Until(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (!condition())
            {
                // The deadline is checked only after a failed poll, so a condition that already
                // holds returns at once.
                Assert.True(DateTime.Now < end, "timed out waiting for the joystick");
                Thread.Sleep(20);
            }
        }
    }
}
