/*
 * Command numbers that, paired with the command-set GUID, identify the expand-all and collapse-all
 * menu commands.
 */
namespace SyvoRix.VS10X.CollapseAllProjects
{
  static class CmdIDs
  {
    public const int cmdidExpandAllProjects = 0x2001;
    public const int cmdidCollapseAllProjects = 0x2002;
  }
}
