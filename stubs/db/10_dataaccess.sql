-- Stand-in for the ERP's database: what the data-access part (002) reads and writes. The branch
-- configuration (cdn.PicoKonfig), the tables a configuration is picked from (centres, storages,
-- contractor and product groups, price names, services, series, picture attributes), the branch
-- mappings, the synchronisation log and the received-XML store, and the functions 002 calls as
-- stored procedures. Npgsql calls them as SELECT * FROM cdn.name("param" := $1, ...), the
-- parameter names being the C# ones lower-cased without '@'; a parameter some caller leaves out
-- has a DEFAULT.

-- Centres of the company structure; FRS_Oddzial > 0 marks a branch centre (its branch type).
CREATE TABLE cdn.frmstruktura (
  frs_id serial PRIMARY KEY,
  frs_gidfirma int NOT NULL DEFAULT 0,
  frs_nazwa varchar(40) NOT NULL,
  frs_opis varchar(255) NOT NULL DEFAULT '',
  frs_oddzial smallint NOT NULL DEFAULT 0
);
CREATE TABLE cdn.magazyny (
  mag_gidnumer serial PRIMARY KEY,
  mag_kod varchar(10) NOT NULL,
  mag_nazwa varchar(30) NOT NULL DEFAULT '',
  mag_opis varchar(255) NOT NULL DEFAULT '',
  mag_pico smallint NOT NULL DEFAULT 0,      -- 1: a branch storage
  mag_prctyp smallint NOT NULL DEFAULT 0,    -- the sales agent the storage belongs to
  mag_prcnumer int NOT NULL DEFAULT 0
);
CREATE TABLE cdn.kntgrupy (
  kng_gidtyp smallint NOT NULL DEFAULT -32,
  kng_gidnumer int NOT NULL,
  kng_akronim varchar(20) NOT NULL,
  PRIMARY KEY (kng_gidtyp, kng_gidnumer)
);
CREATE TABLE cdn.twrgrupy (
  twg_gidtyp smallint NOT NULL DEFAULT -16,
  twg_gidnumer int NOT NULL,
  twg_kod varchar(40) NOT NULL,
  twg_nazwa varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (twg_gidtyp, twg_gidnumer)
);
CREATE TABLE cdn.twrkarty (
  twr_gidtyp smallint NOT NULL DEFAULT 16,
  twr_gidnumer serial PRIMARY KEY,
  twr_kod varchar(40) NOT NULL,
  twr_nazwa varchar(255) NOT NULL DEFAULT '',
  twr_typ smallint NOT NULL DEFAULT 1        -- 4: a service
);
-- Names of dictionary entries: Naz_GIDTyp 64 are the price names, 976 the delivery ways.
CREATE TABLE cdn.nazwy (
  naz_gidtyp smallint NOT NULL,
  naz_gidlp smallint NOT NULL,
  naz_nazwa varchar(40) NOT NULL,
  PRIMARY KEY (naz_gidtyp, naz_gidlp)
);
CREATE TABLE cdn.konfig (
  kon_numer int NOT NULL,
  kon_lp int NOT NULL DEFAULT 0,
  kon_wartosc varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (kon_numer, kon_lp)
);
CREATE TABLE cdn.slowniki (
  slw_id serial PRIMARY KEY,
  slw_slsid int NOT NULL DEFAULT 0,
  slw_kategoria varchar(40) NOT NULL DEFAULT '',
  slw_wartoscs varchar(255) NOT NULL DEFAULT '',
  slw_wartoscn1 int NOT NULL DEFAULT 0,
  slw_wartoscn2 int NOT NULL DEFAULT 0,
  slw_wartoscl1 smallint NOT NULL DEFAULT 0
);
CREATE TABLE cdn.atrybutyklasy (
  atk_id serial PRIMARY KEY,
  atk_nazwa varchar(40) NOT NULL,
  atk_opis varchar(255) NOT NULL DEFAULT '',
  atk_typ smallint NOT NULL DEFAULT 0,       -- 8: a picture
  atk_esklep smallint NOT NULL DEFAULT 0
);
-- Document definitions and the series related to them (DoR_MsTyp 272: a series).
CREATE TABLE cdn.serie (
  ser_gidnumer serial PRIMARY KEY,
  ser_nazwa varchar(5) NOT NULL,
  ser_oddzial smallint NOT NULL DEFAULT 0
);
CREATE TABLE cdn.dokdefinicje (
  dok_id serial PRIMARY KEY,
  dok_gidtyp smallint NOT NULL,
  dok_frsid int NOT NULL DEFAULT 1
);
CREATE TABLE cdn.dokrelacje (
  dor_id int NOT NULL REFERENCES cdn.dokdefinicje ON DELETE CASCADE,
  dor_mstyp smallint NOT NULL,
  dor_msnumer int NOT NULL
);

