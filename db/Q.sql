-- Follow-up of the web-target exchange (target_web.salva_tabella_contributo_premio) and target.getTotali:
-- the service fields of a target's service rows.
ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS prezzo decimal(12,2) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS scontrino int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS vendita int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS imei int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS numtel int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS fatturads int DEFAULT 0;
