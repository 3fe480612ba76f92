-- Area C: customers, suppliers, contacts/CRM, operators, shops, configuration, replication, messaging.
-- Tables created by an earlier file (00_daticentri, A, B) only get the columns area C needs.

ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `indirizzo` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `cap` varchar(10) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `localita` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `prov` varchar(10) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `telefono` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `cellulare` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `fax` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `email` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `web` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `cliente_finale` int DEFAULT 0;
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `tipologia` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `nazione` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `codice_sdi` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `pec` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `note_anagrafica` text;
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `sconto_anagrafica` decimal(10,2) DEFAULT 0;
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `responsabile` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `autSMS` varchar(10) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `autEMAIL` varchar(10) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `luogonascita` varchar(255) DEFAULT '';
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `datanascita` date NULL;
ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS `data_ricontatto` datetime NULL;
CREATE TABLE IF NOT EXISTS contatti (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idcentro` int DEFAULT 0,
  `nome` varchar(255) DEFAULT '',
  `cognome` varchar(255) DEFAULT '',
  `telefono` varchar(255) DEFAULT '',
  `cellulare` varchar(255) DEFAULT '',
  `email` varchar(255) DEFAULT '',
  `indirizzo` varchar(255) DEFAULT '',
  `localita` varchar(255) DEFAULT '',
  `cap` varchar(255) DEFAULT '',
  `prov` varchar(255) DEFAULT '',
  `pi` varchar(255) DEFAULT '',
  `cf` varchar(255) DEFAULT '',
  `luogo_nascita` varchar(255) DEFAULT '',
  `data_nascita` date NULL,
  `note_contatto` text,
  `abilita_whatsapp` int DEFAULT 0,
  `abilita_email` int DEFAULT 0,
  `check1` int DEFAULT 0,
  `check2` int DEFAULT 0,
  `check3` int DEFAULT 0,
  `check4` int DEFAULT 0,
  `check5` int DEFAULT 0,
  `data_ricontatto` datetime NULL,
  `contatto_rapido` int DEFAULT 0,
  `fidelity_card` varchar(255) DEFAULT '',
  `idoperatore` varchar(50) DEFAULT '',
  `operatore` varchar(255) DEFAULT '',
  `note_operatore` text,
  `id_stato` varchar(20) DEFAULT '',
  `stato` varchar(255) DEFAULT '',
  `note_stato` text,
  `data_stato` datetime NULL,
  `data_acquisizione` datetime NULL,
  `stato_privacy` int DEFAULT 0,
  `data_privacy` datetime NULL,
  `contatto_bloccato` varchar(10) DEFAULT '',
  `data_scadenza` datetime NULL
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS contatti_cancellati (
  `id` int DEFAULT 0,
  `idcentro` int DEFAULT 0,
  `nome` varchar(255) DEFAULT '',
  `cognome` varchar(255) DEFAULT '',
  `telefono` varchar(255) DEFAULT '',
  `cellulare` varchar(255) DEFAULT '',
  `email` varchar(255) DEFAULT '',
  `indirizzo` varchar(255) DEFAULT '',
  `localita` varchar(255) DEFAULT '',
  `cap` varchar(255) DEFAULT '',
  `prov` varchar(255) DEFAULT '',
  `pi` varchar(255) DEFAULT '',
  `cf` varchar(255) DEFAULT '',
  `luogo_nascita` varchar(255) DEFAULT '',
  `data_nascita` date NULL,
  `note_contatto` text,
  `abilita_whatsapp` int DEFAULT 0,
  `abilita_email` int DEFAULT 0,
  `check1` int DEFAULT 0,
  `check2` int DEFAULT 0,
  `check3` int DEFAULT 0,
  `check4` int DEFAULT 0,
  `check5` int DEFAULT 0,
  `data_cancellazione` datetime NULL,
  `operatore` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS contatti_blacklist (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `ntelefono` varchar(255) DEFAULT '',
  `operatore` varchar(255) DEFAULT '',
  `data_dal` datetime NULL
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS numtel_operatori_verificati (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `ntelefono` varchar(255) DEFAULT '',
  `oper_tel_origine` varchar(255) DEFAULT '',
  `oper_tel_attuale` varchar(255) DEFAULT '',
  `data_verifica_oper_tel` datetime NULL,
  `status` varchar(255) DEFAULT '',
  `error_code` varchar(255) DEFAULT '',
  `error_text` varchar(255) DEFAULT '',
  `da_import` varchar(255) DEFAULT '',
  `risposta_servizio` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS contatti_log_modifiche (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data_oper` datetime NULL,
  `operatore` varchar(255) DEFAULT '',
  `id_contatto` int DEFAULT 0,
  `idcentro_contatto` int DEFAULT 0,
  `note_ricontatto_old` text,
  `data_ricontatto_old` datetime NULL
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS contatti_storico (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idcentro` int DEFAULT 0,
  `id_contatto` int DEFAULT 0,
  `idcentro_contatto` int DEFAULT 0,
  `data_operazione` datetime NULL,
  `idoperatore` int DEFAULT 0,
  `note` text,
  `id_stato` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_stati_contatto (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `stato` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS crm_stati_lavorazione (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `stato` varchar(255) DEFAULT '',
  `lavorato` int DEFAULT 0,
  `appuntamento_preso` int DEFAULT 0
) DEFAULT CHARSET=latin1;
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `software` int DEFAULT 0;
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `user` varchar(255) DEFAULT '';
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `password` varchar(255) DEFAULT '';
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `mansione` varchar(255) DEFAULT '';
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `monteore` varchar(255) DEFAULT '';
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `inservizio` varchar(10) DEFAULT '';
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `magazzino` varchar(255) DEFAULT '';
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `matricola` varchar(255) DEFAULT '';
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `interno` varchar(50) DEFAULT '';
ALTER TABLE operatori ADD COLUMN IF NOT EXISTS `id_device` varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS operatori_negozi (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idOperatore` int DEFAULT 0,
  `numcodice` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS operatori_aziende (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idDip` int DEFAULT 0,
  `cod_azienda` varchar(255) DEFAULT '',
  `azienda` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS dashboard_utenti_negozi (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_operatore` int DEFAULT 0,
  `numcodice` int DEFAULT 0,
  `magazzino` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS crm_login (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idoperatore` int DEFAULT 0,
  `operatore` varchar(255) DEFAULT '',
  `login` datetime NULL,
  `logout` datetime NULL,
  `forzato` int DEFAULT 0,
  `forzato_da` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS reg_presenze (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idDip` int DEFAULT 0,
  `idCentro` int DEFAULT 0,
  `data` date NULL,
  `ora` time NULL,
  `tipo` varchar(255) DEFAULT '',
  `cambio` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS `fiscale_annullato` decimal(14,2) DEFAULT 0;
ALTER TABLE fc ADD COLUMN IF NOT EXISTS `codice_sdi` varchar(255) DEFAULT '';
ALTER TABLE fc ADD COLUMN IF NOT EXISTS `pec` varchar(255) DEFAULT '';
ALTER TABLE fc ADD COLUMN IF NOT EXISTS `nazione` varchar(255) DEFAULT '';
ALTER TABLE mag_assistenza ADD COLUMN IF NOT EXISTS `id_forn` varchar(50) DEFAULT '';
ALTER TABLE mag_assistenza ADD COLUMN IF NOT EXISTS `id_stato` int DEFAULT 0;
ALTER TABLE mag_assistenza ADD COLUMN IF NOT EXISTS `stato` varchar(255) DEFAULT '';
ALTER TABLE mag_assistenza ADD COLUMN IF NOT EXISTS `id_operatore` int DEFAULT 0;
ALTER TABLE mag_assistenza ADD COLUMN IF NOT EXISTS `data_modifica` datetime NULL;
ALTER TABLE mag_assistenza ADD COLUMN IF NOT EXISTS `id_carscar` int DEFAULT 0;
ALTER TABLE mag_assistenza ADD COLUMN IF NOT EXISTS `annullata` int DEFAULT 0;
CREATE TABLE IF NOT EXISTS centri_assistenza (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_fornitore` int DEFAULT 0,
  `titolo` varchar(255) DEFAULT '',
  `tipo` varchar(255) DEFAULT '',
  `emailcat` varchar(255) DEFAULT '',
  `visibile` int DEFAULT 1
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS liste_contatti (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `nome` varchar(255) DEFAULT '',
  `id_operatore` int DEFAULT 0,
  `operatore` varchar(255) DEFAULT '',
  `data_creazione` datetime NULL,
  `data_ultima_modifica` datetime NULL,
  `data_ultimo_aggiornamento` datetime NULL,
  `inserimento_libero` int DEFAULT 0,
  `lista_vuota` int DEFAULT 0,
  `interno` int DEFAULT 0,
  `id_device` int DEFAULT 0,
  `totale_estrazioni` int DEFAULT 0,
  `contatti_importati` int DEFAULT 0,
  `visibile` int DEFAULT 1
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS liste_contatti_criteri (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_lista` int DEFAULT 0,
  `tab` varchar(255) DEFAULT '',
  `tipo` varchar(255) DEFAULT '',
  `valore` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS liste_contatti_estrazioni (
  `id_lista` int DEFAULT 0,
  `id_contatto` int DEFAULT 0,
  `idcentro_contatto` int DEFAULT 0,
  `num_tel` varchar(255) DEFAULT '',
  `importato_dafile` int DEFAULT 0,
  `idcentro_associazione` int DEFAULT 0,
  `id_operatore_associazione` int DEFAULT 0,
  `operatore_associazione` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `idcontatto` int DEFAULT 0;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `idcentro_contatto` int DEFAULT 0;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `numtel` varchar(255) DEFAULT '';
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `id_premio` int DEFAULT 0;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `id_sotto_premio` int DEFAULT 0;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `id_sottopromozione` int DEFAULT 0;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `id_gruppotarget` int DEFAULT 0;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `gruppo_target` varchar(255) DEFAULT '';
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS `servizio_target` varchar(255) DEFAULT '';
CREATE TABLE IF NOT EXISTS contatti_assegnati_operatore (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_contatto` int DEFAULT 0,
  `idcentro_contatto` int DEFAULT 0,
  `idoperatore` int DEFAULT 0,
  `operatore` varchar(255) DEFAULT '',
  `lavorazione_dal` datetime NULL,
  `lavorazione_al` datetime NULL,
  `id_lista` int DEFAULT 0,
  `lista` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS crm_contatti_lavorazione (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_lista` int DEFAULT 0,
  `lista` varchar(255) DEFAULT '',
  `id_contatto` int DEFAULT 0,
  `idcentro_contatto` int DEFAULT 0,
  `idoperatore` int DEFAULT 0,
  `operatore` varchar(255) DEFAULT '',
  `inizio_ora` datetime NULL,
  `fine_ora` datetime NULL,
  `durata_sec` int DEFAULT 0,
  `id_stato` int DEFAULT 0,
  `note` text,
  `in_lavorazione` int DEFAULT 0,
  `da_richiamare` datetime NULL
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS crm_appuntamenti (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data_appuntamento` datetime NULL,
  `idcentro_appuntamento` int DEFAULT 0,
  `nomecentro_appuntamento` varchar(255) DEFAULT '',
  `note_appuntamento` text,
  `id_lavorazione` int DEFAULT 0,
  `id_stato_gestione` int DEFAULT 0,
  `note_gestione` text,
  `id_carscar` int DEFAULT 0,
  `idcentro_carscar` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS crm_messaggi (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_lista` int DEFAULT 0,
  `titolo` varchar(255) DEFAULT '',
  `messaggio` text,
  `file` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS landingpage (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_wordpress` int DEFAULT 0,
  `titolo` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS landingpage_contatti (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_landing` int DEFAULT 0,
  `tipologia` varchar(255) DEFAULT '',
  `idcontatto` int DEFAULT 0,
  `idcentro_contatto` int DEFAULT 0,
  `data_acquisizione` datetime NULL
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS config_landingpage (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `last_id_contatto` int DEFAULT 0,
  `id_lista` int DEFAULT 0,
  `id_lista_api` int DEFAULT 0,
  `idcentro` int DEFAULT 0,
  `indirizzo_api` varchar(255) DEFAULT '',
  `tipologia` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS premi_liste (
  `id_premio` int DEFAULT 0,
  `id_lista` int DEFAULT 0
) DEFAULT CHARSET=latin1;
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `intestazioneNonFiscale` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `user` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `priorita` int DEFAULT 0;
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `abilitato` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `semaforo` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `tel` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `fax` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `pec_azienda` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `soglia_smscrediti_alert` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `mittente_emailinvio` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `smtp_emailinvio` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `porta_emailinvio` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `nomeutente_emailinvio` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `password_emailinvio` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `ssl_emailinvio` varchar(50) DEFAULT '';
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `online` int DEFAULT 0;
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS `whatsapp_webhook_url` varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS gruppi_pdv (
  `id_gruppo` int NOT NULL AUTO_INCREMENT,
  KEY (id_gruppo),
  `gruppo` varchar(255) DEFAULT '',
  `id_centro` int DEFAULT 0,
  `nomecentro` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS oper_altra_data (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data_oper` datetime NULL,
  `qta_oper` int DEFAULT 0,
  `qta_oper_eseguite` int DEFAULT 0,
  `tipo_oper` varchar(5) DEFAULT '',
  `Operatore` varchar(255) DEFAULT '',
  `id_operatore` int DEFAULT 0,
  `note` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS log (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `descrizione` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS cassaeffettiva (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data` date NULL,
  `fiscale_cassa` decimal(14,2) DEFAULT 0,
  `fondocassa` decimal(14,2) DEFAULT 0,
  `nota` text,
  `orario` varchar(20) DEFAULT '',
  `isdichiusura` int DEFAULT 0,
  `chiusure_vecchie_rt` int DEFAULT 0,
  `data_operazione` datetime NULL
) DEFAULT CHARSET=latin1;
ALTER TABLE prelievi ADD COLUMN IF NOT EXISTS `daCassetto` varchar(2) DEFAULT '0';
ALTER TABLE prelievi ADD COLUMN IF NOT EXISTS `residuo` decimal(14,2) DEFAULT 0;
ALTER TABLE prelievi ADD COLUMN IF NOT EXISTS `idversamento` int DEFAULT 0;
CREATE TABLE IF NOT EXISTS versamenti_chiusura (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data` datetime NULL,
  `importo` decimal(14,2) DEFAULT 0,
  `note` text,
  `operatore` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
ALTER TABLE tabella_iva ADD COLUMN IF NOT EXISTS `natura` varchar(255) DEFAULT '';
ALTER TABLE tabella_iva ADD COLUMN IF NOT EXISTS `usato` int DEFAULT 0;
CREATE TABLE IF NOT EXISTS tabella_rate_pagamenti (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `cod_pag` varchar(20) DEFAULT '',
  `giorni` int DEFAULT 0
) DEFAULT CHARSET=latin1;
ALTER TABLE tabella_conti ADD COLUMN IF NOT EXISTS `iban` varchar(255) DEFAULT '';
ALTER TABLE tabella_causali_conti ADD COLUMN IF NOT EXISTS `tipo` varchar(5) DEFAULT '';
ALTER TABLE tabella_causali_conti ADD COLUMN IF NOT EXISTS `bloccato` varchar(5) DEFAULT '';
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS `DESTINATARIO` varchar(255) DEFAULT '';
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS `codice_tracciato` varchar(255) DEFAULT '';
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS `fatt_elettronica` int DEFAULT 0;
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS `fatt_elettronica_automatica` int DEFAULT 0;
CREATE TABLE IF NOT EXISTS tabella_vettori (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `vettore` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_causali_trasporto (
  `codice` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `causale` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_aspetto_beni (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `descrizione` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS config_grafica (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `nome` varchar(255) DEFAULT '',
  `txt` varchar(255) DEFAULT '',
  `valore` varchar(255) DEFAULT '',
  `img` varchar(255) DEFAULT '',
  `visibile` int DEFAULT 1,
  `tipo` varchar(255) DEFAULT '',
  `index_padre` int DEFAULT 0,
  `id_icona` int DEFAULT 0,
  `idCentro` varchar(20) DEFAULT '',
  `check_pulsante` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS config_img (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `icona_pulsante` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_pagam_codicifattelettronica (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `codice` varchar(255) DEFAULT '',
  `descrizione` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `abilita_paystore` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `abilitaSpese` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `aggiorna_prezzi_tutticentri` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `autogenera_giftcard` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `barcode_da_codart` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `barcode_su_vendita` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `blocca_AnnulloVendita` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `bloccaPrelieviVersamenti` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `cambio_password` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `cashMachine_pos` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `check_dispo_global` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `check_stato_cassa` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `checkContattiConfig` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `chiusura_obbligatoria` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `circolarita_contatti` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `cod_acconto_ordine` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `codart_assistenza` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `codIva_esenzione` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `config_display` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `config_grafica` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `consenti_selezione_imei` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `contabilita` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `contatti_obblig` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `corrispettivi_pergruppo` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `crm_abilitato` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `crm_idcentro_default` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `crm_license` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `crm_max_lavorazioni_per_contatto` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `custom_galrotro_imei` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `disabilita_venditaArticoli` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `disabilita_vendite` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `disattiva_flag_sc` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `doc_con_scontrino` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `doc_ncgestore` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `email_assistenza` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `email_destinatari` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `etichetta` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `fidelity_config` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `fidelity_digitale_qta_automatica` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `fidelity_digitale_soglia_min` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `fidelity_prefisso` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `file_jitw3_chiusura` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `gestione_compatibilita` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `gestione_imei` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `gestione_sim` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `grafici_homepage` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `id_operatore_autologin` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `importa_imei_tr` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `importa_sim_tr` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `installaz_locale` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `invia_vendite_angelia` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `ip_cashMachine` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `ivatr_venditaaltropdv` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `lingua` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `link_3cx` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `link_tradein` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `logicaInvertita_VenditaContatto` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `lung_scontrino` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `mag_raggruppamento` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `modello_cashMachine` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `modulo_distributore` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `multi_cassa` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `multi_postazione` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `multigestore` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `nomeProviderSms` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `nota_sconto_obblig` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `note_finanziamento_obbligatorie` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `notecredito_sucontogestore` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `NUM_CHAR_ROW_NON_FISC` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `NUM_ROWS_NON_FISC` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `numtel_automatico` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `pagamenti_tre` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `pagamento_nc_gestore` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `path_cashmatic` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `path_doc` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `path_scelta_doc` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `permetti_cambioprezzo` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `permetti_sconto` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `popupRicontatto_formAvvio` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `popupRicontatto_giorniPrima` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `popupRicontatto_sw` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `prenotazione_imei` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `privacy_obbligatoria` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `privacy_sms` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `privacy_sms_testo` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `progressivo_doc_suazienda` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `progressivo_fiscale` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `pwd_assistenza` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `pwd_ws_sms` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `raggruppa_per_piste` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `richiedi_backup` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `rimuovi_doc_scelto` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `riscossionebuono_max_giorni` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `ritiro_usato_config` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `salta_blocco_chiusura` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `salvadanai_tim` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `scontrino_smart` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `scorpora_iva_fatture` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `setting_venditaWindTre` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `sms_ordinecliente` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `stampa_codiceArt` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `stampa_etichette` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `stampa_imei_scontrino` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `stampa_numtelefono` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `stampa_operatore` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `stampa_ricevuta` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `stampaNonFiscale` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `stampaScontrinoCortesia` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `street_price` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `target_con_gruppi` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `tesseraSanitaria_gestita` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `tipo_prezzo` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `tipo_report_chiusura` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `token_secondhand` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `touch` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `tr_venditaaltropdv` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `user_ws_sms` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `vendita_altripdv` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `venditaaltropdv_pdvDefault` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `verifica_acq_DocCli` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `Version` varchar(50) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `whatsapp_license` int DEFAULT 0;
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `ws_server_cliente` varchar(100) DEFAULT '';
ALTER TABLE configurazioni ADD COLUMN IF NOT EXISTS `zalrovia_agenzie` int DEFAULT 0;
CREATE TABLE IF NOT EXISTS accessi_gestionale (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idutente` varchar(20) DEFAULT '',
  `tag_pulsante` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_tag_pulsanti (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `tag` varchar(255) DEFAULT '',
  `nome_pulsante` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
ALTER TABLE puntivendita ADD COLUMN IF NOT EXISTS `nome` varchar(255) DEFAULT '';
ALTER TABLE puntivendita ADD COLUMN IF NOT EXISTS `citta` varchar(255) DEFAULT '';
ALTER TABLE puntivendita ADD COLUMN IF NOT EXISTS `tel` varchar(255) DEFAULT '';
CREATE TABLE IF NOT EXISTS tabella_customcliente (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `tipo` varchar(255) DEFAULT '',
  `entry_point` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS version (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `version_pdv` varchar(50) DEFAULT '',
  `codice_installazione` varchar(100) DEFAULT '',
  `tipo_licenza` int DEFAULT 0,
  `data_licenza` datetime NULL,
  `vultima` varchar(50) DEFAULT '',
  `inlavorazione_elaboratarget` int DEFAULT 0,
  `start_elaboratarget` datetime NULL,
  `contatore_riconnessioni_whatsapp` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS version_interno (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `version` varchar(50) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS config_controllo_campi (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `campo` varchar(255) DEFAULT '',
  `obbligatorio` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_importazioni_web (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `descrizione` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS invio_sms (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data_invio` datetime NULL,
  `titolo` varchar(255) DEFAULT '',
  `testo` text,
  `esito` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS dettagli_invio_sms (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_sms` int DEFAULT 0,
  `numero` varchar(255) DEFAULT '',
  `id_centro` int NULL
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS log_sms (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data_ora` datetime NULL,
  `msg` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS sql_ingresso (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `sql` longtext,
  `eseguito` varchar(2) DEFAULT 'NO'
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS messaggi_whatsapp_config (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `titolo` varchar(255) DEFAULT '',
  `messaggio` text,
  `id_lista` int DEFAULT 0,
  `lista` varchar(255) DEFAULT '',
  `tipo` varchar(255) DEFAULT '',
  `attivo_dal` datetime NULL,
  `attivo_al` datetime NULL,
  `attivo` varchar(5) DEFAULT '',
  `idcentro` int DEFAULT 0,
  `punto_vendita` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS messaggi_whatsappweb (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_messaggio` int DEFAULT 0,
  `id_lista` int DEFAULT 0,
  `idcentro` int DEFAULT 0,
  `numero` varchar(255) DEFAULT '',
  `messaggio` text,
  `inviato` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_log_messaggio_benvenuto (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `numero` varchar(255) DEFAULT '',
  `inviato` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS mess_whatsapp_chat (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `numero_interlocutore` varchar(255) DEFAULT '',
  `data_ora_messaggio` datetime NULL,
  `inviato` int DEFAULT 0,
  `letto` int DEFAULT 0,
  `testo` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_stati (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `stato` varchar(255) DEFAULT '',
  `sw` varchar(255) DEFAULT '',
  `report` varchar(255) DEFAULT '',
  `visibile` int DEFAULT 1,
  `primo_stato` int DEFAULT 0,
  `ultimo_stato` int DEFAULT 0,
  `operazione` varchar(255) DEFAULT '',
  `sms` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS moduli_assistenze (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `alias` varchar(255) DEFAULT '',
  `note` text,
  `visibile` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS mag_assisteza_dettaglipreventivo (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_assistenza` int DEFAULT 0,
  `codice` varchar(255) DEFAULT '',
  `costoultimo` decimal(14,2) DEFAULT 0,
  `iva` varchar(255) DEFAULT '',
  `scontrino` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS target_dipendenti_elaborazione (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_target` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS target_dipendenti_attivazioni (
  `id_elaborazione` int DEFAULT 0,
  `id_sotto_premio` int DEFAULT 0,
  `datadoc` date NULL,
  `qta` int DEFAULT 0,
  `idoperatore` int DEFAULT 0,
  `operatore` varchar(255) DEFAULT '',
  `numvend` varchar(255) DEFAULT '',
  `idcentro` int DEFAULT 0,
  `punti` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS x_talsatec_config_garedipendenti (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `mese` int DEFAULT 0,
  `anno` int DEFAULT 0,
  `tipo` varchar(255) DEFAULT '',
  `compenso` decimal(14,2) DEFAULT 0,
  `num_vincite` int DEFAULT 0,
  `id_servizio` int DEFAULT 0,
  `servizio` varchar(255) DEFAULT '',
  `descrizione_tipo` varchar(255) DEFAULT '',
  `email` varchar(255) DEFAULT '',
  `punteggio_minimo` int DEFAULT 0,
  `titolo` varchar(255) DEFAULT '',
  `id_target` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS x_talsatec_compensigara (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `giorno` date NULL,
  `dipendente` varchar(255) DEFAULT '',
  `punti` int DEFAULT 0,
  `compenso` decimal(14,2) DEFAULT 0,
  `nomegara` varchar(255) DEFAULT '',
  `tipo` varchar(255) DEFAULT '',
  `idvendita` int DEFAULT 0,
  `idcentro` int DEFAULT 0,
  `id_target` int DEFAULT 0,
  `conta` int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS liste_contatti_config_pdvoperatori (
  `idauto` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idLista` int DEFAULT 0,
  `lista` varchar(255) DEFAULT '',
  `idcentri_abilitati` varchar(255) DEFAULT '',
  `idoperatori_abilitati` varchar(255) DEFAULT '',
  `centri_abilitati` varchar(255) DEFAULT '',
  `operatori_abilitati` varchar(255) DEFAULT '',
  `tipo_autorizzazione` varchar(5) DEFAULT '',
  `aut_valida_dal` datetime NULL,
  `aut_valida_al` datetime NULL
) DEFAULT CHARSET=latin1;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS `ck1` int DEFAULT 0;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS `ck2` int DEFAULT 0;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS `ck3` int DEFAULT 0;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS `ck4` int DEFAULT 0;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS `ck5` int DEFAULT 0;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS `codice_target` varchar(255) DEFAULT '';
ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS `gruppo` varchar(255) DEFAULT '';
CREATE TABLE IF NOT EXISTS versamenti (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data` datetime NULL,
  `importo` decimal(14,2) DEFAULT 0,
  `misuratore` varchar(255) DEFAULT '',
  `operatore` varchar(255) DEFAULT '',
  `note` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_targetweb_associazionesalvadanai (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `id_targetabilitato` int DEFAULT 0,
  `salvadanaio_web` varchar(255) DEFAULT '',
  `salvadanaio_interno` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS backup (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `descrizione` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS cassaeffettiva_ripetute (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `data` date NULL
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS imei_azzerati (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `imei` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS log_fatturazione_ricevute (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `descrizione` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS log_paystore (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `descrizione` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS log_syncro (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `descrizione` varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS mess_scontrino (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `messaggio` text
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS target_elaborazione_elenconegozi (
  `id` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `idcentro` int DEFAULT 0
) DEFAULT CHARSET=latin1;
