// Stand-in for the parts of the Visual Studio SDK that the package calls, compiled with src/*.cs so
// that the package runs here: Visual Studio does not run on this machine, and the real SDK's
// Package.SetSite needs WPF, which Mono lacks. The product itself is built against the real SDK.
using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio
{
  public static class VSConstants
  {
    public const int S_OK = 0;
    public const int E_FAIL = unchecked((int)0x80004005);
    public const uint VSITEMID_NIL = 0xFFFFFFFF;
    public const uint VSITEMID_ROOT = 0xFFFFFFFE;

    public static class StandardToolWindows
    {
      public static readonly Guid SolutionExplorer = new Guid("{3AE79031-E1BC-11D0-8F78-00A0C9110057}");
    }
  }

  public static class ErrorHandler
  {
    /// <summary>
    /// Throws for a failed HRESULT and returns any other.
    /// </summary>
    public static int ThrowOnFailure(int hr)
    {
      if (hr < 0) throw new COMException("HRESULT " + hr.ToString("X8"), hr);
      return hr;
    }
  }
}

namespace Microsoft.VisualStudio.Shell
{
  /// <summary>
  /// Sited by the host with its services; Initialize runs once it is sited. The package serves its
  /// own menu command service and asks the site for everything else.
  /// </summary>
  public abstract class Package : IServiceProvider
  {
    private IServiceProvider _site;
    private readonly OleMenuCommandService _menuCommandService;

    protected Package()
    {
      _menuCommandService = new OleMenuCommandService(this);
    }

    public void SetSite(IServiceProvider site)
    {
      _site = site;
      Initialize();
    }

    protected virtual void Initialize() { }

    protected object GetService(Type serviceType)
    {
      return serviceType == typeof(IMenuCommandService) ? _menuCommandService : _site?.GetService(serviceType);
    }

    object IServiceProvider.GetService(Type serviceType) => GetService(serviceType);
  }

  public class OleMenuCommandService : MenuCommandService
  {
    public OleMenuCommandService(IServiceProvider serviceProvider) : base(serviceProvider) { }
  }

  public class OleMenuCommand : MenuCommand
  {
    public OleMenuCommand(EventHandler invokeHandler, CommandID id) : base(invokeHandler, id) { }
  }

  public sealed class PackageRegistrationAttribute : Attribute
  {
    public bool UseManagedResourcesOnly { get; set; }
  }

  public sealed class InstalledProductRegistrationAttribute : Attribute
  {
    public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId) { }
  }

  public sealed class ProvideMenuResourceAttribute : Attribute
  {
    public ProvideMenuResourceAttribute(int resourceID, int version) { }
  }
}

namespace Microsoft.VisualStudio.Shell.Interop
{
  public interface SVsUIShell { }
  public interface SVsSolution { }
  public interface IVsSolution { }

  public interface IVsUIShell
  {
    int FindToolWindow(uint grfFTW, ref Guid rguidPersistenceSlot, out IVsWindowFrame ppWindowFrame);
  }

  public interface IVsWindowFrame
  {
    int GetProperty(int propid, out object pvar);
  }

  public interface IVsUIHierarchyWindow
  {
    int ExpandItem(IVsUIHierarchy pUIH, uint itemid, EXPANDFLAGS expf);
  }

  public interface IVsHierarchy
  {
    int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested);
    int GetProperty(uint itemid, int propid, out object pvar);
  }

  public interface IVsUIHierarchy : IVsHierarchy { }

  public enum __VSFPROPID { VSFPROPID_DocView }
  public enum __VSHPROPID { VSHPROPID_FirstChild, VSHPROPID_FirstVisibleChild, VSHPROPID_NextSibling, VSHPROPID_NextVisibleSibling, VSHPROPID_Expandable }
  public enum EXPANDFLAGS { EXPF_ExpandFolder, EXPF_CollapseFolder }
}
