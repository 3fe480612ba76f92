-- Area G: further columns that jobs read.
-- salvadanai_vendite.datavendita: day of the sale, read by puntiVendita.get_totsalvadanaio_giorno (daily closing per savings pot).
ALTER TABLE salvadanai_vendite ADD COLUMN IF NOT EXISTS datavendita date DEFAULT NULL;
-- salvadanai_vendite.formula: the pot's formula on the sale line, recomputed when the cost of a sold IMEI changes (dettagli_doc.aggiorna_costoimei).
ALTER TABLE salvadanai_vendite ADD COLUMN IF NOT EXISTS formula varchar(255) DEFAULT '';
-- dettagli_carscar.rivalutazione: revaluation of the line's cost, read by dettagli_doc.aggiorna_costoimei.
ALTER TABLE dettagli_carscar ADD COLUMN IF NOT EXISTS rivalutazione decimal(12,2) DEFAULT 0;
