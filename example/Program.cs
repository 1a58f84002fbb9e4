using System;
using System.Diagnostics;

using VisualStudioStandIn;

namespace SyvoRix.VS10X.CollapseAllProjects
{
  /// <summary>
  /// Does Visual Studio's part on the stand-in: opens a solution, sites the package, then clicks
  /// Expand All Projects or Collapse All Projects for each word and prints Solution Explorer's tree.
  /// </summary>
  static class Program
  {
    static int Main(string[] args)
    {
      Trace.Listeners.Add(new ConsoleTraceListener());
      if (args.Length == 0) return _Usage("");

      VisualStudio vs = new VisualStudio();
      Solution solution = vs.Open(args[0]);
      VS10xCollapseAllProjectsPackage package = new VS10xCollapseAllProjectsPackage();
      package.SetSite(vs);

      for (int i = 1; i < args.Length; i++)
      {
        int cmdId = args[i] == "expand" ? CmdIDs.cmdidExpandAllProjects : args[i] == "collapse" ? CmdIDs.cmdidCollapseAllProjects : 0;
        if (cmdId == 0) return _Usage($"unknown command '{args[i]}'; ");

        VisualStudio.Invoke(package, Guids.guidCollapseAllProjPkgCmdSet, cmdId);
        Console.WriteLine(args[i] + ":");
        Console.Write(vs.Explorer.Show(solution));
      }
      return 0;
    }

    private static int _Usage(string error)
    {
      Console.Error.WriteLine(error + "usage: Example <file.sln> [expand|collapse]...");
      return 1;
    }
  }
}
