/*
 * Exposes the WCF operations that read and update the container-management database through Entity
 * Framework and return the rows as web model objects. Every operation opens its own short-lived
 * entities context and points it at the connection string that Global built at application start,
 * so no context outlives a call. The read operations filter and convert entities inside that
 * context. The two Sync operations write changes one item at a time under a shared static lock.
 * SyncVorgaengeFile only stores an uploaded file and returns its SHA-256 hash, and
 * ScheduleRechnungslauf hands off to Global's billing timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContainerverwaltungService
{
    public class ContainerService : IContainerService
    {
        /// <summary>
        /// Per-instance hasher used only by SyncVorgaengeFile to hash the stored upload.
        /// </summary>
        private System.Security.Cryptography.SHA256 Sha256 = System.Security.Cryptography.SHA256.Create();
        /// <summary>
        /// Static, so it is shared by every service instance in the process; SyncVorgaenge and
        /// SyncAnforderungen both take it, so only one of those writes runs at a time.
        /// </summary>
        static object locker = new object();
        public List<Daten.WebModels.WebKunde> GetKundenList()
        {
            var webKunden = new List<Daten.WebModels.WebKunde>();

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                // The context must get the connection string from Global before its first query,
                // otherwise it would use its own default connection.
                entities.Database.Connection.ConnectionString = Global.ConnString;

                // Returns only customers not flagged Inaktiv, whereas GetKunde also returns
                // inactive customers by ID.
                var kunden = entities.Kunde.Where(i => !i.Inaktiv).ToList();
                foreach (var k in kunden)
                {
                    webKunden.Add(new Daten.WebModels.WebKunde(k));
                }
            }

            return webKunden;
        }

        public Daten.WebModels.WebKunde GetKunde(int id)
        {
            Daten.WebModels.WebKunde webKunde = null;

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                // Yields null when no customer has this ID, so the method returns null and not an
                // exception.
                var kunde = entities.Kunde.Where(i => i.ID == id).FirstOrDefault();
                if (kunde != null)
                {
                    webKunde = new Daten.WebModels.WebKunde(kunde);
                }
            }

            return webKunde;
        }

        public List<Daten.WebModels.WebContainer> GetContainerList()
        {
            var webContainers = new List<Daten.WebModels.WebContainer>();

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                // Like GetKundenList, only containers not flagged Inaktiv are listed.
                var containers = entities.Container.Where(i => !i.Inaktiv).ToList();
                foreach (var c in containers)
                {
                    webContainers.Add(new Daten.WebModels.WebContainer(c));
                }
            }

            return webContainers;
        }

        public Daten.WebModels.WebContainer GetContainer(int id)
        {
            Daten.WebModels.WebContainer webContainer = null;

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                var container = entities.Container.Where(i => i.ID == id).FirstOrDefault();
                if (container != null)
                {
                    webContainer = new Daten.WebModels.WebContainer(container);
                }
            }

            return webContainer;
        }

        public List<Daten.WebModels.WebAnschrift> GetAnschriftenList()
        {
            var webAnschriften = new List<Daten.WebModels.WebAnschrift>();

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                // Lists only active addresses flagged as delivery addresses; Include loads each
                // address's customer in the same query, so it is already present when each
                // WebAnschrift is built.
                webAnschriften = entities.Anschrift
                    .Include("Kunde")
                    .Where(i => !i.Inaktiv && i.IsLieferanschrift)
                    .ToList()
                    .ConvertAll(AnschriftToWebAnschriftConverter);
            }

            return webAnschriften;
        }

        Daten.WebModels.WebAnschrift AnschriftToWebAnschriftConverter(Daten.Anschrift input)
        {
            return new Daten.WebModels.WebAnschrift(input);
        }

        public List<Daten.WebModels.WebAnforderung> GetAnforderungenList()
        {
            var webAnforderungen = new List<Daten.WebModels.WebAnforderung>();

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                // Only requirements already assigned to a tour (TourID not null) are returned,
                // with their address and that address's customer loaded in the same query.
                webAnforderungen = entities.Anforderung
                    .Include("Anschrift.Kunde")
                    .Where(i => i.TourID != null)
                    .ToList()
                    .ConvertAll(AnforderungToWebAnforderungConverter);
            }

            return webAnforderungen;
        }

        Daten.WebModels.WebAnforderung AnforderungToWebAnforderungConverter(Daten.Anforderung input)
        {
            return new Daten.WebModels.WebAnforderung(input);
        }

        public List<Daten.WebModels.WebWiederkehrendeAnforderung> GetWiederkehrendeAnforderungenList()
        {
            var webWiederkehrendeAnforderungen = new List<Daten.WebModels.WebWiederkehrendeAnforderung>();

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                // Unlike the other lists there is no filter here: all recurring requirements are
                // returned.
                webWiederkehrendeAnforderungen = entities.WiederkehrendeAnforderung
                    .Include("Anschrift.Kunde")
                    .ToList()
                    .ConvertAll(WiederkehrendeAnforderungToWebWiederkehrendeAnforderungConverter);
            }

            return webWiederkehrendeAnforderungen;
        }

        Daten.WebModels.WebWiederkehrendeAnforderung WiederkehrendeAnforderungToWebWiederkehrendeAnforderungConverter(Daten.WiederkehrendeAnforderung input)
        {
            return new Daten.WebModels.WebWiederkehrendeAnforderung(input);
        }

        public List<Daten.WebModels.WebTour> GetTourenList()
        {
            var webTouren = new List<Daten.WebModels.WebTour>();

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                // Yesterday's date at midnight, so yesterday's tours are still delivered; for
                // example on the 12th the query keeps tours dated the 11th at any hour and every
                // later tour.
                var now = DateTime.Now.Date.AddDays(-1); // Am Abbend den Abholungsvorgang bearbeiten!
                // TruncateTime drops the time in the database query, so a tour dated the 11th at
                // 15:00 compares as the 11th and passes the filter.
                webTouren = entities.Tour
                    .Where(i => System.Data.Entity.DbFunctions.TruncateTime(i.Datum) >= now.Date)
                    .ToList()
                    .ConvertAll(TourToWebTourConverter);
            }

            return webTouren;
        }

        Daten.WebModels.WebTour TourToWebTourConverter(Daten.Tour input)
        {
            return new Daten.WebModels.WebTour(input);
        }

        public List<Daten.WebModels.WebVorgang> GetOffeneVorgaenge()
        {
            var webVorgaenge = new List<Daten.WebModels.WebVorgang>();

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                // A process counts as open while it has no pickup date.
                var vorgaenge = entities.Vorgang.Where(i => !i.DatumAbholung.HasValue).ToList();
                foreach (var v in vorgaenge)
                {
                    webVorgaenge.Add(new Daten.WebModels.WebVorgang(v));
                }
            }

            return webVorgaenge;
        }

        public Daten.WebModels.WebVorgang GetVorgang(int id)
        {
            Daten.WebModels.WebVorgang webVorgang = null;

            using (var entities = new Daten.ContainerverwaltungEntities())
            {
                entities.Database.Connection.ConnectionString = Global.ConnString;

                var vorgang = entities.Vorgang.Where(i => i.ID == id).FirstOrDefault();
                if (vorgang != null)
                {
                    webVorgang = new Daten.WebModels.WebVorgang(vorgang);
                }
            }

            return webVorgang;
        }

        // Returns the count of submitted vorgaenge
        public int SyncVorgaenge(List<Daten.WebModels.WebVorgang> vorgaenge)
        {
            lock (locker)
            {
                // IDs for new processes are assigned here and not by the database: the next ID is
                // the current maximum plus one, or 1 when the table is empty.
                var maxVorgangID = 0;
                using (var entities = new Daten.ContainerverwaltungEntities())
                {
                    entities.Database.Connection.ConnectionString = Global.ConnString;

                    if (entities.Vorgang.Any())
                    {
                        maxVorgangID = entities.Vorgang.Max(i => i.ID);
                    }
                    maxVorgangID++;
                }

                // The returned count is always the number of items submitted, including items that
                // were skipped or whose save failed. Each item gets its own context and
                // SaveChanges, so a failure on one item is logged and neither rolls back nor stops
                // the others.
                foreach (var v in vorgaenge)
                {
                    try
                    {
                        using (var entities = new Daten.ContainerverwaltungEntities())
                        {
                            entities.Database.Connection.ConnectionString = Global.ConnString;

                            var vorgang = entities.Vorgang.Where(i => i.ID == v.ID).FirstOrDefault();
                            // Updaten der alten Vorgänge, nur wenn die Abholung neu gesetzt wurde
                            if (vorgang != null && !vorgang.DatumAbholung.HasValue && v.DatumAbholung.HasValue)
                            {
                                // Only an existing process that had no pickup date and now
                                // receives one is updated; the reference requirement ID is then
                                // set only if that requirement still exists in the database.
                                vorgang.SetPropertiesFromWebVorgang(v);

                                // redundant - in DB kann sich die Anforderung seit dem Hinzufügen des Vorgangs geändert haben
                                if (v.ReferenzAnforderungID.HasValue && entities.Anforderung.Where(i => i.ID == v.ReferenzAnforderungID).FirstOrDefault() != null)
                                {
                                    vorgang.ReferenzAnforderungID = v.ReferenzAnforderungID;
                                }
                            }
                            else if (v.ID == 0 && !IstDoppelt(v, entities)) // Doppelte Vorgänge (mit unterschiedlichen IDs) können bei Umstellungen des Vorgänge-DataGridView entstehen
                            {
                                // A new process (ID 0) that is not a duplicate is added only if
                                // its requirement exists; otherwise it is logged and skipped.
                                var anf = entities.Anforderung.Where(i => i.ID == v.AnforderungID).FirstOrDefault();
                                if (anf != null)
                                {
                                    // Example: with a current maximum ID of 41, the first new
                                    // process in this call gets 42 and the next one 43.
                                    var newVorgang = new Daten.Vorgang(maxVorgangID, v);

                                    entities.Vorgang.Add(newVorgang);
                                    maxVorgangID++; // increment for next Vorgang (if more than one added)
                                }
                                else
                                {
                                    Utils.Logger.LogMessage("Vorgang ID = " + v.ID + " (ContainerNr: " + v.Containernummer + ", Kunde: " + v.Kundenname + ", Anschrift: " + v.Anschrift + ") kann nicht hinzugefügt werden, da die Anforderung Nr. " + v.AnforderungID + " nicht existiert", Global._logsFilePath);
                                }
                            }

                            // Items that match neither branch, such as a known ID whose pickup
                            // date was already set, leave nothing pending, so this save writes
                            // nothing for them.
                            entities.SaveChanges();
                        }
                    }
                    catch (Exception e)
                    {
                        // The logged "neue ID" is the ID the next new process would have received,
                        // not necessarily one this item used.
                        Utils.Logger.LogMessage("Fehler beim Synchronisieren der Vorgang ID = " + v.ID + " (neue ID = " + maxVorgangID + ") - (ContainerNr: " + v.Containernummer + ", Kunde: " + v.Kundenname + ", Anschrift: " + v.Anschrift + ")", Global._logsFilePath);
                        Utils.Logger.LogException(e, Global._logsFilePath);
                    }
                }

            }
            // return number of submitted Vorgaenge
            return vorgaenge.Count;
        }

        public byte[] SyncVorgaengeFile(byte[] file)
        {
            var now = DateTime.Now;
            // The name combines local time as yyyyMMddHHmmss with a GUID without dashes, so two
            // uploads in the same second still get different files.
            var tmpFileName = "Vorgaenge_" + now.Year.ToString("D4") + now.Month.ToString("D2") + now.Day.ToString("D2") + now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2") + "_" + Guid.NewGuid().ToString("N") + ".json";
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Global._vorgaengeFilePath, tmpFileName), file);
            using (var stream = System.IO.File.OpenRead(System.IO.Path.Combine(Global._vorgaengeFilePath, tmpFileName)))
            {
                // The hash is taken from the file read back from disk, not from the input array,
                // so the caller can compare it with the hash of the bytes it sent.
                return Sha256.ComputeHash(stream);
            }
        }

        /// <summary>
        /// A process counts as a duplicate when customer, address, container, requirement and
        /// weight match and both dates match down to the second, milliseconds ignored; a date
        /// missing on both sides also matches. Example: deliveries at 10:15:30.200 and 10:15:30.900
        /// match, but a missing date never matches a set one. If the query throws, the error is
        /// logged and false is returned, so SyncVorgaenge then inserts the process.
        /// </summary>
        private bool IstDoppelt(Daten.WebModels.WebVorgang v, Daten.ContainerverwaltungEntities entities)
        {
            try
            {
                var queryVorgang = entities.Vorgang.Where(i =>
                i.KundenID == v.KundenID
                && i.AnschriftID == v.AnschriftID
                && i.ContainerID == v.ContainerID
                && i.AnforderungID == v.AnforderungID
                && i.Gewicht == v.Gewicht
                && ((i.DatumAuslieferung.HasValue && v.DatumAuslieferung.HasValue && i.DatumAuslieferung.Value.Year == v.DatumAuslieferung.Value.Year && i.DatumAuslieferung.Value.Month == v.DatumAuslieferung.Value.Month && i.DatumAuslieferung.Value.Day == v.DatumAuslieferung.Value.Day && i.DatumAuslieferung.Value.Hour == v.DatumAuslieferung.Value.Hour && i.DatumAuslieferung.Value.Minute == v.DatumAuslieferung.Value.Minute && i.DatumAuslieferung.Value.Second == v.DatumAuslieferung.Value.Second) || (!i.DatumAuslieferung.HasValue && !v.DatumAuslieferung.HasValue))
                && ((i.DatumAbholung.HasValue && v.DatumAbholung.HasValue && i.DatumAbholung.Value.Year == v.DatumAbholung.Value.Year && i.DatumAbholung.Value.Month == v.DatumAbholung.Value.Month && i.DatumAbholung.Value.Day == v.DatumAbholung.Value.Day && i.DatumAbholung.Value.Hour == v.DatumAbholung.Value.Hour && i.DatumAbholung.Value.Minute == v.DatumAbholung.Value.Minute && i.DatumAbholung.Value.Second == v.DatumAbholung.Value.Second) || (!i.DatumAbholung.HasValue && !v.DatumAbholung.HasValue))
                );
                if (queryVorgang.FirstOrDefault() != null)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Utils.Logger.LogMessage("Fehler beim Prüfen doppelten Vorgängen für den Vorgang ID = " + v.ID + " (ContainerNr: " + v.Containernummer + ", Kunde: " + v.Kundenname + ", Anschrift: " + v.Anschrift + ")", Global._logsFilePath);
                Utils.Logger.LogException(e, Global._logsFilePath);
                return false;
            }
        }

        public void SyncAnforderungen(List<Daten.WebModels.WebAnforderung> anforderungen)
        {
            lock (locker)
            {
                // Only requirements flagged synchronisable and carrying a non-empty reference are
                // processed, and only their Referenz value is written; IDs not found in the
                // database are skipped silently.
                var onlySynchronisable = anforderungen.Where(a => a.IsSynchronisable && !string.IsNullOrEmpty(a.Referenz));
                foreach (var anf in onlySynchronisable)
                {
                    try
                    {
                        using (var entities = new Daten.ContainerverwaltungEntities())
                        {
                            entities.Database.Connection.ConnectionString = Global.ConnString;

                            var anforderung = entities.Anforderung.Where(i => i.ID == anf.ID).FirstOrDefault();
                            if (anforderung != null)
                            {
                                anforderung.Referenz = anf.Referenz;
                            }

                            entities.SaveChanges();
                        }
                    }
                    catch (Exception e)
                    {
                        Utils.Logger.LogMessage("Fehler beim Synchronisieren der Anforderung ID = " + anf.ID + "( Kunde: " + anf.Kundenname + ", Anschrift: " + anf.Anschrift + ")", Global._logsFilePath);
                        Utils.Logger.LogException(e, Global._logsFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Has no effect while Global's timer already exists, because Global only schedules when no
        /// timer is set.
        /// </summary>
        public void ScheduleRechnungslauf()
        {
            Global.ScheduleRechnungslauf();
        }
    }
}
