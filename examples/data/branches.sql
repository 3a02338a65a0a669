-- Example data for examples/ErpHost (see the README): an Altum branch 9001 and an e-shop branch 9002
-- (shop 4711 in the e-shop stand-in), each with its own centre and exchange folder, a product, and
-- an open ERP session for the e-shop import (the ERP hands its session to XLSynchro).
DELETE FROM cdn.picokonfig WHERE pck_picoid IN (9001, 9002);
INSERT INTO cdn.frmstruktura (frs_id, frs_nazwa, frs_oddzial) VALUES (9001, 'ALTUM1', 1), (9002, 'SKLEP1', 1) ON CONFLICT DO NOTHING;
INSERT INTO cdn.picokonfig (pck_picoid, pck_typ, pck_centrumid, pck_nazwa, pck_picosmtp, pck_katalogarchiwum)
VALUES (9001, 5, 9001, 'ALTUM1', '/tmp/erphost/altum1', '/tmp/erphost/altum1/arch');
INSERT INTO cdn.picokonfig (pck_picoid, pck_typ, pck_centrumid, pck_nazwa, pck_picosmtp, pck_katalogarchiwum,
  pck_isklepid, pck_isklephash, pck_asserwer, pck_zampotwierdzaj, pck_exptwgtyp, pck_exptwgnumer)
VALUES (9002, 2, 9002, 'SKLEP1', '/tmp/erphost/sklep1', '/tmp/erphost/sklep1/arch', 4711, 'h4711', 'http://127.0.0.1:8790/shopsrv', 1, 16, 9002);
-- the shop's payment form 3 is the ERP's form 5
INSERT INTO cdn.picorelacje (pcr_id, pcr_obinumer, pcr_obi2typ, pcr_obi2numer) VALUES (9002, 3, 736, 5);
-- a product and the delivery service the e-shop branch charges delivery with
INSERT INTO cdn.twrkarty (twr_gidnumer, twr_kod, twr_nazwa, twr_typ) VALUES (9001, 'KUBEK', 'Kubek', 1), (9002, 'DOSTAWA', 'Dostawa', 4) ON CONFLICT DO NOTHING;
INSERT INTO cdn.sesje (ses_opeident) VALUES ('ADMIN') RETURNING ses_sesjaid AS sesja;
