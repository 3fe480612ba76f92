-- Area D: targets (premi target=1, tracks, service items, thresholds, weights, constraints),
-- extra-contest rules, bonus, web targets, contests (gare), promotions and sub-promotions.
-- Applied to npuntocassa and to every shop schema.

-- Statements queued for the shops (DB_Utility.scriviInSql).
CREATE TABLE IF NOT EXISTS `sql` (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `sql` longtext,
  ip varchar(100) DEFAULT '',
  data timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET=latin1;

-- Promotions (target=0) and targets (target=1).
CREATE TABLE IF NOT EXISTS premi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  titolo varchar(255) DEFAULT '',
  contributo varchar(100) DEFAULT '',
  visibile varchar(2) DEFAULT 'SI',
  data_dal date DEFAULT NULL,
  data_al date DEFAULT NULL,
  promo_mese varchar(20) DEFAULT '',
  target int DEFAULT 0,
  codice_target varchar(50) DEFAULT '',
  ngiorni varchar(10) DEFAULT '0',
  data_inizio date DEFAULT NULL,
  visualizzato int DEFAULT 0,
  email tinyint(1) DEFAULT 0,
  giorni_lavorativi double DEFAULT 0,
  homepage tinyint(1) DEFAULT 0,
  visibile_pdv int DEFAULT 1,
  destinatari_email varchar(500) DEFAULT '',
  orario_email varchar(20) DEFAULT '',
  id_operatore int DEFAULT 0,
  id_promo_web int DEFAULT 0,
  id_premio_web int DEFAULT 0,
  id_target_web int DEFAULT 0,
  versione_web varchar(20) DEFAULT '',
  soglie_fisse tinyint(1) DEFAULT 0,
  tipo_soglia varchar(5) DEFAULT 'A',
  download_automatico tinyint(1) DEFAULT 0,
  mod_vendita_wind3 int DEFAULT 0,
  disattiva_scontrino int DEFAULT 0,
  iva_vendita varchar(10) DEFAULT '',
  fidelity int DEFAULT 0,
  ck1 int DEFAULT 0,
  ck2 int DEFAULT 0,
  ck3 int DEFAULT 0,
  ck4 int DEFAULT 0,
  ck5 int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Tracks (piste) of a target.
CREATE TABLE IF NOT EXISTS gruppi_target (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_target int DEFAULT 0,
  gruppo varchar(255) DEFAULT '',
  tipo varchar(20) DEFAULT '',
  tipologia int DEFAULT -1,
  avanzamento_visibile int DEFAULT 0,
  avanzamenti_tutti_visibile int DEFAULT 0,
  raggruppamento int DEFAULT 0,
  gruppo_padre varchar(255) DEFAULT '',
  id_gruppo_padre int DEFAULT 0,
  id_salvadanaio varchar(20) DEFAULT '',
  titolo_salvadanaio varchar(255) DEFAULT '',
  visibile_target int DEFAULT 1,
  visibile_prevendita int DEFAULT 1,
  id_pistacollegata varchar(20) DEFAULT '',
  operatore_pistacollegata varchar(20) DEFAULT '',
  soglie_invertite int DEFAULT 0,
  gate int DEFAULT 0,
  id_gate varchar(20) DEFAULT '',
  id_gruppitarget_web int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Sub-promotions of a promotion, service items (voci) of a target track.
CREATE TABLE IF NOT EXISTS contributo_premio (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_premio int DEFAULT 0,
  titolo varchar(255) DEFAULT '',
  titolo_web varchar(255) DEFAULT '',
  valore decimal(12,2) DEFAULT 0,
  soglia decimal(12,2) DEFAULT 0,
  gruppo varchar(255) DEFAULT '',
  idgruppo int DEFAULT 0,
  visibile int DEFAULT 1,
  valenza decimal(12,4) DEFAULT 1,
  canone decimal(12,2) DEFAULT 0,
  valenza_compenso varchar(20) DEFAULT '',
  peso_percentuale decimal(12,4) DEFAULT 0,
  punti decimal(12,4) DEFAULT 0,
  punti_dipendente decimal(12,4) DEFAULT 0,
  id_servizio_collegato int DEFAULT 0,
  id_sottopromo_web int DEFAULT 0,
  data_promo_web date DEFAULT NULL,
  id_contributopremio_web int DEFAULT 0,
  emetti_ddt int DEFAULT 0,
  pagamento_tre varchar(50) DEFAULT '',
  abilita_serv_collegato int DEFAULT 1,
  abilita_art_collegato int DEFAULT 1
) DEFAULT CHARSET=latin1;

-- Articles of a sub-promotion.
CREATE TABLE IF NOT EXISTS articoli_premi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_contributo int DEFAULT 0,
  id_premio int DEFAULT 0,
  codice varchar(50) DEFAULT '',
  taggy varchar(50) DEFAULT '',
  principale int DEFAULT 0,
  sconto varchar(20) DEFAULT '0',
  upfront varchar(20) DEFAULT '0',
  scontrino varchar(20) DEFAULT '',
  imei varchar(10) DEFAULT '0',
  sim int DEFAULT 0,
  fattura_ds int DEFAULT 0,
  fatturads varchar(10) DEFAULT '0',
  tel int DEFAULT 0,
  cliente_pda varchar(10) DEFAULT '0',
  raccogli_canone int DEFAULT 0,
  vendita int DEFAULT 0,
  id_contributo_target int DEFAULT 0,
  id_premio_target int DEFAULT 0,
  da_scaricare int DEFAULT 0,
  premio decimal(12,2) DEFAULT 0,
  prezzo varchar(20) DEFAULT '0',
  visibile_servizio int DEFAULT 1,
  documenti int DEFAULT 0,
  codice_articolo varchar(50) DEFAULT '',
  somma_canone int DEFAULT 0,
  gestione_stato int DEFAULT 0,
  prezzo_dinamico int DEFAULT 0,
  is_opzione int DEFAULT 0,
  step decimal(12,2) DEFAULT 0,
  min_step int DEFAULT 0,
  max_step int DEFAULT 0,
  titolo_step varchar(255) DEFAULT '',
  tipo varchar(5) DEFAULT '',
  richiedi_sempre_dati int DEFAULT 0,
  dropshipping int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS articoli_premi_salvadanai (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_artpremio int DEFAULT 0,
  codice varchar(50) DEFAULT '',
  idsalvadanaio int DEFAULT 0,
  idcontributo int DEFAULT 0,
  valore varchar(20) DEFAULT '0'
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS contributi_premio_collegati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_padre int DEFAULT 0,
  id_figlio int DEFAULT 0,
  obbligatorio int DEFAULT 0,
  titolo varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS contributo_salvadanai (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcontributo int DEFAULT 0,
  idsalvadanaio int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Map old target/service -> duplicated target/service.
CREATE TABLE IF NOT EXISTS associazione_target_duplicati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_premio_old int DEFAULT 0,
  id_contributo_old int DEFAULT 0,
  id_premio int DEFAULT 0,
  id_contributo int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Promotion lists, customer lists and fidelity lists.
CREATE TABLE IF NOT EXISTS premi_liste (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_premio int DEFAULT 0,
  id_lista int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS liste_contatti_estrazioni (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_lista int DEFAULT 0,
  id_contatto int DEFAULT 0,
  idcentro_contatto int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS liste_fidelity_promo (
  id_promo int DEFAULT 0,
  fidelity varchar(50) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Thresholds per company ($PDV$n for one shop), per shop and per service.
CREATE TABLE IF NOT EXISTS soglie_target_new (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idgruppo int DEFAULT 0,
  gruppo varchar(255) DEFAULT '',
  min decimal(12,2) DEFAULT 0,
  max decimal(12,2) DEFAULT 0,
  premio varchar(20) DEFAULT '0',
  premio_secondario varchar(20) DEFAULT '0',
  fte decimal(12,2) DEFAULT 0,
  azienda varchar(100) DEFAULT '',
  id_soglia_raggruppamento int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS soglie_target_negozio (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idgruppo int DEFAULT 0,
  idnegozio int DEFAULT 0,
  soglia decimal(12,2) DEFAULT 0,
  sogliesuvalenza int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS soglie_target_servizi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_contributo int DEFAULT 0,
  id_soglia int DEFAULT 0,
  valore decimal(12,2) DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS soglie_target_dipendenti (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_dipendente int DEFAULT 0,
  dipendente varchar(200) DEFAULT '',
  id_salvadanaio varchar(20) DEFAULT '',
  id_pista varchar(20) DEFAULT '',
  id_servizio varchar(20) DEFAULT '',
  s1 varchar(20) DEFAULT '', s2 varchar(20) DEFAULT '', s3 varchar(20) DEFAULT '', s4 varchar(20) DEFAULT '', s5 varchar(20) DEFAULT '',
  c1 varchar(20) DEFAULT '', c2 varchar(20) DEFAULT '', c3 varchar(20) DEFAULT '', c4 varchar(20) DEFAULT '', c5 varchar(20) DEFAULT '',
  p1 varchar(20) DEFAULT '', p2 varchar(20) DEFAULT '', p3 varchar(20) DEFAULT '', p4 varchar(20) DEFAULT '', p5 varchar(20) DEFAULT '',
  soglie_suattivazioni int DEFAULT 0,
  id_target int DEFAULT 0,
  id_target_riferimento int DEFAULT 0,
  obiettivo varchar(20) DEFAULT '',
  id_piste_collegate varchar(255) DEFAULT '',
  piste_collegate varchar(500) DEFAULT '',
  piste varchar(500) DEFAULT '',
  piste_sommate varchar(500) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Threshold constraints.
CREATE TABLE IF NOT EXISTS target_vincoli (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_target int DEFAULT 0,
  id_pista int DEFAULT 0,
  id_soglia int DEFAULT 0,
  tipo varchar(50) DEFAULT '',
  formula varchar(500) DEFAULT '',
  operatore_vincolo int DEFAULT 0,
  valore_vincolo decimal(12,2) DEFAULT 0,
  nome_vincolo int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Service weights per shop and per period.
CREATE TABLE IF NOT EXISTS target_valenzaservizi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcontributo int DEFAULT 0,
  idcentro int DEFAULT 0,
  valenza decimal(12,4) DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_valenzaservizi_sudata (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_target int DEFAULT 0,
  id_servizio int DEFAULT 0,
  valenza decimal(12,4) DEFAULT 0,
  dal date DEFAULT NULL,
  al date DEFAULT NULL
) DEFAULT CHARSET=latin1;

-- Practice states of a sale line.
CREATE TABLE IF NOT EXISTS target_stati_servizi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  stato varchar(100) DEFAULT '',
  target int DEFAULT 1
) DEFAULT CHARSET=latin1;

-- Extra-contest rules and their details.
CREATE TABLE IF NOT EXISTS target_extragara (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  azienda varchar(100) DEFAULT '',
  id_target int DEFAULT 0,
  titolo varchar(255) DEFAULT '',
  effetto_valore tinyint(1) DEFAULT 0,
  valore varchar(50) DEFAULT '',
  effetto_salvadanaio tinyint(1) DEFAULT 0,
  id_salvadanaio varchar(20) DEFAULT '',
  valore_salvadanaio_effetto varchar(50) DEFAULT '',
  formula_salvadanaio_effetto varchar(500) DEFAULT '',
  operatore1 varchar(20) DEFAULT '',
  valore1 varchar(50) DEFAULT '',
  operatore2 varchar(20) DEFAULT '',
  valore2 varchar(50) DEFAULT '',
  logical_op varchar(20) DEFAULT '',
  effetto_compensobase tinyint(1) DEFAULT 0,
  id_pista_compensobase varchar(20) DEFAULT '',
  valore_compensobase_effetto varchar(50) DEFAULT '',
  formula_compensobase_effetto varchar(500) DEFAULT '',
  effetto_premio tinyint(1) DEFAULT 0,
  id_pista_premio varchar(20) DEFAULT '',
  valore_premio_effetto varchar(50) DEFAULT '',
  formula_premio_effetto varchar(500) DEFAULT '',
  effetto_totalepista tinyint(1) DEFAULT 0,
  id_pista_totalepista varchar(20) DEFAULT '',
  valore_totalepista_effetto varchar(50) DEFAULT '',
  formula_totalepista_effetto varchar(500) DEFAULT '',
  effetto_attivazioni tinyint(1) DEFAULT 0,
  id_pista_attivazioni varchar(20) DEFAULT '',
  valore_attivazioni_effetto varchar(50) DEFAULT '',
  formula_attivazioni_effetto varchar(500) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_extragara_dettagli (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_extragara int DEFAULT 0,
  id_riga varchar(20) DEFAULT '',
  tipo varchar(50) DEFAULT '',
  id_target varchar(20) DEFAULT '',
  id_pista varchar(20) DEFAULT '',
  id_servizio varchar(20) DEFAULT '',
  operazione1 varchar(20) DEFAULT '',
  valore1 varchar(50) DEFAULT '',
  operazione_concatenazione varchar(20) DEFAULT '',
  operazione2 varchar(20) DEFAULT '',
  valore2 varchar(50) DEFAULT '',
  logical_op varchar(20) DEFAULT '',
  alias varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Bonus types and bonus configurations of a target.
CREATE TABLE IF NOT EXISTS tabella_target_bonus (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  titolo varchar(255) DEFAULT '',
  tipo_calcolo varchar(50) DEFAULT '',
  ordine_calcolo int DEFAULT 0,
  p1 varchar(100) DEFAULT '', p2 varchar(100) DEFAULT '', p3 varchar(100) DEFAULT '', p4 varchar(100) DEFAULT '', p5 varchar(100) DEFAULT '',
  id_operatore int DEFAULT 0,
  attivo varchar(2) DEFAULT '1'
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_bonus (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_premio int DEFAULT 0,
  id_tipo_bonus int DEFAULT 0,
  titolo varchar(255) DEFAULT '',
  configurazione varchar(500) DEFAULT '',
  s1 varchar(20) DEFAULT '', s2 varchar(20) DEFAULT '', s3 varchar(20) DEFAULT '', s4 varchar(20) DEFAULT '', s5 varchar(20) DEFAULT '',
  s6 varchar(20) DEFAULT '', s7 varchar(20) DEFAULT '', s8 varchar(20) DEFAULT '', s9 varchar(20) DEFAULT '', s10 varchar(20) DEFAULT '',
  c1 varchar(20) DEFAULT '', c2 varchar(20) DEFAULT '', c3 varchar(20) DEFAULT '', c4 varchar(20) DEFAULT '', c5 varchar(20) DEFAULT '',
  c6 varchar(20) DEFAULT '', c7 varchar(20) DEFAULT '', c8 varchar(20) DEFAULT '', c9 varchar(20) DEFAULT '', c10 varchar(20) DEFAULT '',
  azienda varchar(100) DEFAULT '',
  numcodice varchar(20) DEFAULT '',
  soglia_raggiunta varchar(20) DEFAULT '',
  compenso_ottenuto varchar(20) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Results of the staff-target processing.
CREATE TABLE IF NOT EXISTS target_dipendenti_elaborazione (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_target int DEFAULT 0,
  data_elaborazione datetime DEFAULT NULL
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_dipendenti_pisteservizi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  id_dipendente int DEFAULT 0,
  dipendente varchar(200) DEFAULT '',
  id_pista int DEFAULT 0,
  pista varchar(255) DEFAULT '',
  id_servizio varchar(20) DEFAULT '0',
  servizio varchar(255) DEFAULT '',
  attivazioni double DEFAULT 0,
  punti double DEFAULT 0,
  compenso double DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_dipendenti_pisteservizi_oggi LIKE target_dipendenti_pisteservizi;

CREATE TABLE IF NOT EXISTS target_dipendenti_attivazioni (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  idcentro int DEFAULT 0,
  idoperatore int DEFAULT 0,
  id_sotto_premio int DEFAULT 0,
  stato_pratiche int DEFAULT 0,
  qta double DEFAULT 0,
  datadoc date DEFAULT NULL
) DEFAULT CHARSET=latin1;

-- Telephone operators (carriers) and web target configuration.
CREATE TABLE IF NOT EXISTS tabella_operatoritelefonici (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  operatore varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_targetweb_tipologie (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  tipologia varchar(255) DEFAULT '',
  id_operatore int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_targetweb_abilitati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_tipologia_target int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_targetweb_varianti (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  variante varchar(255) DEFAULT '',
  tipo varchar(50) DEFAULT '',
  idoperatore int DEFAULT 0,
  id_tipologia_target int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_targetweb_variantiabilitate (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  azienda varchar(100) DEFAULT '',
  pdv varchar(20) DEFAULT '',
  variante int DEFAULT 0,
  tipologia int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_target_web_soglie (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_target int DEFAULT 0,
  id_pista int DEFAULT 0,
  id_tipologia_target int DEFAULT 0,
  par1 int DEFAULT 0, par2 int DEFAULT 0, par3 int DEFAULT 0, par4 int DEFAULT 0, par5 int DEFAULT 0,
  soglia int DEFAULT 0,
  min varchar(20) DEFAULT '0',
  max varchar(20) DEFAULT '0',
  premio varchar(20) DEFAULT '0'
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_target_web_classificazione_soglie (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_tipologia_target int DEFAULT 0,
  tipo varchar(50) DEFAULT '',
  descrizione varchar(255) DEFAULT '',
  posizione int DEFAULT 0,
  id_web int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_targetweb_classificazioni_abilitate (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_target int DEFAULT 0,
  azienda varchar(100) DEFAULT '',
  pdv varchar(20) DEFAULT '',
  P1 varchar(20) DEFAULT '', P2 varchar(20) DEFAULT '', P3 varchar(20) DEFAULT '', P4 varchar(20) DEFAULT '', P5 varchar(20) DEFAULT '',
  descrizione_p1 varchar(255) DEFAULT '', descrizione_p2 varchar(255) DEFAULT '', descrizione_p3 varchar(255) DEFAULT '',
  descrizione_p4 varchar(255) DEFAULT '', descrizione_p5 varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_targetweb_valenzaservizi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_target int DEFAULT 0,
  id_servizio int DEFAULT 0,
  id_classificazioni int DEFAULT 0,
  valenza varchar(20) DEFAULT '0'
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_target_web_log (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  tipo varchar(50) DEFAULT '',
  id_web varchar(20) DEFAULT '',
  id_interno varchar(20) DEFAULT '',
  data timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS export_clienti (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_target int DEFAULT 0,
  mail varchar(255) DEFAULT '',
  cartella varchar(255) DEFAULT '',
  tipo_export varchar(50) DEFAULT '',
  cliente varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS export_clienti_dettagli (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_export int DEFAULT 0,
  titolo varchar(255) DEFAULT '',
  configurazioni text,
  tipo varchar(50) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Agency contacts.
CREATE TABLE IF NOT EXISTS contatti_agenzie (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nome varchar(100) DEFAULT '',
  cognome varchar(100) DEFAULT '',
  telefono varchar(50) DEFAULT '',
  mail varchar(200) DEFAULT '',
  professione varchar(100) DEFAULT '',
  motivo_contatto varchar(255) DEFAULT '',
  motivo_nonvendita varchar(255) DEFAULT '',
  data_contatto date DEFAULT NULL,
  id_operatore int DEFAULT 0,
  id_negozio int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Contests, their recipients, objectives and objective details (children go with the contest).
CREATE TABLE IF NOT EXISTS gare (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nome varchar(255) DEFAULT '',
  tipo varchar(50) DEFAULT '',
  dal date DEFAULT NULL,
  al date DEFAULT NULL,
  compenso varchar(50) DEFAULT '',
  tutti_destinatari int DEFAULT 1,
  operatore_obiettivi varchar(20) DEFAULT ''
) ENGINE=InnoDB DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS gare_destinatari (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_gara int NOT NULL,
  id_destinatario int DEFAULT 0,
  FOREIGN KEY (id_gara) REFERENCES gare(id) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS gare_obiettivi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_gara int NOT NULL,
  id_riga int DEFAULT 0,
  tipo_obiettivo varchar(50) DEFAULT '',
  titolo_obiettivo varchar(255) DEFAULT '',
  FOREIGN KEY (id_gara) REFERENCES gare(id) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS gare_obiettivi_dettagli (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_obiettivo int NOT NULL,
  id_target varchar(20) DEFAULT '',
  id_pista varchar(20) DEFAULT '',
  id_servizi varchar(255) DEFAULT '',
  codici_articolo varchar(500) DEFAULT '',
  idgruppo_articolo varchar(20) DEFAULT '',
  idsottogruppo_articolo varchar(20) DEFAULT '',
  idinsieme_articolo varchar(20) DEFAULT '',
  percentuale_contatti varchar(20) DEFAULT NULL,
  numero_contatti varchar(20) DEFAULT NULL,
  obiettivo varchar(50) DEFAULT '',
  tipo_obiettivo_target varchar(50) DEFAULT '',
  tipo_obiettivo_venduto varchar(50) DEFAULT '',
  FOREIGN KEY (id_obiettivo) REFERENCES gare_obiettivi(id) ON DELETE CASCADE
) ENGINE=InnoDB DEFAULT CHARSET=latin1;

-- Staff (only the columns the target jobs read).
CREATE TABLE IF NOT EXISTS operatori (
  IDdip int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nome varchar(100) DEFAULT '',
  cognome varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Customers (only the columns the promotion look-ups read).
CREATE TABLE IF NOT EXISTS contatti (
  id int NOT NULL,
  idcentro int NOT NULL DEFAULT 0,
  check1 int DEFAULT 0, check2 int DEFAULT 0, check3 int DEFAULT 0, check4 int DEFAULT 0, check5 int DEFAULT 0,
  fidelity_card varchar(50) DEFAULT '',
  PRIMARY KEY (id, idcentro)
) DEFAULT CHARSET=latin1;

-- Sales documents and articles: defined here too because area E (which sorts later) also creates them;
-- columns as in E.sql plus those the target engine reads (id_sottopromozione, num_battuta).
CREATE TABLE IF NOT EXISTS carscar (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idCentro int DEFAULT 0,
  Magazzino varchar(100) DEFAULT '',
  mag_destinazione varchar(100) DEFAULT '',
  magazzino_destinazione varchar(100) DEFAULT '',
  idcentro_destinazione int DEFAULT 0,
  documento varchar(10) DEFAULT '',
  causale varchar(20) DEFAULT '',
  numerodoc varchar(50) DEFAULT '',
  datadoc date DEFAULT NULL,
  ora varchar(20) DEFAULT '',
  data_movimento datetime DEFAULT NULL,
  idoperatore varchar(20) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  Pagamento varchar(50) DEFAULT '',
  TotalePag double DEFAULT 0,
  Pagamento2 varchar(50) DEFAULT '',
  TotalePag2 double DEFAULT 0,
  altro_pagamento varchar(255) DEFAULT '',
  Totlordo double DEFAULT 0,
  totnetto double DEFAULT 0,
  annullato varchar(2) DEFAULT 'NO',
  reso varchar(2) DEFAULT 'NO',
  manuale varchar(2) DEFAULT 'NO',
  note text,
  note_annullato varchar(255) DEFAULT '',
  note_spedizione varchar(255) DEFAULT '',
  fiscale_annullato double DEFAULT 0,
  id_oper_annullato varchar(20) DEFAULT '',
  oper_annullato varchar(100) DEFAULT '',
  num_scontrino_annullato varchar(50) DEFAULT '',
  fattura varchar(20) DEFAULT '',
  codice_lotteria varchar(50) DEFAULT '',
  idcontatto int DEFAULT 0,
  idcentro_contatto int DEFAULT 0,
  idcentro_altropdv int DEFAULT 0,
  idcarscar_doc int DEFAULT 0,
  idcentrocarscar_doc int DEFAULT 0,
  imei varchar(50) DEFAULT '',
  sim varchar(50) DEFAULT '',
  ntelefono varchar(50) DEFAULT '',
  fatturaDS varchar(50) DEFAULT '',
  clientepda varchar(100) DEFAULT '',
  docacquisito varchar(50) DEFAULT '',
  c_ragionesociale varchar(200) DEFAULT '',
  pi varchar(20) DEFAULT '',
  cliente varchar(50) DEFAULT '',
  fornitore varchar(50) DEFAULT '',
  elaborazione int DEFAULT 0,
  inviato int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS dettagli_carscar (
  CodiceOrdine int NOT NULL DEFAULT 0,
  idCentro int NOT NULL DEFAULT 0,
  id_riga int NOT NULL DEFAULT 0,
  codice varchar(50) DEFAULT '',
  desc_articolo varchar(255) DEFAULT NULL,
  qta double DEFAULT 0,
  prezzo double DEFAULT 0,
  sconto double DEFAULT 0,
  totale double DEFAULT 0,
  costo_ultimo double DEFAULT 0,
  iva double DEFAULT 0,
  codice_iva varchar(10) DEFAULT '',
  imei varchar(50) DEFAULT '',
  sim varchar(50) DEFAULT '',
  ntelefono varchar(50) DEFAULT '',
  fatturaDS varchar(50) DEFAULT '',
  clientepda varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  id_premio int DEFAULT 0,
  id_sotto_premio int DEFAULT 0,
  canone double DEFAULT 0,
  canone_padre double DEFAULT 0,
  idinterno int DEFAULT 0,
  reso varchar(2) DEFAULT 'NO',
  scontrino varchar(2) DEFAULT 'SI',
  note varchar(255) DEFAULT '',
  note_riga varchar(255) DEFAULT '',
  stato_pratiche int DEFAULT 0,
  note_stato varchar(255) DEFAULT '',
  stato_target_pratica int DEFAULT 0,
  data_attivazione_servizio date DEFAULT NULL,
  paystore_idlog int DEFAULT NULL,
  id_sottopromozione int DEFAULT 0,
  num_battuta int DEFAULT 0,
  PRIMARY KEY (CodiceOrdine, idCentro, id_riga)
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS articolo (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Codice varchar(50) DEFAULT '',
  Descrizione varchar(255) DEFAULT '',
  famiglia varchar(100) DEFAULT '',
  categoria varchar(100) DEFAULT '',
  marca varchar(100) DEFAULT '',
  idgruppo int DEFAULT 0,
  idsottogruppo int DEFAULT 0,
  iva double DEFAULT 22,
  target int DEFAULT 0,
  artservizio int DEFAULT 0,
  salvadanaio int DEFAULT 0,
  scontrino varchar(2) DEFAULT 'SI',
  escludi_da_vendita int DEFAULT 0,
  docacquisito varchar(50) DEFAULT '',
  codice_fatturazione varchar(50) DEFAULT '',
  costo_ultimo double DEFAULT 0,
  street_price double DEFAULT 0,
  listino double DEFAULT 0,
  KEY (Codice)
) DEFAULT CHARSET=latin1;

