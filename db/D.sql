-- Area D: targets (premi target=1, tracks, service items, thresholds, weights, constraints),
-- extra-contest rules, bonus, web targets, contests (gare), promotions and sub-promotions.
-- Applied to npuntocassa and to every shop schema.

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

CREATE TABLE IF NOT EXISTS contributi_premio_collegati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_padre int DEFAULT 0,
  id_figlio int DEFAULT 0,
  obbligatorio int DEFAULT 0,
  titolo varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Map old target/service -> duplicated target/service.
CREATE TABLE IF NOT EXISTS associazione_target_duplicati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_premio_old int DEFAULT 0,
  id_contributo_old int DEFAULT 0,
  id_premio int DEFAULT 0,
  id_contributo int DEFAULT 0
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
  formula_attivazioni_effetto varchar(500) DEFAULT '',
  attivo int DEFAULT 1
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
  id_web varchar(20) DEFAULT '',
  id_interno varchar(20) DEFAULT '',
  data_aggiornamento datetime DEFAULT NULL
) DEFAULT CHARSET=latin1;

-- Variant (price list flavour) of each shop, read when a target is published to the web.
CREATE TABLE IF NOT EXISTS daticentri_varianti (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcentro int DEFAULT 0,
  variante int DEFAULT 0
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

-- Tables created by earlier areas (A, B, C): only the columns the target and promotion jobs use
-- that those definitions lack.
ALTER TABLE premi ADD COLUMN IF NOT EXISTS contributo varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS promo_mese varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS codice_target varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS ngiorni varchar(10) DEFAULT '0',
  ADD COLUMN IF NOT EXISTS data_inizio date DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS visualizzato int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS email tinyint(1) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS giorni_lavorativi double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS homepage tinyint(1) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS visibile_pdv int DEFAULT 1,
  ADD COLUMN IF NOT EXISTS destinatari_email varchar(500) DEFAULT '',
  ADD COLUMN IF NOT EXISTS orario_email varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS id_operatore int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS id_premio_web int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS id_target_web int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS versione_web varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS soglie_fisse tinyint(1) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS tipo_soglia varchar(5) DEFAULT 'A',
  ADD COLUMN IF NOT EXISTS download_automatico tinyint(1) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS fidelity int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ck1 int DEFAULT 0, ADD COLUMN IF NOT EXISTS ck2 int DEFAULT 0, ADD COLUMN IF NOT EXISTS ck3 int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ck4 int DEFAULT 0, ADD COLUMN IF NOT EXISTS ck5 int DEFAULT 0;

ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS titolo_web varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS soglia decimal(12,2) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS gruppo varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS idgruppo int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS valenza decimal(12,4) DEFAULT 1,
  ADD COLUMN IF NOT EXISTS canone decimal(12,2) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS valenza_compenso varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS peso_percentuale decimal(12,4) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS punti decimal(12,4) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS punti_dipendente decimal(12,4) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS id_servizio_collegato int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS id_contributopremio_web int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS emetti_ddt int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pagamento_tre varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS abilita_serv_collegato int DEFAULT 1,
  ADD COLUMN IF NOT EXISTS abilita_art_collegato int DEFAULT 1;

ALTER TABLE articoli_premi ADD COLUMN IF NOT EXISTS taggy varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS fattura_ds int DEFAULT 0;

ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS canone_padre double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS stato_pratiche int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS stato_target_pratica int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS note_stato varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS id_sottopromozione int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS num_battuta int DEFAULT 0;

ALTER TABLE target_dipendenti_elaborazione ADD COLUMN IF NOT EXISTS data_ultima_elaborazione datetime DEFAULT NULL;

ALTER TABLE target_dipendenti_attivazioni ADD COLUMN IF NOT EXISTS idgruppo int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS id_gruppo_padre int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS stato_attivazione varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS magazzino varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS idcentro_destinazione int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS valenza decimal(12,2) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS titolo varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS gruppo varchar(255) DEFAULT '';
