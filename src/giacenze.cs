/*
 * Holds the server address and the table of active shops, plus a warehouse code when one is given.
 * The two-argument constructor marks the instance as master.
 */
using System;

using System.Data;
using MySql.Data;
using MySql.Data.MySqlClient;
using VodaPcConnection;


namespace AlraLix
{
    public class giacenze
    {
        System.Data.DataTable elenco_negozi = null;
        private string ip_server = "";
        private string strCodMag = "";
        private Boolean master = false;


        public giacenze(string ip_serv, DataTable elenco_negozi_attivi)
        {
            this.ip_server = ip_serv;
            this.elenco_negozi = elenco_negozi_attivi;

            this.master = true;

        }

        /// <summary>
        /// Shop form: stores strCodM and leaves master false.
        /// </summary>
        public giacenze(string ip_serv, string strCodM, DataTable elenco_negozi_attivi)
        {
            this.ip_server = ip_serv;
            this.strCodMag = strCodM;
            this.elenco_negozi = elenco_negozi_attivi;

        }
    }
}
