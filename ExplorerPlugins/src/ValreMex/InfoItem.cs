/*
 * One name and value row shown in the file information list.
 */
namespace ExplorerPlugins.ValreMex
{
    public class InfoItem
    {
        #region Properties
        public string Name { get; set; } = null!;
        public string Value { get; set; } = null!;
        #endregion
    }
}
