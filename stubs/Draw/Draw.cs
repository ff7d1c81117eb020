// Stand-in for the outside drawing program (Draw.exe) that DrawBar's "Independent Draw Test"
// hands its test to; that program cannot be had here. It draws nothing: it reads the ten
// arguments in the order DrawBar.CallIndependentDrawTest passes them and prints PASS when all ten
// are integers and the time limit, path height and path width are above 0, else FAIL and the
// reason. The build copies it beside testprogram.exe.
using System;

namespace DrawStandIn
{
    internal static class Program
    {
        private static readonly string[] Names = { "grid background", "event type", "LCD width", "LCD height", "path height", "path width", "time limit", "failure limits", "drawing pattern", "point size" };

        private static int Main(string[] args)
        {
            if (args.Length != Names.Length)
            {
                return Verdict(args.Length + " arguments given, " + Names.Length + " expected");
            }
            int[] values = new int[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (!int.TryParse(args[i], out values[i]))
                {
                    return Verdict(Names[i] + " is not an integer");
                }
            }
            foreach (int i in new[] { 6, 4, 5 })
            {
                if (values[i] <= 0)
                {
                    return Verdict(Names[i] + " must be above 0");
                }
            }
            return Verdict(null);
        }

        /// <summary>PASS with no reason, else FAIL and the reason (the reasons never hold the word the caller looks for).</summary>
        private static int Verdict(string p_Reason)
        {
            Console.WriteLine(p_Reason == null ? "PASS" : "FAIL: " + p_Reason);
            return p_Reason == null ? 0 : 1;
        }
    }
}
