// The rules the jobs rest on, where a real fault would hide.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xunit;

namespace SuitTailor.Tests
{
    public class RuleTests : Game
    {
        /// <summary>
        /// A v1 or v2 code: shirt solid #102030 over #405060 with glow 255 (v2), five (v1) or six
        /// parts of pattern 5, count 7 for all, visor #708090 at alpha 128 (and glow 64), then the name.
        /// </summary>
        internal static string OldCode(int version, string name)
        {
            var b = new List<byte> { (byte)version, 1, 7 };
            for (int k = 0; k < (version == 1 ? 5 : 6); k++)
            {
                b.AddRange(new byte[] { (byte)(k == 0 ? 0 : 5), 0x10, 0x20, 0x30, 0x40, 0x50, 0x60 });
                if (version == 2) b.Add(255);
            }
            b.AddRange(new byte[] { 0x70, 0x80, 0x90, 128 });
            if (version == 2) b.Add(64);
            var n = Encoding.UTF8.GetBytes(name);
            b.Add((byte)n.Length);
            b.AddRange(n);
            return "ST1-" + Convert.ToBase64String(b.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
