/*
 * An immutable pair of a string key and an integer report group type, one entry of a group
 * statistic's GroupKeys list, set once in its constructor.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics
{
    public class StatisticsGroupKeyDto
    {
        private readonly string key;
        private readonly int reportGroupType;

        public string Key => this.key;
        public int ReportGroupType => this.reportGroupType;

        public StatisticsGroupKeyDto(string key, int reportGroupType)
        {
            this.key = key;
            this.reportGroupType = reportGroupType;
        }
    }
}
