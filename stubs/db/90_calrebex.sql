-- Stand-in for the ERP's database: some of the code's SQL names the ERP's tables under the
-- prefix CALREBEX. instead of CDN.; every table and view of schema cdn (whoever's script made
-- it) is made visible under schema calrebex as a view of the same name (simple views: they can
-- be written through as well).
DO $$
DECLARE t record;
BEGIN
  FOR t IN SELECT c.relname FROM pg_class c JOIN pg_namespace s ON s.oid = c.relnamespace
           WHERE s.nspname = 'cdn' AND c.relkind IN ('r', 'v', 'p') ORDER BY c.relname LOOP
    EXECUTE format('CREATE VIEW calrebex.%I AS SELECT * FROM cdn.%I', t.relname, t.relname);
  END LOOP;
END $$;
