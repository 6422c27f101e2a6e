/*
 * Runs the invoice export in one context: it reads the single Settings row, collects the Vorgänge
 * picked up after the last run, writes one CSV per customer and only then stores the new run time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Daten.Helpers
{
    public static class RechnungslaufHelper
    {
        // Schreibt je Kunde eine Rechnungsdatei (CSV) mit den seit dem letzten Rechnungslauf abgeholten Vorgängen
        public static void RunRechnungslauf(string connString, string pfad)
        {
            using (var entities = new ContainerverwaltungEntities())
            {
                // Set before the first query, so this run uses the passed connection instead of
                // the configured one.
                entities.Database.Connection.ConnectionString = connString;

                var settings = entities.Settings.First();
                var lauf = DateTime.Now;
                var seit = settings.RechnungslaufLastRun ?? DateTime.MinValue;
                var vorgaenge = entities.Vorgang
                    .Include("Kunde").Include("Anschrift").Include("Container")
                    .Where(i => i.DatumAbholung.HasValue && i.DatumAbholung > seit)
                    .ToList();

                Directory.CreateDirectory(pfad);
                // Grouping by the Kunde object works because one context returns a single instance
                // per customer row.
                foreach (var kunde in vorgaenge.GroupBy(i => i.Kunde))
                {
                    var zeilen = kunde.Select(v => string.Join(";", v.Container.Nummer, v.Anschrift,
                        Format(v.DatumAuslieferung), Format(v.DatumAbholung), Convert.ToString(v.Gewicht, CultureInfo.InvariantCulture)));
                    File.WriteAllLines(Path.Combine(pfad, kunde.Key.Name + "_" + lauf.ToString("yyyyMMdd") + ".csv"), zeilen);
                }

                // Stored only after all files are written, so an exception while writing keeps the
                // old time and the next run repeats the same Vorgänge.
                settings.RechnungslaufLastRun = lauf;
                entities.SaveChanges();
            }
        }

        static string Format(DateTime? datum)
        {
            return datum.HasValue ? datum.Value.ToString("yyyy-MM-dd HH:mm:ss") : "";
        }
    }
}
