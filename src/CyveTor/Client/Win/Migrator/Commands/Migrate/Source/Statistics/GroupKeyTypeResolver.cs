namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics
{
    /// <summary>
    /// The report group type of a group statistic's key: a group on its own, or a group kept in a folder.
    /// </summary>
    public enum ReportGroupType
    {
        Group = 0,
        GroupInFolder = 1
    }

    public static class GroupKeyTypeResolver
    {
        /// <summary>
        /// A named folder makes the key a group in that folder; otherwise it is a plain group.
        /// </summary>
        public static ReportGroupType Resolve(string timelineName, string groupName, string folderName)
        {
            return folderName != null ? ReportGroupType.GroupInFolder : ReportGroupType.Group;
        }
    }
}
