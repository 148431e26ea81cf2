-- Timesheets (on source timelines 1 and 2), the last active, stopwatch, timer and pomodoro tags,
-- recent searches and QuickBooks export settings.
CREATE TABLE Timesheets (Id INTEGER PRIMARY KEY, RecordXml NTEXT NOT NULL);
CREATE TABLE _LastActiveTagController (Data NTEXT);
CREATE TABLE _LastStopwatchTag (Data NTEXT);
CREATE TABLE _LastTimerDurations (Data NTEXT);
CREATE TABLE Settings (PomodoroSettingsJson NTEXT, SearchJson NTEXT, QuickBooksExportJson NTEXT);

INSERT INTO Timesheets (Id, RecordXml) VALUES
 (1, '{"Id":1,"GroupFolderKey":"projects","TimelinesKey":1,"GroupListGuid":"0b8e6f2a-1c3d-4e5f-8a9b-0c1d2e3f4a5b","Time":"2024-03-04T09:00:00","ColumnsViewSave":{"IncludeComments":true,"HideZeroResultColumns":false,"ColumnTypes":[0,2]},"DateRangeViewSave":{"DateRangeType":"Week","From":0,"To":6},"RoundViewSave":{"EnableRounding":true,"RoundingPrecision":15,"RoundingOption":"Up","NeverRoundToZero":true}}'),
 (2, '{"Id":2,"GroupFolderKey":"clients","TimelinesKey":2,"GroupListGuid":"7d6c5b4a-3f2e-4d1c-9b0a-8f7e6d5c4b3a","Time":"2024-03-05T14:30:00","ColumnsViewSave":{"IncludeComments":false,"HideZeroResultColumns":true,"ColumnTypes":[1]},"DateRangeViewSave":{"DateRangeType":"Custom","From":3,"To":10},"RoundViewSave":{"EnableRounding":false,"RoundingPrecision":0,"RoundingOption":"Nearest","NeverRoundToZero":false}}');
INSERT INTO _LastActiveTagController (Data) VALUES ('{"Tags":["Client A","Design"],"Notes":"mockups"}');
INSERT INTO _LastStopwatchTag (Data) VALUES ('{"Tags":["Internal"],"Notes":"planning"}');
INSERT INTO _LastTimerDurations (Data) VALUES ('{"Durations":{"Short":"00:05:00","Focus":"00:50:00"}}');
INSERT INTO Settings (PomodoroSettingsJson, SearchJson, QuickBooksExportJson) VALUES (
 '{"WorkTags":["Client B","Coding"],"WorkNotes":"sprint","BreakTags":["Break"],"BreakNotes":"coffee"}',
 '{"TimelineSearches":{"1":["invoice","report"],"2":["standup"]}}',
 '{"ClientId":"qb-client","ClientSecret":"qb-secret","AccessToken":"qb-access","RefreshToken":"qb-refresh","RealmId":"4620816365","ExportMethod":"Invoice","ExportDestination":"Online","InvoiceReferenceNumberPrefix":"INV-","ItemNameMapping":{"Design":"Design work"},"ItemAssociations":{"Design":"12"},"AccountsReceivableAssociations":{"Client A":"84"},"ItemTagWords":{"Design":"design"}}');
