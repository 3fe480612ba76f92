-- Automatic price-list import (listini.avvia_import_automatico_listini) reads prodotti, offerte and import_doc
-- of every configuration row with Convert.ToInt32: they are numbers, 0 when not set; avere and dare are the
-- ids of savings buckets compared with "1" and "2", like finanziamenti and compensigestore;
-- last_update_offerte is the date and time of the last offer download (written as the server's
-- yyyyMMddHHmmss, read as a date).
ALTER TABLE tabella_config_importlistini MODIFY COLUMN prodotti int DEFAULT 0, MODIFY COLUMN offerte int DEFAULT 0,
  MODIFY COLUMN import_doc int DEFAULT 0, MODIFY COLUMN avere varchar(100) DEFAULT '', MODIFY COLUMN dare varchar(100) DEFAULT '',
  MODIFY COLUMN last_update_offerte datetime DEFAULT NULL;