-- The head-office centre and the root groups every database has.
INSERT INTO cdn.frmstruktura (frs_nazwa, frs_opis) VALUES ('Centrala', 'Firma');
INSERT INTO cdn.kntgrupy VALUES (-32, 0, 'Grupa Główna');
INSERT INTO cdn.twrgrupy VALUES (-16, 0, 'Grupa główna', 'Grupa główna');

-- Branch configuration, one row per branch. The PcK_ASTerminOd/Do times are kept as times of
-- day on 1990-01-01 (the ERP's "no date").
CREATE TABLE cdn.picokonfig (
  pck_picoid serial PRIMARY KEY,
  pck_nazwa varchar(40) NOT NULL DEFAULT '',
  pck_typ smallint NOT NULL DEFAULT 3,
  pck_centrumid int NOT NULL DEFAULT 0,
  pck_stan smallint NOT NULL DEFAULT 0,
  pck_etapsynchronizacji smallint NOT NULL DEFAULT 0,
  pck_magnumer int NOT NULL DEFAULT 0,
  pck_magzwrnumer int NOT NULL DEFAULT 0,
  pck_magzamnumer int NOT NULL DEFAULT 0,
  pck_picosmtp varchar(200) NOT NULL DEFAULT '',
  pck_katalogarchiwum varchar(255) NOT NULL DEFAULT '',
  pck_kngityp smallint NOT NULL DEFAULT -32,
  pck_knginumer int NOT NULL DEFAULT 0,
  pck_kngetyp smallint NOT NULL DEFAULT -32,
  pck_kngenumer int NOT NULL DEFAULT 0,
  pck_expknt smallint NOT NULL DEFAULT 0,
  pck_expknttyp smallint NOT NULL DEFAULT 0,
  pck_expkntplatnosci smallint NOT NULL DEFAULT 0,
  pck_expcennik smallint NOT NULL DEFAULT 0,
  pck_twgtyp smallint NOT NULL DEFAULT -16,
  pck_twgnumer int NOT NULL DEFAULT 0,
  pck_expcenniktyp smallint NOT NULL DEFAULT 0,
  pck_expcennikstanyzerowe smallint NOT NULL DEFAULT 0,
  pck_cenazakupu smallint NOT NULL DEFAULT 0,
  pck_ilosccenautonomicznych smallint NOT NULL DEFAULT 0,
  pck_nrcenywzorcowej smallint NOT NULL DEFAULT 0,
  pck_nrcenydomyslnej smallint NOT NULL DEFAULT 0,
  pck_nrceny smallint NOT NULL DEFAULT 0,
  pck_expprm smallint NOT NULL DEFAULT 0,
  pck_expprmtyp smallint NOT NULL DEFAULT 0,
  pck_expgrup smallint NOT NULL DEFAULT 0,
  pck_expgruptyp smallint NOT NULL DEFAULT 0,
  pck_exptwgtyp smallint NOT NULL DEFAULT 0,
  pck_exptwgnumer int NOT NULL DEFAULT 0,
  pck_blokady int NOT NULL DEFAULT 0,
  pck_zampotwierdzaj smallint NOT NULL DEFAULT 0,
  pck_mminfo smallint NOT NULL DEFAULT 0,
  pck_logflag smallint NOT NULL DEFAULT 0,
  pck_seriarak varchar(5) NOT NULL DEFAULT '',
  pck_iloscdnifapa int NOT NULL DEFAULT 0,
  pck_certyfikat varchar(50) NOT NULL DEFAULT '',
  pck_as smallint NOT NULL DEFAULT 0,
  pck_asserwer varchar(255) NOT NULL DEFAULT '',
  pck_askomp varchar(64) NOT NULL DEFAULT '',
  pck_astermin smallint NOT NULL DEFAULT 0,
  pck_asterminod timestamp NOT NULL DEFAULT '1990-01-01',
  pck_astermindo timestamp NOT NULL DEFAULT '1990-01-01',
  pck_tssynchr timestamp NOT NULL DEFAULT '1990-01-01',
  pck_tssynchrptw timestamp NOT NULL DEFAULT '1990-01-01',
  pck_isklepid int NOT NULL DEFAULT 0,
  pck_isklephash varchar(64) NOT NULL DEFAULT '',
  pck_imallid int NOT NULL DEFAULT 0,
  pck_imallserwer varchar(255) NOT NULL DEFAULT '',
  pck_imallhash varchar(64) NOT NULL DEFAULT '',
  pck_autoexpcennik smallint NOT NULL DEFAULT 0,
  pck_autoexpcenniktyp smallint NOT NULL DEFAULT 0,
  pck_autoexpgrup smallint NOT NULL DEFAULT 0,
  pck_autoexpgruptyp smallint NOT NULL DEFAULT 0,
  pck_autoexpzalaczniki smallint NOT NULL DEFAULT 0,
  pck_autoexpcennikstanyzerowe smallint NOT NULL DEFAULT 0,
  pck_autoexpknt smallint NOT NULL DEFAULT 0,
  pck_autoexpknttyp smallint NOT NULL DEFAULT 0,
  pck_mapaktualizujdane smallint NOT NULL DEFAULT 0,
  pck_mapkntemail smallint NOT NULL DEFAULT 0,
  pck_mapkntnip smallint NOT NULL DEFAULT 0,
  pck_impzamxml smallint NOT NULL DEFAULT 0
);
-- A branch's mappings (delivery ways, payment forms) between the shop's ids and the ERP's.
CREATE TABLE cdn.picorelacje (
  pcr_id int NOT NULL REFERENCES cdn.picokonfig ON DELETE CASCADE,
  pcr_obityp smallint NOT NULL DEFAULT 0,
  pcr_obinumer int NOT NULL,
  pcr_obi2typ smallint NOT NULL,
  pcr_obi2numer int NOT NULL
);
-- Synchronisation packages kept for a branch (written by SynchroFileDA on SQL Server).
CREATE TABLE cdn.picodaneas (
  pca_id serial PRIMARY KEY,
  pca_picoid int NOT NULL,
  pca_typ smallint NOT NULL,
  pca_data timestamp NOT NULL DEFAULT now(),
  pca_opis varchar(255) NOT NULL DEFAULT '',
  pca_dane bytea NOT NULL DEFAULT ''
);
-- The synchronisation log: one header per run (status 4 while it runs, then the worst status
-- of its entries) and its entries, groups (levels) nesting entries.
CREATE TABLE cdn.piconaglowki (
  pcn_id serial PRIMARY KEY,
  pcn_pckid int NOT NULL,
  pcn_typ smallint NOT NULL DEFAULT 0,       -- synchronisation mode
  pcn_rodzaj smallint NOT NULL DEFAULT 0,    -- kind of a saved log
  pcn_status smallint NOT NULL DEFAULT 4,
  pcn_opis varchar(511) NOT NULL DEFAULT '',
  pcn_datastart timestamp NOT NULL DEFAULT now(),
  pcn_datakoniec timestamp NOT NULL DEFAULT '1990-01-01',
  pcn_komputer varchar(64) NOT NULL DEFAULT '',
  pcn_log text,                              -- a log saved whole (Log_Zapisz)
  pcn_poziom int                             -- the open group entries go into
);
CREATE TABLE cdn.picologwpisy (
  pcw_id serial PRIMARY KEY,
  pcw_pcnid int NOT NULL REFERENCES cdn.piconaglowki ON DELETE CASCADE,
  pcw_rodzic int REFERENCES cdn.picologwpisy,
  pcw_grupa boolean NOT NULL,
  pcw_status smallint NOT NULL DEFAULT 0,
  pcw_opis varchar(511) NOT NULL DEFAULT '',
  pcw_datastart timestamp NOT NULL DEFAULT now(),
  pcw_datakoniec timestamp
);
-- XML received from branches (CDN.OFFLXLSrv_ImportXml), with the log it was imported under.
CREATE TABLE cdn.picoimportxml (
  pci_id serial PRIMARY KEY,
  pci_pckid int NOT NULL,
  pci_logid int NOT NULL DEFAULT 0,
  pci_data timestamp NOT NULL DEFAULT now(),
  pci_xml xml NOT NULL
);

-- The computer a session runs on: its application name when the client set one, else, for a
-- client on this machine, this machine's name, else the client's address.
CREATE FUNCTION cdn.komputer_klienta() RETURNS varchar LANGUAGE sql STABLE AS $$
  SELECT COALESCE(NULLIF(current_setting('application_name'), ''),
    CASE WHEN inet_client_addr() IS NULL OR inet_client_addr() IN ('127.0.0.1', '::1')
      THEN btrim(pg_read_file('/proc/sys/kernel/hostname'), E' \n') END,
    host(inet_client_addr()))
$$;

-- Branch rows as the branch objects read them: the configuration, the status of the branch's
-- last synchronisation (-1 when none) and the company of its centre.
CREATE VIEW cdn.offlxl_oddzialy AS
  SELECT k.*,
    COALESCE((SELECT n.pcn_status FROM cdn.piconaglowki n WHERE n.pcn_pckid = k.pck_picoid
              ORDER BY n.pcn_id DESC LIMIT 1), -1::smallint) AS pcn_status,
    COALESCE(f.frs_gidfirma, 0) AS gidfirma
  FROM cdn.picokonfig k LEFT JOIN cdn.frmstruktura f ON f.frs_id = k.pck_centrumid;

-- id > 0: that branch; 0: every branch of the type; -1: the branches of the type that
-- synchronise automatically on the calling computer. No type: any type.
CREATE FUNCTION cdn.offlxl_pobierzdaneoddzialu(id int DEFAULT 0, typ int DEFAULT NULL)
RETURNS SETOF cdn.offlxl_oddzialy LANGUAGE sql STABLE AS $$
  SELECT * FROM cdn.offlxl_oddzialy o
  WHERE (typ IS NULL OR o.pck_typ = typ)
    AND CASE WHEN id > 0 THEN o.pck_picoid = id
             WHEN id = -1 THEN o.pck_as = 1 AND o.pck_stan <> -1 AND lower(o.pck_askomp) = lower(cdn.komputer_klienta())
             ELSE true END
  ORDER BY o.pck_picoid
$$;

CREATE FUNCTION cdn.offlxl_pobierztypoddzialu(pck_picoid int) RETURNS SETOF smallint LANGUAGE sql STABLE AS $$
  SELECT k.pck_typ FROM cdn.picokonfig k WHERE k.pck_picoid = $1
$$;

-- Writes a branch: PcK_PicoID 0 inserts a new one, any other updates that branch; what a caller
-- leaves out keeps its value (its default on insert). Returns the branch's id (0: no such
-- branch). The name is the centre's; a time HH:MM comes as 360000*HH + 6000*MM (+1 unless 0).
CREATE FUNCTION cdn.offlxl_aktualizujoddzial(
  pck_picoid int DEFAULT 0, pck_centrumid int DEFAULT NULL, pck_stan int DEFAULT NULL,
  pck_etapsynchronizacji int DEFAULT NULL, pck_magnumer int DEFAULT NULL, pck_magzwrnumer int DEFAULT NULL,
  pck_magzamnumer int DEFAULT NULL, pck_picosmtp text DEFAULT NULL, pck_katalogarchiwum text DEFAULT NULL,
  pck_kngityp int DEFAULT NULL, pck_knginumer int DEFAULT NULL, pck_kngetyp int DEFAULT NULL,
  pck_kngenumer int DEFAULT NULL, pck_expknt int DEFAULT NULL, pck_expknttyp int DEFAULT NULL,
  pck_expkntplatnosci int DEFAULT NULL, pck_expcennik int DEFAULT NULL, pck_twgtyp int DEFAULT NULL,
  pck_twgnumer int DEFAULT NULL, pck_expcenniktyp int DEFAULT NULL, pck_expcennikstanyzerowe int DEFAULT NULL,
  pck_cenazakupu int DEFAULT NULL, pck_ilosccenautonomicznych int DEFAULT NULL,
  pck_nrcenywzorcowej int DEFAULT NULL, pck_nrcenydomyslnej int DEFAULT NULL, pck_nrceny int DEFAULT NULL,
  pck_expprm int DEFAULT NULL, pck_expprmtyp int DEFAULT NULL, pck_expgrup int DEFAULT NULL,
  pck_expgruptyp int DEFAULT NULL, pck_exptwgtyp int DEFAULT NULL, pck_exptwgnumer int DEFAULT NULL,
  pck_blokady int DEFAULT NULL, pck_zampotwierdzaj int DEFAULT NULL, pck_mminfo int DEFAULT NULL,
  pck_logflag int DEFAULT NULL, pck_seriarak text DEFAULT NULL, pck_iloscdnifapa int DEFAULT NULL,
  pck_certyfikat text DEFAULT NULL, pck_typ int DEFAULT NULL, pck_as int DEFAULT NULL,
  pck_asserwer text DEFAULT NULL, pck_askomp text DEFAULT NULL, pck_astermin int DEFAULT NULL,
  pck_asterminod int DEFAULT NULL, pck_astermindo int DEFAULT NULL)
