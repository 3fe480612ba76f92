-- puntiVendita.get_situazione_dk_: the promotion lines that count as DK ('SI').
ALTER TABLE contributo_premio ADD COLUMN IF NOT EXISTS dk varchar(2) DEFAULT 'NO';
