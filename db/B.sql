-- Area B: documents, transfers, orders, JIT, vouchers/gift/fidelity, accounting, price lists.
-- Every file of db/ is applied, in name order, to npuntocassa and to every shop schema.

CREATE TABLE IF NOT EXISTS anagrafica (
  id int NOT NULL AUTO_INCREMENT,
  cf varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  distributore varchar(100) DEFAULT '',
  pi varchar(100) DEFAULT '',
  ragionesociale varchar(100) DEFAULT '',
  tipo varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS articoli_premi (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  id_contributo int DEFAULT 0,
  id_nuovo int DEFAULT 0,
  id_premio int DEFAULT 0,
  id_premio_target int DEFAULT 0,
  idsalvadanaio int DEFAULT 0,
  step int DEFAULT 0,
  tipo varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS articoli_premi_salvadanai (
  id int NOT NULL AUTO_INCREMENT,
  idcontributo int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS articolo (
  id int NOT NULL AUTO_INCREMENT,
  artservizio int DEFAULT 0,
  blocca_cambio_prezzo varchar(100) DEFAULT '',
  categoria varchar(100) DEFAULT '',
  categoria_veloce int DEFAULT 0,
  codice varchar(100) DEFAULT '',
  codice_fatturazione varchar(100) DEFAULT '',
  codicebarre varchar(100) DEFAULT '',
  costonuovo decimal(14,4) DEFAULT 0,
  costoprec decimal(14,4) DEFAULT 0,
  costoultimo decimal(14,4) DEFAULT 0,
  data datetime DEFAULT NULL,
  data_creazione datetime DEFAULT NULL,
  datacarico datetime DEFAULT NULL,
  descrizione varchar(100) DEFAULT '',
  descrizione_web varchar(100) DEFAULT '',
  etichetta_scontrino varchar(100) DEFAULT '',
  famiglia varchar(100) DEFAULT '',
  formula varchar(100) DEFAULT '',
  id_promo int DEFAULT 0,
  idgruppo int DEFAULT 0,
  idsottogruppo int DEFAULT 0,
  imei int DEFAULT 0,
  iva decimal(14,4) DEFAULT 0,
  iva_acquisto decimal(14,4) DEFAULT 0,
  jit varchar(100) DEFAULT '',
  link varchar(100) DEFAULT '',
  magazzino varchar(100) DEFAULT '',
  marca varchar(100) DEFAULT '',
  numtelefono int DEFAULT 0,
  ora datetime DEFAULT NULL,
  paystore varchar(100) DEFAULT '',
  prezzo decimal(14,4) DEFAULT 0,
  prezzo_obblig int DEFAULT 0,
  prezzonuovo decimal(14,4) DEFAULT 0,
  prezzoprec decimal(14,4) DEFAULT 0,
  provenienza varchar(100) DEFAULT '',
  salvadanaio int DEFAULT 0,
  scontrino varchar(100) DEFAULT '',
  scortamax int DEFAULT 0,
  scortamin int DEFAULT 0,
  sim varchar(100) DEFAULT '',
  street_price decimal(14,4) DEFAULT 0,
  valesempre_salv1 int DEFAULT 0,
  veloce int DEFAULT 0,
  visibile int DEFAULT 0,
  web int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS buoni_promozioni (
  id int NOT NULL AUTO_INCREMENT,
  tipo_promozione varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS carscar (
  id int NOT NULL AUTO_INCREMENT,
  altro_pagamento varchar(100) DEFAULT '',
  annullato varchar(100) DEFAULT '',
  aspetto_beni varchar(100) DEFAULT '',
  bollo_assolto decimal(14,4) DEFAULT 0,
  c_codice_cliente varchar(100) DEFAULT '',
  c_cognome varchar(100) DEFAULT '',
  c_nazione varchar(100) DEFAULT '',
  c_nome varchar(100) DEFAULT '',
  c_ragionesociale varchar(100) DEFAULT '',
  canone decimal(14,4) DEFAULT 0,
  cap varchar(100) DEFAULT '',
  cap_spedizione varchar(100) DEFAULT '',
  causale varchar(100) DEFAULT '',
  causale_doc varchar(100) DEFAULT '',
  causale_trasporto varchar(100) DEFAULT '',
  cf varchar(100) DEFAULT '',
  codice_causale_ritenuta_acconto varchar(100) DEFAULT '',
  codice_pagamento varchar(100) DEFAULT '',
  codice_pagamento1_fe varchar(100) DEFAULT '',
  codice_riconciliazione varchar(100) DEFAULT '',
  codice_sdi varchar(100) DEFAULT '',
  codice_tipologia_anagrafica varchar(100) DEFAULT '',
  codiceordine varchar(100) DEFAULT '',
  colli int DEFAULT 0,
  concluso varchar(100) DEFAULT '',
  controllato varchar(100) DEFAULT '',
  data_iniziotrasporto datetime DEFAULT NULL,
  data_movimento datetime DEFAULT NULL,
  data_nc datetime DEFAULT NULL,
  datadoc datetime DEFAULT NULL,
  dkncvinsert varchar(100) DEFAULT '',
  doc_nc varchar(100) DEFAULT '',
  docstampato varchar(100) DEFAULT '',
  documento varchar(100) DEFAULT '',
  fattura varchar(100) DEFAULT '',
  fc varchar(100) DEFAULT '',
  file_associato varchar(100) DEFAULT '',
  id_angelia int DEFAULT 0,
  id_cliente int DEFAULT 0,
  id_documento int DEFAULT 0,
  id_elaborazione int DEFAULT 0,
  idcentro int DEFAULT 0,
  idcentro_altropdv varchar(100) DEFAULT '',
  idcentro_contatto int DEFAULT 0,
  idcentro_documento int DEFAULT 0,
  idco int DEFAULT 0,
  idcontatto int DEFAULT 0,
  iddoccentro int DEFAULT 0,
  iddocmaster int DEFAULT 0,
  idmaster int DEFAULT 0,
  idoperatore int DEFAULT 0,
  imponibile_ritenuta decimal(14,4) DEFAULT 0,
  indirizzo varchar(100) DEFAULT '',
  indirizzo_spedizione varchar(100) DEFAULT '',
  localita varchar(100) DEFAULT '',
  localita_spedizione varchar(100) DEFAULT '',
  ltrim varchar(100) DEFAULT '',
  mag_a varchar(100) DEFAULT '',
  mag_da varchar(100) DEFAULT '',
  magazzino varchar(100) DEFAULT '',
  magazzino_scarico varchar(100) DEFAULT '',
  msisdn varchar(100) DEFAULT '',
  nc varchar(100) DEFAULT '',
  note text,
  note_interne varchar(100) DEFAULT '',
  ntelefono varchar(100) DEFAULT '',
  numdoc varchar(100) DEFAULT '',
  numero_nc varchar(100) DEFAULT '',
  numerodoc varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  ora varchar(20) DEFAULT '',
  pagamento varchar(100) DEFAULT '',
  pagamento2 varchar(100) DEFAULT '',
  pec varchar(100) DEFAULT '',
  perc_imponibile_ritenuta decimal(14,4) DEFAULT 0,
  perc_ritenuta decimal(14,4) DEFAULT 0,
  peso decimal(14,4) DEFAULT 0,
  pi varchar(100) DEFAULT '',
  porto varchar(100) DEFAULT '',
  prezzo_anagrafica decimal(14,4) DEFAULT 0,
  prov varchar(100) DEFAULT '',
  prov_spedizione varchar(100) DEFAULT '',
  ritenuta decimal(14,4) DEFAULT 0,
  rivalutazione decimal(14,4) DEFAULT 0,
  salvadanaio_galrotro varchar(100) DEFAULT '',
  sconto decimal(14,4) DEFAULT 0,
  scontop decimal(14,4) DEFAULT 0,
  scontov decimal(14,4) DEFAULT 0,
  spese_trasporto decimal(14,4) DEFAULT 0,
  split_payment varchar(100) DEFAULT '',
  splitpayment_cig varchar(100) DEFAULT '',
  splitpayment_comm_conv varchar(100) DEFAULT '',
  splitpayment_cup varchar(100) DEFAULT '',
  splitpayment_data datetime DEFAULT NULL,
  splitpayment_doc varchar(100) DEFAULT '',
  splitpayment_num varchar(100) DEFAULT '',
  street_price decimal(14,4) DEFAULT 0,
  suffisso_numero_doc varchar(100) DEFAULT '',
  tot_pagare decimal(14,4) DEFAULT 0,
  totalepag decimal(14,4) DEFAULT 0,
  totalepag2 decimal(14,4) DEFAULT 0,
  totiva decimal(14,4) DEFAULT 0,
  totlordo decimal(14,4) DEFAULT 0,
  totnetto decimal(14,4) DEFAULT 0,
  totsalv decimal(14,4) DEFAULT 0,
  vettore varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS categorie (
  id int NOT NULL AUTO_INCREMENT,
  categoria varchar(100) DEFAULT '',
  id_famiglia int DEFAULT 0,
  nomedb varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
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
  prezzo_tr_ragsoc_diverse decimal(14,4) DEFAULT 0,
  start_rt varchar(100) DEFAULT '',
  tr_ragsoc_diverse varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS contributo_premio (
  id int NOT NULL AUTO_INCREMENT,
  data_promo_web datetime DEFAULT NULL,
  id_premio int DEFAULT 0,
  id_sottopromo_web int DEFAULT 0,
  titolo varchar(100) DEFAULT '',
  visibile varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS costi (
  id int NOT NULL AUTO_INCREMENT,
  data_spesa datetime DEFAULT NULL,
  descrizione varchar(100) DEFAULT '',
  idcentro int DEFAULT 0,
  idricorrenza int DEFAULT 0,
  importo decimal(14,4) DEFAULT 0,
  incasso decimal(14,4) DEFAULT 0,
  pdv varchar(100) DEFAULT '',
  ricorrenza varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS dett_listino (
  id int NOT NULL AUTO_INCREMENT,
  categoria varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  codice_ean varchar(100) DEFAULT '',
  codice_fatturazione varchar(100) DEFAULT '',
  codice_kit varchar(100) DEFAULT '',
  codice_prodotto varchar(100) DEFAULT '',
  codici_articoli varchar(100) DEFAULT '',
  commissione decimal(14,4) DEFAULT 0,
  descrizione varchar(100) DEFAULT '',
  famiglia varchar(100) DEFAULT '',
  fascia_punti decimal(14,4) DEFAULT 0,
  idlist int DEFAULT 0,
  imei varchar(100) DEFAULT '',
  iva decimal(14,4) DEFAULT 0,
  iva_acq decimal(14,4) DEFAULT 0,
  iva_acquisto decimal(14,4) DEFAULT 0,
  iva_vend decimal(14,4) DEFAULT 0,
  iva_vendita decimal(14,4) DEFAULT 0,
  jit varchar(100) DEFAULT '',
  marca varchar(100) DEFAULT '',
  prezzo_dealer_finale decimal(14,4) DEFAULT 0,
  prezzo_dealer_no_iva decimal(14,4) DEFAULT 0,
  prezzo_ivato decimal(14,4) DEFAULT 0,
  prezzo_no_iva decimal(14,4) DEFAULT 0,
  punti_anticipabili decimal(14,4) DEFAULT 0,
  sconto decimal(14,4) DEFAULT 0,
  sconto2 decimal(14,4) DEFAULT 0,
  sconto_cassa decimal(14,4) DEFAULT 0,
  scontrino varchar(100) DEFAULT '',
  street_price decimal(14,4) DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS dett_ordini_listino (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  idord int DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  qta int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS dettagli_carscar (
  aggiorna_prezzo varchar(100) DEFAULT '',
  canone decimal(14,4) DEFAULT 0,
  clientepda varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  codice_iva varchar(20) DEFAULT '',
  codiceordine varchar(100) DEFAULT '',
  costo_ultimo decimal(14,4) DEFAULT 0,
  desc_articolo varchar(100) DEFAULT '',
  descrizione_scontrino varchar(100) DEFAULT '',
  fatturads varchar(100) DEFAULT '',
  formula text,
  formule text,
  id_documento int DEFAULT 0,
  id_premio int DEFAULT 0,
  id_riga int DEFAULT 0,
  id_salvadanaio int DEFAULT 0,
  id_sotto_premio int DEFAULT 0,
  idazz int DEFAULT 0,
  idcentro int DEFAULT 0,
  idcentro_documento int DEFAULT 0,
  iddoccentro int DEFAULT 0,
  idmaster int DEFAULT 0,
  imei varchar(100) DEFAULT '',
  iva decimal(14,4) DEFAULT 0,
  note text,
  ntelefono varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  paystore_da_eseguire varchar(100) DEFAULT '',
  paystore_esito varchar(100) DEFAULT '',
  paystore_idoperazione varchar(100) DEFAULT '',
  paystore_tid varchar(100) DEFAULT '',
  prezzo decimal(14,4) DEFAULT 0,
  prezzo_anagrafica decimal(14,4) DEFAULT 0,
  prezzoarr decimal(14,4) DEFAULT 0,
  qta int DEFAULT 0,
  qtaarr int DEFAULT 0,
  sconto decimal(14,4) DEFAULT 0,
  scontop_ordine decimal(14,4) DEFAULT 0,
  scontov_ordine decimal(14,4) DEFAULT 0,
  scontrino varchar(100) DEFAULT '',
  sim varchar(100) DEFAULT '',
  street_price decimal(14,4) DEFAULT 0,
  totale decimal(14,4) DEFAULT 0,
  v2 decimal(14,4) DEFAULT 0,
  valoresalv decimal(14,4) DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS dettagli_carscar_campi (
  codice varchar(100) DEFAULT '',
  codice_campo varchar(100) DEFAULT '',
  codiceordine varchar(100) DEFAULT '',
  id_riga int DEFAULT 0,
  idcentro int DEFAULT 0
) DEFAULT CHARSET=latin1;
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
  azienda varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  costo_ultimo decimal(14,4) DEFAULT 0,
  dispo int DEFAULT 0,
  foreign_key_checks varchar(100) DEFAULT '',
  idordine int DEFAULT 0,
  iva decimal(14,4) DEFAULT 0,
  nomedb varchar(100) DEFAULT '',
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
CREATE TABLE IF NOT EXISTS documenti_ordini (
  idcentro int DEFAULT 0,
  iddoccentro int DEFAULT 0,
  iddocmaster int DEFAULT 0,
  idmaster int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS documenti_sospesi (
  id int NOT NULL AUTO_INCREMENT,
  centrodest varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  colli int DEFAULT 0,
  datadoc datetime DEFAULT NULL,
  idcentro int DEFAULT 0,
  idcentrodestinazione int DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  nomecentro varchar(100) DEFAULT '',
  nomedb varchar(100) DEFAULT '',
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
CREATE TABLE IF NOT EXISTS ean_articoli (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  ean varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS famiglia (
  id int NOT NULL AUTO_INCREMENT,
  famiglia varchar(100) DEFAULT '',
  nomedb varchar(100) DEFAULT '',
  PRIMARY KEY (id)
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
CREATE TABLE IF NOT EXISTS giftcard_caricate (
  id int NOT NULL AUTO_INCREMENT,
  codart varchar(100) DEFAULT '',
  data_annullo_attivazione datetime DEFAULT NULL,
  data_attivazione datetime DEFAULT NULL,
  id_attivazione int DEFAULT 0,
  id_doc_carico int DEFAULT 0,
  idcentro_attivazione int DEFAULT 0,
  idcentro_carico int DEFAULT 0,
  idgiftcard int DEFAULT 0,
  idoperatore_annullo varchar(100) DEFAULT '',
  operatore_annullo varchar(100) DEFAULT '',
  prog int DEFAULT 0,
  stato int DEFAULT 0,
  valore decimal(14,4) DEFAULT 0,
  valore_residuo decimal(14,4) DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS giftcard_movimenti (
  id int NOT NULL AUTO_INCREMENT,
  annullato int DEFAULT 0,
  id_doc_scarico int DEFAULT 0,
  idcentro_scarico int DEFAULT 0,
  idgiftcard int DEFAULT 0,
  valore decimal(14,4) DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS imei_caricati (
  id int NOT NULL AUTO_INCREMENT,
  causale varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  codiceordine varchar(100) DEFAULT '',
  costo_primoacquisto decimal(14,4) DEFAULT 0,
  data_nc datetime DEFAULT NULL,
  data_primoacquisto datetime DEFAULT NULL,
  datadoc datetime DEFAULT NULL,
  doc varchar(100) DEFAULT '',
  doc_nc varchar(100) DEFAULT '',
  documento varchar(100) DEFAULT '',
  id_doc int DEFAULT 0,
  id_doc_carico int DEFAULT 0,
  id_documento int DEFAULT 0,
  id_inventario int DEFAULT 0,
  id_primoacquisto int DEFAULT 0,
  id_riga int DEFAULT 0,
  id_vendita int DEFAULT 0,
  idcentro int DEFAULT 0,
  idcentro_carico int DEFAULT 0,
  idcentro_documento int DEFAULT 0,
  idcentro_primoacquisto int DEFAULT 0,
  idcentro_vendita int DEFAULT 0,
  idriga_vendita varchar(100) DEFAULT '',
  imei varchar(100) DEFAULT '',
  iplocal varchar(100) DEFAULT '',
  mag_a varchar(100) DEFAULT '',
  mag_primoacquisto varchar(100) DEFAULT '',
  nc varchar(100) DEFAULT '',
  negozio_vendita varchar(100) DEFAULT '',
  nomedb varchar(100) DEFAULT '',
  numdoc varchar(100) DEFAULT '',
  numero_nc varchar(100) DEFAULT '',
  numerodoc varchar(100) DEFAULT '',
  prezzo decimal(14,4) DEFAULT 0,
  rivalutazione decimal(14,4) DEFAULT 0,
  salvadanaio_galrotro varchar(100) DEFAULT '',
  stato int DEFAULT 0,
  totsalv decimal(14,4) DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS imei_rivalutati (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  codiceordine varchar(100) DEFAULT '',
  costo_iniziale decimal(14,4) DEFAULT 0,
  data_rivalutazione datetime DEFAULT NULL,
  idcentro int DEFAULT 0,
  imei varchar(100) DEFAULT '',
  importo decimal(14,4) DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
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
  codice varchar(100) DEFAULT '',
  codice_file varchar(100) DEFAULT '',
  data_chiusura datetime DEFAULT NULL,
  data_fattura datetime DEFAULT NULL,
  data_file datetime DEFAULT NULL,
  descrizione varchar(100) DEFAULT '',
  id_operatore int DEFAULT 0,
  importo_file decimal(14,4) DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  ntelefono varchar(100) DEFAULT '',
  num_fattura varchar(100) DEFAULT '',
  numtel_file varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  prezzo decimal(14,4) DEFAULT 0,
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
  progessivo int DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS listino (
  id int NOT NULL AUTO_INCREMENT,
  aggiorna_prezzi varchar(100) DEFAULT '',
  al datetime DEFAULT NULL,
  dal datetime DEFAULT NULL,
  descrizione varchar(100) DEFAULT '',
  id_template int DEFAULT 0,
  import_doc varchar(100) DEFAULT '',
  last_id_operatore int DEFAULT 0,
  last_id_operatore2 int DEFAULT 0,
  negozi_selezionati text,
  nome varchar(100) DEFAULT '',
  offerte varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  ordinabile varchar(100) DEFAULT '',
  prodotti varchar(100) DEFAULT '',
  tipo varchar(100) DEFAULT '',
  update_prezzi varchar(100) DEFAULT '',
  visibile varchar(100) DEFAULT '',
  visibile_centro varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS log_fatturazione (
  id int NOT NULL AUTO_INCREMENT,
  idcarscar int DEFAULT 0,
  idcentro int DEFAULT 0,
  iddocmaster int DEFAULT 0,
  idmaster int DEFAULT 0,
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
CREATE TABLE IF NOT EXISTS magazzino (
  id int NOT NULL AUTO_INCREMENT,
  arrivo int DEFAULT 0,
  codice varchar(100) DEFAULT '',
  disponibilita int DEFAULT 0,
  esistenza int DEFAULT 0,
  impegno_cliente int DEFAULT 0,
  listino varchar(100) DEFAULT '',
  scorta_max int DEFAULT 0,
  scorta_min int DEFAULT 0,
  totcaricati int DEFAULT 0,
  totscaricati int DEFAULT 0,
  ultimo_aggiornamento varchar(100) DEFAULT '',
  valarrivo decimal(14,4) DEFAULT 0,
  valcarico decimal(14,4) DEFAULT 0,
  valimpegno_cliente decimal(14,4) DEFAULT 0,
  valscarico decimal(14,4) DEFAULT 0,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS marche (
  id int NOT NULL AUTO_INCREMENT,
  marca varchar(100) DEFAULT '',
  nomedb varchar(100) DEFAULT '',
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
  id int NOT NULL AUTO_INCREMENT,
  cognome varchar(100) DEFAULT '',
  iddip int DEFAULT 0,
  nome varchar(100) DEFAULT '',
  PRIMARY KEY (id)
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
  nomedb varchar(100) DEFAULT '',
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
CREATE TABLE IF NOT EXISTS premi (
  id int NOT NULL AUTO_INCREMENT,
  data_al datetime DEFAULT NULL,
  data_dal datetime DEFAULT NULL,
  disattiva_scontrino varchar(100) DEFAULT '',
  id_promo_web int DEFAULT 0,
  iva_vendita decimal(14,4) DEFAULT 0,
  mod_vendita_wind3 varchar(100) DEFAULT '',
  target varchar(100) DEFAULT '',
  titolo varchar(100) DEFAULT '',
  visibile varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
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
CREATE TABLE IF NOT EXISTS primanota (
  id int NOT NULL AUTO_INCREMENT,
  anno int DEFAULT 0,
  codice_anagrafica varchar(100) DEFAULT '',
  conto_pagamento varchar(100) DEFAULT '',
  data_movimento datetime DEFAULT NULL,
  data_pagamento datetime DEFAULT NULL,
  datadoc datetime DEFAULT NULL,
  descrizione_movimento text,
  id_anno int DEFAULT 0,
  id_carscar int DEFAULT 0,
  id_pagamento int DEFAULT 0,
  id_scadenzario int DEFAULT 0,
  importo_avere decimal(14,4) DEFAULT 0,
  importo_dare decimal(14,4) DEFAULT 0,
  iva_avere decimal(14,4) DEFAULT 0,
  iva_dare decimal(14,4) DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  note text,
  numerodoc varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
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
CREATE TABLE IF NOT EXISTS salvadanai_vendite (
  codiceordine varchar(100) DEFAULT '',
  formula text,
  id_notacredito int DEFAULT 0,
  id_riga int DEFAULT 0,
  id_salvadanaio int DEFAULT 0,
  idcentro int DEFAULT 0,
  totsalvadanaio decimal(14,4) DEFAULT 0,
  valore decimal(14,4) DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS scadenzario (
  id int NOT NULL AUTO_INCREMENT,
  codice_anagrafica varchar(100) DEFAULT '',
  codice_pagamento_fe varchar(100) DEFAULT '',
  data_rata datetime DEFAULT NULL,
  idcentro int DEFAULT 0,
  iddoc int DEFAULT 0,
  idpagamento int DEFAULT 0,
  importo_rata decimal(14,4) DEFAULT 0,
  isprimanota int DEFAULT 0,
  pagamento varchar(100) DEFAULT '',
  pi varchar(100) DEFAULT '',
  ragionesociale varchar(100) DEFAULT '',
  residuo decimal(14,4) DEFAULT 0,
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_campi_articolo (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  descrizione varchar(100) DEFAULT '',
  PRIMARY KEY (id)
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
  avere decimal(14,4) DEFAULT 0,
  compensigestore varchar(100) DEFAULT '',
  dare decimal(14,4) DEFAULT 0,
  export_doc varchar(100) DEFAULT '',
  finanziamenti varchar(100) DEFAULT '',
  import_doc varchar(100) DEFAULT '',
  last_data_doc varchar(100) DEFAULT '',
  last_id_operatore int DEFAULT 0,
  last_id_operatore2 int DEFAULT 0,
  last_import_operatore varchar(100) DEFAULT '',
  last_msg_offerte varchar(100) DEFAULT '',
  last_msg_operatore varchar(100) DEFAULT '',
  last_update_offerte varchar(100) DEFAULT '',
  offerte varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  prodotti varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_conti (
  id int NOT NULL AUTO_INCREMENT,
  descrizione varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tabella_salvadanai (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  galrotro varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  titolo varchar(100) DEFAULT '',
  v1 decimal(14,4) DEFAULT 0,
  valore decimal(14,4) DEFAULT 0,
  visibile_inconto varchar(100) DEFAULT '',
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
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
  nome_colonna varchar(100) DEFAULT '',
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
  data_inserimento datetime DEFAULT NULL,
  data_ultimoaggiornamento datetime DEFAULT NULL,
  id_operatore int DEFAULT 0,
  id_server_ticket int DEFAULT 0,
  id_stato int DEFAULT 0,
  id_ticket int DEFAULT 0,
  oggetto varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  priorita int DEFAULT 0,
  risposta text,
  testo text,
  testo_ultimoaggiornamento text,
  PRIMARY KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tipo_movimenti (
  arrivo varchar(5) DEFAULT '=',
  carico varchar(5) DEFAULT '=',
  causale varchar(100) DEFAULT '',
  codice varchar(100) DEFAULT '',
  descrizione varchar(100) DEFAULT '',
  dispo varchar(5) DEFAULT '=',
  documento varchar(100) DEFAULT '',
  esistenza varchar(5) DEFAULT '=',
  impegno_cliente varchar(5) DEFAULT '=',
  scarico varchar(5) DEFAULT '=',
  schermata varchar(100) DEFAULT '',
  tipo varchar(100) DEFAULT '',
  trasferimento varchar(100) DEFAULT '',
  valarrivo varchar(5) DEFAULT '=',
  valcarico varchar(5) DEFAULT '=',
  valimpegno_cliente varchar(5) DEFAULT '=',
  valscarico varchar(5) DEFAULT '='
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tr (
  id int NOT NULL AUTO_INCREMENT,
  centro_arrivo varchar(100) DEFAULT '',
  centro_partenza varchar(100) DEFAULT '',
  colli int DEFAULT 0,
  data_trasferimento datetime DEFAULT NULL,
  id_doc_partenza int DEFAULT 0,
  id_ordine_arrivo int DEFAULT 0,
  id_vendita int DEFAULT 0,
  id_vendita_trautomatico int DEFAULT 0,
  idcentro int DEFAULT 0,
  idcentro_doc_partenza int DEFAULT 0,
  idcentro_ordine_arrivo int DEFAULT 0,
  idcentro_vendita int DEFAULT 0,
  idcentro_vendita_trautomatico int DEFAULT 0,
  idcentrodestinatario int DEFAULT 0,
  idriga_vendita varchar(100) DEFAULT '',
  negozio_vendita varchar(100) DEFAULT '',
  numero varchar(100) DEFAULT '',
  peso decimal(14,4) DEFAULT 0,
  porto varchar(100) DEFAULT '',
  trasporto varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS vendite_elaborazione_dettagli (
  id int NOT NULL AUTO_INCREMENT,
  codice varchar(100) DEFAULT '',
  datadoc datetime DEFAULT NULL,
  documento varchar(100) DEFAULT '',
  id_riga int DEFAULT 0,
  idcentro int DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  target varchar(100) DEFAULT '',
  vendite_elaborazione varchar(100) DEFAULT '',
  KEY (id)
) DEFAULT CHARSET=latin1;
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
CREATE TABLE IF NOT EXISTS `sql` (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `sql` longtext,
  ip varchar(100) DEFAULT '',
  si varchar(10) DEFAULT ''
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS tmp_table (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  operatore varchar(100) DEFAULT '',
  v1 varchar(255) DEFAULT '', v2 varchar(255) DEFAULT '', v3 varchar(255) DEFAULT '', v4 varchar(255) DEFAULT '', v5 varchar(255) DEFAULT '',
  v6 varchar(255) DEFAULT '', v7 varchar(255) DEFAULT '', v8 varchar(255) DEFAULT '', v9 varchar(255) DEFAULT '', v10 varchar(255) DEFAULT '',
  d1 decimal(14,4) DEFAULT 0, d2 decimal(14,4) DEFAULT 0, d3 decimal(14,4) DEFAULT 0, d4 decimal(14,4) DEFAULT 0, d5 decimal(14,4) DEFAULT 0,
  d6 decimal(14,4) DEFAULT 0, d7 decimal(14,4) DEFAULT 0, d8 decimal(14,4) DEFAULT 0, d9 decimal(14,4) DEFAULT 0, d10 decimal(14,4) DEFAULT 0
) DEFAULT CHARSET=latin1;

