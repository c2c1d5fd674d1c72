using System.Threading;
using Xunit.Runner.InProc.SystemConsole;

namespace Tests
{
    /// <summary>
    /// xunit's console runner, then a short wait before the return: the runner queues an exit
    /// watchdog as it returns, and Mono aborts when that work item starts during its shutdown.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int result = ConsoleRunner.Run(args).GetAwaiter().GetResult();
            Thread.Sleep(500);
            return result;
        }
    }
}
