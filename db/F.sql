-- Area F: zalrovia_pdv (shop till: closing, stock documents, tester write-offs, goods-in, used-phone buy-back,
-- IMEI reservations, loyalty-card links, replication outbox).
-- Applied to npuntocassa and to every shop schema.

-- carscar, dettagli_carscar and articolo are created by E.sql; only the columns this area needs are added.
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS concluso varchar(10) DEFAULT 'NO';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS note_interne text;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS misuratore varchar(50) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS data_iniziotrasporto datetime DEFAULT NULL;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS DocStampato varchar(2) DEFAULT 'NO';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS suffisso_numero_doc varchar(20) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS id_busta int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS pi varchar(20) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS cf varchar(20) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS totiva double DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS id_cliente varchar(50) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_codice_cliente varchar(50) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_nome varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_cognome varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS indirizzo varchar(255) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS cap varchar(10) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS localita varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS prov varchar(10) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_nazione varchar(50) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS id_elaborazione int DEFAULT NULL;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS mag_da varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS mag_a varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS pos_veloce double DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS tr_altropdv int DEFAULT 0;

ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS qtaarr int DEFAULT 0;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS scontop_ordine varchar(20) DEFAULT '0';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS scontov_ordine double DEFAULT 0;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS descrizione_scontrino varchar(255) DEFAULT '';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS id_busta int DEFAULT 0;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS tokenveloce varchar(50) DEFAULT '';
-- the closing (chiusura.cs) sums qta and totale of its detail rows as Field<float>: single-precision columns.
ALTER TABLE dettagli_carscar MODIFY COLUMN qta float DEFAULT 0, MODIFY COLUMN totale float DEFAULT 0;

ALTER TABLE articolo ADD COLUMN IF NOT EXISTS CodiceBarre varchar(50) DEFAULT '';
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS etichetta_scontrino varchar(100) DEFAULT '';
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS imei int DEFAULT 0;
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS sim int DEFAULT 0;
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS costoultimo double DEFAULT 0;
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS datacarico datetime DEFAULT NULL;
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS iva_acquisto double DEFAULT 22;
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS prezzo double DEFAULT 0;

