-- Timelines: applications (1), documents (2), computer usage (3) and a plugin's calendar (4), with
-- their folders, groups, group lists and activities. Document folders and computer-usage groups are
-- keyed by the hash of their fixed keys.
CREATE TABLE Timelines (Id INT PRIMARY KEY, TypeName NVARCHAR(100), DisplayName NVARCHAR(100), DisplayOrder INT, GenericTypeName NVARCHAR(100), SourceTypeName NVARCHAR(100), SourceAddress NVARCHAR(200), UpdateInterval INT, TextData NTEXT);
CREATE TABLE Folders (Id INT PRIMARY KEY, TimelineId INT, IsGroup BIT, Name NVARCHAR(100), StorageGuid NVARCHAR(40), ParentKey NVARCHAR(100), ParentId INT, Color INT, IconStorageGuid NVARCHAR(40), IconKey NVARCHAR(100), GroupId INT, FolderKey NVARCHAR(100), Tags NVARCHAR(100), ParentFolderKey NVARCHAR(100), LinkedTimelineKey NVARCHAR(100));
CREATE TABLE [Groups] (GroupId INT PRIMARY KEY, FolderId INT, FolderKey NVARCHAR(100));
CREATE TABLE [Grouplists] (GrouplistId INT PRIMARY KEY, FolderId INT, StorageGuid NVARCHAR(40));
CREATE TABLE GrouplistGroups (GrouplistId INT, GroupId INT, Position INT);
CREATE TABLE Activities (FolderKey INT PRIMARY KEY, TimelineId INT, SourceStorageGuid NVARCHAR(100), Start DATETIME, Stop DATETIME, Tags INT, Schedules INT, TrackingCommentMd5 NTEXT, TrackingCommentId INT);

INSERT INTO Timelines VALUES
 (1, 'Applications', 'Applications', 2, 'Applications', 'local', NULL, 0, NULL),
 (2, 'Documents', 'Documents', 3, 'Documents', 'local', NULL, 0, NULL),
 (3, 'ComputerUsage', 'Computer usage', 1, 'ComputerUsage', 'local', NULL, 0, NULL),
 (4, 'Calendar', 'Calendar', 4, 'ClassicTimelineAndTag', 'google_calendar', 'calendar/team', 60, '<Settings><Organizer>team@example.com</Organizer><Location>Office</Location><Summary>Meetings</Summary></Settings>');
INSERT INTO Folders (Id, TimelineId, IsGroup, Name, Color, FolderKey) VALUES
 (1, 1, 0, 'Projects', 255, 'projects'),
 (2, 2, 0, 'Websites', 0, '972aa3c40fef8c8b73ac8984efd8435c'),
 (3, 2, 0, 'Files', 0, '61b7ef38a939cf9d72eb58d962ed3659'),
 (4, 2, 0, 'Reports', 65280, 'reports'),
 (5, 3, 0, 'Computer', 0, 'computer');
INSERT INTO [Groups] VALUES
 (1, 1, 'editor'), (2, 1, 'browser'), (3, NULL, 'terminal'),
 (13, 5, '0ff4bafa0edcc29954dbfff650a42128'), (11, 5, 'fe3018ed18c697203caad563bcba2c38'),
 (10, 5, '3007ca130d814274fbbb05e38bceb52d'), (12, 5, '88dafae23a39fd0fc2f4543964747895'),
 (20, 2, 'example.com'), (21, 3, 'report.docx'), (30, NULL, 'meetings');
-- Group lists 1 and 2 hold the same groups, so they share one key.
INSERT INTO [Grouplists] VALUES (1, NULL, 'a1'), (2, NULL, 'a2');
INSERT INTO GrouplistGroups VALUES (1, 1, 0), (1, 2, 1), (2, 1, 0), (2, 2, 1);
-- Activity 104 is in group 99, which the source does not hold.
INSERT INTO Activities VALUES
 (101, 1, 'main.cs', '2024-03-04 09:00:00', '2024-03-04 09:30:00', 1, NULL, '<Data><Title>main.cs - Editor</Title></Data>', NULL),
 (102, 1, 'docs', '2024-03-04 09:30:00', '2024-03-04 09:45:00', NULL, 1, NULL, NULL),
 (103, 1, 'review', '2024-03-04 09:45:00', '2024-03-04 10:00:00', NULL, 2, NULL, NULL),
 (104, 1, 'lost', '2024-03-04 10:00:00', '2024-03-04 10:05:00', 99, NULL, NULL, NULL),
 (105, 1, 'shell', '2024-03-04 10:05:00', '2024-03-04 10:10:00', 3, NULL, NULL, NULL),
 (201, 2, 'example.com', '2024-03-04 09:00:00', '2024-03-04 09:20:00', 20, NULL, '<Data><RelatedActivityId>101</RelatedActivityId></Data>', NULL),
 (202, 2, 'report.docx', '2024-03-04 09:20:00', '2024-03-04 09:40:00', 21, NULL, NULL, NULL),
 (301, 3, 'Active', '2024-03-04 09:00:00', '2024-03-04 12:00:00', 10, NULL, NULL, NULL),
 (302, 3, 'Away', '2024-03-04 12:00:00', '2024-03-04 13:00:00', 11, NULL, NULL, NULL),
 (401, 4, 'Standup', '2024-03-04 09:00:00', '2024-03-04 09:15:00', 30, NULL, NULL, NULL);
