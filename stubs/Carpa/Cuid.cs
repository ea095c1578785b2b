// Stand-in for Carpa.Web.Script.Cuid: unique, time-ordered ids (22 digits) for keys and file names.
using System;
using System.Threading;

namespace Carpa.Web.Script
{
    public class Cuid
    {
        static int counter;
        readonly string value;

        Cuid(string value) { this.value = value; }

        /// <summary>Kept for the callers that set it; ids are the same for every database.</summary>
        public static bool ForSqlServer { get; set; }

        public static Cuid NewCuid()
        {
            int n = Interlocked.Increment(ref counter) % 10000;
            return new Cuid(DateTime.UtcNow.Ticks.ToString("D18") + n.ToString("D4"));
        }

        public override string ToString() { return value; }
    }
}
