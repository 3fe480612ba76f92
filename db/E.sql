-- Area E: target statistics, employee statistics, sales (vendite), pre-computed sales.
-- Applied to npuntocassa and to every shop schema.

ALTER TABLE carscar
  ADD COLUMN IF NOT EXISTS magazzino_destinazione varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS idcentro_destinazione int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reso varchar(2) DEFAULT 'NO',
  ADD COLUMN IF NOT EXISTS manuale varchar(2) DEFAULT 'NO',
  ADD COLUMN IF NOT EXISTS note_annullato varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS note_spedizione varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS id_oper_annullato varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS oper_annullato varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS num_scontrino_annullato varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS codice_lotteria varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS docacquisito varchar(50) DEFAULT '';

ALTER TABLE dettagli_carscar
  ADD COLUMN IF NOT EXISTS idinterno int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS reso varchar(2) DEFAULT 'NO',
  ADD COLUMN IF NOT EXISTS note_riga varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS data_attivazione_servizio date DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS paystore_idlog int DEFAULT NULL;

ALTER TABLE contatti
  ADD COLUMN IF NOT EXISTS daricontattare int DEFAULT 0;

-- replication queue: statements to replay on the server named by ip
-- sql: defined by an earlier area with every column used here

-- configurazioni: defined by an earlier area with every column used here

ALTER TABLE cassaeffettiva
  ADD COLUMN IF NOT EXISTS importo double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS importoPC double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS prelievo double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS modifica_fiscale_cassa varchar(255) DEFAULT '';

