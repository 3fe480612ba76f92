-- Employee results of a target (targetdipendenti_statistiche.avvia_calcolo writes them, carica_target_dipendenti reads them).
ALTER TABLE soglie_target_dipendenti ADD COLUMN IF NOT EXISTS calcolo_progressivo int DEFAULT 0;

ALTER TABLE target_dipendenti_attivazioni ADD COLUMN IF NOT EXISTS canone decimal(12,2) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS canone_padre decimal(12,2) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS gruppo_padre varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS magazzino_destinazione varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS imei varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS sim varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS fatturads varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS numtel varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS nome varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS cognome varchar(100) DEFAULT '',
  ADD COLUMN IF NOT EXISTS codicefiscale varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS partitaiva varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS cellulare varchar(50) DEFAULT '',
  ADD COLUMN IF NOT EXISTS email varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS idinterno int DEFAULT 0;

ALTER TABLE target_dipendenti_pisteservizi ADD COLUMN IF NOT EXISTS id_pista_padre int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pista_padre varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS id_operatore int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS operatore varchar(200) DEFAULT '',
  ADD COLUMN IF NOT EXISTS valenza double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS canone double DEFAULT 0;

ALTER TABLE target_dipendenti_pisteservizi_oggi ADD COLUMN IF NOT EXISTS id_pista_padre int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS pista_padre varchar(255) DEFAULT '',
  ADD COLUMN IF NOT EXISTS id_operatore int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS operatore varchar(200) DEFAULT '',
  ADD COLUMN IF NOT EXISTS valenza double DEFAULT 0,
  ADD COLUMN IF NOT EXISTS canone double DEFAULT 0;

CREATE TABLE IF NOT EXISTS target_dipendenti_pisteservizi_ieri LIKE target_dipendenti_pisteservizi;

CREATE TABLE IF NOT EXISTS target_dipendenti_pisteservizi_settimana LIKE target_dipendenti_pisteservizi;

CREATE TABLE IF NOT EXISTS target_dipendenti_calcolo (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  idinterno int DEFAULT 0,
  idoperatore int DEFAULT 0,
  operatore varchar(200) DEFAULT '',
  idtarget int DEFAULT 0,
  target varchar(255) DEFAULT '',
  idpista varchar(255) DEFAULT '',
  pista varchar(255) DEFAULT '',
  idservizio int DEFAULT 0,
  servizio varchar(255) DEFAULT '',
  totattivato decimal(12,2) DEFAULT 0,
  totvalenza decimal(12,2) DEFAULT 0,
  totpunti decimal(12,2) DEFAULT 0,
  totcanone decimal(12,2) DEFAULT 0,
  soglia int DEFAULT 0,
  delta decimal(12,2) DEFAULT 0,
  maturato decimal(12,2) DEFAULT 0,
  tipo_soglia varchar(20) DEFAULT '',
  attivazioni_calcolo varchar(50) DEFAULT '',
  target_soglia int DEFAULT 0,
  target_ultimasoglia int DEFAULT 0,
  pista_figlia int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS target_dipendenti_dettaglicalcolo (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_elaborazione int DEFAULT 0,
  idinterno int DEFAULT 0,
  idservizio int DEFAULT 0,
  servizio varchar(255) DEFAULT '',
  attivazioni decimal(12,2) DEFAULT 0,
  valenza decimal(12,2) DEFAULT 0,
  canone decimal(12,2) DEFAULT 0,
  punti decimal(12,2) DEFAULT 0,
  formula_applicata varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;
