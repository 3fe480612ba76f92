/*
 * Holds one record as public fields whose preset defaults make a freshly created instance usable
 * without any setup.
 */
using System;
using AlraLix;

namespace AlraLix
{
    public class sottopromozione
    {
        public String id = "";
        public String id_promo = "";
        public String titolo = "";
        public int visibile = 1;
        public int emetti_ddt = 0;
        public int abilita_serv_collegato = 1;
        public int abilita_art_collegato = 1;
        public string id_web = "";
        /// <summary>
        /// Starts as the four-letter text "null", not as a null reference.
        /// </summary>
        public string data_web = "null";
        public string pagamenti_tre = "";
    }
}
