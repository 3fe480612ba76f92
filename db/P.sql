-- Columns read by articoli_contributi.getSalvadanaiContributo: a savings bucket shown on sales for a period.
ALTER TABLE tabella_salvadanai ADD COLUMN IF NOT EXISTS visibilevendita int DEFAULT 1;
ALTER TABLE tabella_salvadanai ADD COLUMN IF NOT EXISTS dal date DEFAULT NULL;
ALTER TABLE tabella_salvadanai ADD COLUMN IF NOT EXISTS al date DEFAULT NULL;
