/*
 * Integration tests that run the real service end to end. Each test builds a fresh SQLite database
 * from Schema.sql plus fixed rows, writes a matching Settings.xml in a temp folder and calls the
 * service through a SOAP client channel. The first start opens one ServiceHost for the process;
 * later starts only rerun Application_Start, so the service rereads Settings.xml and switches to
 * the new database. The host, the current directory and the Logs folder are shared, so the tests
 * rely on xUnit running the methods of one class one after another.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.ServiceModel;
using ContainerverwaltungService;
using Daten.WebModels;
using Xunit;

public class ServiceTests : Global
{
    const string Adresse = "http://127.0.0.1:8080/ContainerService.svc";
    /// <summary>
    /// Rows are inserted by position, so each VALUES list follows the column order of its table in
    /// Schema.sql. Vorgang 1 is delivered but not picked up, and Vorgang 2 is picked up with weight
    /// 1.5.
    /// </summary>
    const string Testdaten = @"
        INSERT INTO Kunde VALUES (1, 'Müller GmbH', 0), (2, 'Alt AG', 1);
        INSERT INTO Container VALUES (1, 'C-100', 0), (2, 'C-200', 1);
        INSERT INTO Anschrift VALUES (1, 1, 'Hauptstr. 1', 'Berlin', 1, 0), (2, 1, 'Nebenweg 2', 'Potsdam', 0, 0), (3, 1, 'Altweg 3', 'Cottbus', 1, 1);
        INSERT INTO Tour VALUES (1, datetime('now', 'localtime')), (2, '2020-01-01 08:00:00');
        INSERT INTO Anforderung VALUES (1, 1, 1, NULL), (2, 1, NULL, NULL);
        INSERT INTO WiederkehrendeAnforderung VALUES (1, 2);
        INSERT INTO Vorgang VALUES (1, 1, 1, 1, 1, NULL, '2026-12-01 08:00:00', NULL, NULL),
            (2, 1, 1, 1, 1, NULL, '2026-11-01 08:00:00', '2026-11-05 10:00:00', 1.5);";
    static ServiceHost host;
    /// <summary>
    /// All tests share this folder, and GUIDs in the database and invoice folder names keep the
    /// runs apart.
    /// </summary>
    static string ordner = Path.Combine(Path.GetTempPath(), "ContainerverwaltungTests");
    string db;

    // Startet den Dienst wie der Host auf einer neuen Datenbank aus Schema.sql und den Testdaten
    IContainerService Starte(string sql = "", string dbPassword = "9dnKoZQdkiM=")
    {
        Directory.CreateDirectory(ordner);
        // Relative paths such as Settings.xml, Logs and Vorgaenge then resolve in the temp folder
        // for both the test and the service.
        Environment.CurrentDirectory = ordner;
        db = Path.Combine(ordner, Guid.NewGuid() + ".sqlite");
        File.WriteAllText("Settings.xml", "<Settings><DbServer>" + db + "</DbServer><DbDatabase>Containerverwaltung</DbDatabase><DbUser>sa</DbUser><DbPassword>" + dbPassword + "</DbPassword></Settings>");
        // The extra sql runs after the test data, so a test can change rows before the service
        // starts.
        Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql")) + Testdaten + sql);
        if (host == null)
        {
            // Mono liest applicationSettings aus der Konfiguration des Testprozesses, nicht aus der des Test-Assemblys
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(Global).Assembly.GetType("ContainerverwaltungService.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["ConfigFilePath"] = "Settings.xml";
            settings["LogFilePath"] = "Logs";
            settings["VorgaengeFilePath"] = "Vorgaenge";
            host = ContainerverwaltungService.Host.Program.Start(Adresse);
            System.Transactions.Transaction.Current = null; // Monos ServiceHost.Open hinterlässt eine Transaktion im aufrufenden Thread
        }
        else
        {
            // Rereads Settings.xml, so the running host now works on this test's database.
            Application_Start(null, EventArgs.Empty);
        }
        return new ChannelFactory<IContainerService>(new BasicHttpBinding(), Adresse).CreateChannel();
    }

    object Sql(string sql)
    {
        using (var connection = new SQLiteConnection("data source=" + db))
        {
            connection.Open();
            using (var command = new SQLiteCommand(sql, connection))
            {
                // Returns the first column of the first row, or null when no statement yields
                // rows.
                return command.ExecuteScalar();
            }
        }
    }

    [Fact]
    public void StartEntschluesseltDasDatenbankPasswort()
    {
        var service = Starte();
        // Checks that Start decrypted the DbPassword from Settings.xml into ConnString; the single
        // Kunde shows that the service reaches the database.
        Assert.Contains(";password=geheim;", ConnString);
        Assert.Single(service.GetKundenList());
    }

    [Fact]
    public void StartOhneKonfigurationOderSettingsScheitert()
    {
        Starte();
        File.Delete("Settings.xml");
        // With Settings.xml gone, Application_Start must fail naming the configuration file; with
        // an empty Settings table, the next start must fail naming Settings.
        Assert.Contains("Konfigurationsdatei", Assert.Throws<Exception>(() => Application_Start(null, EventArgs.Empty)).Message);
        Assert.Contains("Settings", Assert.Throws<Exception>(() => Starte("DELETE FROM Settings;")).Message);
    }

    [Fact]
    public void KundenUndContainer()
    {
        var service = Starte();
        Assert.Equal("Müller GmbH", service.GetKundenList().Single().Name);
        Assert.Equal("Alt AG", service.GetKunde(2).Name);
        Assert.Null(service.GetKunde(9));
        Assert.Equal("C-100", service.GetContainerList().Single().Nummer);
        Assert.Equal("C-200", service.GetContainer(2).Nummer);
        Assert.Null(service.GetContainer(9));
    }

    [Fact]
    public void AnschriftenUndAnforderungen()
    {
        var service = Starte();
        var anschrift = service.GetAnschriftenList().Single();
        Assert.Equal(new object[] { 1, "Müller GmbH", "Hauptstr. 1", "Berlin" }, new object[] { anschrift.ID, anschrift.Kundenname, anschrift.Strasse, anschrift.Ort });
        var anforderung = service.GetAnforderungenList().Single();
        Assert.Equal(new object[] { 1, 1, "Müller GmbH", "Hauptstr. 1, Berlin" }, new object[] { anforderung.ID, anforderung.TourID, anforderung.Kundenname, anforderung.Anschrift });
        var wiederkehrend = service.GetWiederkehrendeAnforderungenList().Single();
        Assert.Equal(new object[] { "Müller GmbH", "Nebenweg 2, Potsdam" }, new object[] { wiederkehrend.Kundenname, wiederkehrend.Anschrift });
    }

    [Fact]
    public void TourenAbGestern()
    {
        Assert.Equal(1, Starte().GetTourenList().Single().ID);
    }

    [Fact]
    public void OffeneVorgaengeUndVorgang()
    {
        var service = Starte();
        // Only Vorgang 1 has no pickup date, so it is the single open one.
        var offen = service.GetOffeneVorgaenge().Single();
        Assert.Equal(new object[] { 1, "C-100", "Müller GmbH", "Hauptstr. 1, Berlin" }, new object[] { offen.ID, offen.Containernummer, offen.Kundenname, offen.Anschrift });
        Assert.Equal(1.5m, service.GetVorgang(2).Gewicht);
        Assert.Null(service.GetVorgang(9));
    }

    static WebVorgang Vorgang(int id, int anforderungID, DateTime? abholung, decimal? gewicht)
    {
        // Builds a Vorgang for customer, address and container 1, delivered at a fixed time; ID 0
        // asks for a new row.
        return new WebVorgang { ID = id, KundenID = 1, AnschriftID = 1, ContainerID = 1, AnforderungID = anforderungID, DatumAuslieferung = new DateTime(2026, 11, 1, 8, 0, 0), DatumAbholung = abholung, Gewicht = gewicht };
    }

    [Fact]
    public void SyncVorgaengeAktualisiertUndFuegtHinzu()
    {
        var service = Starte();
        var abholung = Vorgang(1, 1, new DateTime(2026, 12, 10, 9, 0, 0), 2.5m);
        abholung.ReferenzAnforderungID = 2;
        // The count is the number of entries sent; ID 1 is updated, and the ID 0 entry becomes row
        // 3, one past the highest existing ID of 2.
        Assert.Equal(2, service.SyncVorgaenge(new List<WebVorgang> { abholung, Vorgang(0, 2, null, null) }));
        Assert.Equal("2026-12-10 09:00:00|2.5|2", Sql("SELECT DatumAbholung || '|' || Gewicht || '|' || ReferenzAnforderungID FROM Vorgang WHERE ID = 1"));
        Assert.Equal(2, Sql("SELECT AnforderungID FROM Vorgang WHERE ID = 3"));
    }

    [Fact]
    public void SyncVorgaengeUebergehtAbgeholteDoppelteUndUnbekannte()
    {
        var service = Starte();
        var ohneReferenz = Vorgang(1, 1, new DateTime(2026, 12, 10, 9, 0, 0), 2.5m);
        ohneReferenz.ReferenzAnforderungID = 99;
        var doppelt = Vorgang(0, 1, new DateTime(2026, 11, 5, 10, 0, 0), 1.5m);
        var vorgaenge = new List<WebVorgang> { ohneReferenz, Vorgang(2, 1, new DateTime(2026, 12, 11), 9m), doppelt, Vorgang(0, 99, null, null) };
        // All four entries are counted. Vorgang 1 keeps a null reference because Anforderung 99
        // does not exist, and the already picked-up Vorgang 2 keeps its old pickup date. Neither
        // the copy of Vorgang 2 nor the entry for Anforderung 99 adds a row.
        Assert.Equal(4, service.SyncVorgaenge(vorgaenge));
        Assert.Equal(DBNull.Value, Sql("SELECT ReferenzAnforderungID FROM Vorgang WHERE ID = 1"));
        Assert.Equal(new DateTime(2026, 11, 5, 10, 0, 0), Sql("SELECT DatumAbholung FROM Vorgang WHERE ID = 2"));
        Assert.Equal(2L, Sql("SELECT COUNT(*) FROM Vorgang"));
        Assert.Contains("Anforderung Nr. 99 nicht existiert", File.ReadAllText(Directory.GetFiles("Logs").Single()));
    }

    [Fact]
    public void SyncAnforderungenUebernimmtReferenzen()
    {
        var service = Starte();
        service.SyncAnforderungen(new List<WebAnforderung>
        {
            new WebAnforderung { ID = 1, Referenz = "R-1", IsSynchronisable = true },
            new WebAnforderung { ID = 2, Referenz = "R-2" },
        });
        // Only the entry with IsSynchronisable set takes its Referenz; Anforderung 2 stays null
        // and shows as an empty string.
        Assert.Equal("R-1|", Sql("SELECT group_concat(IFNULL(Referenz, ''), '|') FROM Anforderung"));
    }

    [Fact]
    public void SyncVorgaengeFileSpeichertDatei()
    {
        var service = Starte();
        Directory.CreateDirectory("Vorgaenge");
        var vorher = Directory.GetFiles("Vorgaenge");
        var datei = new byte[] { 1, 2, 3 };
        var hash = service.SyncVorgaengeFile(datei);
        service.SyncVorgaengeFile(new byte[] { 4 }); // in derselben Sekunde: eigene Datei
        var gespeichert = Directory.GetFiles("Vorgaenge").Except(vorher).Select(File.ReadAllBytes).OrderBy(i => i.Length);
        Assert.Equal(new[] { new byte[] { 4 }, datei }, gespeichert);
        // The return value is the SHA-256 hash of the uploaded bytes.
        Assert.Equal(System.Security.Cryptography.SHA256.Create().ComputeHash(datei), hash);
    }

    [Fact]
    public void RechnungslaufSchreibtRechnungenJeKunde()
    {
        var pfad = Path.Combine(ordner, "Rechnungen" + Guid.NewGuid());
        // strftime('%w') gives today's weekday with Sunday as 0, as DayOfWeek does, and the time
        // 00:00 has already passed today.
        var service = Starte("UPDATE Settings SET RechnungslaufTag = strftime('%w', 'now', 'localtime'), RechnungslaufZeit = '00:00:00', RechnungslaufLastRun = NULL, RechnungslaufPfad = '" + pfad + "';");
        service.ScheduleRechnungslauf();
        // Polls up to 100 times at 100 ms, about ten seconds, until the run stores
        // RechnungslaufLastRun.
        for (var i = 0; i < 100 && DBNull.Value.Equals(Sql("SELECT RechnungslaufLastRun FROM Settings")); i++)
        {
            System.Threading.Thread.Sleep(100);
        }
        var rechnung = Directory.GetFiles(pfad).Single();
        Assert.Equal("Müller GmbH_" + DateTime.Now.ToString("yyyyMMdd") + ".csv", Path.GetFileName(rechnung));
        // Only Vorgang 2 is picked up, so the customer's file has that one line, with the weight
        // in invariant format.
        Assert.Equal(new[] { "C-100;Hauptstr. 1, Berlin;2026-11-01 08:00:00;2026-11-05 10:00:00;1.5" }, File.ReadAllLines(rechnung));
        File.Delete(rechnung);
        Daten.Helpers.RechnungslaufHelper.RunRechnungslauf(ConnString, pfad);
        Assert.Empty(Directory.GetFiles(pfad));
        // nach dem Lauf plant der Dienst den Lauf der nächsten Woche
        var log = "";
        for (var i = 0; i < 50 && !log.Contains("06Tage"); i++)
        {
            System.Threading.Thread.Sleep(100);
            log = File.ReadAllText(Directory.GetFiles("Logs").Single());
            // Looks only at log text after the latest run message, so entries from earlier tests
            // in the same daily log do not match.
            log = log.Substring(log.LastIndexOf("Starte Rechnungslauf"));
        }
        Assert.Contains("Start Timer - Rechnungslauf wird in 06Tage", log);
    }
}
