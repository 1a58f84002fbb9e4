using System;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using ErrorHandler = Microsoft.VisualStudio.ErrorHandler;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using System.ComponentModel.Design;

using SyvoRix.VS10X.Common;

namespace SyvoRix.VS10X.CollapseAllProjects
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the 
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>

    // This attribute tells the PkgDef creation utility (CreatePkgDef.exe) that this class is a package.
    [PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is used to register the information needed to show this package
    // in the Help/About dialog of Visual Studio.
    [InstalledProductRegistration("VS10x Collapse All Projects Package", "VS10x Collapse All Projects Package", "1.0")]
    // This attribute is needed to let the shell know that this package exposes some menus.
    [ProvideMenuResource(1000, 1)]
    [Guid("C4C8BD03-6C3F-4F85-A4E8-ED2930579FE6")]
    public sealed class VS10xCollapseAllProjectsPackage : Package
    {
        #region Private field members

        /// <summary>
        /// Resolved lazily on the first command and kept for the package's lifetime; stays null if
        /// the tool window lookup fails, and is retried on the next command.
        /// </summary>
        private IVsUIHierarchyWindow _hierWindow;
        /// <summary>
        /// Refreshed on every command, so a solution opened or reloaded since the last run is
        /// picked up.
        /// </summary>
        private IVsHierarchy _hierData;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor of the package.
        /// Inside this method you can place any initialization code that does not require 
        /// any Visual Studio service because at this point the package object is created but 
        /// not sited yet inside Visual Studio environment. The place to do all the other 
        /// initialization is the Initialize method.
        /// </summary>
        public VS10xCollapseAllProjectsPackage()
        {
        }

        #endregion

        #region Package Members

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        protected override void Initialize()
        {
            // Must run first so the package is sited; GetService returns nothing useful before
            // that.
            base.Initialize();

            try
            {
                // Add our command handlers for menu (commands must exist in the .vsct file)
                if (GetService(typeof(IMenuCommandService)) is OleMenuCommandService mcs)
                {
                    // expand all projects
                    CommandID menuCommandID = new CommandID(Guids.guidCollapseAllProjPkgCmdSet, CmdIDs.cmdidExpandAllProjects);
                    OleMenuCommand menuItem = new OleMenuCommand(MenuCommandCallbackExpandAll, menuCommandID);
                    mcs.AddCommand(menuItem);

                    // collapse all projects
                    menuCommandID = new CommandID(Guids.guidCollapseAllProjPkgCmdSet, CmdIDs.cmdidCollapseAllProjects);
                    menuItem = new OleMenuCommand(MenuCommandCallbackCollapseAll, menuCommandID);
                    mcs.AddCommand(menuItem);
                }
            }
            catch (Exception exc)
            {
                // Any failure while registering leaves the commands unregistered but never lets
                // the exception escape into the shell.
                Xout.LogExc(exc);
            }
        }

        #endregion

        #region CommandHandlers

        /// <summary>
        /// This function is the callback used to execute a command when the a menu item is clicked.
        /// See the Initialize method to see how the menu item is associated to this function using
        /// the OleMenuCommandService service and the MenuCommand class.
        /// </summary>
        private void MenuCommandCallbackExpandAll(object caller, EventArgs args)
        {
            // Lazy init
            if (_hierWindow == null)
            {
                _InitWindow();
            }

            // Always re-queried because the solution object can change between invocations, unlike
            // the tool window.
            _InitData();

            // Start from root
            // Walks the solution from its root; only the nodes one level below the solution are
            // expanded, not their contents.
            _EnumHierarchyItems(_hierData, VSConstants.VSITEMID_ROOT, 0, true, false, true);
        }

        private void MenuCommandCallbackCollapseAll(object caller, EventArgs args)
        {
            // Lazy init
            if (_hierWindow == null)
            {
                _InitWindow();
            }

            _InitData();

            // Start from root
            // Same walk as expand, differing only in the last argument, so the two commands visit
            // identical nodes.
            _EnumHierarchyItems(_hierData, VSConstants.VSITEMID_ROOT, 0, true, false, false);
        }

        #endregion

        #region Helpers

        private void _InitWindow()
        {
            // Guards direct callers too, so a second call never replaces a window that was already
            // found.
            if (_hierWindow != null) return;

            if (!(GetService(typeof(SVsUIShell)) is IVsUIShell shell))
            {
                Xout.LogInf($"{nameof(VS10xCollapseAllProjectsPackage)}.{nameof(_InitWindow)}: shell is null");
                return;
            }

            object windFrameObj = null;
            IVsWindowFrame windFrame = null;
            try
            {
                Guid guidWindowType = VSConstants.StandardToolWindows.SolutionExplorer;
                // ThrowOnFailure turns a failed HRESULT into an exception, which the empty catch
                // swallows, leaving _hierWindow null.
                ErrorHandler.ThrowOnFailure(shell.FindToolWindow(0u, ref guidWindowType, out windFrame));
                ErrorHandler.ThrowOnFailure(windFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocView, out windFrameObj));
                if (windFrameObj != null)
                {
                    // The frame's document view is the hierarchy window used by ExpandItem for
                    // every node.
                    _hierWindow = (IVsUIHierarchyWindow)windFrameObj;
                }
            }
            catch { }
        }

        private void _InitData()
        {
            if (!(GetService(typeof(SVsSolution)) is IVsSolution sol))
            {
                Xout.LogInf($"{nameof(VS10xCollapseAllProjectsPackage)}.{nameof(_InitData)}: solution is null");
                return;
            }
            // The solution service object also implements IVsHierarchy; if it does not, _hierData
            // becomes null.
            _hierData = sol as IVsHierarchy;
        }

        /// <summary>
        /// Recursion stops at level 2: level 0 is the solution root, level 1 the nodes directly
        /// under it, which are the only ones expanded or collapsed.
        /// </summary>
        private void _EnumHierarchyItems(IVsHierarchy hierarchy, uint itemid, int recursionLevel, bool hierIsSolution, bool visibleNodesOnly, bool expand)
        {
            // Check in nesting level:
            if (recursionLevel >= 2)
            {
                // Nodes deeper than the first level are never visited, which keeps the walk cheap
                // on large solutions.
                return;
            }

            // Check for nested hierarchy:
            IntPtr nestedHierarchyObj;
            uint nestedItemId;
            Guid hierGuid = typeof(IVsHierarchy).GUID;
            int result = hierarchy.GetNestedHierarchy(itemid, ref hierGuid, out nestedHierarchyObj, out nestedItemId);

            if (VSConstants.S_OK == result && IntPtr.Zero != nestedHierarchyObj)
            {
                // A project node in the solution is a separate hierarchy; the walk switches into
                // it at the same level so the project's own root item is the one acted on.
                IVsHierarchy nestedHierarchy = Marshal.GetObjectForIUnknown(nestedHierarchyObj) as IVsHierarchy;
                // GetNestedHierarchy hands back an AddRef'd pointer; the managed wrapper holds its
                // own reference, so releasing here avoids a leak.
                Marshal.Release(nestedHierarchyObj); // we are responsible to release this pointer after GetNestedHierarchy()
                if (nestedHierarchy != null)
                {
                    // Continue with the nested hierarchy at the same level
                    _EnumHierarchyItems(nestedHierarchy, nestedItemId, recursionLevel, false, visibleNodesOnly, expand);
                }
            }
            else
            {
                // Acted on before descending, so the node is handled once, whether reached
                // directly or through its nested hierarchy.
                if (recursionLevel == 1)
                {
                    _ExpandOrCollapseNode(hierarchy, itemid, _hierWindow, expand);
                }

                recursionLevel++;

                // Get first child node
                object pVar;
                // Under the solution root only visible children are followed, so hidden solution
                // items are skipped; elsewhere all children are.
                result = hierarchy.GetProperty(itemid, visibleNodesOnly || (hierIsSolution && recursionLevel == 1) ? (int)__VSHPROPID.VSHPROPID_FirstVisibleChild : (int)__VSHPROPID.VSHPROPID_FirstChild, out pVar);
                if (VSConstants.S_OK == result)
                {
                    uint childId = _GetItemId(pVar);
                    // An item id that cannot be read converts to VSITEMID_NIL, ending the loop
                    // instead of throwing.
                    while (childId != VSConstants.VSITEMID_NIL)
                    {
                        _EnumHierarchyItems(hierarchy, childId, recursionLevel, false, visibleNodesOnly, expand);

                        // Get next child node
                        result = hierarchy.GetProperty(childId, visibleNodesOnly || (hierIsSolution && recursionLevel == 1) ? (int)__VSHPROPID.VSHPROPID_NextVisibleSibling : (int)__VSHPROPID.VSHPROPID_NextSibling, out pVar);
                        if (result != VSConstants.S_OK)
                        {
                            // A failed sibling query ends the walk of this level rather than
                            // retrying the same child.
                            break;
                        }
                        childId = _GetItemId(pVar);
                    }
                }
            }
        }

        /// <summary>
        /// The shell returns item ids as differently typed boxed integers; each is narrowed to
        /// uint. An int of -1 becomes 0xFFFFFFFF, the NIL id; any other type yields NIL.
        /// </summary>
        private uint _GetItemId(object pvar)
        {
            if (pvar == null)
            {
                return VSConstants.VSITEMID_NIL;
            }
            if (pvar is int)
            {
                return (uint)(int)pvar;
            }
            if (pvar is uint)
            {
                return (uint)pvar;
            }
            if (pvar is short)
            {
                return (uint)(short)pvar;
            }
            if (pvar is ushort)
            {
                return (uint)(ushort)pvar;
            }
            if (pvar is long)
            {
                return (uint)((long)pvar);
            }
            return VSConstants.VSITEMID_NIL;
        }

        private void _ExpandOrCollapseNode(IVsHierarchy hierarchy, uint itemid, IVsUIHierarchyWindow hw, bool expand)
        {
            // check for expandable nodes
            object pvar = null;
            // The HRESULT is ignored; a missing property leaves pvar null, which converts to
            // false.
            hierarchy.GetProperty(itemid, (int)__VSHPROPID.VSHPROPID_Expandable, out pvar);
            bool bExpandable = false;
            try
            {
                bExpandable = Convert.ToBoolean(pvar);
            }
            catch { }

            if (bExpandable)
            {
                try
                {
                    // A null window or a hierarchy that is not an IVsUIHierarchy throws here and
                    // is swallowed, so one bad node does not stop the walk.
                    hw.ExpandItem(hierarchy as IVsUIHierarchy, itemid, expand ? EXPANDFLAGS.EXPF_ExpandFolder : EXPANDFLAGS.EXPF_CollapseFolder);
                }
                catch { }
            }
        }

        #endregion
    }
}
