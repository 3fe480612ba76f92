-- Follow-up of the web-target exchange (target_web.salva_tabella_contributo_premio) and target.getTotali:
-- the service fields of a target's service rows.
ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS prezzo decimal(12,2) DEFAULT 0,
  ADD COLUMN IF NOT EXISTS scontrino int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS vendita int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS imei int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS numtel int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS fatturads int DEFAULT 0;

-- The web-target exchange (target_web.invia_target_web, aggiorna_soglie_target_new): the track of each
-- web-model service weight.
ALTER TABLE tabella_targetweb_valenzaservizi ADD COLUMN IF NOT EXISTS id_pista int DEFAULT 0;
-- target_web.salva_tabella_gruppi_target: the web id of a track's gate, read back to link id_gate.
ALTER TABLE gruppi_target ADD COLUMN IF NOT EXISTS id_gatetarget_web int DEFAULT 0;
-- target_web.salva_tabella_gruppi_target: the web id of each downloaded threshold, read back to link
-- id_soglia_raggruppamento.
ALTER TABLE soglie_target_new ADD COLUMN IF NOT EXISTS id_soglia_web int DEFAULT 0;
-- target_web.salva_extragara: the web id of a downloaded extra-contest rule.
ALTER TABLE target_extragara ADD COLUMN IF NOT EXISTS id_extragara_web int DEFAULT 0;
-- target_web.download_automatico filters the targets on download_automatico='1': as tinyint(1) the
-- column is read back as "True".
ALTER TABLE premi MODIFY COLUMN download_automatico int DEFAULT 0;
