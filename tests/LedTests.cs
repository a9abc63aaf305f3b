/*
 * Checks that SendTextAndSound sends text to the screen, to the voice, or to both, depending on
 * the type string. The test captures everything the call writes to the console and looks for one
 * line per output.
 */
using System;
using System.IO;
using Xunit;

namespace VzClientSDKDemo.Tests
{
    [Collection("servers")]
    public class LedTests
    {
        [Theory]
        [InlineData("screen", true, false)]
        [InlineData("sound", false, true)]
        [InlineData("both", true, true)]
        public void SendTextAndSoundShowsAndSaysByType(string type, bool shows, bool says)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Redirects the console so the call's output can be inspected.
            Console.SetOut(output);
            try
            {
                GYUntil.SendTextAndSound("127.0.0.1", "粤A12345 欢迎光临", "欢迎光临", type);
            }
            finally
            {
                // Restored in finally, so later tests keep the real console even if the call
                // throws.
                Console.SetOut(console);
            }
            Assert.Equal(shows, output.ToString().Contains("LED 127.0.0.1:8800 screen: 粤A12345 欢迎光临"));
            Assert.Equal(says, output.ToString().Contains("LED 127.0.0.1:8800 sound: 欢迎光临"));
        }
    }
}
