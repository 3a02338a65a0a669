-- Stand-in for the ERP's database: what the marketplace offers class (XLWszystkoPL, 001) keeps there.
-- The account's tokens (one row a session), each product's offer, the lists an offer is described
-- with (GetParameters), the categories, and each product's parameters for its category with the
-- value the ERP keeps for it (WTP_Wartosc, in the form ParameterCreator reads: dictionary values
-- are cdn.KgtSlownik ids; WTP_Typ is ParameterCreator's type code).
CREATE TABLE cdn.wszystkopltokeny (
  wtk_id serial PRIMARY KEY,
  wtk_accesstoken varchar(255) NOT NULL,
  wtk_refreshtoken varchar(255) NOT NULL,
  wtk_data timestamp NOT NULL DEFAULT now()
);
CREATE TABLE cdn.wszystkoploferty (
  wof_gidtyp int NOT NULL,
  wof_gidnumer int NOT NULL,
  wof_ofertaid int NOT NULL,
  wof_status varchar(40) NOT NULL DEFAULT '',
  PRIMARY KEY (wof_gidtyp, wof_gidnumer)
);
CREATE TABLE cdn.wszystkoplparametry (
  wpa_lista varchar(40) NOT NULL,
  wpa_id varchar(40) NOT NULL,
  wpa_nazwa varchar(255) NOT NULL DEFAULT ''
);
CREATE TABLE cdn.wszystkoplkategorie (
  wkt_id int PRIMARY KEY,
  wkt_nazwa varchar(255) NOT NULL DEFAULT '',
  wkt_rodzicid int NOT NULL DEFAULT 0
);
CREATE TABLE cdn.wszystkopltwrparametry (
  wtp_twrnumer int NOT NULL,
  wtp_katid int NOT NULL,
  wtp_parametrid int NOT NULL,
  wtp_nazwa varchar(255) NOT NULL DEFAULT '',
  wtp_typ int NOT NULL DEFAULT 0,
  wtp_wartosc varchar(1024) NOT NULL DEFAULT '',
  PRIMARY KEY (wtp_twrnumer, wtp_parametrid)
);
