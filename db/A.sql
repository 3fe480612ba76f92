-- Area A: articles, stock counters, IMEI, classification, promotion product rows, extra line fields.
-- Applied to npuntocassa and to every shop schema (shop queries also read npuntocassa.<table>).

-- Shop rows as DB_Utility.dammi_dati_centri_ByIdC copies them.
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS pwd varchar(100) DEFAULT '';

-- Article master (central copy, replicated to each shop).
CREATE TABLE IF NOT EXISTS articolo (
  codice varchar(50) NOT NULL DEFAULT '' PRIMARY KEY,
  codiceBarre varchar(50) DEFAULT '',
  codice_fatturazione varchar(50) DEFAULT '',
  descrizione varchar(255) DEFAULT '',
  etichetta_scontrino varchar(255) DEFAULT '',
  famiglia varchar(100) DEFAULT '',
  categoria varchar(100) DEFAULT '',
  marca varchar(100) DEFAULT '',
  idgruppo int DEFAULT 0,
  idsottogruppo int DEFAULT 0,
  um varchar(20) DEFAULT '',
  costoultimo decimal(12,2) DEFAULT 0,
  prezzo decimal(12,2) DEFAULT 0,
  iva varchar(10) DEFAULT '22',
  iva_acquisto varchar(10) DEFAULT '22',
  link varchar(255) DEFAULT '',
  note text,
  garanziai varchar(2) DEFAULT 'NO',
  garanziae varchar(2) DEFAULT 'NO',
  vendita varchar(2) DEFAULT 'SI',
  scontrino varchar(2) DEFAULT 'SI',
  visibile int DEFAULT 1,
  jit varchar(2) DEFAULT 'NO',
  consentiCambioPrezzoVendita int DEFAULT 0,
  blocca_cambio_prezzo varchar(2) DEFAULT 'NO',
  blocca_prezzo_vendita int DEFAULT 0,
  data_creazione datetime DEFAULT NULL,
  datacarico datetime DEFAULT NULL,
  data_ultima_fattura varchar(20) DEFAULT '',
  web int DEFAULT 0,
  esporta_web int DEFAULT 0,
  visibile_web int DEFAULT 0,
  foto_principale varchar(255) DEFAULT '',
  `serial` int DEFAULT 0,
  prezzo_web decimal(12,2) DEFAULT 0,
  descrizione_web text,
  artservizio int DEFAULT 0,
  prezzo_obblig int DEFAULT 0,
  fatturads int DEFAULT 0,
  clientepda int DEFAULT 0,
  formula varchar(255) DEFAULT '',
  formula2 varchar(255) DEFAULT '',
  salvadanaio int DEFAULT 0,
  salvadanaio2 int DEFAULT 0,
  valesempre_salv1 int DEFAULT 0,
  valesempre_salv2 int DEFAULT 0,
  numtelefono int DEFAULT 0,
  escludi_da_vendita int DEFAULT 0,
  street_price decimal(12,2) DEFAULT 0,
  paystore int DEFAULT 0,
  gift_card int DEFAULT 0,
  imei int DEFAULT 0,
  sim int DEFAULT 0,
  target int DEFAULT 0,
  check_dispo int DEFAULT 1,
  scarico_negativo varchar(2) DEFAULT 'NO',
  scortamin int DEFAULT 0,
  scortamax int DEFAULT 0,
  id_promo int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Stock counters of one shop (one row per article code).
CREATE TABLE IF NOT EXISTS magazzino (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) NOT NULL DEFAULT '',
  TotCaricati int DEFAULT 0,
  TotScaricati int DEFAULT 0,
  Esistenza int DEFAULT 0,
  Disponibilita int DEFAULT 0,
  Arrivo int DEFAULT 0,
  valarrivo decimal(12,2) DEFAULT 0,
  impegno_cliente int DEFAULT 0,
  valimpegno_cliente decimal(12,2) DEFAULT 0,
  scorta_min int DEFAULT 0,
  scorta_max int DEFAULT 0,
  valcarico decimal(12,2) DEFAULT 0,
  valscarico decimal(12,2) DEFAULT 0,
  valesistenza decimal(12,2) DEFAULT 0,
  valdispo decimal(12,2) DEFAULT 0,
  listino int DEFAULT 0,
  inventario int DEFAULT 0,
  ultimo_aggiornamento datetime DEFAULT NULL,
  KEY (codice)
) DEFAULT CHARSET=latin1;

