/*
 * Saves a price-list import template as one header row in tabella_template_import plus one detail
 * row per mapped file column. The instance carries the header settings (separator, auto-create
 * flag, VAT codes, IMEI) and the server address, while each item of the list passed in carries a
 * single column mapping. inserimento_template writes the header, reads back its generated id, then
 * reuses the same command to insert every detail row under that id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using LanneVanConnection;

namespace AlraLix
{
    public class template_listini
    {
        public int colonna_file = -1;
        public string campo_tabella = "";
        public string header_colonna = "";
        public string visualizzato = "";
        public string separatore = "";
        public string crea_auto_art = "";
        public string iva_acq = "";
        public string iva_vend = "";
        public string imei = "";

        DataTable dt_dettaglio = new DataTable();
        DataTable riga_creata = new DataTable();

        string ip_server = "";

        public template_listini(string ip_server)
        {
            this.ip_server = ip_server;
        }

        public void inserimento_template(string nome_template, List<template_listini> elenco_campi)
        {
            int ultimo_id = -1;
            MySqlConnection conn = new Connessione().connect_master(ip_server);
            string query = "";
            // Single quotes in the name become double quotes before it is stored.
            nome_template = nome_template.Replace("'", "\"");
            // The name is bound to both nome_template and tipo_listino, and the trailing select
            // last_insert_id() makes ExecuteScalar return the new header's id for the detail rows.
            query = "insert into tabella_template_import (nome_template,tipo_listino,tipo_importazione,separatore,crea_art_auto,iva_acq,iva_vend,imei,update_prezzi) value (@nome_template,@nome_template,'LISTINO',@separatore,@crea_auto_art,@iva_acq,@iva_vend,@imei,'1');select last_insert_id();";
            MySqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = query;
            cmd.Parameters.AddWithValue("@nome_template", nome_template);
            cmd.Parameters.AddWithValue("@separatore", separatore);
            cmd.Parameters.AddWithValue("@crea_auto_art", crea_auto_art);
            cmd.Parameters.AddWithValue("@iva_acq", iva_acq);
            cmd.Parameters.AddWithValue("@iva_vend", iva_vend);
            cmd.Parameters.AddWithValue("@imei", imei);
            try
            {
                ultimo_id = Convert.ToInt32(cmd.ExecuteScalar());
                foreach (template_listini riga in elenco_campi)
                {
                    // The "*" and "(!)" markers are stripped from the display text, which is what
                    // gets stored as header_colonna; this changes the caller's list items in
                    // place.
                    riga.visualizzato = riga.visualizzato.Replace("*", "");
                    riga.visualizzato = riga.visualizzato.Replace("(!)", "");
                    query = "insert into tabella_template_import_dettaglio (idtemplate,colonna_file,campo_tabella,header_colonna) values ('"+ultimo_id.ToString()+"','" + riga.colonna_file.ToString() + "',@campo_tabella,@header_colonna)";
                    cmd.CommandText = query;
                    // The command is reused, so the header's parameters must be cleared before
                    // binding this row's two values.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@campo_tabella", riga.campo_tabella);
                    cmd.Parameters.AddWithValue("@header_colonna", riga.visualizzato);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
            catch (Exception f)
            {
                throw f;
            }
        }
    }
}