-- old-regime invoice link of a sale (closings up to 2019)
CREATE TABLE IF NOT EXISTS fc (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idco int DEFAULT 0,
  idcentro int DEFAULT 0,
  idfc int DEFAULT NULL
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS magazzino (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  arrivo int DEFAULT 0,
  totcaricati int DEFAULT 0,
  totscaricati int DEFAULT 0,
  disponibilita int DEFAULT 0,
  KEY (codice)
) DEFAULT CHARSET=latin1;

-- replication outbox: shop rows (sql, eseguito), central rows (sql, ip)
CREATE TABLE IF NOT EXISTS `sql` (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `sql` longtext,
  eseguito varchar(2) DEFAULT 'NO',
  ip varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS log_annulliresi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  data_movimento datetime DEFAULT NULL,
  tipo varchar(20) DEFAULT '',
  id_carscar int DEFAULT 0,
  idcentro_carscar int DEFAULT 0,
  totale double DEFAULT 0,
  datadoc date DEFAULT NULL,
  idoperatore int DEFAULT 0,
  operatore varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_salvadanai (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  titolo varchar(100) DEFAULT '',
  valore varchar(1) DEFAULT '+',
  galrotro int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS salvadanai_vendite (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codiceordine int DEFAULT 0,
  idcentro int DEFAULT 0,
  id_riga int DEFAULT 0,
  id_salvadanaio int DEFAULT 0,
  valore double DEFAULT 0
) DEFAULT CHARSET=latin1;

-- vouchers issued
CREATE TABLE IF NOT EXISTS rc (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcentro int DEFAULT 0,
  codice varchar(50) DEFAULT '',
  dataBuono date DEFAULT NULL,
  tipoBuono varchar(50) DEFAULT '',
  totBuono double DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS buste_tester (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcentro int DEFAULT 0,
  note varchar(255) DEFAULT '',
  idoperatore int DEFAULT 0,
  operatore varchar(100) DEFAULT '',
  data_apertura_busta date DEFAULT NULL,
  data_operazione datetime DEFAULT NULL
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS liste_fidelity_contatti (
  id int NOT NULL AUTO_INCREMENT,
  idcentro_contatto int DEFAULT 0,
  idcontatto int DEFAULT 0,
  fidelity varchar(50) DEFAULT '',
  idcentro int NOT NULL DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  data_operazione datetime DEFAULT NULL,
  PRIMARY KEY (id, idcentro)
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS liste_contatti (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nome varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS liste_contatti_estrazioni (
  id_lista int DEFAULT 0,
  id_contatto int DEFAULT 0,
  idcentro_contatto int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- IMEIs on stock, keyed by imei (stato 1 loaded, 0 sold, -1 reserved)
CREATE TABLE IF NOT EXISTS imei_caricati (
  imei varchar(50) NOT NULL PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  stato int DEFAULT 1,
  id_doc_carico int DEFAULT 0,
  idcentro_carico int DEFAULT 0,
  id_doc int DEFAULT 0,
  idcentro int DEFAULT 0,
  data_primoacquisto date DEFAULT NULL,
  id_primoacquisto int DEFAULT 0,
  idcentro_primoacquisto int DEFAULT 0,
  costo_primoacquisto double DEFAULT 0,
  mag_primoacquisto varchar(100) DEFAULT '',
  prenotato int DEFAULT 0,
  data_prenotazione datetime DEFAULT NULL,
  id_prenotazione int DEFAULT NULL
) DEFAULT CHARSET=latin1;

-- reservations: the shop gives its own rows negative ids
CREATE TABLE IF NOT EXISTS prenotazione_imei (
  id int NOT NULL PRIMARY KEY,
  data_prenotazione datetime DEFAULT NULL,
  imei_prenotato varchar(50) DEFAULT '',
  idcentro_prenota int DEFAULT 0,
  idoperatore_prenota int DEFAULT 0,
  codice varchar(50) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  prenotazione_sbloccata int DEFAULT 0,
  data_sblocco datetime DEFAULT NULL,
  idoperatore_sblocca int DEFAULT 0,
  operatore_sblocca varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- order <-> goods-in document link
CREATE TABLE IF NOT EXISTS documenti_ordini (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  iddocmaster int DEFAULT 0,
  idmaster int DEFAULT 0,
  iddoccentro int DEFAULT 0,
  idcentro int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- extra data of a used-phone buy-back (one row per carscar RU header)
CREATE TABLE IF NOT EXISTS usato_info_aggiuntive (
  id_carscar int NOT NULL,
  idcentro_carscar int NOT NULL,
  accessori varchar(255) DEFAULT '',
  condizioni_prodotto varchar(255) DEFAULT '',
  doc_anag_tipo varchar(50) DEFAULT '',
  doc_anag_rilasciato_da varchar(100) DEFAULT '',
  doc_anag_numero varchar(50) DEFAULT '',
  iban varchar(50) DEFAULT '',
  pagamento varchar(50) DEFAULT '',
  consegna varchar(100) DEFAULT '',
  numdoc_garanzia varchar(50) DEFAULT '',
  datadoc_garanzia date DEFAULT NULL,
  PRIMARY KEY (id_carscar, idcentro_carscar)
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS contatti (
  id int NOT NULL AUTO_INCREMENT,
  idcentro int NOT NULL DEFAULT 0,
  nome varchar(100) DEFAULT '',
  cognome varchar(100) DEFAULT '',
  email varchar(200) DEFAULT '',
  cellulare varchar(50) DEFAULT '',
  luogo_nascita varchar(100) DEFAULT '',
  data_nascita date DEFAULT NULL,
  PRIMARY KEY (id, idcentro)
) DEFAULT CHARSET=latin1;

-- central sales/movements lines, one per document line of every shop
CREATE TABLE IF NOT EXISTS vendite_elaborazione_dettagli (
  id int NOT NULL DEFAULT 0,
  idcentro int NOT NULL DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  documento varchar(10) DEFAULT '',
  numerodoc varchar(50) DEFAULT '',
  datadoc date DEFAULT NULL,
  idoperatore int DEFAULT 0,
  operatore varchar(100) DEFAULT '',
  idcontatto int DEFAULT 0,
  idcentro_contatto int DEFAULT 0,
  codice varchar(50) DEFAULT '',
  descrizione varchar(255) DEFAULT '',
  imei varchar(255) DEFAULT '',
  costo double DEFAULT 0,
  prezzo double DEFAULT 0,
  codiva varchar(10) DEFAULT '',
  tr int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_iva (
  codice varchar(10) NOT NULL PRIMARY KEY,
  aliquota double DEFAULT 0,
  usato int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tipo_movimenti (
  codice varchar(10) NOT NULL PRIMARY KEY,
  carico varchar(1) DEFAULT '=',
  scarico varchar(1) DEFAULT '='
) DEFAULT CHARSET=latin1;
