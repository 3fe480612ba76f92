-- Area C jobs tested by O: the shop's full-time staff count read with the enabled target-web variants (configurazioni.dammi_varianti_abilitati_targetweb).
ALTER TABLE daticentri ADD COLUMN IF NOT EXISTS fte decimal(10,2) DEFAULT 0;
