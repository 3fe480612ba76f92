-- Work tables of magazzino.salva_confronto_giornalemagazzino: the stock journal of the period, the inventories at its start and end, their comparison.
CREATE TABLE IF NOT EXISTS gm_giornalemagazzino (
  codice varchar(50) DEFAULT '',
  qta_carichi int DEFAULT 0,
  qta_scarichi int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS gm_inventario2022 (
  codice varchar(50) DEFAULT '',
  qta int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS gm_inventario2023 (
  codice varchar(50) DEFAULT '',
  qta int DEFAULT 0
) DEFAULT CHARSET=latin1;
CREATE TABLE IF NOT EXISTS gm_finale (
  codice varchar(50) DEFAULT '',
  i2022 int DEFAULT NULL,
  i2023 int DEFAULT NULL,
  giornale int DEFAULT NULL
) DEFAULT CHARSET=latin1;
