-- Datenbank der Containerverwaltung (SQLite-Datei, die DbServer in Settings.xml nennt)
CREATE TABLE Kunde (ID INTEGER PRIMARY KEY, Name TEXT, Inaktiv BIT NOT NULL DEFAULT 0);
CREATE TABLE Container (ID INTEGER PRIMARY KEY, Nummer TEXT, Inaktiv BIT NOT NULL DEFAULT 0);
CREATE TABLE Anschrift (ID INTEGER PRIMARY KEY, KundenID INT NOT NULL REFERENCES Kunde(ID), Strasse TEXT, Ort TEXT, IsLieferanschrift BIT NOT NULL DEFAULT 0, Inaktiv BIT NOT NULL DEFAULT 0);
CREATE TABLE Tour (ID INTEGER PRIMARY KEY, Datum DATETIME NOT NULL);
CREATE TABLE Anforderung (ID INTEGER PRIMARY KEY, AnschriftID INT NOT NULL REFERENCES Anschrift(ID), TourID INT REFERENCES Tour(ID), Referenz TEXT);
CREATE TABLE WiederkehrendeAnforderung (ID INTEGER PRIMARY KEY, AnschriftID INT NOT NULL REFERENCES Anschrift(ID));
CREATE TABLE Vorgang (ID INTEGER PRIMARY KEY, KundenID INT NOT NULL REFERENCES Kunde(ID), AnschriftID INT NOT NULL REFERENCES Anschrift(ID), ContainerID INT NOT NULL REFERENCES Container(ID),
    AnforderungID INT NOT NULL REFERENCES Anforderung(ID), ReferenzAnforderungID INT REFERENCES Anforderung(ID), DatumAuslieferung DATETIME, DatumAbholung DATETIME, Gewicht DECIMAL);
CREATE TABLE Settings (ID INTEGER PRIMARY KEY, RechnungslaufTag INT NOT NULL, RechnungslaufZeit TEXT NOT NULL, RechnungslaufLastRun DATETIME, RechnungslaufPfad TEXT);
-- Rechnungslauf freitags (5 = DayOfWeek.Friday) um 18:00
INSERT INTO Settings (RechnungslaufTag, RechnungslaufZeit, RechnungslaufPfad) VALUES (5, '18:00:00', 'Rechnungen');
