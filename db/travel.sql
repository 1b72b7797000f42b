-- Tables of the travel database, as the DAL's entities map them.
CREATE TABLE IF NOT EXISTS tbltravelroute (
  RouteId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  RouteName VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS tbltravelroutescenery (
  RouteId INT NOT NULL,
  SceneryId INT NOT NULL,
  SubSequence INT NOT NULL,
  PRIMARY KEY (RouteId, SceneryId)
);

CREATE TABLE IF NOT EXISTS tbltravelscenery (
  SceneryId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  SceneryName VARCHAR(255),
  Longitude DOUBLE NOT NULL,
  Latitude DOUBLE NOT NULL
);

CREATE TABLE IF NOT EXISTS tbltravelmeta (
  TravelMetaId INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  ObjectKind INT NOT NULL,
  ObjectId INT NOT NULL,
  MetaKey VARCHAR(255),
  MetaValue TEXT
);

CREATE TABLE IF NOT EXISTS tblweixinlog (
  SequenceNo INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Content TEXT
);
