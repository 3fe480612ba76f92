/*
 * A dettagli_doc subclass that passes its DataTable and server address to the base constructor and
 * also keeps both in its own private fields.
 */
using System.Timers;
using System.Data;
using System.Windows.Forms;

namespace AlraLix
{
    public class dettaglio_attivazione : dettagli_doc 
    {

        DataTable elenco_negozi = null;
        DataTable elenco_negozi_tutti = null;
        string ip_server = "";
        public string id_premio = "";
        public string id_sotto_premio = "";

    public dettaglio_attivazione(DataTable elenco_negozi ,string ipserver):base(elenco_negozi,ipserver ) {
        ip_server = ipserver;
        this.elenco_negozi = elenco_negozi; 
    }

        
    }
}
