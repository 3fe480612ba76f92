-- Area B: documents, transfers, orders, JIT, vouchers/gift/fidelity, accounting, price lists.
-- Every file of db/ is applied, in name order, to npuntocassa and to every shop schema.

ALTER TABLE anagrafica ADD COLUMN IF NOT EXISTS distributore int DEFAULT 0;
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS categoria_veloce int DEFAULT 0;
ALTER TABLE articolo ADD COLUMN IF NOT EXISTS veloce int DEFAULT 0;
CREATE TABLE IF NOT EXISTS buoni_promozioni (
  id int NOT NULL AUTO_INCREMENT,
  tipo_promozione varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS altro_pagamento varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS aspetto_beni varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS bollo_assolto decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_codice_cliente varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_cognome varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_nazione varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_nome varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS c_ragionesociale varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS cap varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS cap_spedizione varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS causale_doc varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS causale_trasporto varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS codice_causale_ritenuta_acconto varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS codice_pagamento varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS codice_pagamento1_fe varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS codice_riconciliazione varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS codice_sdi varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS codice_tipologia_anagrafica varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS colli int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS controllato varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS data_iniziotrasporto datetime DEFAULT NULL;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS dkncvinsert varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS fattura varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS file_associato varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS id_angelia int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS id_cliente int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS id_documento int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS id_elaborazione int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS idcentro_altropdv varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS idcentro_contatto int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS idcentro_documento int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS idcontatto int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS imponibile_ritenuta decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS indirizzo varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS indirizzo_spedizione varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS inlavorazione int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS invio_angelia varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS localita varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS localita_spedizione varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS magazzino_scarico varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS misuratore varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS note_interne varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS pagamento varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS pagamento2 varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS pec varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS perc_imponibile_ritenuta decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS perc_ritenuta decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS peso decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS porto varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS prov varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS prov_spedizione varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS ritenuta decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS spese_trasporto decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS split_payment int DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS splitpayment_cig varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS splitpayment_comm_conv varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS splitpayment_cup varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS splitpayment_data datetime DEFAULT NULL;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS splitpayment_doc varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS splitpayment_num varchar(100) DEFAULT '';
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS tot_pagare decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS totalepag decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS totalepag2 decimal(14,4) DEFAULT 0;
ALTER TABLE carscar ADD COLUMN IF NOT EXISTS vettore varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS causali_ritenuta (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  descrizione varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS configurazione_buoni (
  id int NOT NULL AUTO_INCREMENT,
  apri_popup int DEFAULT 0,
  attivo varchar(100) DEFAULT '',
  attivo_al datetime DEFAULT NULL,
  attivo_dal datetime DEFAULT NULL,
  classificazione varchar(100) DEFAULT '',
  classificazione_escluse varchar(100) DEFAULT '',
  controllo_validazione varchar(100) DEFAULT '',
  cumulabile int DEFAULT 0,
  data_disattivazione datetime DEFAULT NULL,
  fidelity int DEFAULT 0,
  idoperatore_disattivazione varchar(100) DEFAULT '',
  msg varchar(100) DEFAULT '',
  operatore_disattivazione varchar(100) DEFAULT '',
  pdv_abilitati varchar(100) DEFAULT '',
  promo_escluse varchar(100) DEFAULT '',
  promo_valide varchar(100) DEFAULT '',
  scontrino int DEFAULT 0,
  tipo int DEFAULT 0,
  tipo_riscossione varchar(100) DEFAULT '',
  titolo varchar(100) DEFAULT '',
  valido_al datetime DEFAULT NULL,
  valido_dal datetime DEFAULT NULL,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS configurazione_buoni_eliminati (
  id int NOT NULL AUTO_INCREMENT,
  apri_popup varchar(100) DEFAULT '',
  attivo_al datetime DEFAULT NULL,
  attivo_dal datetime DEFAULT NULL,
  classificazione varchar(100) DEFAULT '',
  classificazione_escluse varchar(100) DEFAULT '',
  controllo_validazione varchar(100) DEFAULT '',
  cumulabile varchar(100) DEFAULT '',
  data_eliminazione datetime DEFAULT NULL,
  fidelity varchar(100) DEFAULT '',
  id_operatore int DEFAULT 0,
  msg varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  pdv_abilitati text,
  promo_escluse varchar(100) DEFAULT '',
  promo_valide varchar(100) DEFAULT '',
  scontrino varchar(100) DEFAULT '',
  tipo varchar(100) DEFAULT '',
  tipo_riscossione varchar(100) DEFAULT '',
  titolo varchar(100) DEFAULT '',
  valido_al varchar(100) DEFAULT '',
  valido_dal varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS configurazioni (
  id int NOT NULL AUTO_INCREMENT,
  docprenotazione_imei varchar(100) DEFAULT '',
  prezzo_tr_ragsoc_diverse varchar(100) DEFAULT NULL,
  start_rt varchar(100) DEFAULT '',
  tr_ragsoc_diverse varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS data_promo_web datetime DEFAULT NULL;
ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS id_premio int DEFAULT 0;
ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS id_sottopromo_web int DEFAULT 0;
ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS visibile varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS costi (
  id int NOT NULL AUTO_INCREMENT,
  data_spesa datetime DEFAULT NULL,
  descrizione varchar(100) DEFAULT '',
  idcentro int DEFAULT 0,
  idricorrenza int DEFAULT 0,
  importo decimal(14,4) DEFAULT 0,
  incasso int DEFAULT 0,
  pdv varchar(100) DEFAULT '',
  ricorrenza varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE costicambiati ADD COLUMN IF NOT EXISTS magazzino varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS categoria varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS codice_ean varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS codice_fatturazione varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS codice_prodotto varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS codici_articoli varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS commissione decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS descrizione varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS famiglia varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS fascia_punti decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS imei varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS iva decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS iva_acq decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS iva_acquisto decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS iva_vend decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS iva_vendita decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS jit varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS marca varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS prezzo_ivato decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS prezzo_no_iva decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS punti_anticipabili decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS sconto decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS sconto2 decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS sconto_cassa decimal(14,4) DEFAULT 0;
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS scontrino varchar(100) DEFAULT '';
ALTER TABLE dett_listino ADD COLUMN IF NOT EXISTS street_price decimal(14,4) DEFAULT 0;
CREATE TABLE IF NOT EXISTS dett_ordini_listino (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  idord int DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  qta int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS aggiorna_prezzo varchar(100) DEFAULT '';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS canone decimal(14,4) DEFAULT 0;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS descrizione_scontrino varchar(100) DEFAULT '';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS formula text;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS formule text;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS id_documento int DEFAULT 0;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS idcentro_documento int DEFAULT 0;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS paystore_da_eseguire varchar(100) DEFAULT '';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS paystore_esito varchar(100) DEFAULT '';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS paystore_idoperazione varchar(100) DEFAULT '';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS paystore_tid varchar(100) DEFAULT '';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS prezzo_anagrafica decimal(14,4) DEFAULT 0;
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS scontrino varchar(100) DEFAULT '';
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS street_price decimal(14,4) DEFAULT 0;
CREATE TABLE IF NOT EXISTS dettagli_docsospesi (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  codiceordine varchar(100) DEFAULT '',
  idcentro int DEFAULT 0,
  qta int DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS dettagli_fatture_jit (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  codiceordine varchar(100) DEFAULT '',
  descrizione varchar(100) DEFAULT '',
  differenza decimal(14,4) DEFAULT 0,
  firma varchar(100) DEFAULT '',
  id_riga int DEFAULT 0,
  idcentro int DEFAULT 0,
  note text,
  operatore varchar(100) DEFAULT '',
  pdv varchar(100) DEFAULT '',
  qta int DEFAULT 0,
  qtaarr int DEFAULT 0,
  qtafattura int DEFAULT 0,
  qtapuntocassa int DEFAULT 0,
  qtascarico int DEFAULT 0,
  totale decimal(14,4) DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS dettagli_ordine (
  id int NOT NULL AUTO_INCREMENT,
  arrivo int DEFAULT 0,
  codice varchar(100) DEFAULT '',
  costo_ultimo decimal(14,4) DEFAULT 0,
  dispo int DEFAULT 0,
  foreign_key_checks varchar(100) DEFAULT '',
  idordine int DEFAULT 0,
  iva decimal(14,4) DEFAULT 0,
  note text,
  prezzo decimal(14,4) DEFAULT 0,
  qta int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS doc_cancellati (
  id int NOT NULL AUTO_INCREMENT,
  cancellato_da varchar(100) DEFAULT '',
  data_cancellazione datetime DEFAULT NULL,
  datadoc datetime DEFAULT NULL,
  documento varchar(100) DEFAULT '',
  id_cliente int DEFAULT 0,
  idcentro int DEFAULT 0,
  idoperatore int DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  note text,
  numerodoc varchar(100) DEFAULT '',
  pi varchar(100) DEFAULT '',
  totale decimal(14,4) DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS documenti_sospesi (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  colli int DEFAULT 0,
  datadoc datetime DEFAULT NULL,
  idcentro int DEFAULT 0,
  idcentrodestinazione int DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  nomecentro varchar(100) DEFAULT '',
  ora varchar(20) DEFAULT '',
  peso decimal(14,4) DEFAULT 0,
  porto varchar(100) DEFAULT '',
  qta int DEFAULT 0,
  ragionesociale varchar(100) DEFAULT '',
  stato varchar(100) DEFAULT '',
  trasferito varchar(100) DEFAULT '',
  trasporto varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS fatture_jit (
  id int NOT NULL AUTO_INCREMENT,
  al datetime DEFAULT NULL,
  dal datetime DEFAULT NULL,
  datadoc datetime DEFAULT NULL,
  idcentro int DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  numerodoc varchar(100) DEFAULT '',
  pdf text,
  periodo varchar(100) DEFAULT '',
  ragionesociale varchar(100) DEFAULT '',
  stato varchar(100) DEFAULT '',
  strpdf varchar(100) DEFAULT '',
  totale decimal(14,4) DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS fidelity_digitali (
  id int NOT NULL AUTO_INCREMENT,
  disponibile int DEFAULT 1,
  fidelity varchar(100) DEFAULT '',
  prog int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS data_annullo_attivazione datetime DEFAULT NULL;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS data_attivazione datetime DEFAULT NULL;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS id_attivazione int DEFAULT 0;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS id_doc_carico int DEFAULT 0;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS idcentro_attivazione int DEFAULT 0;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS idcentro_carico int DEFAULT 0;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS idgiftcard varchar(50) DEFAULT '';
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS idoperatore_annullo varchar(100) DEFAULT '';
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS operatore_annullo varchar(100) DEFAULT '';
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS prog int DEFAULT 0;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS stato int DEFAULT 0;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS valore decimal(14,4) DEFAULT 0;
ALTER TABLE giftcard_caricate ADD COLUMN IF NOT EXISTS valore_residuo decimal(14,4) DEFAULT 0;
CREATE TABLE IF NOT EXISTS giftcard_movimenti (
  id int NOT NULL AUTO_INCREMENT,
  annullato int DEFAULT 0,
  id_doc_scarico int DEFAULT 0,
  idcentro_scarico int DEFAULT 0,
  idgiftcard varchar(50) DEFAULT '',
  valore decimal(14,4) DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE imei_caricati ADD COLUMN IF NOT EXISTS id_inventario int DEFAULT 0;
CREATE TABLE IF NOT EXISTS indirizzi_spedizione (
  id int NOT NULL AUTO_INCREMENT,
  cap varchar(100) DEFAULT '',
  cod_anag varchar(100) DEFAULT '',
  indirizzo varchar(100) DEFAULT '',
  localita varchar(100) DEFAULT '',
  note text,
  prov varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS jit_gruppi (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  gruppo varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS jit_log_file_import (
  id int NOT NULL AUTO_INCREMENT,
  data_import datetime DEFAULT NULL,
  differenza decimal(14,4) DEFAULT 0,
  idcentro int DEFAULT 0,
  stato varchar(100) DEFAULT '',
  verifica_data datetime DEFAULT NULL,
  verifica_idoperatore varchar(100) DEFAULT '',
  verifica_note text,
  verifica_operatore varchar(100) DEFAULT '',
  verifica_stato varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS jit_log_file_import_dettagli (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  data_log datetime DEFAULT NULL,
  descrizione varchar(100) DEFAULT '',
  idcentro varchar(100) DEFAULT '',
  idcentro_log int DEFAULT 0,
  idriga varchar(100) DEFAULT '',
  magazzino_scarico varchar(100) DEFAULT '',
  num_tel varchar(100) DEFAULT '',
  taglio_ric varchar(100) DEFAULT '',
  tipo_log varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS jit_sospesi (
  id int NOT NULL AUTO_INCREMENT,
  codice_file varchar(100) DEFAULT '',
  data_chiusura datetime DEFAULT NULL,
  data_fattura datetime DEFAULT NULL,
  data_file datetime DEFAULT NULL,
  id_operatore int DEFAULT 0,
  importo_file decimal(14,4) DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  num_fattura varchar(100) DEFAULT '',
  numtel_file varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  yyyymmddhhmmss varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS jit_stato (
  id int NOT NULL AUTO_INCREMENT,
  codice_file varchar(100) DEFAULT '',
  data_chiusura datetime DEFAULT NULL,
  data_fattura datetime DEFAULT NULL,
  id_operatore int DEFAULT 0,
  id_riga int DEFAULT 0,
  idcentro int DEFAULT 0,
  num_fattura varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS liste_fidelity_promo (
  id int NOT NULL AUTO_INCREMENT,
  fidelity varchar(100) DEFAULT '',
  id_promo int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS listino (
  id int NOT NULL AUTO_INCREMENT,
  aggiorna_prezzi varchar(100) DEFAULT '',
  al datetime DEFAULT NULL,
  commissione decimal(14,4) DEFAULT 0,
  dal datetime DEFAULT NULL,
  fascia_punti decimal(14,4) DEFAULT 0,
  id_template int DEFAULT 0,
  iva decimal(14,4) DEFAULT 0,
  negozi_selezionati text,
  nome varchar(100) DEFAULT '',
  ordinabile varchar(100) DEFAULT '',
  prezzo_dealer_finale decimal(14,4) DEFAULT 0,
  prezzo_dealer_no_iva decimal(14,4) DEFAULT 0,
  punti_anticipabili decimal(14,4) DEFAULT 0,
  sconto2 decimal(14,4) DEFAULT 0,
  sconto_cassa decimal(14,4) DEFAULT 0,
  tipo varchar(100) DEFAULT '',
  visibile varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS log_fatturazione (
  id int NOT NULL AUTO_INCREMENT,
  idcarscar int DEFAULT 0,
  idcentro int DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS mag_assistenza (
  id int NOT NULL AUTO_INCREMENT,
  accessori varchar(100) DEFAULT '',
  clientepda varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  codice_iva varchar(20) DEFAULT '',
  costo_ultimo decimal(14,4) DEFAULT 0,
  descr_rientrato varchar(100) DEFAULT '',
  fatturads varchar(100) DEFAULT '',
  id_carscar_docinvio int DEFAULT 0,
  id_carscar_master int DEFAULT 0,
  id_premio int DEFAULT 0,
  id_riga int DEFAULT 0,
  id_riga_docinvio int DEFAULT 0,
  id_sotto_premio int DEFAULT 0,
  imei varchar(100) DEFAULT '',
  imei_rientrato varchar(100) DEFAULT '',
  iva decimal(14,4) DEFAULT 0,
  note text,
  ntelefono varchar(100) DEFAULT '',
  prezzo decimal(14,4) DEFAULT 0,
  qta int DEFAULT 0,
  qtaarr int DEFAULT 0,
  sconto decimal(14,4) DEFAULT 0,
  scontop_ordine decimal(14,4) DEFAULT 0,
  scontov_ordine decimal(14,4) DEFAULT 0,
  scontrino varchar(100) DEFAULT '',
  sim varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS msg_letti (
  id int NOT NULL AUTO_INCREMENT,
  id_centro int DEFAULT 0,
  operatore varchar(100) DEFAULT '',
  tipo varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS operatori (
  IDdip int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  cognome varchar(100) DEFAULT '',
  nome varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS ordine (
  id int NOT NULL AUTO_INCREMENT,
  annullato varchar(100) DEFAULT '',
  concluso varchar(100) DEFAULT '',
  datadoc datetime DEFAULT NULL,
  idcentro int DEFAULT 0,
  idlistino int DEFAULT 0,
  listino varchar(100) DEFAULT '',
  nomecentro varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  ora varchar(20) DEFAULT '',
  pop varchar(100) DEFAULT '',
  ragionesociale varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS ordini_listino (
  id int NOT NULL AUTO_INCREMENT,
  centro varchar(100) DEFAULT '',
  data datetime DEFAULT NULL,
  idcentro int DEFAULT 0,
  numero varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS prelievi (
  id int NOT NULL AUTO_INCREMENT,
  data datetime DEFAULT NULL,
  idcassaeffettiva int DEFAULT 0,
  importo decimal(14,4) DEFAULT 0,
  misuratore varchar(100) DEFAULT '',
  note text,
  numfattura varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  postazione varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS data_al datetime DEFAULT NULL;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS data_dal datetime DEFAULT NULL;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS disattiva_scontrino varchar(100) DEFAULT '';
ALTER TABLE premi ADD COLUMN IF NOT EXISTS id_promo_web int DEFAULT 0;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS iva_vendita decimal(14,4) DEFAULT 0;
ALTER TABLE premi ADD COLUMN IF NOT EXISTS mod_vendita_wind3 varchar(100) DEFAULT '';
ALTER TABLE premi ADD COLUMN IF NOT EXISTS target varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS prenotazione_imei (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  idcentro_destinazione int DEFAULT 0,
  idcentro_prenota int DEFAULT 0,
  idoperatore_prenota varchar(100) DEFAULT '',
  imei_prenotato varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE prezzicambiati ADD COLUMN IF NOT EXISTS magazzino varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS primanota (
  id int NOT NULL AUTO_INCREMENT,
  anno int DEFAULT 0,
  codice_anagrafica varchar(100) DEFAULT '',
  conto_pagamento int DEFAULT 0,
  data_movimento datetime DEFAULT NULL,
  data_pagamento datetime DEFAULT NULL,
  datadoc datetime DEFAULT NULL,
  descrizione_movimento text,
  id_anno int DEFAULT 0,
  id_carscar int DEFAULT 0,
  id_pagamento varchar(20) DEFAULT '',
  id_scadenzario int DEFAULT 0,
  importo_avere decimal(14,4) DEFAULT 0,
  importo_dare decimal(14,4) DEFAULT 0,
  iva_avere decimal(14,4) DEFAULT 0,
  iva_dare decimal(14,4) DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  note text,
  numerodoc varchar(100) DEFAULT '',
  operatore int DEFAULT 0,
  partita_iva varchar(100) DEFAULT '',
  ragionesociale varchar(100) DEFAULT '',
  tipo_movimento varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS primanota_documenti_pagamento (
  id int NOT NULL AUTO_INCREMENT,
  id_documento int DEFAULT 0,
  id_primanota int DEFAULT 0,
  importo decimal(14,4) DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS puntivendita (
  id int NOT NULL AUTO_INCREMENT,
  cap varchar(100) DEFAULT '',
  carscarkey varchar(100) DEFAULT '',
  indirizzo varchar(100) DEFAULT '',
  localita varchar(100) DEFAULT '',
  nomecentro varchar(100) DEFAULT '',
  prov varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS registro_corrispettivi (
  id int NOT NULL AUTO_INCREMENT,
  al datetime DEFAULT NULL,
  anno int DEFAULT 0,
  dal datetime DEFAULT NULL,
  mese int DEFAULT 0,
  operatore varchar(100) DEFAULT '',
  stampato varchar(100) DEFAULT '',
  stampato_a_pag int DEFAULT 0,
  stampato_da_pag int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS registro_corrispettivi_dettagli (
  id int NOT NULL AUTO_INCREMENT,
  codiceiva varchar(100) DEFAULT '',
  data datetime DEFAULT NULL,
  fatturea varchar(100) DEFAULT '',
  fattureda varchar(100) DEFAULT '',
  id_registrocorrispettivi int DEFAULT 0,
  importo decimal(14,4) DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE salvadanai_vendite ADD COLUMN IF NOT EXISTS formula text;
ALTER TABLE salvadanai_vendite ADD COLUMN IF NOT EXISTS id_notacredito int DEFAULT 0;
CREATE TABLE IF NOT EXISTS scadenzario (
  id int NOT NULL AUTO_INCREMENT,
  codice_anagrafica varchar(100) DEFAULT '',
  codice_pagamento_fe varchar(100) DEFAULT '',
  data_rata datetime DEFAULT NULL,
  idcentro int DEFAULT 0,
  iddoc int DEFAULT 0,
  idpagamento varchar(20) DEFAULT '',
  importo_rata decimal(14,4) DEFAULT 0,
  isprimanota int DEFAULT 0,
  pagamento varchar(100) DEFAULT '',
  pi varchar(100) DEFAULT '',
  ragionesociale varchar(100) DEFAULT '',
  residuo decimal(14,4) DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_causali_conti (
  codice varchar(100) DEFAULT '',
  codicedoc varchar(100) DEFAULT '',
  descrizione varchar(100) DEFAULT '',
  effetto_contabile varchar(5) DEFAULT '',
  effetto_scadenzario varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_config_importlistini (
  id int NOT NULL AUTO_INCREMENT,
  altri_codici varchar(100) DEFAULT '',
  avere decimal(14,4) DEFAULT 0,
  categoria varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  codice_fatturazione varchar(100) DEFAULT '',
  codice_systemaitalia varchar(100) DEFAULT '',
  compensigestore varchar(100) DEFAULT '',
  costo decimal(14,4) DEFAULT 0,
  credenziali_sbs varchar(100) DEFAULT '',
  dare decimal(14,4) DEFAULT 0,
  descrizione varchar(100) DEFAULT '',
  ean varchar(100) DEFAULT '',
  export_doc varchar(100) DEFAULT '',
  famiglia varchar(100) DEFAULT '',
  finanziamenti varchar(100) DEFAULT '',
  imei varchar(100) DEFAULT '',
  import_doc varchar(100) DEFAULT '',
  iva_acquisto decimal(14,4) DEFAULT 0,
  iva_vendita decimal(14,4) DEFAULT 0,
  jit varchar(100) DEFAULT '',
  last_data_doc varchar(100) DEFAULT '',
  last_id_operatore int DEFAULT 0,
  last_id_operatore2 int DEFAULT 0,
  last_import_operatore varchar(100) DEFAULT '',
  last_msg_offerte varchar(100) DEFAULT '',
  last_msg_operatore varchar(100) DEFAULT '',
  last_update_offerte varchar(100) DEFAULT '',
  marca varchar(100) DEFAULT '',
  offerte varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  prezzo decimal(14,4) DEFAULT 0,
  prodotti varchar(100) DEFAULT '',
  ragionesociale varchar(100) DEFAULT '',
  scontrino varchar(100) DEFAULT '',
  street_price decimal(14,4) DEFAULT 0,
  tipo varchar(100) DEFAULT '',
  titolo varchar(100) DEFAULT '',
  valido_dal varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_conti (
  id int NOT NULL AUTO_INCREMENT,
  descrizione varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE tabella_iva ADD COLUMN IF NOT EXISTS dicitura varchar(100) DEFAULT '';
ALTER TABLE tabella_iva ADD COLUMN IF NOT EXISTS reparto varchar(100) DEFAULT '';
ALTER TABLE tabella_salvadanai ADD COLUMN IF NOT EXISTS galrotro varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS tabella_template_import (
  id int NOT NULL AUTO_INCREMENT,
  crea_art_auto varchar(100) DEFAULT '',
  imei varchar(100) DEFAULT '',
  iva_acq decimal(14,4) DEFAULT 0,
  iva_vend decimal(14,4) DEFAULT 0,
  nome_template varchar(100) DEFAULT '',
  separatore varchar(100) DEFAULT '',
  tipo_importazione varchar(100) DEFAULT '',
  tipo_listino varchar(100) DEFAULT '',
  update_prezzi varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_template_import_dettaglio (
  id int NOT NULL AUTO_INCREMENT,
  campo_tabella varchar(100) DEFAULT '',
  codice_ean varchar(100) DEFAULT '',
  codice_kit varchar(100) DEFAULT '',
  codice_prodotto varchar(100) DEFAULT '',
  colonna_file varchar(100) DEFAULT '',
  commissione decimal(14,4) DEFAULT 0,
  descrizione varchar(100) DEFAULT '',
  fascia_punti decimal(14,4) DEFAULT 0,
  header_colonna varchar(100) DEFAULT '',
  idlist int DEFAULT 0,
  idtemplate int DEFAULT 0,
  iva decimal(14,4) DEFAULT 0,
  prezzo_dealer_finale decimal(14,4) DEFAULT 0,
  prezzo_dealer_no_iva decimal(14,4) DEFAULT 0,
  prezzo_ivato decimal(14,4) DEFAULT 0,
  prezzo_no_iva decimal(14,4) DEFAULT 0,
  punti_anticipabili decimal(14,4) DEFAULT 0,
  sconto decimal(14,4) DEFAULT 0,
  sconto2 decimal(14,4) DEFAULT 0,
  sconto_cassa decimal(14,4) DEFAULT 0,
  visibile_centro varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_template_jit (
  id int NOT NULL AUTO_INCREMENT,
  bloccato varchar(100) DEFAULT '',
  foglio varchar(100) DEFAULT '',
  nome_template varchar(100) DEFAULT '',
  separatore varchar(100) DEFAULT '',
  tipo_file varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_template_jit_dettagli (
  id int NOT NULL AUTO_INCREMENT,
  colonna varchar(100) DEFAULT '',
  foglio varchar(100) DEFAULT '',
  id_template int DEFAULT 0,
  nome_colonna varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS ticket (
  id int NOT NULL AUTO_INCREMENT,
  contatto varchar(100) DEFAULT '',
  da_leggere int DEFAULT 0,
  data_ultimoaggiornamento datetime DEFAULT NULL,
  id_operatore int DEFAULT 0,
  id_server_ticket int DEFAULT 0,
  id_stato int DEFAULT 0,
  oggetto varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  priorita int DEFAULT 0,
  testo text,
  testo_ultimoaggiornamento text,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS causale varchar(100) DEFAULT '';
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS segui_numerazione varchar(100) DEFAULT '';
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS suffisso_doc varchar(100) DEFAULT '';
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS suffisso_numerazione varchar(100) DEFAULT '';
ALTER TABLE tipo_movimenti ADD COLUMN IF NOT EXISTS trasferimento varchar(100) DEFAULT '';
ALTER TABLE tmp_table ADD COLUMN IF NOT EXISTS v7 varchar(255) DEFAULT '';
ALTER TABLE tr ADD COLUMN IF NOT EXISTS centro_arrivo varchar(100) DEFAULT '';
ALTER TABLE tr ADD COLUMN IF NOT EXISTS centro_partenza varchar(100) DEFAULT '';
ALTER TABLE tr ADD COLUMN IF NOT EXISTS data_trasferimento datetime DEFAULT NULL;
ALTER TABLE tr ADD COLUMN IF NOT EXISTS id_doc_partenza int DEFAULT 0;
ALTER TABLE tr ADD COLUMN IF NOT EXISTS id_ordine_arrivo int DEFAULT 0;
ALTER TABLE tr ADD COLUMN IF NOT EXISTS id_vendita_trautomatico int DEFAULT 0;
ALTER TABLE tr ADD COLUMN IF NOT EXISTS idcentro_doc_partenza int DEFAULT 0;
ALTER TABLE tr ADD COLUMN IF NOT EXISTS idcentro_ordine_arrivo int DEFAULT 0;
ALTER TABLE tr ADD COLUMN IF NOT EXISTS idcentro_vendita_trautomatico int DEFAULT 0;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS id_riga int DEFAULT 0;
ALTER TABLE vendite_elaborazione_dettagli ADD COLUMN IF NOT EXISTS target varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS listino_old LIKE listino;
CREATE TABLE IF NOT EXISTS dett_listino_old LIKE dett_listino;
CREATE TABLE IF NOT EXISTS primanota_cancellazioni LIKE primanota;
ALTER TABLE primanota_cancellazioni ADD COLUMN IF NOT EXISTS data_cancellazione varchar(20) DEFAULT '', ADD COLUMN IF NOT EXISTS operatore_cancellazione varchar(100) DEFAULT '';
CREATE TABLE IF NOT EXISTS tabella_pagamenti (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(20) DEFAULT '',
  pagamento varchar(100) DEFAULT '',
  salda_documento varchar(10) DEFAULT '',
  tipo varchar(50) DEFAULT '',
  id_conto_predefinito int DEFAULT 0,
  note text,
  visibile_pdv varchar(10) DEFAULT '',
  codice_pag_fe varchar(20) DEFAULT '',
  desc_codice_pag_fe varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS fc (
  id int NOT NULL AUTO_INCREMENT,
  idfc int DEFAULT 0,
  idco int DEFAULT 0,
  idcentro int DEFAULT 0,
  tipologia varchar(50) DEFAULT '',
  ragione_sociale varchar(200) DEFAULT '',
  cognome varchar(100) DEFAULT '',
  nome varchar(100) DEFAULT '',
  indirizzo varchar(200) DEFAULT '',
  cap varchar(10) DEFAULT '',
  citta varchar(100) DEFAULT '',
  provincia varchar(10) DEFAULT '',
  cf varchar(20) DEFAULT '',
  pi varchar(20) DEFAULT '',
  scontrino varchar(50) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;

