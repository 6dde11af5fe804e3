using System;

namespace FxSound1
{
    // An example that does the calling program's part, as a trading terminal's expert does on a
    // signal: each message not heard before plays the alert sounds, a repeat is refused.
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: FxSound.Example.exe SOUNDS TIMES MESSAGE...");
                return 1;
            }
            int times = int.Parse(args[1]);
            for (int i = 2; i < args.Length; i++)
            {
                if (FxSound.Getsounddatacheck(args[i]))
                {
                    Console.WriteLine("play: " + args[i]);
                    FxSound.FxAdd1(0, times, args[0]);
                }
                else
                {
                    Console.WriteLine("already played: " + args[i]);
                }
            }
            return 0;
        }
    }
}
