/*
 * Entity classes mapped by ContainerverwaltungEntities: customers, containers, addresses of a
 * customer, requests and recurring requests on an address, and tours. Vorgang ties a container to
 * a customer, an address and a request, and carries delivery and pickup dates and a weight.
 * Settings holds the invoice run's weekday, time, last run and output folder, which
 * RechnungslaufHelper reads and updates.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Daten
{
    public class Kunde
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool Inaktiv { get; set; }
    }

    public class Container
    {
        public int ID { get; set; }
        public string Nummer { get; set; }
        public bool Inaktiv { get; set; }
    }

    public class Anschrift
    {
        public int ID { get; set; }
        public int KundenID { get; set; }
        /// <summary>
        /// The attribute is needed because EF's convention would look for KundeID, the navigation
        /// name plus the key.
        /// </summary>
        [ForeignKey("KundenID")]
        public virtual Kunde Kunde { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
        public bool IsLieferanschrift { get; set; }
        public bool Inaktiv { get; set; }

        public override string ToString()
        {
            // Gives the "Strasse, Ort" text that the web models and the invoice lines show, e.g.
            // "Hauptstr. 1, Berlin".
            return Strasse + ", " + Ort;
        }
    }

    public class Tour
    {
        public int ID { get; set; }
        public DateTime Datum { get; set; }
    }

    public class Anforderung
    {
        public int ID { get; set; }
        public int AnschriftID { get; set; }
        /// <summary>
        /// No attribute is needed here, because AnschriftID matches the navigation name plus ID and
        /// EF pairs them by convention.
        /// </summary>
        public virtual Anschrift Anschrift { get; set; }
        public int? TourID { get; set; }
        public string Referenz { get; set; }
    }

    public class WiederkehrendeAnforderung
    {
        public int ID { get; set; }
        public int AnschriftID { get; set; }
        public virtual Anschrift Anschrift { get; set; }
    }

    public class Vorgang
    {
        public Vorgang()
        {
        }

        public Vorgang(int id, WebModels.WebVorgang v)
        {
            ID = id;
            SetPropertiesFromWebVorgang(v);
        }

        /// <summary>
        /// The database does not generate this value, so whoever inserts a Vorgang must choose the
        /// ID, as the constructor taking an id does.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ID { get; set; }
        public int KundenID { get; set; }
        [ForeignKey("KundenID")]
        public virtual Kunde Kunde { get; set; }
        public int AnschriftID { get; set; }
        public virtual Anschrift Anschrift { get; set; }
        public int ContainerID { get; set; }
        public virtual Container Container { get; set; }
        public int AnforderungID { get; set; }
        public int? ReferenzAnforderungID { get; set; }
        public DateTime? DatumAuslieferung { get; set; }
        public DateTime? DatumAbholung { get; set; }
        public decimal? Gewicht { get; set; }

        // ReferenzAnforderungID setzt der Aufrufer, nur wenn die Anforderung existiert
        public void SetPropertiesFromWebVorgang(WebModels.WebVorgang v)
        {
            // ID is left alone, so the same method can overwrite a tracked entity or fill a new
            // one; the display fields of WebVorgang are not copied back.
            KundenID = v.KundenID;
            AnschriftID = v.AnschriftID;
            ContainerID = v.ContainerID;
            AnforderungID = v.AnforderungID;
            DatumAuslieferung = v.DatumAuslieferung;
            DatumAbholung = v.DatumAbholung;
            Gewicht = v.Gewicht;
        }
    }

    public class Settings
    {
        public int ID { get; set; }
        public int RechnungslaufTag { get; set; }
        [Column("RechnungslaufZeit")]
        public string RechnungslaufZeitText { get; set; }
        [NotMapped]
        public TimeSpan RechnungslaufZeit
        {
            // Throws if the stored text is null or not a valid TimeSpan; "06:30:00", for example,
            // parses to six and a half hours.
            get { return TimeSpan.Parse(RechnungslaufZeitText); }
            set { RechnungslaufZeitText = value.ToString(); }
        }
        public DateTime? RechnungslaufLastRun { get; set; }
        public string RechnungslaufPfad { get; set; }
    }
}
