-- Statistics: group 1 (" Projects ") holds a grouped statistic (1: groups 1 and 3, folder 1) and a
-- top statistic (2: folder 1) of timeline 1; group 2 ("Daily") holds a plain statistic (3).
CREATE TABLE Statistics_groups (Id INT PRIMARY KEY, Name NVARCHAR(100), GroupType INT, IntervalType INT, Day INT, SignificantDayOffset INT);
CREATE TABLE [Statistics] (Id INT PRIMARY KEY, StatisticsGroupId INT, TimelineId INT, Name NVARCHAR(100), StatisticsType INT, Configuration NVARCHAR(100), Position BIT);
CREATE TABLE TopStatistics (StatisticsId INT, FolderId INT, Count INT, MinimumDuration INT);
CREATE TABLE GroupStatistics (StatisticsId INT, GroupingType NVARCHAR(20));
CREATE TABLE GroupStatistics_groups (StatisticsId INT, GroupId INT, FolderId INT);

INSERT INTO Statistics_groups VALUES (1, ' Projects ', 2, 1, 3, 4), (2, 'Daily', 1, 2, NULL, 0);
INSERT INTO [Statistics] VALUES
 (1, 1, 1, 'Time per project', 16711680, 'Sum', 1),
 (2, 1, 1, 'Top folders', 65280, 'Top', 0),
 (3, 2, 1, 'Total', 255, 'Total', 1);
INSERT INTO GroupStatistics VALUES (1, 'Or');
INSERT INTO GroupStatistics_groups VALUES (1, 1, NULL), (1, 3, NULL), (1, NULL, 1);
INSERT INTO TopStatistics VALUES (2, 1, 10, 60);
