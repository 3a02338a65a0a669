-- Stand-in for the ERP's database: what the synchronisation part (003) reads and writes besides the
-- data-access and API tables: the e-shop links (cdn.PicoLog), contact persons, consent kinds and
-- their translations, features, units, warehouse lines, complaints, binary items, the packages a
-- client branch imports, and the functions 003 calls (CDN.ESKLEP_*, CDN.XLNowaReklamacja,
-- CDN.OFFLXLSrv_ImportDAO, CDN.OFFLXLCli_ImportXml) and ISNULL, which the e-shop import's
-- PostgreSQL text calls. Called as SELECT * FROM cdn.name("param" := $1, ...): the parameter names
-- are the C# ones lower-cased without '@'.

-- ISNULL(a, b) as the ERP's PostgreSQL database provides it: a, or b when a is NULL.
CREATE OR REPLACE FUNCTION public.isnull(a anycompatible, b anycompatible) RETURNS anycompatible
  LANGUAGE sql IMMUTABLE AS $$ SELECT COALESCE(a, b) $$;

-- Links between a branch's (e-shop's) objects and the ERP's: type, the shop's id or GUID, the
-- ERP's number. Type -1 rows are the INFOBLOK counters (name, value); -6560 the consent kinds.
CREATE TABLE cdn.picolog (
  pcl_id serial PRIMARY KEY,
  pcl_pckid int NOT NULL,
  pcl_obityp int NOT NULL,
  pcl_obinumer int NOT NULL DEFAULT 0,
  pcl_obiektid int NOT NULL DEFAULT 0,
  pcl_obiektguid varchar(40),
  pcl_obiektnazwa varchar(40) NOT NULL DEFAULT '',
  pcl_wartosc int NOT NULL DEFAULT 0,
  pcl_data timestamp NOT NULL DEFAULT now()
);
CREATE TABLE cdn.kntosoby (
  kns_knttyp smallint NOT NULL DEFAULT 32,
  kns_kntfirma int NOT NULL DEFAULT 0,
  kns_kntnumer int NOT NULL,
  kns_kntlp smallint NOT NULL,
  kns_syncid serial UNIQUE,
  kns_imie varchar(50), kns_nazwisko varchar(50), kns_telefon varchar(50), kns_email varchar(192),
  kns_admin smallint NOT NULL DEFAULT 0,
  kns_adresid int NOT NULL DEFAULT 0,
  PRIMARY KEY (kns_kntnumer, kns_kntlp)
);
-- Centres a customer is assigned to.
CREATE TABLE cdn.frsaplikacje (
  fap_frsid int NOT NULL,
  fap_obityp smallint NOT NULL,
  fap_obinumer int NOT NULL,
  PRIMARY KEY (fap_frsid, fap_obityp, fap_obinumer)
);
-- Dictionary structures: 64 the attachment types, 65 the complaint demands.
CREATE TABLE cdn.slownikistruktura (
  sls_id serial PRIMARY KEY,
  sls_predefiniowany int NOT NULL DEFAULT 0,
  sls_nazwa varchar(40) NOT NULL DEFAULT ''
);
INSERT INTO cdn.slownikistruktura (sls_predefiniowany, sls_nazwa) VALUES (64, 'Typy załączników'), (65, 'Żądania reklamacji');
-- Translations of a dictionary entry's fields (2: name, 3: content) per language.
CREATE TABLE cdn.slwtlumaczenia (
  tlm_slwid int NOT NULL,
  tlm_pole smallint NOT NULL,
  tlm_jezyk smallint NOT NULL,
  tlm_tekst varchar(2048) NOT NULL DEFAULT '',
  PRIMARY KEY (tlm_slwid, tlm_pole, tlm_jezyk)
);
-- Values of feature classes (an order line's CechaID/CechaWartosc).
CREATE TABLE cdn.cechy (
  cch_gidtyp smallint NOT NULL DEFAULT 192,
  cch_gidnumer int NOT NULL,
  cch_gidlp smallint NOT NULL,
  cch_cecha varchar(40) NOT NULL,
  PRIMARY KEY (cch_gidnumer, cch_gidlp)
);
-- A product's units (ratio L/M to the base unit) and the unit the shop sells it in; its VAT rate.
CREATE TABLE cdn.twrjm (
  twj_twrnumer int NOT NULL,
  twj_twrlp smallint NOT NULL,
  twj_jm varchar(8) NOT NULL DEFAULT '',
  twj_przeliczl numeric(15,4) NOT NULL DEFAULT 1,
  twj_przeliczm numeric(15,4) NOT NULL DEFAULT 1,
  PRIMARY KEY (twj_twrnumer, twj_twrlp)
);
ALTER TABLE cdn.twrkarty ADD COLUMN IF NOT EXISTS twr_stawkapod numeric(5,2) NOT NULL DEFAULT 23,
  ADD COLUMN IF NOT EXISTS twr_jmisklep smallint NOT NULL DEFAULT 0;
-- Warehouse document lines and the order line each was issued for.
CREATE TABLE cdn.traselem (
  trs_gidtyp smallint NOT NULL,
  trs_gidnumer int NOT NULL,
  trs_gidlp smallint NOT NULL,
  trs_reztyp smallint, trs_reznumer int, trs_rezlp smallint,
  trs_twrnumer int, trs_ilosc numeric(15,4) NOT NULL DEFAULT 0,
  PRIMARY KEY (trs_gidtyp, trs_gidnumer, trs_gidlp)
);
-- Complaints (header and its line); RLN_ZewnetrznySys is the branch a complaint came from.
CREATE TABLE cdn.reklnag (
  rln_id serial PRIMARY KEY,
  rln_typ int NOT NULL DEFAULT 3584,
  rln_rok smallint NOT NULL, rln_miesiac smallint NOT NULL, rln_seria varchar(5) NOT NULL DEFAULT '',
  rln_numer int NOT NULL, rln_dokumentobcy varchar(40),
  rln_knttyp int, rln_kntfirma int, rln_kntnumer int, rln_knatyp int, rln_knanumer int,
  rln_kndtyp int, rln_kndfirma int, rln_kndnumer int, rln_adwtyp int, rln_adwnumer int,
  rln_frsid int, rln_magnumer int, rln_datawyst int, rln_stan int, rln_openumer int,
  rln_opis varchar(2000), rln_zewnetrznyid int, rln_zewnetrznysys int,
  rln_zamowienie varchar(40)
);
CREATE TABLE cdn.reklelem (
  rle_rlnid int NOT NULL REFERENCES cdn.reklnag ON DELETE CASCADE,
  rle_lp smallint NOT NULL DEFAULT 1,
  rle_zrdtyp int, rle_zrdnumer int, rle_zrdlp int,
  rle_twrtyp int, rle_twrnumer int, rle_ilosc numeric(15,4), rle_jmformat int,
  rle_przyczyna varchar(256), rle_zadanie int, rle_opis varchar(256),
  PRIMARY KEY (rle_rlnid, rle_lp)
);
-- Binary items (their content is kept by the CDN_PROC stand-in) and the objects they belong to.
CREATE TABLE cdn.danebinarne (
  dab_id int PRIMARY KEY,
  dab_dbgid int NOT NULL DEFAULT 0,
  dab_rozszerzenie varchar(32) NOT NULL DEFAULT ''
);
CREATE TABLE cdn.daneobiekty (
  dao_id serial PRIMARY KEY,
  dao_frsid int, dao_obityp smallint NOT NULL, dao_obinumer int NOT NULL, dao_obilp int NOT NULL DEFAULT 0,
  dao_zewid int NOT NULL DEFAULT 0, dao_zewtyp int NOT NULL DEFAULT 0, dao_dabid int NOT NULL,
  UNIQUE (dao_obityp, dao_obinumer, dao_obilp, dao_dabid)
);
-- Packages a client branch imported from the centre.
CREATE TABLE cdn.picoimportxmlcli (
  pcc_id serial PRIMARY KEY,
  pcc_data timestamp NOT NULL DEFAULT now(),
  pcc_xml xml NOT NULL
);

-- Writes a link: the same branch, type and shop id (GUID; for type -1 the name) update it.
CREATE FUNCTION cdn.esklep_zapiszlink(_pck int, _typ int, _id int, _guid text, _nazwa text, _numer int, _wartosc int)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE cdn.picolog SET pcl_obinumer = _numer, pcl_obiektnazwa = COALESCE(left(_nazwa, 40), ''), pcl_wartosc = _wartosc, pcl_data = now()
  WHERE pcl_pckid = _pck AND pcl_obityp = _typ AND pcl_obiektid = _id AND pcl_obiektguid IS NOT DISTINCT FROM _guid
    AND (_typ <> -1 OR pcl_obiektnazwa = _nazwa);
  IF NOT FOUND THEN
    INSERT INTO cdn.picolog (pcl_pckid, pcl_obityp, pcl_obinumer, pcl_obiektid, pcl_obiektguid, pcl_obiektnazwa, pcl_wartosc)
    VALUES (_pck, _typ, _numer, _id, _guid, COALESCE(left(_nazwa, 40), ''), _wartosc);
  END IF;
END $$;

-- A confirmation from the shop (shop id -> ERP number) or, type -1, an INFOBLOK counter.
CREATE FUNCTION cdn.esklep_aktualizujptw(esklepid int, obinumer int, obityp int, obiektid int, obiektnazwa text DEFAULT '', wartosc int DEFAULT 0)
RETURNS void LANGUAGE sql AS $$ SELECT cdn.esklep_zapiszlink($1, $3, $4, NULL, $5, $2, $6) $$;

-- The acronym of a customer coming from shop @ESklepID with the shop's id @KntID.
CREATE FUNCTION cdn.esklep_kntakronim(esklepid int, kntid int) RETURNS varchar LANGUAGE sql STABLE AS $$
  SELECT left('ES' || $1 || '-' || $2, 20)
$$;

CREATE FUNCTION cdn.esklep_importfrsaplikacjeknt(frsid int, knt_gidnumer int) RETURNS void LANGUAGE sql AS $$
  INSERT INTO cdn.frsaplikacje VALUES ($1, 32, $2) ON CONFLICT DO NOTHING
$$;

-- An ERP object the shop now has: a customer (32) becomes an e-shop customer; an order (960)
-- is tied to the shop order @ObiektID of branch @ESklepID.
CREATE FUNCTION cdn.esklep_aktualizujobiekt(esklepid int, obityp int, obinumer int, obiektid int DEFAULT 0)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  IF obityp = 32 THEN
    UPDATE cdn.kntkarty SET knt_esklep = 1 WHERE knt_gidnumer = obinumer;
  ELSIF obityp = 960 THEN
    UPDATE cdn.zamnag SET zan_pckid = esklepid, zan_odddokid = obiektid WHERE zan_gidnumer = obinumer;
    PERFORM cdn.esklep_zapiszlink(esklepid, obityp, obiektid, NULL, NULL, obinumer, 0);
  END IF;
END $$;

-- A contact person of customer @KntNumer from shop user @LoginID: found by its sync id
-- (@LoginGIDNumer > 0) or by the shop user, else added; returns its sync id.
CREATE FUNCTION cdn.esklep_importkns(esklepid int, logingidnumer int, loginid int, loginimie text, loginnaz text,
  logintel text, loginemail text, loginadmin int, firmaid int, kntnumer int, adresid int DEFAULT 0, OUT knssyncid int)
LANGUAGE plpgsql AS $$
BEGIN
  SELECT kns_syncid INTO knssyncid FROM cdn.kntosoby WHERE logingidnumer > 0 AND kns_syncid = logingidnumer;
  IF knssyncid IS NULL THEN
    SELECT k.kns_syncid INTO knssyncid FROM cdn.picolog l JOIN cdn.kntosoby k ON k.kns_syncid = l.pcl_obinumer
    WHERE l.pcl_pckid = esklepid AND l.pcl_obityp = 8211 AND l.pcl_obiektid = loginid AND loginid <> 0;
  END IF;
  IF knssyncid IS NULL THEN
    INSERT INTO cdn.kntosoby (kns_kntfirma, kns_kntnumer, kns_kntlp, kns_imie, kns_nazwisko, kns_telefon, kns_email, kns_admin, kns_adresid)
    VALUES (firmaid, kntnumer, COALESCE((SELECT max(o.kns_kntlp) FROM cdn.kntosoby o WHERE o.kns_kntnumer = kntnumer), 0) + 1,
      loginimie, loginnaz, logintel, loginemail, loginadmin, adresid) RETURNING kns_syncid INTO knssyncid;
  ELSE
    UPDATE cdn.kntosoby SET kns_imie = loginimie, kns_nazwisko = loginnaz, kns_telefon = logintel, kns_email = loginemail,
      kns_admin = loginadmin WHERE kns_syncid = knssyncid;
  END IF;
  IF loginid <> 0 THEN
    PERFORM cdn.esklep_zapiszlink(esklepid, 8211, loginid, NULL, NULL, knssyncid, 0);
  END IF;
END $$;

-- A consent kind (@RodzajID) and its version (@RodzajVerID) as dictionary entries linked under
-- type -6560; the name and content (language 1) go to their translations. Returns both entries.
CREATE FUNCTION cdn.esklep_importrodzajowzgod(esklepid int, rodzajid text, rodzajverid text, kategoria int, nazwa text,
  tresc text, dataod int, OUT slwid int, OUT slwverid int) LANGUAGE plpgsql AS $$
DECLARE g text; s int;
BEGIN
  FOREACH g IN ARRAY ARRAY[rodzajid, rodzajverid] LOOP
    SELECT pcl_obinumer INTO s FROM cdn.picolog WHERE pcl_pckid = esklepid AND pcl_obityp = -6560 AND pcl_obiektguid = g;
    IF s IS NULL THEN
      INSERT INTO cdn.slowniki (slw_kategoria, slw_wartoscs, slw_wartoscn1, slw_wartoscn2)
      VALUES ('Rodzaje zgód', COALESCE(nazwa, ''), kategoria, dataod) RETURNING slw_id INTO s;
      PERFORM cdn.esklep_zapiszlink(esklepid, -6560, 0, g, nazwa, s, 0);
    ELSE
      UPDATE cdn.slowniki SET slw_wartoscs = COALESCE(nazwa, ''), slw_wartoscn1 = kategoria, slw_wartoscn2 = dataod WHERE slw_id = s;
    END IF;
    PERFORM cdn.esklep_importtlumaczenrodzajowzgod(s, 2, 1, nazwa), cdn.esklep_importtlumaczenrodzajowzgod(s, 3, 1, tresc);
    IF slwid IS NULL THEN slwid := s; ELSE slwverid := s; END IF;
    s := NULL;
  END LOOP;
END $$;

CREATE FUNCTION cdn.esklep_importtlumaczenrodzajowzgod(slwid int, poletlm int, jezyksklepid int, tekst text)
RETURNS void LANGUAGE sql AS $$
  INSERT INTO cdn.slwtlumaczenia VALUES ($1, $2, $3, COALESCE($4, '')) ON CONFLICT (tlm_slwid, tlm_pole, tlm_jezyk) DO UPDATE SET tlm_tekst = EXCLUDED.tlm_tekst
$$;

-- Binary item @DAO_DABID attached to an object (a consent: type 6560).
CREATE FUNCTION cdn.offlxlsrv_importdao(frsid int, dao_obinumer int, dao_obityp int, dao_obilp int DEFAULT 0, dao_zewid int DEFAULT 0,
  zewtyp int DEFAULT 0, dao_dabid int DEFAULT 0) RETURNS void LANGUAGE sql AS $$
  INSERT INTO cdn.daneobiekty (dao_frsid, dao_obityp, dao_obinumer, dao_obilp, dao_zewid, dao_zewtyp, dao_dabid)
  VALUES ($1, $3, $2, $4, $5, $6, $7) ON CONFLICT DO NOTHING
$$;

-- A complaint demand (dictionary 65) numbered @RekSlownikID, named @RekNazwa in the ERP.
CREATE FUNCTION cdn.esklep_aktualizujslwreklamacje(reknazwa text, rekslownikid int, reknazwaesklep text DEFAULT NULL)
RETURNS void LANGUAGE plpgsql AS $$
DECLARE s int := (SELECT sls_id FROM cdn.slownikistruktura WHERE sls_predefiniowany = 65);
BEGIN
  UPDATE cdn.slowniki SET slw_wartoscs = reknazwa WHERE slw_slsid = s AND slw_wartoscl1 = rekslownikid;
  IF NOT FOUND THEN
    INSERT INTO cdn.slowniki (slw_slsid, slw_kategoria, slw_wartoscs, slw_wartoscl1) VALUES (s, 'Żądania reklamacji', reknazwa, rekslownikid);
  END IF;
END $$;

-- A new complaint with its line, numbered in its year; @Id and @DokumentNr come back, or on
-- failure @Id NULL and the error in the return value (1: no such customer).
CREATE FUNCTION cdn.xlnowareklamacja(rlntyp int, dokumentobcy text, knttyp int, kntfirma int, kntnumer int, kntlp int,
  knatyp int, knanumer int, kndtyp int, kndfirma int, kndnumer int, kndlp int, adwtyp int, adwnumer int, rok int, miesiac int,
  seria text, numer int, frsid int, zrdtyp int, zrdnumer int, zrdlp int, doknumer text, twrtyp int, twrnumer int, ilosc numeric,
  jmformat int, przyczyna text, zadanie int, opis text, datawyst int, rodid int, stan int, openumer int, picoid int,
  wsk int, genaut int, mag int, zewnetrznyid int, url text, opisnaglowek text, cechaopis text, rleoldelemid int,
  OUT id int, OUT dokumentnr varchar, OUT returnval int) LANGUAGE plpgsql AS $$
#variable_conflict use_variable
DECLARE n int;
BEGIN
  IF NOT EXISTS (SELECT 1 FROM cdn.kntkarty k WHERE k.knt_gidnumer = kntnumer) THEN
    returnval := 1;
    RETURN;
  END IF;
  n := COALESCE(numer, (SELECT COALESCE(max(r.rln_numer), 0) + 1 FROM cdn.reklnag r WHERE r.rln_rok = rok));
  INSERT INTO cdn.reklnag (rln_typ, rln_rok, rln_miesiac, rln_seria, rln_numer, rln_dokumentobcy, rln_knttyp, rln_kntfirma, rln_kntnumer,
    rln_knatyp, rln_knanumer, rln_kndtyp, rln_kndfirma, rln_kndnumer, rln_adwtyp, rln_adwnumer, rln_frsid, rln_magnumer, rln_datawyst,
    rln_stan, rln_openumer, rln_opis, rln_zewnetrznyid, rln_zewnetrznysys)
  VALUES (rlntyp, rok, miesiac, COALESCE(seria, ''), n, dokumentobcy, knttyp, kntfirma, kntnumer, knatyp, knanumer, kndtyp, kndfirma,
    kndnumer, adwtyp, adwnumer, frsid, mag, datawyst, stan, openumer, COALESCE(opisnaglowek, opis), zewnetrznyid, picoid)
  RETURNING rln_id INTO id;
  INSERT INTO cdn.reklelem (rle_rlnid, rle_zrdtyp, rle_zrdnumer, rle_zrdlp, rle_twrtyp, rle_twrnumer, rle_ilosc, rle_jmformat,
    rle_przyczyna, rle_zadanie, rle_opis)
  VALUES (id, zrdtyp, zrdnumer, zrdlp, twrtyp, twrnumer, ilosc, jmformat, przyczyna, zadanie, opis);
  dokumentnr := 'REK-' || n || '/' || lpad((rok % 100)::text, 2, '0') || CASE WHEN COALESCE(seria, '') = '' THEN '' ELSE '/' || seria END;
  returnval := 0;
END $$;

-- Ties complaint @Id to the order it was made for (the order's number).
CREATE FUNCTION cdn.esklep_aktualizujreklamacje(zan_gidtyp int, zan_zamtyp int, zan_rodzaj int, zan_zamnumer int, zan_zamrok int,
  zan_zamseria text, zan_zammiesiac int, id int) RETURNS void LANGUAGE sql AS $$
  UPDATE cdn.reklnag SET rln_zamowienie = 'ZS-' || $4 || '/' || lpad(($5 % 100)::text, 2, '0') ||
    CASE WHEN COALESCE($6, '') = '' THEN '' ELSE '/' || $6 END WHERE rln_id = $8
$$;

-- A client branch imports the centre's package: it is kept and confirmed; @xml comes back as
-- the branch's confirmation (the package's number and how many elements it held), the result 0.
CREATE FUNCTION cdn.offlxlcli_importxml(INOUT xml xml, OUT wynik int) LANGUAGE plpgsql AS $$
DECLARE p int;
BEGIN
  INSERT INTO cdn.picoimportxmlcli (pcc_xml) VALUES ($1) RETURNING pcc_id INTO p;
  xml := xmlelement(name "ROOT", xmlelement(name "PTW", xmlattributes(p AS "Paczka",
    (SELECT count(*) FROM unnest(xpath('/ROOT/*', $1))) AS "Elementy")));
  wynik := 0;
END $$;