RETURNS int LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE
  _id int := pck_picoid;
BEGIN
  IF _id = 0 THEN
    INSERT INTO cdn.picokonfig DEFAULT VALUES RETURNING picokonfig.pck_picoid INTO _id;
  END IF;
  UPDATE cdn.picokonfig k SET
    pck_centrumid = COALESCE(pck_centrumid, k.pck_centrumid),
    pck_nazwa = COALESCE((SELECT f.frs_nazwa FROM cdn.frmstruktura f WHERE f.frs_id = COALESCE(pck_centrumid, k.pck_centrumid)), ''),
    pck_stan = COALESCE(pck_stan, k.pck_stan),
    pck_etapsynchronizacji = COALESCE(pck_etapsynchronizacji, k.pck_etapsynchronizacji),
    pck_magnumer = COALESCE(pck_magnumer, k.pck_magnumer),
    pck_magzwrnumer = COALESCE(pck_magzwrnumer, k.pck_magzwrnumer),
    pck_magzamnumer = COALESCE(pck_magzamnumer, k.pck_magzamnumer),
    pck_picosmtp = COALESCE(pck_picosmtp, k.pck_picosmtp),
    pck_katalogarchiwum = COALESCE(pck_katalogarchiwum, k.pck_katalogarchiwum),
    pck_kngityp = COALESCE(pck_kngityp, k.pck_kngityp),
    pck_knginumer = COALESCE(pck_knginumer, k.pck_knginumer),
    pck_kngetyp = COALESCE(pck_kngetyp, k.pck_kngetyp),
    pck_kngenumer = COALESCE(pck_kngenumer, k.pck_kngenumer),
    pck_expknt = COALESCE(pck_expknt, k.pck_expknt),
    pck_expknttyp = COALESCE(pck_expknttyp, k.pck_expknttyp),
    pck_expkntplatnosci = COALESCE(pck_expkntplatnosci, k.pck_expkntplatnosci),
    pck_expcennik = COALESCE(pck_expcennik, k.pck_expcennik),
    pck_twgtyp = COALESCE(pck_twgtyp, k.pck_twgtyp),
    pck_twgnumer = COALESCE(pck_twgnumer, k.pck_twgnumer),
    pck_expcenniktyp = COALESCE(pck_expcenniktyp, k.pck_expcenniktyp),
    pck_expcennikstanyzerowe = COALESCE(pck_expcennikstanyzerowe, k.pck_expcennikstanyzerowe),
    pck_cenazakupu = COALESCE(pck_cenazakupu, k.pck_cenazakupu),
    pck_ilosccenautonomicznych = COALESCE(pck_ilosccenautonomicznych, k.pck_ilosccenautonomicznych),
    pck_nrcenywzorcowej = COALESCE(pck_nrcenywzorcowej, k.pck_nrcenywzorcowej),
    pck_nrcenydomyslnej = COALESCE(pck_nrcenydomyslnej, k.pck_nrcenydomyslnej),
    pck_nrceny = COALESCE(pck_nrceny, k.pck_nrceny),
    pck_expprm = COALESCE(pck_expprm, k.pck_expprm),
    pck_expprmtyp = COALESCE(pck_expprmtyp, k.pck_expprmtyp),
    pck_expgrup = COALESCE(pck_expgrup, k.pck_expgrup),
    pck_expgruptyp = COALESCE(pck_expgruptyp, k.pck_expgruptyp),
    pck_exptwgtyp = COALESCE(pck_exptwgtyp, k.pck_exptwgtyp),
    pck_exptwgnumer = COALESCE(pck_exptwgnumer, k.pck_exptwgnumer),
    pck_blokady = COALESCE(pck_blokady, k.pck_blokady),
    pck_zampotwierdzaj = COALESCE(pck_zampotwierdzaj, k.pck_zampotwierdzaj),
    pck_mminfo = COALESCE(pck_mminfo, k.pck_mminfo),
    pck_logflag = COALESCE(pck_logflag, k.pck_logflag),
    pck_seriarak = COALESCE(pck_seriarak, k.pck_seriarak),
    pck_iloscdnifapa = COALESCE(pck_iloscdnifapa, k.pck_iloscdnifapa),
    pck_certyfikat = COALESCE(pck_certyfikat, k.pck_certyfikat),
    pck_typ = COALESCE(pck_typ, k.pck_typ),
    pck_as = COALESCE(pck_as, k.pck_as),
    pck_asserwer = COALESCE(pck_asserwer, k.pck_asserwer),
    pck_askomp = COALESCE(pck_askomp, k.pck_askomp),
    pck_astermin = COALESCE(pck_astermin, k.pck_astermin),
    pck_asterminod = COALESCE(timestamp '1990-01-01' + make_interval(secs => pck_asterminod / 100), k.pck_asterminod),
    pck_astermindo = COALESCE(timestamp '1990-01-01' + make_interval(secs => pck_astermindo / 100), k.pck_astermindo)
  WHERE k.pck_picoid = _id;
  RETURN CASE WHEN FOUND THEN _id ELSE 0 END;
