using System;
using System.Diagnostics;

namespace SyvoRix.VS10X.Common
{
  /// <summary>
  /// Writes the package's log lines through Trace; Visual Studio shows them in its debug output.
  /// </summary>
  static class Xout
  {
    public static void LogExc(Exception exc)
    {
      Trace.WriteLine("VS10x: exception: " + exc);
    }

    public static void LogInf(string msg)
    {
      Trace.WriteLine("VS10x: " + msg);
    }
  }
}
