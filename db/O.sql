-- Area C jobs tested by O: the shop's full-time staff count read with the enabled target-web variants (configurazioni.dammi_varianti_abilitati_targetweb).
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS fte decimal(10,2) DEFAULT 0;
-- Who handled an appointment at the shop (Lista_Contatti.salva_gestione_appuntamento_pdv, salva_rinvio_appuntamento_pdv).
ALTER TABLE crm_appuntamenti ADD COLUMN IF NOT EXISTS idoperatore_gestione int DEFAULT 0,
  ADD COLUMN IF NOT EXISTS operatore_gestione varchar(255) DEFAULT '';
