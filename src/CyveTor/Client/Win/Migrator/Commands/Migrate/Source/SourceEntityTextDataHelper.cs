/*
 * Turns an activity's XML text data into name/value pairs, one for each non-empty direct child of
 * the root except Slots. Related activity ids are renumbered through the supplied map.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public static class SourceEntityTextDataHelper
    {
        public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData( string textData, Dictionary<int, int> relatedActivityIdMap )
        {
            // A leading byte order mark character would make XDocument.Parse fail, so it is
            // dropped first.
            if( !string.IsNullOrWhiteSpace( textData ) && textData[0] == '\uFEFF' )
                textData = textData.Substring( 1 );

            // Because this is an iterator, parsing happens on the caller's first MoveNext, not at
            // the call, and so does any XmlException from malformed text.
            var root = !string.IsNullOrWhiteSpace( textData ) ? XDocument.Parse( textData ).Root : null;

            if( root == null )
                yield break;

            using( var enumerator = root.Elements().GetEnumerator() )
            {
                while( enumerator.MoveNext() )
                {
                    var element = enumerator.Current;

                    if( element.IsEmpty || element.Name.LocalName == "Slots" )
                        continue;

                    object value;

                    // Example: with map {5: 12}, a RelatedActivityId element holding 5 yields 12
                    // as an int. Values that do not parse, or are missing from the map, drop the
                    // element entirely.
                    if( element.Name.LocalName == "RelatedActivityId" )
                    {
                        if( !int.TryParse( element.Value, out var activityId ) )
                            continue;

                        if( !relatedActivityIdMap.ContainsKey( activityId ) )
                            continue;

                        value = relatedActivityIdMap[activityId];
                    }
                    else
                        value = element.Value;

                    yield return new KeyValuePair<string, object>( element.Name.LocalName, value );
                }
            }
        }
    }
}
