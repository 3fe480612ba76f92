-- Data of the price-list and offer server stand-in (LISTINI_ZALROVIA.asmx, Listini.cs): the operators'
-- price lists and their lines, the offers with their articles and savings values. `operatore` tells whose
-- each list or offer is (GALROTRO, TIM, WIND3, FASTWEB, SYSTEMAITALIA, SBS ANGELIA).
drop database if exists listini_zalrovia;
create database listini_zalrovia default charset latin1;
create table listini_zalrovia.listini (
  id int NOT NULL PRIMARY KEY,
  operatore varchar(30) NOT NULL,
  tipo varchar(100) DEFAULT '',
  titolo varchar(200) DEFAULT '',
  valido_dal date NOT NULL
);
create table listini_zalrovia.dettagli_listini (
  id_listino int NOT NULL,
  Codice varchar(50) NOT NULL,
  ean varchar(50) DEFAULT '',
  Descrizione varchar(200) DEFAULT '',
  costo decimal(12,2) NOT NULL DEFAULT 0,
  Prezzo decimal(12,2) NOT NULL DEFAULT 0,
  street_price decimal(12,2) NOT NULL DEFAULT 0,
  famiglia varchar(100) DEFAULT '',
  Categoria varchar(100) DEFAULT '',
  marca varchar(100) DEFAULT '',
  scontrino int DEFAULT 1,
  imei int DEFAULT 0,
  jit int DEFAULT 0,
  iva_vendita varchar(10) DEFAULT '22',
  iva_acquisto varchar(10) DEFAULT '22',
  altri_codici varchar(500) DEFAULT '',
  codice_fatturazione varchar(50) DEFAULT ''
);
create table listini_zalrovia.offerte (
  id int NOT NULL PRIMARY KEY,
  operatore varchar(30) NOT NULL,
  id_promo int NOT NULL,
  titolo_promo varchar(200) DEFAULT '',
  titolo varchar(200) DEFAULT '',
  dal_promo date NOT NULL,
  al_promo date NOT NULL,
  sempre_attiva int DEFAULT 0,
  data_aggiornamento datetime NOT NULL,
  visibile int DEFAULT 1,
  forza_flag int DEFAULT 0,
  emetti_ddt int DEFAULT 0,
  pagamenti_Tre varchar(50) DEFAULT ''
);
create table listini_zalrovia.articoli_offerte (
  id int NOT NULL PRIMARY KEY,
  id_offerta int NOT NULL,
  codice varchar(50) NOT NULL,
  tipo varchar(10) DEFAULT '',
  step int DEFAULT 0,
  principale int DEFAULT 1,
  imei int DEFAULT 0,
  scontrino int DEFAULT 0,
  sim int DEFAULT 0,
  fatturads int DEFAULT 0,
  richiedi_sempre_dati int DEFAULT 0,
  tel int DEFAULT 0,
  premio int DEFAULT 0,
  cliente_pda int DEFAULT 0,
  sconto varchar(100) DEFAULT '',
  upfront varchar(100) DEFAULT '',
  prezzo varchar(100) DEFAULT '',
  prezzo_dinamico int DEFAULT 0,
  vendita int DEFAULT 1,
  is_opzione int DEFAULT 0,
  min_step int DEFAULT 0,
  max_step int DEFAULT 0,
  titolo_step varchar(100) DEFAULT '',
  classificazioni_opzione varchar(200) DEFAULT ''
);
create table listini_zalrovia.salvadanai_articoli (
  id_artpremio int NOT NULL,
  idsalvadanaio int NOT NULL,
  valore decimal(12,2) DEFAULT 0,
  codice varchar(50) NOT NULL
);
