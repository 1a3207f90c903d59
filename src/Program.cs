/*
 * Console entry point that prints the application's base directory and runs the revert step
 * against it.
 */
using System;

namespace Syromex.RelyRevertHelper
{
    class Program
    {
        static void Main(string[] args)
        {
            string appDir = AppDomain.CurrentDomain.BaseDirectory;
            Console.WriteLine("appDir:" + appDir);
            RevertRely.ExecuteRelyRevert(appDir);
        }
    }
}
