-- Tag sources: a server tags instance (11), an invoicing instance with daily records (12) and a tag
-- file instance (13); the first and the last have cached tag combinations.
CREATE TABLE TagSource (Id int PRIMARY KEY, IsEnabled bit NOT NULL);
CREATE TABLE TagSourceInstance (Id int PRIMARY KEY, TagSourceId int NOT NULL);
CREATE TABLE TagSourceInstanceDocument (Id int PRIMARY KEY, Data ntext NOT NULL);
CREATE TABLE TagSourceInstanceCacheDocument (Id int PRIMARY KEY, Data ntext NOT NULL);
CREATE TABLE FreshBooksDailyTimeEntryPerProjectDocuments (Data ntext NOT NULL);

INSERT INTO TagSource (Id, IsEnabled) VALUES (1, 1);
INSERT INTO TagSourceInstance (Id, TagSourceId) VALUES (11, 1), (12, 1), (13, 1);
INSERT INTO TagSourceInstanceDocument (Id, Data) VALUES
 (11, '{"Id":11,"TagSourceProvider":"9RO5T","IsVisible":true,"IconHash":"a1","Settings":{"appId":null}}'),
 (12, '{"Id":12,"TagSourceProvider":"9RO5T\"","IsVisible":true,"IconHash":"b2","Settings":{"FreshBooksOAuthCredentials":{"AccessToken":"t-1"},"ProjectModelItems":[{"Id":"7","Name":"Website"}],"EnableRounding":true,"RoundingPrecisionInMinutes":15,"GroupByOption":1}}'),
 (13, '{"Id":13,"TagSourceProvider":"TagFile","IsVisible":false,"IconHash":"c3","Settings":{"Path":"tags.csv"}}');
INSERT INTO TagSourceInstanceCacheDocument (Id, Data) VALUES
 (11, '{"TagSourceInstanceId":11,"TagItems":[{"TagBrush":["Client A","Design"],"TagName":"review"}],"TimeCreatedUtc":"2024-03-01T08:00:00Z"}'),
 (13, '{"TagSourceInstanceId":13,"TagItems":[{"TagBrush":["Internal"],"TagName":null},{"TagBrush":["Client B"],"TagName":"call"}],"TimeCreatedUtc":"2024-03-02T09:30:00Z"}');
INSERT INTO FreshBooksDailyTimeEntryPerProjectDocuments (Data) VALUES
 ('{"PluginOwnedTimeEntryIds":["501","502"],"Date":1709251200,"ProjectId":"7"}');