-- Stock documents (headers) and their lines.
CREATE TABLE IF NOT EXISTS carscar (
  id int NOT NULL AUTO_INCREMENT,
  idcentro int NOT NULL DEFAULT 0,
  Documento varchar(10) DEFAULT '',
  numerodoc varchar(20) DEFAULT '',
  suffisso_numero_doc varchar(10) DEFAULT '',
  datadoc date DEFAULT NULL,
  data_movimento datetime DEFAULT NULL,
  ora varchar(10) DEFAULT '',
  pi varchar(20) DEFAULT '',
  cf varchar(20) DEFAULT '',
  Magazzino varchar(100) DEFAULT '',
  mag_Da varchar(100) DEFAULT '',
  mag_A varchar(100) DEFAULT '',
  note text,
  causale varchar(100) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  idoperatore int DEFAULT 0,
  annullato varchar(2) DEFAULT 'NO',
  concluso varchar(10) DEFAULT 'NO',
  docstampato varchar(2) DEFAULT 'NO',
  Totlordo decimal(12,2) DEFAULT 0,
  Totnetto decimal(12,2) DEFAULT 0,
  totiva decimal(12,2) DEFAULT 0,
  sconto decimal(12,2) DEFAULT 0,
  scontop decimal(12,2) DEFAULT 0,
  scontov decimal(12,2) DEFAULT 0,
  idCarscar_doc int DEFAULT NULL,
  idcentroCarscar_doc int DEFAULT NULL,
  PRIMARY KEY (id, idcentro)
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS dettagli_carscar (
  idcentro int NOT NULL DEFAULT 0,
  CodiceOrdine int NOT NULL DEFAULT 0,
  id_riga int DEFAULT 0,
  Codice varchar(50) DEFAULT '',
  desc_articolo varchar(255) DEFAULT '',
  qta int DEFAULT 0,
  qtaarr int DEFAULT 0,
  costo_ultimo decimal(12,2) DEFAULT 0,
  prezzo decimal(12,2) DEFAULT 0,
  prezzoarr decimal(12,2) DEFAULT 0,
  sconto decimal(12,2) DEFAULT 0,
  scontop_ordine decimal(12,2) DEFAULT 0,
  scontov_ordine decimal(12,2) DEFAULT 0,
  iva varchar(10) DEFAULT '',
  codice_iva varchar(10) DEFAULT '',
  totale decimal(12,2) DEFAULT 0,
  imei text,
  sim varchar(50) DEFAULT '',
  ntelefono varchar(50) DEFAULT '',
  fatturaDS int DEFAULT 0,
  clientepda int DEFAULT 0,
  id_premio int DEFAULT 0,
  id_sotto_premio int DEFAULT 0,
  operatore varchar(100) DEFAULT '',
  note text,
  KEY (CodiceOrdine, idcentro),
  KEY (Codice)
) DEFAULT CHARSET=latin1;

-- Document types: carico / scarico sign ('+', '-', '=').
CREATE TABLE IF NOT EXISTS tipo_movimenti (
  codice varchar(10) NOT NULL DEFAULT '' PRIMARY KEY,
  descrizione varchar(100) DEFAULT '',
  carico varchar(1) DEFAULT '=',
  scarico varchar(1) DEFAULT '=',
  impegno_cliente varchar(1) DEFAULT '=',
  esistenza varchar(1) DEFAULT '=',
  dispo varchar(1) DEFAULT '=',
  arrivo varchar(1) DEFAULT '=',
  valarrivo varchar(1) DEFAULT '=',
  valcarico varchar(1) DEFAULT '=',
  valscarico varchar(1) DEFAULT '=',
  valimpegno_cliente varchar(1) DEFAULT '=',
  schermata varchar(5) DEFAULT '',
  tipo varchar(5) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Returns (RC) recorded against a sale.
CREATE TABLE IF NOT EXISTS rc (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcarscar int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Order / document links.
CREATE TABLE IF NOT EXISTS documenti_ordini (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  IDDocMaster int DEFAULT 0,
  idmaster int DEFAULT 0,
  IDDocCentro int DEFAULT 0,
  idcentro int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Customers and suppliers.
CREATE TABLE IF NOT EXISTS anagrafica (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  tipo varchar(20) DEFAULT '',
  RagioneSociale varchar(200) DEFAULT '',
  cognome varchar(100) DEFAULT '',
  nome varchar(100) DEFAULT '',
  PI varchar(20) DEFAULT '',
  cf varchar(20) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Secondary barcodes.
CREATE TABLE IF NOT EXISTS ean_articoli (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  ean varchar(50) DEFAULT '',
  UNIQUE KEY (codice,ean)
) DEFAULT CHARSET=latin1;

-- Classification: groups, subgroups, brands, sets.
CREATE TABLE IF NOT EXISTS famiglia (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  famiglia varchar(100) DEFAULT '',
  homepage int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS categorie (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Categoria varchar(100) DEFAULT '',
  id_famiglia int DEFAULT 0,
  homepage int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS marche (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Marca varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS insiemi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  titolo varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS insiemi_articoli (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_insieme int DEFAULT 0,
  codart varchar(50) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS famiglia_web (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nome varchar(100) DEFAULT '',
  idfamiglia int DEFAULT 0,
  idweb int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS categoria_web (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  nome varchar(100) DEFAULT '',
  idcategoria int DEFAULT 0,
  idweb int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_iva (
  codice varchar(10) DEFAULT '',
  aliquota decimal(5,2) DEFAULT 0,
  visibile varchar(2) DEFAULT '1'
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_um (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  um varchar(20) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Web data and photos of articles.
CREATE TABLE IF NOT EXISTS articolo_web (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  esporta_web int DEFAULT 0,
  visibile_web int DEFAULT 0,
  foto_principale varchar(255) DEFAULT '',
  prezzo_web decimal(12,2) DEFAULT 0,
  descrizione_web text
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS articolo_foto (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  foto varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS log_ecommerce (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  data datetime DEFAULT NULL
) DEFAULT CHARSET=latin1;

-- Price and cost history.
CREATE TABLE IF NOT EXISTS prezzicambiati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  prezzonuovo decimal(12,2) DEFAULT 0,
  prezzoprec decimal(12,2) DEFAULT 0,
  data varchar(20) DEFAULT '',
  ora varchar(20) DEFAULT '',
  provenienza varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS costicambiati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  costonuovo decimal(12,2) DEFAULT 0,
  costoprec decimal(12,2) DEFAULT 0,
  data varchar(20) DEFAULT '',
  ora varchar(20) DEFAULT '',
  provenienza varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Compatible codes.
CREATE TABLE IF NOT EXISTS codici_compatibili (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  codice_compatibile varchar(50) DEFAULT '',
  tipo int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Price-list lines.
CREATE TABLE IF NOT EXISTS dett_listino (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idlist int DEFAULT 0,
  Codice_kit varchar(50) DEFAULT '',
  prezzo_dealer_finale decimal(12,2) DEFAULT 0,
  prezzo_dealer_no_iva decimal(12,2) DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Gift cards loaded.
CREATE TABLE IF NOT EXISTS giftcard_caricate (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codart varchar(50) DEFAULT '',
  codice varchar(50) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Sales digest (central).
CREATE TABLE IF NOT EXISTS vendite_elaborazione_dettagli (
  id int NOT NULL DEFAULT 0,
  idcentro int NOT NULL DEFAULT 0,
  magazzino varchar(100) DEFAULT '',
  documento varchar(10) DEFAULT '',
  numerodoc varchar(20) DEFAULT '',
  datadoc date DEFAULT NULL,
  data_movimento datetime DEFAULT NULL,
  codice varchar(50) DEFAULT '',
  descrizione varchar(255) DEFAULT '',
  tr int DEFAULT 0,
  imei text,
  qta int DEFAULT 0,
  prezzo decimal(12,2) DEFAULT 0,
  sconto decimal(12,2) DEFAULT 0,
  costo decimal(12,2) DEFAULT 0,
  KEY (codice)
) DEFAULT CHARSET=latin1;

-- Savings buckets ("salvadanai") and their values on sales lines.
CREATE TABLE IF NOT EXISTS tabella_salvadanai (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  titolo varchar(100) DEFAULT '',
  valore varchar(5) DEFAULT '+',
  visibile_inconto int DEFAULT 1,
  visibile_inPromo int DEFAULT 1
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS salvadanai_vendite (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codiceordine int DEFAULT 0,
  idcentro int DEFAULT 0,
  id_riga int DEFAULT 0,
  id_salvadanaio int DEFAULT 0,
  valore decimal(12,2) DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Promotions ("premi") and their product rows with bucket values.
CREATE TABLE IF NOT EXISTS premi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  titolo varchar(200) DEFAULT '',
  visibile varchar(2) DEFAULT 'SI'
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS articoli_premi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_articoli_premi_web int DEFAULT 0,
  id_contributo int DEFAULT 0,
  id_premio int DEFAULT 0,
  codice varchar(50) DEFAULT '',
  codice_articolo varchar(50) DEFAULT '',
  tipo varchar(50) DEFAULT '',
  prezzo varchar(255) DEFAULT '',
  premio int DEFAULT 0,
  principale int DEFAULT 0,
  sconto varchar(50) DEFAULT '0',
  upfront varchar(50) DEFAULT '0',
  scontrino int DEFAULT 0,
  somma_canone int DEFAULT 0,
  richiedi_sempre_dati int DEFAULT 0,
  imei int DEFAULT 0,
  sim int DEFAULT 0,
  fatturads int DEFAULT 0,
  tel int DEFAULT 0,
  cliente_pda int DEFAULT 0,
  visibile_servizio int DEFAULT 1,
  documenti int DEFAULT 0,
  raccogli_canone int DEFAULT 0,
  gestione_stato int DEFAULT 0,
  dropshipping int DEFAULT 0,
  id_premio_target varchar(50) DEFAULT '',
  id_contributo_target varchar(50) DEFAULT '',
  da_scaricare int DEFAULT 0,
  vendita int DEFAULT 0,
  prezzo_dinamico int DEFAULT 0,
  is_opzione int DEFAULT 0,
  min_step int DEFAULT 0,
  max_step int DEFAULT 0,
  step int DEFAULT 0,
  titolo_step varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS articoli_premi_salvadanai (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  id_artpremio int DEFAULT 0,
  codice varchar(50) DEFAULT '',
  idsalvadanaio int DEFAULT 0,
  idcontributo int DEFAULT 0,
  valore decimal(12,2) DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS contributo_salvadanai (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcontributo int DEFAULT 0,
  idsalvadanaio int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS contributo_premio (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  titolo varchar(200) DEFAULT '',
  valore decimal(12,2) DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Extra fields of document lines, and their definitions.
CREATE TABLE IF NOT EXISTS dettagli_carscar_campi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idcentro int DEFAULT 0,
  codiceordine int DEFAULT 0,
  id_riga int DEFAULT 0,
  codice varchar(50) DEFAULT '',
  codice_campo varchar(50) DEFAULT '',
  valore_campo varchar(255) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS tabella_campi_articolo (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  descrizione varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- Transport data of transfer documents.
-- numero: the transfer number, the central insert's auto-increment id (trasferimento.inserimentoTrasferimento).
CREATE TABLE IF NOT EXISTS tr (
  numero int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  idCentro int DEFAULT 0,
  idCentroDestinatario int DEFAULT 0,
  colli int DEFAULT 0,
  porto varchar(50) DEFAULT '',
  trasporto varchar(50) DEFAULT '',
  idCarscar int DEFAULT 0,
  nomeCentro varchar(100) DEFAULT '',
  peso varchar(20) DEFAULT ''
) DEFAULT CHARSET=latin1;

-- IMEI tracking.
CREATE TABLE IF NOT EXISTS imei_caricati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  imei varchar(50) DEFAULT '',
  stato int DEFAULT 1,
  id_doc int DEFAULT 0,
  idcentro int DEFAULT 0,
  id_doc_carico int DEFAULT 0,
  idcentro_carico int DEFAULT 0,
  data_primoacquisto datetime DEFAULT NULL,
  id_primoacquisto varchar(20) DEFAULT '',
  idcentro_primoacquisto varchar(20) DEFAULT '',
  costo_primoacquisto decimal(12,2) DEFAULT 0,
  mag_primoacquisto varchar(100) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS imei_rivalutati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  imei varchar(50) DEFAULT '',
  importo decimal(12,2) DEFAULT 0,
  costo_iniziale decimal(12,2) DEFAULT 0,
  data_rivalutazione datetime DEFAULT NULL,
  codiceordine int DEFAULT 0,
  idcentro int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS imei_vendita_cash (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  imei varchar(50) DEFAULT '',
  stato varchar(50) DEFAULT '',
  id_operatore varchar(20) DEFAULT '',
  operatore varchar(100) DEFAULT '',
  data_ultimo_aggiornamento varchar(20) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS imei_vecchi (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  imei varchar(50) DEFAULT ''
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS inventario_tmp (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  qta int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS imei_galrotro_aggiunti (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  codice varchar(50) DEFAULT '',
  modello varchar(100) DEFAULT '',
  imei varchar(50) DEFAULT '',
  data_vendita datetime DEFAULT NULL,
  data_importazione datetime DEFAULT NULL,
  id_centro int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS imei_galrotro_eliminati (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  imei varchar(50) DEFAULT '',
  data_eliminazione datetime DEFAULT NULL,
  operatore_eliminazione varchar(100) DEFAULT '',
  id_operatore_eliminazione int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Work table of one operator (Utility_lib), central.
CREATE TABLE IF NOT EXISTS tmp_table (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  operatore varchar(100) DEFAULT '',
  v1 varchar(255) DEFAULT '',
  v2 varchar(255) DEFAULT '',
  v3 varchar(255) DEFAULT '',
  v4 varchar(255) DEFAULT '',
  v5 varchar(255) DEFAULT '',
  v6 varchar(255) DEFAULT '',
  d1 int DEFAULT 0,
  d2 decimal(12,2) DEFAULT 0,
  d3 decimal(12,2) DEFAULT 0,
  d4 int DEFAULT 0,
  d5 int DEFAULT 0
) DEFAULT CHARSET=latin1;

CREATE TABLE IF NOT EXISTS log_ricalcolomag (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  data_ricalcolo datetime DEFAULT NULL,
  idcentro int DEFAULT 0
) DEFAULT CHARSET=latin1;

-- Replication queue: SQL text to replay on a shop (central), or the shop's own outbox.
CREATE TABLE IF NOT EXISTS `sql` (
  id int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `sql` longtext,
  ip varchar(100) DEFAULT '',
  eseguito varchar(2) DEFAULT 'NO',
  data timestamp NOT NULL DEFAULT CURRENT_TIMESTAMP
) DEFAULT CHARSET=latin1;
