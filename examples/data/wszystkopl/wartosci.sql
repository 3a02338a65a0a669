-- Example data for examples/ErpHost (see the README): the values the ERP keeps for product 9001's
-- parameters (after GetCategoriesParameters), as an operator would enter them; dictionary values
-- are cdn.KgtSlownik ids.
UPDATE cdn.wszystkopltwrparametry p SET wtp_wartosc = v.wartosc
FROM (VALUES (11, (SELECT string_agg(kslo_id::text, ',') FROM cdn.kgtslownik WHERE kslo_wszystkoplparametrid = 11)),
             (12, (SELECT min(kslo_id)::text FROM cdn.kgtslownik WHERE kslo_wszystkoplid = 5101)),
             (13, '330'), (14, '9.5'), (15, '-20;90'), (16, 'w kropki')) v (parametr, wartosc)
WHERE p.wtp_twrnumer = 9001 AND p.wtp_parametrid = v.parametr;
