/*
 * Holds the package GUID and the command-set GUID under which the expand and collapse commands are
 * registered.
 */
using System;

namespace SyvoRix.VS10X.CollapseAllProjects
{
  static class Guids
  {
    public static readonly Guid guidCollapseAllProjPkg = new Guid("{C4C8BD03-6C3F-4F85-A4E8-ED2930579FE6}");
    public static readonly Guid guidCollapseAllProjPkgCmdSet = new Guid("{8DB47186-3803-4D22-838B-A6031B43892D}");
  };
}
