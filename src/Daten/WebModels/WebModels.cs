/*
 * Flat transfer objects that the SOAP service sends and receives in place of the EF entities. Each
 * has an empty constructor, used when a client or test fills one by object initializer, and a
 * constructor that copies from its entity and flattens navigation properties into display strings
 * such as Kundenname and Anschrift. Those copy constructors read Kunde and Anschrift through the
 * entity, so the navigation objects must be loaded or lazily loadable when they run, or a
 * NullReferenceException follows.
 */
using System;

namespace Daten.WebModels
{
    public class WebKunde
    {
        public WebKunde()
        {
        }

        public WebKunde(Kunde k)
        {
            ID = k.ID;
            Name = k.Name;
        }

        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class WebContainer
    {
        public WebContainer()
        {
        }

        public WebContainer(Container c)
        {
            ID = c.ID;
            Nummer = c.Nummer;
        }

        public int ID { get; set; }
        public string Nummer { get; set; }
    }

    public class WebAnschrift
    {
        public WebAnschrift()
        {
        }

        /// <summary>
        /// Only the ID, the customer and the street fields are copied; IsLieferanschrift and
        /// Inaktiv stay on the server.
        /// </summary>
        public WebAnschrift(Anschrift a)
        {
            ID = a.ID;
            KundenID = a.KundenID;
            Kundenname = a.Kunde.Name;
            Strasse = a.Strasse;
            Ort = a.Ort;
        }

        public int ID { get; set; }
        public int KundenID { get; set; }
        public string Kundenname { get; set; }
        public string Strasse { get; set; }
        public string Ort { get; set; }
    }

    public class WebTour
    {
        public WebTour()
        {
        }

        public WebTour(Tour t)
        {
            ID = t.ID;
            Datum = t.Datum;
        }

        public int ID { get; set; }
        public DateTime Datum { get; set; }
    }

    public class WebAnforderung
    {
        public WebAnforderung()
        {
        }

        public WebAnforderung(Anforderung a)
        {
            ID = a.ID;
            AnschriftID = a.AnschriftID;
            TourID = a.TourID;
            Referenz = a.Referenz;
            // Two navigation hops, from Anforderung to Anschrift to Kunde.
            Kundenname = a.Anschrift.Kunde.Name;
            Anschrift = a.Anschrift.ToString();
        }

        public int ID { get; set; }
        public int AnschriftID { get; set; }
        public int? TourID { get; set; }
        public string Referenz { get; set; }
        public string Kundenname { get; set; }
        public string Anschrift { get; set; }
        /// <summary>
        /// Never set from the entity, so it stays false unless the sender sets it; the tests show
        /// that SyncAnforderungen takes Referenz only from entries where it is true.
        /// </summary>
        public bool IsSynchronisable { get; set; }
    }

    public class WebWiederkehrendeAnforderung
    {
        public WebWiederkehrendeAnforderung()
        {
        }

        public WebWiederkehrendeAnforderung(WiederkehrendeAnforderung a)
        {
            ID = a.ID;
            AnschriftID = a.AnschriftID;
            Kundenname = a.Anschrift.Kunde.Name;
            Anschrift = a.Anschrift.ToString();
        }

        public int ID { get; set; }
        public int AnschriftID { get; set; }
        public string Kundenname { get; set; }
        public string Anschrift { get; set; }
    }

    public class WebVorgang
    {
        public WebVorgang()
        {
        }

        public WebVorgang(Vorgang v)
        {
            ID = v.ID;
            KundenID = v.KundenID;
            AnschriftID = v.AnschriftID;
            ContainerID = v.ContainerID;
            AnforderungID = v.AnforderungID;
            // ReferenzAnforderungID goes out to the client, but
            // Vorgang.SetPropertiesFromWebVorgang does not take it back.
            ReferenzAnforderungID = v.ReferenzAnforderungID;
            DatumAuslieferung = v.DatumAuslieferung;
            DatumAbholung = v.DatumAbholung;
            Gewicht = v.Gewicht;
            Containernummer = v.Container.Nummer;
            Kundenname = v.Kunde.Name;
            Anschrift = v.Anschrift.ToString();
        }

        public int ID { get; set; }
        public int KundenID { get; set; }
        public int AnschriftID { get; set; }
        public int ContainerID { get; set; }
        public int AnforderungID { get; set; }
        public int? ReferenzAnforderungID { get; set; }
        public DateTime? DatumAuslieferung { get; set; }
        public DateTime? DatumAbholung { get; set; }
        public decimal? Gewicht { get; set; }
        /// <summary>
        /// Containernummer, Kundenname and Anschrift are for display only and are ignored when a
        /// WebVorgang is written back.
        /// </summary>
        public string Containernummer { get; set; }
        public string Kundenname { get; set; }
        public string Anschrift { get; set; }
    }
}