END $$;

-- Synchronisation log. Times in the log XML are written yyyy-mm-dd hh:mi:ss.
CREATE FUNCTION cdn.log_czas(t timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT to_char(t, 'YYYY-MM-DD HH24:MI:SS')
$$;

-- The entries under one group (NULL: the top level) as ACTION elements: a group with its
-- Status, Description, StartedAt, FinishedAt and its entries inside, an entry with its Status,
-- Description and Date.
CREATE FUNCTION cdn.log_xmlpoziom(_log int, _rodzic int) RETURNS xml LANGUAGE plpgsql STABLE AS $$
BEGIN
  RETURN (SELECT xmlagg(CASE WHEN w.pcw_grupa
      THEN xmlelement(name "ACTION", xmlattributes(w.pcw_status AS "Status", w.pcw_opis AS "Description",
             cdn.log_czas(w.pcw_datastart) AS "StartedAt", cdn.log_czas(w.pcw_datakoniec) AS "FinishedAt"),
             cdn.log_xmlpoziom(_log, w.pcw_id))
      ELSE xmlelement(name "ACTION", xmlattributes(w.pcw_status AS "Status", w.pcw_opis AS "Description",
             cdn.log_czas(w.pcw_datastart) AS "Date")) END ORDER BY w.pcw_id)
    FROM cdn.picologwpisy w WHERE w.pcw_pcnid = _log AND w.pcw_rodzic IS NOT DISTINCT FROM _rodzic);
END $$;

-- A saved log's XML content (without its declaration); NULL when it is not XML.
CREATE FUNCTION cdn.log_tresc(t text) RETURNS xml LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN xml_is_well_formed_content(u) THEN u::xml END
  FROM (SELECT regexp_replace(t, '^\s*<\?xml[^>]*\?>', '') AS u) s
$$;

-- A run's log: the saved log alone when the run has no entries, else one ACTION for the run
-- holding its entries and then the saved log (as an entry when it is not XML).
CREATE FUNCTION cdn.log_xml(_log int) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN NOT EXISTS (SELECT 1 FROM cdn.picologwpisy w WHERE w.pcw_pcnid = n.pcn_id) THEN n.pcn_log
    ELSE xmlelement(name "ACTION", xmlattributes(n.pcn_status AS "Status",
           COALESCE(NULLIF(n.pcn_opis, ''), 'Synchronizacja danych') AS "Description", cdn.log_czas(n.pcn_datastart) AS "StartedAt",
           CASE WHEN n.pcn_status <> 4 THEN cdn.log_czas(n.pcn_datakoniec) END AS "FinishedAt"),
         cdn.log_xmlpoziom(n.pcn_id, NULL),
         COALESCE(cdn.log_tresc(n.pcn_log), CASE WHEN n.pcn_log <> ''
           THEN xmlelement(name "ACTION", xmlattributes(0 AS "Status", n.pcn_log AS "Description")) END))::text
    END
  FROM cdn.piconaglowki n WHERE n.pcn_id = _log
$$;

CREATE FUNCTION cdn.log_naglowek(_log int) RETURNS cdn.piconaglowki LANGUAGE plpgsql AS $$
DECLARE n cdn.piconaglowki;
BEGIN
  SELECT * INTO n FROM cdn.piconaglowki WHERE pcn_id = _log FOR UPDATE;
  IF NOT FOUND THEN RAISE EXCEPTION 'Nie ma logu synchronizacji o ID=%', _log; END IF;
  RETURN n;
END $$;

-- Ends a run: closes its open groups and sets its end and its status, the worst of its
-- entries' and of the Status attributes in its saved log (0 when there are none).
CREATE FUNCTION cdn.log_zakoncz(_log int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE s int;
BEGIN
  UPDATE cdn.picologwpisy SET pcw_datakoniec = now() WHERE pcw_pcnid = _log AND pcw_grupa AND pcw_datakoniec IS NULL;
  SELECT max(pcw_status) INTO s FROM cdn.picologwpisy WHERE pcw_pcnid = _log;
  SELECT GREATEST(s, max(v::text::int)) INTO s FROM cdn.piconaglowki n,
    unnest(xpath('//@Status', xmlelement(name r, cdn.log_tresc(n.pcn_log)))) v
    WHERE n.pcn_id = _log AND v::text ~ '^-?[0-9]+$';
  UPDATE cdn.piconaglowki SET pcn_status = LEAST(GREATEST(COALESCE(s, 0), 0), 3), pcn_datakoniec = now(), pcn_poziom = NULL
    WHERE pcn_id = _log;
END $$;

-- Starts a run's log for branch @ID in mode @Typ; returns the log's id.
CREATE FUNCTION cdn.log_start(id int DEFAULT 0, typ int DEFAULT 0, opis text DEFAULT '') RETURNS int LANGUAGE sql AS $$
  INSERT INTO cdn.piconaglowki (pcn_pckid, pcn_typ, pcn_opis, pcn_komputer)
  VALUES (id, typ, COALESCE(opis, ''), cdn.komputer_klienta()) RETURNING pcn_id
$$;

-- Opens a group inside the open one; later entries go into it until it is closed.
CREATE FUNCTION cdn.log_otworzpoziom(logid int, opis text DEFAULT '') RETURNS void LANGUAGE plpgsql AS $$
DECLARE n cdn.piconaglowki := cdn.log_naglowek(logid); g int;
BEGIN
  INSERT INTO cdn.picologwpisy (pcw_pcnid, pcw_rodzic, pcw_grupa, pcw_opis)
  VALUES (logid, n.pcn_poziom, true, COALESCE(opis, '')) RETURNING pcw_id INTO g;
  UPDATE cdn.piconaglowki SET pcn_poziom = g WHERE pcn_id = logid;
END $$;

-- Adds an entry to the open group; the groups around it take on its status when it is worse.
CREATE FUNCTION cdn.log_dopisz(logid int, opis text DEFAULT '', status int DEFAULT 0) RETURNS void LANGUAGE plpgsql AS $$
DECLARE n cdn.piconaglowki := cdn.log_naglowek(logid);
BEGIN
  INSERT INTO cdn.picologwpisy (pcw_pcnid, pcw_rodzic, pcw_grupa, pcw_opis, pcw_status)
  VALUES (logid, n.pcn_poziom, false, COALESCE(opis, ''), status);
  WITH RECURSIVE g(id) AS (SELECT n.pcn_poziom UNION ALL SELECT w.pcw_rodzic FROM cdn.picologwpisy w JOIN g ON w.pcw_id = g.id)
  UPDATE cdn.picologwpisy SET pcw_status = GREATEST(pcw_status, status) WHERE pcw_id IN (SELECT id FROM g);
END $$;

CREATE FUNCTION cdn.log_zamknijpoziom(logid int) RETURNS void LANGUAGE plpgsql AS $$
DECLARE n cdn.piconaglowki := cdn.log_naglowek(logid);
BEGIN
  UPDATE cdn.picologwpisy SET pcw_datakoniec = now() WHERE pcw_id = n.pcn_poziom;
  UPDATE cdn.piconaglowki SET pcn_poziom = (SELECT pcw_rodzic FROM cdn.picologwpisy WHERE pcw_id = n.pcn_poziom)
    WHERE pcn_id = logid;
END $$;

CREATE FUNCTION cdn.log_stop(logid int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  PERFORM cdn.log_naglowek(logid);
  PERFORM cdn.log_zakoncz(logid);
END $$;

-- Saves a whole log for branch @ID, kind @Typ, into run @LogID when it exists, else into a new
-- run of mode @Tryb, and ends the run; @LogID comes back as the run's id.
CREATE FUNCTION cdn.log_zapisz(id int, typ int DEFAULT 0, tryb int DEFAULT 0, log text DEFAULT '', INOUT logid int DEFAULT 0)
LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM cdn.piconaglowki n WHERE n.pcn_id = logid) THEN
    INSERT INTO cdn.piconaglowki (pcn_pckid, pcn_typ, pcn_komputer) VALUES (id, tryb, cdn.komputer_klienta())
    RETURNING pcn_id INTO logid;
  END IF;
  UPDATE cdn.piconaglowki SET pcn_rodzaj = typ, pcn_log = NULLIF(log, '') WHERE pcn_id = logid;
  PERFORM cdn.log_zakoncz(logid);
END $$;

-- @ID > 0: that run; -1: the last run of branch @picoID; none: every run, the last first.
CREATE FUNCTION cdn.log_pobierz(id int DEFAULT 0, picoid int DEFAULT NULL)
RETURNS TABLE (pcn_id int, pcn_pckid int, pcn_status smallint, pcn_typ smallint, pcn_datastart timestamp,
  pcn_datakoniec timestamp, pcn_komputer varchar, pcn_opis varchar, pcn_log text, pck_typ smallint)
LANGUAGE sql STABLE AS $$
  SELECT n.pcn_id, n.pcn_pckid, n.pcn_status, n.pcn_typ, n.pcn_datastart, n.pcn_datakoniec, n.pcn_komputer, n.pcn_opis,
    cdn.log_xml(n.pcn_id), COALESCE(k.pck_typ, 0::smallint)
  FROM cdn.piconaglowki n LEFT JOIN cdn.picokonfig k ON k.pck_picoid = n.pcn_pckid
  WHERE CASE WHEN $1 > 0 THEN n.pcn_id = $1
             WHEN $1 = -1 THEN n.pcn_id = (SELECT max(m.pcn_id) FROM cdn.piconaglowki m WHERE m.pcn_pckid = $2)
             ELSE true END
  ORDER BY n.pcn_id DESC
$$;

-- Takes the XML a branch sent (@Xml) into the received-XML store under run @LogID and notes it
-- in that run's log when it runs; @LogID comes back unchanged.
CREATE FUNCTION cdn.offlxlsrv_importxml(id int, xml xml, INOUT logid int DEFAULT 0) LANGUAGE plpgsql AS $$
DECLARE k int;
BEGIN
  SELECT pck_picoid INTO k FROM cdn.picokonfig WHERE pck_picoid = id;
  IF NOT FOUND THEN RAISE EXCEPTION 'Nie ma oddziału o ID=%', id; END IF;
  INSERT INTO cdn.picoimportxml (pci_pckid, pci_logid, pci_xml) VALUES (id, logid, $2);
  IF EXISTS (SELECT 1 FROM cdn.piconaglowki n WHERE n.pcn_id = logid AND n.pcn_status = 4) THEN
    PERFORM cdn.log_dopisz(logid, 'Przyjęto dane oddziału (' || octet_length($2::text) || ' B)', 0);
  END IF;
END $$;
