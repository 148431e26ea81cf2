/*
 * Supplies the enumerators SourceDatabaseReader uses to stream groups, group lists and activities.
 * Each object is both the enumerable, which holds its arguments in public fields, and the
 * enumerator, whose integer state records which resources are held. GroupListIterator and
 * ActivityIterator open a connection from the reader, start a LogScope and run their queries on
 * the first MoveNext, then build one result per row. At the end of the rows, on an exception or on
 * Dispose, they release rows, connection and scope in the reverse order of acquiring them. Each
 * Dispose helper lowers the state before releasing, so the outer finally blocks still run when a
 * release throws.
 */
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Statistics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Autofac;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Shared.Database;
using Shared.Storage.Helpers;
using CyveTor.Client.Win.Migrator.Infrastructure;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target;

#pragma warning disable 8600

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        internal sealed partial class GroupByKeysIterator : IEnumerable<SourceGroup>, IEnumerable, IEnumerator<SourceGroup>, IDisposable, IEnumerator
        {
            private void DisposeConnection()
            {
                // Called from Dispose after DisposeRows. The finally there then sets -1, so the
                // object ends finished even if releasing the rows throws.
                state = -3;
                if (connection != null)
                    connection.Dispose();
            }

            private void DisposeRows()
            {
                state = -4;
                if (rows != null)
                    rows.Dispose();
            }

            SourceGroup IEnumerator<SourceGroup>.Current
            {
                [DebuggerHidden]
                get { return current; }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                // Reset is unsupported; call GetEnumerator again to restart.
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get { return current; }
            }

            [DebuggerHidden]
            IEnumerator<SourceGroup> IEnumerable<SourceGroup>.GetEnumerator()
            {
                GroupByKeysIterator iterator;
                // An enumerable still at -2 on its creating thread becomes its own enumerator. Any
                // other call gets a new object at state 0, so nested or parallel enumerations
                // never share rows.
                if (state == -2 && initialThreadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    iterator = this;
                }
                else
                {
                    iterator = new GroupByKeysIterator(0);
                    iterator.Reader = Reader;
                }
                // Copies the arguments from the enumerable's public fields into the private ones
                // that MoveNext reads.
                iterator.groupNames = GroupNames;
                iterator.cancelToken = CancelToken;
                return iterator;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceGroup>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Streams SourceGroupList values for the list ids in Ids. A groups query runs first, and
        /// each list gets the ids of its groups from it.
        /// </summary>
        internal sealed class GroupListIterator : IEnumerable<SourceGroupList>, IEnumerable, IEnumerator<SourceGroupList>, IDisposable, IEnumerator
        {
            /// <summary>
            /// The states are: 0 before the first call; -1 nothing held; -3 log scope held; -4
            /// scope and connection held; -5 scope, connection and rows held. State 1 holds the
            /// same as -5 while a list has been returned, and -2 is the only value GetEnumerator
            /// reuses.
            /// </summary>
            private int state;
            private SourceGroupList current;
            private int threadId;
            public SourceDatabaseReader Reader;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private int[] ids;
            public int[] Ids;
            private IDisposable resource;
            private SqlCeConnection connection;
            /// <summary>
            /// Maps each list id to its group ids; it is filled once per enumeration and dropped at
            /// the end.
            /// </summary>
            private Dictionary<int, int[]> groupIds;
            private IEnumerator<object[]> rows;

            [DebuggerHidden]
            public GroupListIterator(int state)
            {
                this.state = state;
                threadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                int currentState = state;
                // In -3 only the scope is held and in -4 the connection and scope; in -5 or 1 the
                // rows are held too. Any other state holds nothing and returns at once.
                if (currentState != -5 && currentState != -4 && currentState != -3 && currentState != 1)
                    return;
                try
                {
                    // This early return for -3 still runs the outer finally, so only the scope is
                    // released.
                    if (currentState != -5 && currentState != -4 && currentState != 1)
                        return;
                    try
                    {
                        if (currentState == -5 || currentState == 1)
                            DisposeRows();
                    }
                    finally
                    {
                        DisposeConnection();
                    }
                }
                finally
                {
                    DisposeResource();
                }
            }

            bool IEnumerator.MoveNext()
            {
                try
                {
                    switch (state)
                    {
                        case 0:
                            // Each step sets the state to match what is acquired so far. If the
                            // next step throws, Dispose in the catch below releases exactly what
                            // exists.
                            state = -1;
                            resource = LogScope.Begin(ResourceLookup.dao(40428), null);
                            state = -3;
                            connection = Reader.OpenConnection(cancelToken);
                            state = -4;
                            cancelToken.ThrowIfCancellationRequested();
                            string groupsSql = string.Concat(ResourceLookup.dao(39504), string.Join<int>(ResourceLookup.dao(36083), ids), ResourceLookup.dao(39717));
                            // Reads three ints per row, groups them by the first (the list id) and
                            // keeps the second values ordered by the third. For example, rows
                            // (7,3,2), (7,5,1) and (8,9,0) give {7: [5,3], 8: [9]}.
                            groupIds = connection.ExecuteReader(groupsSql, Array.Empty<KeyValuePair<string, object>>())
                                .Select<object[], (int, int, int)>(values => (values[0].ToInt(), values[1].ToInt(), values[2].ToInt()))
                                .GroupBy<(int, int, int), int>(trio => trio.Item1)
                                .ToDictionary<IGrouping<int, (int, int, int)>, int, int[]>(group => group.Key, group => group.OrderBy(trio => trio.Item3).Select(trio => trio.Item2).ToArray());
                            // Cancellation is checked between the two queries and again before
                            // each row becomes a list.
                            cancelToken.ThrowIfCancellationRequested();
                            string listsSql = string.Concat(ResourceLookup.dao(40443), string.Join<int>(ResourceLookup.dao(36083), ids), ResourceLookup.dao(39717));
                            // The connection is kept open while these rows are walked and is
                            // released only after the last row or on Dispose.
                            rows = connection.ExecuteReader(listsSql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
                            state = -5;
                            break;
                        case 1:
                            // Resuming after a returned list moves back to -5 before reading the
                            // next row, so a throw there disposes rows, connection and scope.
                            state = -5;
                            break;
                        default:
                            // A finished or disposed enumerator (state -1) returns false without
                            // touching the connection.
                            return false;
                    }

                    if (rows.MoveNext())
                    {
                        object[] row = rows.Current;
                        cancelToken.ThrowIfCancellationRequested();
                        // A list id with no entry from the groups query is a list with no groups.
                        current = new SourceGroupList(
                            row[0].ToInt(),
                            row[1].ToBool(),
                            row[2].ToIntNullable(),
                            groupIds.GetValueOrDefault(row[0].ToInt(), Array.Empty<int>()));
                        state = 1;
                        return true;
                    }

                    // End of rows: each helper leaves the state one level lower and the fields are
                    // nulled, so the object ends at -1 with nothing held.
                    DisposeRows();
                    rows = null;
                    groupIds = null;
                    DisposeConnection();
                    connection = null;
                    DisposeResource();
                    resource = null;
                    return false;
                }
                catch
                {
                    ((IDisposable)this).Dispose();
                    // Dispose runs first, so whatever the state says is held is released before
                    // the exception leaves MoveNext.
                    throw;
                }
            }

            private void DisposeResource()
            {
                // DisposeResource sets -1 before releasing, so Dispose always ends at -1 and a
                // second call returns at once.
                state = -1;
                if (resource != null)
                    resource.Dispose();
            }

            private void DisposeConnection()
            {
                state = -3;
                if (connection != null)
                    connection.Dispose();
            }

            private void DisposeRows()
            {
                state = -4;
                if (rows != null)
                    rows.Dispose();
            }

            SourceGroupList IEnumerator<SourceGroupList>.Current
            {
                [DebuggerHidden]
                get { return current; }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get { return current; }
            }

            [DebuggerHidden]
            IEnumerator<SourceGroupList> IEnumerable<SourceGroupList>.GetEnumerator()
            {
                GroupListIterator iterator;
                if (state == -2 && threadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    iterator = this;
                }
                else
                {
                    iterator = new GroupListIterator(0);
                    iterator.Reader = Reader;
                }
                iterator.ids = Ids;
                iterator.cancelToken = CancelToken;
                return iterator;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceGroupList>)this).GetEnumerator();
            }
        }

        /// <summary>
        /// Streams SourceActivity values from one query built from LookupId. Here the connection is
        /// opened before the log scope, the reverse of GroupListIterator.
        /// </summary>
        internal sealed class ActivityIterator : IEnumerable<SourceActivity>, IEnumerable, IEnumerator<SourceActivity>, IDisposable, IEnumerator
        {
            /// <summary>
            /// Here -3 means the connection is held, -4 the connection and scope, and -5 or 1 the
            /// rows as well; -1 means nothing is held.
            /// </summary>
            private int state;
            private SourceActivity current;
            private int threadId;
            public SourceDatabaseReader Reader;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private int lookupId;
            public int LookupId;
            private SqlCeConnection connection;
            private IDisposable resource;
            private IEnumerator<object[]> rows;

            [DebuggerHidden]
            public ActivityIterator(int state)
            {
                this.state = state;
                threadId = Environment.CurrentManagedThreadId;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
                int currentState = state;
                // The release order is rows, scope, connection, the reverse of the acquisition
                // order in MoveNext.
                if (currentState != -5 && currentState != -4 && currentState != -3 && currentState != 1)
                    return;
                try
                {
                    if (currentState != -5 && currentState != -4 && currentState != 1)
                        return;
                    try
                    {
                        if (currentState == -5 || currentState == 1)
                            DisposeRows();
                    }
                    finally
                    {
                        DisposeResource();
                    }
                }
                finally
                {
                    DisposeConnection();
                }
            }

            bool IEnumerator.MoveNext()
            {
                try
                {
                    switch (state)
                    {
                        case 0:
                            state = -1;
                            connection = Reader.OpenConnection(cancelToken);
                            state = -3;
                            cancelToken.ThrowIfCancellationRequested();
                            // The query text joins a fixed text with a second text formatted with
                            // lookupId, and no parameters are passed.
                            string sql = string.Concat(ResourceLookup.dao(40212), string.Format(ResourceLookup.dao(40076), (object)lookupId));
                            resource = LogScope.Begin(ResourceLookup.dao(40141), null);
                            state = -4;
                            rows = connection.ExecuteReader(sql, Array.Empty<KeyValuePair<string, object>>()).GetEnumerator();
                            state = -5;
                            break;
                        case 1:
                            state = -5;
                            break;
                        default:
                            return false;
                    }

                    if (rows.MoveNext())
                    {
                        object[] row = rows.Current;
                        // The scope is closed when the first row arrives, so it spans only opening
                        // the query; later rows find resource null.
                        if (resource != null)
                            resource.Dispose();
                        resource = null;
                        cancelToken.ThrowIfCancellationRequested();
                        // Columns 0 to 3 fill the first four arguments. The next two arguments
                        // each combine two DateTime columns through
                        // DateTimeHelper.CreateDateTimeOffset, and the last column is read as a
                        // string or null; three column indexes come from ConstantResolver.dar.
                        current = new SourceActivity(
                            row[0].ToInt(),
                            row[1].ParseToStringOrDefault(null),
                            row[2].ToIntNullable(),
                            row[3].ToIntNullable(),
                            DateTimeHelper.CreateDateTimeOffset(Convert.ToDateTime(row[ConstantResolver.dar(15)]), Convert.ToDateTime(row[5])),
                            DateTimeHelper.CreateDateTimeOffset(Convert.ToDateTime(row[ConstantResolver.dar(16)]), Convert.ToDateTime(row[7])),
                            row[ConstantResolver.dar(34)].ParseToStringOrDefault(null));
                        state = 1;
                        return true;
                    }

                    // With no rows at all, the scope is still open here and DisposeResource closes
                    // it. Otherwise resource is already null.
                    DisposeRows();
                    rows = null;
                    DisposeResource();
                    resource = null;
                    DisposeConnection();
                    connection = null;
                    return false;
                }
                catch
                {
                    ((IDisposable)this).Dispose();
                    throw;
                }
            }

            private void DisposeConnection()
            {
                // DisposeConnection sets -1 before releasing, so Dispose always ends at -1 and any
                // later Dispose or MoveNext does nothing.
                state = -1;
                if (connection != null)
                    connection.Dispose();
            }

            private void DisposeResource()
            {
                state = -3;
                // Returns early when the scope was already closed at the first row.
                IDisposable disposable = resource;
                if (disposable == null)
                    return;
                disposable.Dispose();
            }

            private void DisposeRows()
            {
                state = -4;
                if (rows != null)
                    rows.Dispose();
            }

            SourceActivity IEnumerator<SourceActivity>.Current
            {
                [DebuggerHidden]
                get { return current; }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get { return current; }
            }

            [DebuggerHidden]
            IEnumerator<SourceActivity> IEnumerable<SourceActivity>.GetEnumerator()
            {
                ActivityIterator iterator;
                // Same reuse rule as the other enumerators: the object is reused only at -2 on its
                // creating thread.
                if (state == -2 && threadId == Environment.CurrentManagedThreadId)
                {
                    state = 0;
                    iterator = this;
                }
                else
                {
                    iterator = new ActivityIterator(0);
                    iterator.Reader = Reader;
                }
                iterator.lookupId = LookupId;
                iterator.cancelToken = CancelToken;
                return iterator;
            }

            [DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceActivity>)this).GetEnumerator();
            }
        }

        internal sealed partial class GroupStatisticsEnumerator : IEnumerable<SourceDbGroupStatistics>, IEnumerable, IEnumerator<SourceDbGroupStatistics>, IDisposable, IEnumerator
        {
            private int state;
            private SourceDbGroupStatistics current;
            private int initialThreadId;
            public SourceDatabaseReader Reader;
            private CancellationToken cancelToken;
            public CancellationToken CancelToken;
            private IDisposable resource;
            private SqlCeConnection connection;
            private IEnumerator<object[]> rowEnumerator;

            [DebuggerHidden]
            public GroupStatisticsEnumerator(int state)
            {
                this.state = state;
                // As in the other enumerators, the creating thread decides whether GetEnumerator
                // may return this object.
                initialThreadId = Environment.CurrentManagedThreadId;
            }
        }
    }
}
