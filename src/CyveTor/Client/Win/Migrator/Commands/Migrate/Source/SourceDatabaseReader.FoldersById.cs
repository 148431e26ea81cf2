/*
 * Reads rows of the Activity table with ActivityType 1, for one folder id or a set of them, and
 * maps each row to a SourceFolder in Item_Position order. Both methods are lazy iterators: the
 * connection opens on the first MoveNext and closes when enumeration ends or the enumerator is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using System.Threading;
using Finkit.ManicTime.Shared.Database;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Callers should enumerate fully or dispose the result, or the connection stays open.
        /// </summary>
        public IEnumerable<SourceFolder> GetFoldersById(int folderId, CancellationToken cancellationToken)
        {
            using (var db = OpenConnection(cancellationToken))
            {
                // The column order here fixes the indexes read below.
                var query = String.Format("select Id2, FolderId, StartDate, EndDate FROM Activity WHERE ActivityType=1 AND FolderId = {0} ORDER BY Item_Position", folderId);
                var results = db.ExecuteReader(query);

                foreach (var result in results)
                {
                    // Cancellation is checked between rows, so it takes effect before the next row
                    // is yielded.
                    cancellationToken.ThrowIfCancellationRequested();

                    // A null FolderId maps to 0, while a null EndDate stays null.
                    yield return new SourceFolder(
                        id: (int) result[0],
                        folderId: ((int?) result[1] ?? 0),
                        start: ((DateTime) result[2]),
                        end: ((DateTime?) result[3]));
                }
            }
        }

        public IEnumerable<SourceFolder> GetFoldersByIdAndRange(int[] ids, CancellationToken cancellationToken)
        {
            // The ids are joined into the IN list, and "IN ()" cannot run, so no ids yield no rows.
            if (ids.Length == 0)
                yield break;

            using (var db = OpenConnection(cancellationToken))
            {
                // For ids [3, 7] the clause reads IN (3, 7).
                var query = $"select Id2, FolderId, StartDate, EndDate FROM Activity WHERE ActivityType=1 AND FolderId IN ({String.Join(", ", ids)}) ORDER BY Item_Position";
                var results = db.ExecuteReader(query);

                foreach (var result in results)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    yield return new SourceFolder(
                        id: (int) result[0],
                        folderId: ((int?) result[1] ?? 0),
                        start: ((DateTime) result[2]),
                        end: ((DateTime?) result[3]));
                }
            }
        }
    }
}
