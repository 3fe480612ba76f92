-- Area F: zalrovia_pdv (shop till: closing, stock documents, tester write-offs, goods-in, used-phone buy-back,
-- IMEI reservations, loyalty-card links, replication outbox).
-- Applied to npuntocassa and to every shop schema.
-- Tables created by earlier areas get only the columns this area needs that they lack.

ALTER TABLE carscar ADD COLUMN IF NOT EXISTS misuratore varchar(50) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS id_busta int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS pos_veloce double DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS tr_altropdv int DEFAULT 0;

ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS id_busta int DEFAULT 0;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS tokenveloce varchar(50) DEFAULT '';
-- the closing (chiusura.cs) sums qta and totale of its detail rows as Field<float>: single-precision columns.
ALTER TABLE dettagli_carscar MODIFY COLUMN qta float DEFAULT 0, MODIFY COLUMN totale float DEFAULT 0;

ALTER TABLE imei_caricati ADD COLUMN IF NOT EXISTS prenotato int DEFAULT 0;
ALTER TABLE imei_caricati ADD COLUMN IF NOT EXISTS data_prenotazione datetime DEFAULT NULL;
ALTER TABLE imei_caricati ADD COLUMN IF NOT EXISTS id_prenotazione int DEFAULT NULL;

-- reservations: the shop gives its own rows negative ids
ALTER TABLE prenotazione_imei ADD COLUMN IF NOT EXISTS data_prenotazione datetime DEFAULT NULL;
ALTER TABLE prenotazione_imei ADD COLUMN IF NOT EXISTS prenotazione_sbloccata int DEFAULT 0;
ALTER TABLE prenotazione_imei ADD COLUMN IF NOT EXISTS data_sblocco datetime DEFAULT NULL;
ALTER TABLE prenotazione_imei ADD COLUMN IF NOT EXISTS idoperatore_sblocca int DEFAULT 0;
ALTER TABLE prenotazione_imei ADD COLUMN IF NOT EXISTS operatore_sblocca varchar(100) DEFAULT '';

ALTER TABLE tabella_iva ADD COLUMN IF NOT EXISTS usato int DEFAULT 0;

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
