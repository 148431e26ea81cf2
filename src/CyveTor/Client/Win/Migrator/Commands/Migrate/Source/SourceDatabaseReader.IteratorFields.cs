/*
 * Completes two enumerator types nested in SourceDatabaseReader; each serves as its own enumerable
 * and enumerator and forwards a sequence the reader produces. GroupByKeysIterator forwards
 * AllByNames for its group names, and GroupStatisticsEnumerator forwards GetGroupStatistics. The
 * inner sequence is requested only on the first MoveNext, when state moves from 0 to 1. Reaching
 * its end disposes the wrapper and leaves state -1, so later calls return false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// The members that the hand-written iterator over the groups of the given keys lacks; it runs through
        /// <see cref="AllByNames"/>, which holds the query.
        /// </summary>
        internal sealed partial class GroupByKeysIterator
        {
            private int state;
            private SourceGroup current;
            private int initialThreadId;
            public SourceDatabaseReader Reader;
            private string[] groupNames;
            /// <summary>
            /// The public fields hold the enumerable's arguments. GetEnumerator copies them into
            /// the private fields that MoveNext reads.
            /// </summary>
            public string[] GroupNames;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private SqlCeConnection connection;
            private IEnumerator<SourceGroup> rows;

            [DebuggerHidden]
            public GroupByKeysIterator(int state)
            {
                this.state = state;
                // Recorded so that GetEnumerator hands out this same object only on the thread
                // that created it.
                initialThreadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                // Only state 1 has an open inner enumerator. Any other state returns at once, so a
                // repeated Dispose is harmless.
                if (state != 1)
                    return;
                try
                {
                    DisposeRows();
                }
                finally
                {
                    DisposeConnection();
                    state = -1;
                }
            }

            bool IEnumerator.MoveNext()
            {
                if (state == 0)
                {
                    rows = Reader.AllByNames(cancelToken, groupNames).GetEnumerator();
                    state = 1;
                }
                // After the end the state is -1, so both branches are skipped and false is
                // returned again.
                if (state == 1 && rows.MoveNext())
                {
                    current = rows.Current;
                    return true;
                }
                ((IDisposable)this).Dispose();
                return false;
            }
        }

        /// <summary>
        /// The members that the hand-written iterator over the group statistics lacks; it runs through
        /// <see cref="GetGroupStatistics"/>, which holds the query.
        /// </summary>
        internal sealed partial class GroupStatisticsEnumerator
        {
            private IEnumerator<SourceDbGroupStatistics> statistics;

            SourceDbGroupStatistics IEnumerator<SourceDbGroupStatistics>.Current => current;

            object IEnumerator.Current => current;

            void IEnumerator.Reset() => throw new NotSupportedException();

            void IDisposable.Dispose()
            {
                // This Dispose runs in any state, so calling it before the first MoveNext also
                // marks the enumerator finished.
                statistics?.Dispose();
                statistics = null;
                state = -1;
            }

            bool IEnumerator.MoveNext()
            {
                if (state == 0)
                {
                    statistics = Reader.GetGroupStatistics(cancelToken).GetEnumerator();
                    state = 1;
                }
                if (state == 1 && statistics.MoveNext())
                {
                    current = statistics.Current;
                    return true;
                }
                ((IDisposable)this).Dispose();
                return false;
            }

            IEnumerator<SourceDbGroupStatistics> IEnumerable<SourceDbGroupStatistics>.GetEnumerator()
            {
                // An unstarted enumerable (state -2) on its creating thread becomes its own
                // enumerator. Otherwise a fresh one with the same Reader is made, which keeps
                // enumerations apart.
                var enumerator = state == -2 && initialThreadId == Environment.CurrentManagedThreadId
                    ? this
                    : new GroupStatisticsEnumerator(0) { Reader = Reader };
                enumerator.state = 0;
                enumerator.cancelToken = CancelToken;
                return enumerator;
            }

            IEnumerator IEnumerable.GetEnumerator() => ((IEnumerable<SourceDbGroupStatistics>)this).GetEnumerator();
        }
    }
}
