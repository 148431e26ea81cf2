-- Settings: the last pomodoro status, one server with its settings (the last auto tags update among
-- them), two tag shortcuts and two pinned tags.
CREATE TABLE persisted_setting (Name NVARCHAR(100) PRIMARY KEY, Value NVARCHAR(4000));
CREATE TABLE Server (Id BIGINT PRIMARY KEY, Title NVARCHAR(100), ServerUrl NVARCHAR(400), PublicKey NTEXT, AuthenticationId BIGINT, LastServerId NVARCHAR(100), ConnectionState NVARCHAR(50), UserPreferences NTEXT, RowVersion BIGINT, UtcCreated DATETIME, UtcModified DATETIME);
CREATE TABLE TagShortcuts (Id INT PRIMARY KEY, Name NVARCHAR(100), Time DATETIME, TagParts NVARCHAR(400));
CREATE TABLE _PinnedTags (SerializedTags NTEXT);

INSERT INTO persisted_setting (Name, Value) VALUES ('lastpomodorostatus', '2');
INSERT INTO Server VALUES (1, 'Office', 'https://server.invalid', 'key-1', NULL, 's-1', 'Connected',
 '[{"Key":"dailytutorial.lastautotagsupdate","Settings":"2024-03-01T08:00:00Z"},{"Key":"week.firstday","Settings":"Monday"}]',
 3, '2024-01-02 10:00:00', '2024-03-01 08:00:00');
INSERT INTO TagShortcuts VALUES (1, 'Design', '2024-02-01 09:00:00', 'Client A, Design'), (2, 'Break', '2024-02-02 12:00:00', 'Break');
INSERT INTO _PinnedTags (SerializedTags) VALUES ('{"Tags":[{"TagParts":"Client A, Design"},{"TagParts":"Internal"}]}');
