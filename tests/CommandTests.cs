using System;
using System.Diagnostics;
using System.IO;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using VisualStudioStandIn;
using Xunit;

namespace SyvoRix.VS10X.CollapseAllProjects
{
  /// <summary>
  /// Runs both commands as Visual Studio does, on the stand-in in stubs/, against solutions written
  /// here: projects A and B at the top (B's file is missing), folder F holding project C, empty
  /// folder E.
  /// </summary>
  public class CommandTests : IDisposable
  {
    private const string Sln = @"
Project(""{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"") = ""A"", ""A.csproj"", ""{00000000-0000-0000-0000-00000000000A}""
EndProject
Project(""{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"") = ""B"", ""missing\B.csproj"", ""{00000000-0000-0000-0000-00000000000B}""
EndProject
Project(""{2150E333-8FDC-42A3-9474-1A3956D46DE8}"") = ""F"", ""F"", ""{00000000-0000-0000-0000-00000000000F}""
EndProject
Project(""{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"") = ""C"", ""C.csproj"", ""{00000000-0000-0000-0000-00000000000C}""
EndProject
Project(""{2150E333-8FDC-42A3-9474-1A3956D46DE8}"") = ""E"", ""E"", ""{00000000-0000-0000-0000-00000000000E}""
EndProject
Global
	GlobalSection(NestedProjects) = preSolution
		{00000000-0000-0000-0000-00000000000C} = {00000000-0000-0000-0000-00000000000F}
	EndGlobalSection
EndGlobal
";
    private readonly string _dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly StringWriter _log = new StringWriter();
    private readonly TraceListener _listener;
    private readonly VisualStudio _vs = new VisualStudio();
    private readonly VS10xCollapseAllProjectsPackage _package = new VS10xCollapseAllProjectsPackage();
    private Solution _solution;

    public CommandTests()
    {
      Directory.CreateDirectory(_dir);
      File.WriteAllText(Path.Combine(_dir, "A.csproj"), "<Project />");
      File.WriteAllText(Path.Combine(_dir, "C.csproj"), "<Project />");
      _Open(Sln);
      // The listener goes in before SetSite, so anything the package logs from Initialize on lands
      // in _log.
      _listener = new TextWriterTraceListener(_log);
      Trace.Listeners.Add(_listener);
      _package.SetSite(_vs);
    }

    public void Dispose()
    {
      // Trace.Listeners is process-wide, so each test's listener would stay attached without this
      // removal.
      Trace.Listeners.Remove(_listener);
      Directory.Delete(_dir, true);
    }

    private void _Open(string sln)
    {
      // Open re-registers the solution service, so a later command sees this file rather than the
      // first one.
      string file = Path.Combine(_dir, Path.GetRandomFileName() + ".sln");
      File.WriteAllText(file, sln);
      _solution = _vs.Open(file);
    }

    private void _Run(int cmdId)
    {
      Assert.True(VisualStudio.Invoke(_package, Guids.guidCollapseAllProjPkgCmdSet, cmdId));
    }

    private void _AssertTree(params string[] lines)
    {
      // Show ends each node with AppendLine, hence the trailing newline. Its line endings follow
      // the platform.
      Assert.Equal(string.Join("\n", lines) + "\n", _vs.Explorer.Show(_solution), ignoreLineEndingDifferences: true);
    }

    [Fact]
    public void ExpandAllProjects_ExpandsTheExpandableNodesDirectlyUnderTheSolution()
    {
      _Run(CmdIDs.cmdidExpandAllProjects);
      // B's file is missing and E holds nothing, so neither is expandable. C sits under F and is
      // not a top-level node.
      _AssertTree("A expanded", "B collapsed", "F expanded", "  C collapsed", "E collapsed");
    }

    [Fact]
    public void CollapseAllProjects_CollapsesThem_AndLeavesANestedProjectAsItWas()
    {
      _Run(CmdIDs.cmdidExpandAllProjects);
      // Items[3] is C. Its node is its project hierarchy's root, not the solution's item.
      _vs.Explorer.ExpandItem(_solution.Items[3].Project, VSConstants.VSITEMID_ROOT, EXPANDFLAGS.EXPF_ExpandFolder);
      _Run(CmdIDs.cmdidCollapseAllProjects);
      _AssertTree("A collapsed", "B collapsed", "F collapsed", "  C expanded", "E collapsed");
    }

    [Fact]
    public void WithoutUIShell_ACommandChangesNothingAndLogs_ThenFindsTheWindowOnceServed()
    {
      _vs.Services.Remove(typeof(SVsUIShell));
      _Run(CmdIDs.cmdidExpandAllProjects);
      _AssertTree("A collapsed", "B collapsed", "F collapsed", "  C collapsed", "E collapsed");
      Assert.Contains("shell is null", _log.ToString());

      _vs.Services[typeof(SVsUIShell)] = _vs;
      _Run(CmdIDs.cmdidExpandAllProjects);
      _AssertTree("A expanded", "B collapsed", "F expanded", "  C collapsed", "E collapsed");
    }

    [Fact]
    public void ASolutionReplacedBetweenCommands_IsTheOneTheNextCommandWalks()
    {
      _Run(CmdIDs.cmdidExpandAllProjects);
      // D points at C.csproj, which exists, so D is expandable.
      _Open(@"Project(""{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"") = ""D"", ""C.csproj"", ""{00000000-0000-0000-0000-00000000000D}""");
      _Run(CmdIDs.cmdidExpandAllProjects);
      _AssertTree("D expanded");
    }
  }
}
