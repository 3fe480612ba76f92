/*
 * Holds six public string lists, each created empty. The class has no methods, so callers do all
 * filling and reading, and nothing here checks duplicates or order.
 */
namespace AlraLix.vendite_precalcolate
{
    public class vendite_calcolo_colonne
    {
        public System.Collections.Generic.List<string> altri_pagamenti = new System.Collections.Generic.List<string>();
        

        /// <summary>
        /// Four parallel lists split by document kind. Callers must keep any matching between them
        /// themselves.
        /// </summary>
        public System.Collections.Generic.List<string> aliquote_scontrini = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> aliquote_fatture = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> aliquote_notecredito = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> aliquote_nonscontrini = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> gruppi_merceologicci = new System.Collections.Generic.List<string>();

    }

    
}
