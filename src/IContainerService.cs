/*
 * Declares the WCF contract that ContainerService implements. The Get operations return filtered
 * web model lists or single objects by ID. SyncVorgaenge and SyncAnforderungen write client
 * changes back to the database. SyncVorgaengeFile stores an uploaded file, and
 * ScheduleRechnungslauf starts the timer for the recurring billing run.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace ContainerverwaltungService
{
    [ServiceContract]
    public interface IContainerService
    {
        [OperationContract]
        List<Daten.WebModels.WebKunde> GetKundenList();

        [OperationContract]
        Daten.WebModels.WebKunde GetKunde(int id);


        [OperationContract]
        List<Daten.WebModels.WebContainer> GetContainerList();

        [OperationContract]
        Daten.WebModels.WebContainer GetContainer(int id);


        [OperationContract]
        List<Daten.WebModels.WebVorgang> GetOffeneVorgaenge();

        [OperationContract]
        Daten.WebModels.WebVorgang GetVorgang(int id);

        /// <summary>
        /// Returns the number of submitted processes, not the number actually saved.
        /// </summary>
        [OperationContract]
        int SyncVorgaenge(List<Daten.WebModels.WebVorgang> vorgaenge);

        [OperationContract]
        void SyncAnforderungen(List<Daten.WebModels.WebAnforderung> anforderungen);

        /// <summary>
        /// Returns the SHA-256 hash of the file as stored on the server.
        /// </summary>
        [OperationContract]
        byte[] SyncVorgaengeFile(byte[] file);


        [OperationContract]
        List<Daten.WebModels.WebAnschrift> GetAnschriftenList();

        [OperationContract]
        List<Daten.WebModels.WebWiederkehrendeAnforderung> GetWiederkehrendeAnforderungenList();
      
        [OperationContract]
        List<Daten.WebModels.WebAnforderung> GetAnforderungenList();

        [OperationContract]
        List<Daten.WebModels.WebTour> GetTourenList();
      
        [OperationContract]
        void ScheduleRechnungslauf();

    }
}
