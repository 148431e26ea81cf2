-- How the source database identifies itself; read before the source is copied.
CREATE TABLE DatabaseSettings (Settings NTEXT);
INSERT INTO DatabaseSettings (Settings) VALUES ('{"DatabaseId":"5d1f0c8e-3a52-4e0b-9d6a-1c2b3d4e5f60","InstanceName":"Default","IsDefaultInstanceName":true}');
