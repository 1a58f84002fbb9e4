// Stand-in for Visual Studio itself, which does not run on this machine: the IDE that opens a .sln,
// shows it in Solution Explorer and sites a package with its services. Only what the package's two
// commands reach is here.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioStandIn
{
  /// <summary>
  /// The shell, and the site that it hands a package: a plain dictionary of services.
  /// </summary>
  public class VisualStudio : IServiceProvider, IVsUIShell
  {
    public readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();
    public readonly SolutionExplorer Explorer = new SolutionExplorer();

    public VisualStudio()
    {
      Services[typeof(SVsUIShell)] = this;
    }

    public Solution Open(string slnFile)
    {
      Solution solution = new Solution(slnFile);
      Services[typeof(SVsSolution)] = solution;
      return solution;
    }

    public object GetService(Type serviceType) => Services.TryGetValue(serviceType, out object service) ? service : null;

    /// <summary>
    /// Clicks a menu item: the command registered under this id in the package's menu command service.
    /// </summary>
    public static bool Invoke(IServiceProvider package, Guid commandSet, int commandId)
    {
      IMenuCommandService mcs = (IMenuCommandService)package.GetService(typeof(IMenuCommandService));
      return mcs.GlobalInvoke(new CommandID(commandSet, commandId));
    }

    /// <summary>
    /// Solution Explorer is the only tool window here.
    /// </summary>
    public int FindToolWindow(uint grfFTW, ref Guid rguidPersistenceSlot, out IVsWindowFrame ppWindowFrame)
    {
      ppWindowFrame = rguidPersistenceSlot == VSConstants.StandardToolWindows.SolutionExplorer ? Explorer : null;
      return ppWindowFrame == null ? VSConstants.E_FAIL : VSConstants.S_OK;
    }
  }

  /// <summary>
  /// A solution read from its .sln file: each project and solution folder is an item, numbered in
  /// file order, under the root or under the folder that NestedProjects names.
  /// </summary>
  public class Solution : IVsSolution, IVsUIHierarchy
  {
    public class Item
    {
      public string Name;
      public string Guid;
      public uint Parent = VSConstants.VSITEMID_ROOT;
      /// <summary>Null for a solution folder.</summary>
      public Project Project;
    }

    private const string SolutionFolderType = "2150E333-8FDC-42A3-9474-1A3956D46DE8";
    public readonly List<Item> Items = new List<Item>();

    public Solution(string slnFile)
    {
      string dir = Path.GetDirectoryName(Path.GetFullPath(slnFile));
      string text = File.ReadAllText(slnFile);
      foreach (Match m in Regex.Matches(text, @"^Project\(""\{([^}]+)\}""\)\s*=\s*""([^""]*)"",\s*""([^""]*)"",\s*""\{([^}]+)\}""", RegexOptions.Multiline))
      {
        bool folder = m.Groups[1].Value.ToUpperInvariant() == SolutionFolderType;
        string file = Path.Combine(dir, m.Groups[3].Value.Replace('\\', Path.DirectorySeparatorChar));
        Items.Add(new Item { Name = m.Groups[2].Value, Guid = m.Groups[4].Value.ToUpperInvariant(), Project = folder ? null : new Project(file) });
      }
      // NestedProjects: {child} = {parent}
      foreach (Match m in Regex.Matches(text, @"^\s*\{([^}]+)\}\s*=\s*\{([^}]+)\}\s*$", RegexOptions.Multiline))
      {
        Items[_Find(m.Groups[1].Value)].Parent = (uint)_Find(m.Groups[2].Value);
      }
    }

    private int _Find(string guid) => Items.FindIndex(item => item.Guid == guid.ToUpperInvariant());

    /// <summary>
    /// A project item hands out its own hierarchy, AddRef'd, with its root item; other items fail.
    /// </summary>
    public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
    {
      Project project = itemid < Items.Count ? Items[(int)itemid].Project : null;
      ppHierarchyNested = project == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(project);
      pitemidNested = project == null ? VSConstants.VSITEMID_NIL : VSConstants.VSITEMID_ROOT;
      return project == null ? VSConstants.E_FAIL : VSConstants.S_OK;
    }

    /// <summary>
    /// Item ids are boxed as int, so -1 is NIL; a folder is expandable when it holds anything.
    /// </summary>
    public int GetProperty(uint itemid, int propid, out object pvar)
    {
      switch ((__VSHPROPID)propid)
      {
        case __VSHPROPID.VSHPROPID_FirstChild:
        case __VSHPROPID.VSHPROPID_FirstVisibleChild:
          pvar = Items.FindIndex(item => item.Parent == itemid);
          break;
        case __VSHPROPID.VSHPROPID_NextSibling:
        case __VSHPROPID.VSHPROPID_NextVisibleSibling:
          pvar = Items.FindIndex((int)itemid + 1, item => item.Parent == Items[(int)itemid].Parent);
          break;
        case __VSHPROPID.VSHPROPID_Expandable:
          pvar = Items.Exists(item => item.Parent == itemid);
          break;
        default:
          pvar = null;
          return VSConstants.E_FAIL;
      }
      return VSConstants.S_OK;
    }
  }

  /// <summary>
  /// A project's own hierarchy, of its root item alone. It is expandable when its project file
  /// exists: Visual Studio shows a missing one as unavailable, with nothing to expand.
  /// </summary>
  public class Project : IVsUIHierarchy
  {
    public readonly string File;

    public Project(string file)
    {
      File = file;
    }

    public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
    {
      ppHierarchyNested = IntPtr.Zero;
      pitemidNested = VSConstants.VSITEMID_NIL;
      return VSConstants.E_FAIL;
    }

    /// <summary>
    /// The root item has no child and no sibling: -1, NIL, for each but Expandable.
    /// </summary>
    public int GetProperty(uint itemid, int propid, out object pvar)
    {
      pvar = propid == (int)__VSHPROPID.VSHPROPID_Expandable ? System.IO.File.Exists(File) : (object)-1;
      return VSConstants.S_OK;
    }
  }

  /// <summary>
  /// Solution Explorer: its frame's DocView is the hierarchy window, which keeps each node's
  /// expanded state.
  /// </summary>
  public class SolutionExplorer : IVsWindowFrame, IVsUIHierarchyWindow
  {
    private readonly Dictionary<(IVsUIHierarchy, uint), bool> _expanded = new Dictionary<(IVsUIHierarchy, uint), bool>();

    public int GetProperty(int propid, out object pvar)
    {
      pvar = propid == (int)__VSFPROPID.VSFPROPID_DocView ? this : null;
      return pvar == null ? VSConstants.E_FAIL : VSConstants.S_OK;
    }

    public int ExpandItem(IVsUIHierarchy pUIH, uint itemid, EXPANDFLAGS expf)
    {
      _expanded[(pUIH, itemid)] = expf == EXPANDFLAGS.EXPF_ExpandFolder;
      return VSConstants.S_OK;
    }

    /// <summary>
    /// The solution's tree, a node a line, indented under its folder, each with its state.
    /// </summary>
    public string Show(Solution solution, uint parent = VSConstants.VSITEMID_ROOT, string indent = "")
    {
      StringBuilder text = new StringBuilder();
      for (int i = 0; i < solution.Items.Count; i++)
      {
        Solution.Item item = solution.Items[i];
        if (item.Parent != parent) continue;
        // A project's node is its own hierarchy's root item; a folder's is the solution's item.
        (IVsUIHierarchy, uint) node = item.Project != null ? ((IVsUIHierarchy)item.Project, VSConstants.VSITEMID_ROOT) : (solution, (uint)i);
        _expanded.TryGetValue(node, out bool expanded);
        text.AppendLine(indent + item.Name + (expanded ? " expanded" : " collapsed"));
        text.Append(Show(solution, (uint)i, indent + "  "));
      }
      return text.ToString();
    }
  }
}
