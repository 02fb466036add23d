// Stand-in for ADFUtil64.exe, the 64-bit helper that ADFUtil hands its IIS 7 work to: it does
// none of that work and only writes back the request it was given.
using System;

namespace ADFUtil64
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("ADFUtil64 request: " + string.Join(" ", args));
            return 0;
        }
    }
}
