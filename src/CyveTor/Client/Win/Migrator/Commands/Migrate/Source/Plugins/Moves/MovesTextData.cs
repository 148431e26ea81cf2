using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.Moves
{
    /// <summary>
    /// The settings of a Moves timeline, read from the elements of its text data.
    /// </summary>
    public class MovesTextData
    {
        public MovesTextData(string textData)
        {
            var root = XElement.Parse(textData);
            Activity = (string)root.Element(nameof(Activity));
            Distance = (double?)root.Element(nameof(Distance));
        }

        public string Activity { get; }

        public double? Distance { get; }
    }
}