CREATE TABLE IF NOT EXISTS cassaeffettiva_copy (
  id int DEFAULT NULL,
  data date DEFAULT NULL,
  importo double DEFAULT 0,
  importoPC double DEFAULT 0,
  fondocassa double DEFAULT 0,
  prelievo double DEFAULT 0,
  fiscale_cassa double DEFAULT 0,
  modifica_fiscale_cassa varchar(255) DEFAULT '',
  data_eliminazione varchar(30) DEFAULT '',
  operatore_eliminazione varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- prelievi: defined by an earlier area with every column used here

CREATE TABLE IF NOT EXISTS modificapagamento (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_carscar int DEFAULT 0,
  id_centro int DEFAULT 0,
  data datetime DEFAULT NULL,
  valorePagamento double DEFAULT 0,
  pagamento varchar(50) DEFAULT '',
  valorePagamento2 double DEFAULT 0,
  pagamento2 varchar(50) DEFAULT '',
  altropagamento varchar(255) DEFAULT '',
  Operatore varchar(100) DEFAULT '',
  id_operatore varchar(20) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS modificaOperazioneCassa (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_operazione int DEFAULT 0,
  tipo_operazione varchar(50) DEFAULT '',
  data_modifica varchar(30) DEFAULT '',
  valorePrecedente double DEFAULT 0,
  valoreNuovo double DEFAULT 0,
  Operatore varchar(100) DEFAULT '',
  id_operatore varchar(20) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS log_annulliresi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  data_movimento datetime DEFAULT NULL,
  datadoc date DEFAULT NULL,
  tipo varchar(2) DEFAULT '',
  totale double DEFAULT 0,
  id_carscar int DEFAULT 0,
  idcentro_carscar int DEFAULT 0,
  idOperatore varchar(20) DEFAULT '',
  Operatore varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS log_ristampa_scontrino (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  data_ristampa datetime DEFAULT NULL,
  id_carscar int DEFAULT 0,
  idcentro_carscar int DEFAULT 0,
  idOperatore varchar(20) DEFAULT '',
  Operatore varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS log_emissione_scontrino (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  data_emissione datetime DEFAULT NULL,
  id_carscar int DEFAULT 0,
  idcentro_carscar int DEFAULT 0,
  idOperatore varchar(20) DEFAULT '',
  Operatore varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS log_modifica_operatore (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  data_modifica varchar(20) DEFAULT '',
  codiceordine int DEFAULT 0,
  idcentro int DEFAULT 0,
  idOperatore_new varchar(20) DEFAULT '',
  operatore_new varchar(100) DEFAULT '',
  idOperatore_old varchar(20) DEFAULT '',
  operatore_old varchar(100) DEFAULT '',
  idOperatore_modifica varchar(20) DEFAULT '',
  operatore_modifica varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- vouchers issued at the till
ALTER TABLE rc
  ADD COLUMN IF NOT EXISTS tipoBuono varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS nomeCognome varchar(200) DEFAULT '',
  ADD COLUMN IF NOT EXISTS cf varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS piva varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS indirizzo varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS cap varchar(10) DEFAULT '',
  ADD COLUMN IF NOT EXISTS citta varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS provincia varchar(10) DEFAULT '',
  ADD COLUMN IF NOT EXISTS data1 date DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS numScont1 varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS numbuono varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS databuono date DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS buonovalido varchar(2) DEFAULT 'SI',
  ADD COLUMN IF NOT EXISTS cbuono varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS totbuono decimal(10,2) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS idoperatore varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS operatore varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS invalidato_data datetime DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS invalidato_note varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS invalidato_idoperatore varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS invalidato_operatore varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS invalidato_idCarscar int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS idprelievo int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS valido_dal date DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS valido_al date DEFAULT NULL,
  ADD COLUMN IF NOT EXISTS dataPrimaEmissione date DEFAULT NULL;

-- configurazione_buoni: defined by an earlier area with every column used here

ALTER TABLE buoni_promozioni
  ADD COLUMN IF NOT EXISTS id_carscar int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS id_buono int DEFAULT 0;

-- pre-computed sales lines (central), one row per document line
ALTER TABLE vendite_elaborazione_dettagli
  ADD COLUMN IF NOT EXISTS id_auto int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS idoperatore varchar(20) DEFAULT '',
  ADD COLUMN IF NOT EXISTS operatore varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS totale double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS iva double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS codiva varchar(10) DEFAULT '',
  ADD COLUMN IF NOT EXISTS pag1 varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS tot_pag1 double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pag2 varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS tot_pag2 double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS altro_pag varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS fattura int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS scontrino int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS note_riga varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS salvadanai varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS tr int DEFAULT 0;

-- savings pots ("salvadanai") and the sale lines that fill them
-- tabella_salvadanai: defined by an earlier area with every column used here

ALTER TABLE salvadanai_vendite
  ADD COLUMN IF NOT EXISTS salvadanaio varchar(100) DEFAULT '';

-- articoli_premi_salvadanai: defined by an earlier area with every column used here

-- anagrafica: defined by an earlier area with every column used here

-- tmp_table: defined by an earlier area with every column used here

-- insiemi_articoli: defined by an earlier area with every column used here

-- famiglia: defined by an earlier area with every column used here

-- categorie: defined by an earlier area with every column used here

-- operatori: defined by an earlier area with every column used here

-- target ("premi" with target=1), its tracks/groups and the services that count for them
ALTER TABLE premi
  ADD COLUMN IF NOT EXISTS azienda varchar(100) DEFAULT '';

ALTER TABLE gruppi_target
  ADD COLUMN IF NOT EXISTS numgruppo int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS ordine_calcolo int DEFAULT 0;

-- contributo_premio: defined by an earlier area with every column used here

-- saved runs of a target computation (central)
CREATE TABLE IF NOT EXISTS target_elaborazione (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_premio int DEFAULT 0,
  ultima_elaborazione datetime DEFAULT NULL,
  azienda varchar(100) DEFAULT '',
  pdv varchar(255) DEFAULT '',
  bonus int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_elaborazione_dtcalcolo (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  idcentro varchar(20) DEFAULT '',
  idgruppo varchar(20) DEFAULT '',
  idpista varchar(20) DEFAULT '',
  id_padre varchar(20) DEFAULT '',
  is_gruppo varchar(20) DEFAULT '',
  pista varchar(255) DEFAULT '',
  totalepista varchar(50) DEFAULT '',
  totalepista_number varchar(50) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_elaborazione_totalipiste (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  idcentro int DEFAULT 0,
  pdv varchar(100) DEFAULT '',
  azienda varchar(100) DEFAULT '',
  idgruppo int DEFAULT 0,
  id_gruppo_padre int DEFAULT 0,
  totale double DEFAULT 0,
  valenza_servizio varchar(20) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_elaborazione_soglienegozi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  idcentro varchar(20) DEFAULT '',
  idgruppo varchar(20) DEFAULT '',
  attivazioni varchar(50) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_elaborazione_venditealtripdv (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  idcentro int DEFAULT 0,
  idcentro_partenza int DEFAULT 0,
  idgruppo int DEFAULT 0,
  totale double DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_elaborazione_produzione (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  id_target int DEFAULT 0,
  id_magazzino int DEFAULT 0,
  id_pista varchar(20) DEFAULT '',
  nome_pista varchar(255) DEFAULT '',
  totale_produzione double DEFAULT 0,
  totale_produzione_proiezione double DEFAULT 0
) DEFAULT CHARSET=latin1;

-- operatori_negozi: defined by an earlier area with every column used here

-- articoli_premi: defined by an earlier area with every column used here

-- target_stati_servizi: defined by an earlier area with every column used here

-- Outcome of each sale line sent to Angelia (read by vendite_ricerca.dammi_esiti_invii_angelia).
CREATE TABLE IF NOT EXISTS log_angelia_inviovendite (
  id int NOT NULL DEFAULT 0,
  idcentro int NOT NULL DEFAULT 0,
  id_riga int NOT NULL DEFAULT 0,
  avviso text,
  errore text,
  KEY (id, idcentro, id_riga)
) DEFAULT CHARSET=latin1;
