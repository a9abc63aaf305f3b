// Stand-in for the LED controller SDK of the gate's screen (a device that can't be had here).
// Every call returns true; each screen text and each voice text is written to the console as
// one line with the controller's IP and port.
using System;
using System.Text;

namespace VzClientSDKDemo
{
    public static class LED
    {
        public static bool InitLibrary(int controllerType, int tcpPort, bool useDefault)
        {
            return true;
        }

        public static bool SetParams(int controllerType, int tcpPort, bool isTcp, StringBuilder ip)
        {
            return true;
        }

        public static bool Control(StringBuilder ip, int port, int screen, int command)
        {
            return true;
        }

        public static bool SetTime(StringBuilder ip, int port, DateTime time)
        {
            return true;
        }

        public static bool SendText(StringBuilder ip, int port, int program, StringBuilder text, int area, int color, int effect,
            int speed, int stay, int font, int width, int height, int x, int y, int align)
        {
            Console.WriteLine("LED {0}:{1} screen: {2}", ip, port, text);
            return true;
        }

        public static bool SendSound(StringBuilder ip, int port, StringBuilder text, int stay, int number, int speed, int tone, bool wait)
        {
            Console.WriteLine("LED {0}:{1} sound: {2}", ip, port, text);
            return true;
        }
    }
}
