-- Stand-in for the ERP's database: what the client part (001) reads. The dictionary that maps the
-- ERP's attribute values to the shop's ids (cdn.KgtSlownik, ParameterCreator), the binary data queued
-- for an e-shop, and the e-shop export procedures GarleNor calls on PostgreSQL:
-- cdn.ESKLEP_EksportXML, cdn.ESKLEP_EksportTwrXML, cdn.ESKLEP_EksportDaneBinarne. They build the
-- export from cdn.PicoKonfig (the branch), cdn.TwrGrupy and cdn.TwrKarty (10_dataaccess.sql).
CREATE TABLE cdn.kgtslownik (
  kslo_id int PRIMARY KEY,
  kslo_nazwa varchar(255) NOT NULL DEFAULT '',
  kslo_wszystkoplid int NOT NULL DEFAULT 0,
  kslo_wszystkoplparametrid int NOT NULL DEFAULT 0   -- the marketplace parameter the value belongs to
);
-- Binary data (pictures, attachments) queued for an e-shop branch: EksportDaneBinarne prepares the
-- next one, the next EksportXML package carries it and marks it sent.
CREATE TABLE cdn.esklepdanebinarne (
  edb_id serial PRIMARY KEY,
  edb_picoid int NOT NULL,
  edb_nazwa varchar(255) NOT NULL DEFAULT '',
  edb_dane bytea NOT NULL,
  edb_stan smallint NOT NULL DEFAULT 0   -- 0 waiting, 1 prepared, 2 sent
);

-- The export's header: the branch, the run (UniId), the package and the options.
CREATE FUNCTION cdn.esklep_infoblok(id int, opcje int, uniid text, nrpaczki int) RETURNS text
LANGUAGE sql AS $$
  SELECT xmlelement(name "INFOBLOK", xmlattributes(pck_picoid AS "ID", pck_nazwa AS "NAZWA", pck_isklepid AS "SKLEPID",
         uniid AS "UNIID", nrpaczki AS "NRPACZKI", opcje AS "OPCJE", to_char(now(), 'YYYY-MM-DD"T"HH24:MI:SS') AS "DATA"))::text
  FROM cdn.picokonfig WHERE pck_picoid = id
$$;

-- The export in package nrpaczki: 0 the full standalone export (the product groups and the goods;
-- with option mask 0 the closing message, header only), 1 the standard data (the product groups),
-- 2 the series continuation (the binary data prepared by EksportDaneBinarne).
-- One row per element, in document order.
CREATE FUNCTION cdn.esklep_eksportxml(id int, opcje int, uniid text DEFAULT '', nrpaczki int DEFAULT 0)
RETURNS TABLE (xml text) LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM cdn.picokonfig WHERE pck_picoid = id) THEN
    RAISE EXCEPTION 'Nie ma oddziału o ID=%', id;
  END IF;
  RETURN QUERY SELECT '<ROOT>' || cdn.esklep_infoblok(id, opcje, uniid, nrpaczki);
  IF nrpaczki = 1 OR (nrpaczki = 0 AND opcje <> 0) THEN
    RETURN QUERY SELECT xmlelement(name "TWG", xmlattributes(twg_gidnumer AS "GIDNumer", twg_kod AS "Kod", twg_nazwa AS "Nazwa"))::text
      FROM cdn.twrgrupy ORDER BY twg_gidnumer;
  END IF;
  IF nrpaczki = 0 AND opcje <> 0 THEN
    RETURN QUERY SELECT '<TWRI>';
    RETURN QUERY SELECT '<TWR GIDNumer="' || twr_gidnumer || '"' || substr(xmlelement(name x, xmlattributes(twr_kod AS "Kod", twr_nazwa AS "Nazwa", twr_typ AS "Typ"))::text, 3)
      FROM cdn.twrkarty ORDER BY twr_gidnumer;
    RETURN QUERY SELECT '</TWRI>';
  ELSIF nrpaczki = 2 THEN
    RETURN QUERY WITH sent AS (UPDATE cdn.esklepdanebinarne SET edb_stan = 2 WHERE edb_picoid = id AND edb_stan = 1 RETURNING *)
      SELECT xmlelement(name "DAB", xmlattributes(edb_id AS "ID", edb_nazwa AS "Nazwa"), encode(edb_dane, 'base64'))::text FROM sent ORDER BY edb_id;
  END IF;
  RETURN QUERY SELECT '</ROOT>';
END $$;

-- The next portion of goods (at most 100) after twrlastid, in GIDNumer order; start 1 marks the
-- first portion of a series. The caller stops when no TWR comes back.
CREATE FUNCTION cdn.esklep_eksporttwrxml(id int, opcje int, uniid text DEFAULT '', start int DEFAULT 0, twrlastid int DEFAULT -1)
RETURNS TABLE (xml text) LANGUAGE plpgsql AS $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM cdn.picokonfig WHERE pck_picoid = id) THEN
    RAISE EXCEPTION 'Nie ma oddziału o ID=%', id;
  END IF;
  RETURN QUERY SELECT '<ROOT>' || cdn.esklep_infoblok(id, opcje, uniid, start) || '<TWRI>';
  RETURN QUERY SELECT '<TWR GIDNumer="' || t.twr_gidnumer || '"' || substr(xmlelement(name x, xmlattributes(t.twr_kod AS "Kod", t.twr_nazwa AS "Nazwa", t.twr_typ AS "Typ"))::text, 3)
    FROM (SELECT * FROM cdn.twrkarty WHERE twr_gidnumer > twrlastid ORDER BY twr_gidnumer LIMIT 100) t ORDER BY t.twr_gidnumer;
  RETURN QUERY SELECT '</TWRI></ROOT>';
END $$;

-- Prepares the next binary data queued for the branch: dabid comes back as its id (0 when none is
-- left), xmlres as its XML.
CREATE FUNCTION cdn.esklep_eksportdanebinarne(id int, typexp int DEFAULT 0, INOUT dabid int DEFAULT -1, OUT xmlres xml)
LANGUAGE plpgsql AS $$
BEGIN
  UPDATE cdn.esklepdanebinarne SET edb_stan = 1
    WHERE edb_id = (SELECT min(edb_id) FROM cdn.esklepdanebinarne WHERE edb_picoid = id AND edb_stan = 0)
    RETURNING edb_id, xmlelement(name "DAB", xmlattributes(edb_id AS "ID", edb_nazwa AS "Nazwa"), encode(edb_dane, 'base64'))
    INTO dabid, xmlres;
  dabid := coalesce(dabid, 0);
END $$;
