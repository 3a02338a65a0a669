-- Stand-in for the ERP's database: the tables the ERP API (stand-in stubs/cdn_api) writes and the
-- code reads back: operators and API sessions, customers, their addresses, consents and orders.
-- Column names follow the code's SQL (Knt_*, KnA_*, Zgo_*, ZaN_*, ZaE_*, Ope_*, SES_*).

CREATE TABLE cdn.opekarty (
  ope_gidnumer serial PRIMARY KEY,
  ope_ident varchar(20) NOT NULL UNIQUE,
  ope_haslo varchar(64) NOT NULL DEFAULT ''
);
-- The operator an interactive login (no batch mode) signs in as: setting ERP_OPERATOR, default ADMIN.
INSERT INTO cdn.opekarty (ope_ident) VALUES ('ADMIN');

CREATE TABLE cdn.sesje (
  ses_sesjaid serial PRIMARY KEY,
  ses_opeident varchar(20) NOT NULL,
  ses_programid varchar(20),
  ses_start timestamp NOT NULL DEFAULT now(),
  ses_koniec timestamp
);

CREATE TABLE cdn.kntkarty (
  knt_gidtyp smallint NOT NULL DEFAULT 32,
  knt_gidfirma int NOT NULL DEFAULT 0,
  knt_gidnumer serial PRIMARY KEY,
  knt_gidlp smallint NOT NULL DEFAULT 0,
  knt_akronim varchar(20) NOT NULL UNIQUE,
  knt_typ smallint NOT NULL DEFAULT 0,
  knt_grptyp smallint NOT NULL DEFAULT 0,
  knt_grpfirma int NOT NULL DEFAULT 0,
  knt_grpnumer int NOT NULL DEFAULT 0,
  knt_nazwa1 varchar(250), knt_nazwa2 varchar(250), knt_nazwa3 varchar(250),
  knt_miasto varchar(30), knt_kodp varchar(10), knt_ulica varchar(100), knt_adres varchar(100),
  knt_wojewodztwo varchar(40), knt_kraj varchar(3),
  knt_nipe varchar(20), knt_nip varchar(20), knt_nipprefiks varchar(2),
  knt_regon varchar(20), knt_pesel varchar(11), knt_telefon1 varchar(30), knt_email varchar(255),
  knt_symbol varchar(3), knt_dewizowe smallint NOT NULL DEFAULT 0,
  knt_status smallint NOT NULL DEFAULT 0, knt_expokraj smallint NOT NULL DEFAULT 0,
  knt_esklep smallint NOT NULL DEFAULT 0,
  knt_anonim smallint NOT NULL DEFAULT 0,
  knt_archiwalny smallint NOT NULL DEFAULT 0
);

CREATE TABLE cdn.kntadresy (
  kna_gidtyp smallint NOT NULL DEFAULT 896,
  kna_gidfirma int NOT NULL DEFAULT 0,
  kna_gidnumer serial PRIMARY KEY,
  kna_gidlp smallint NOT NULL DEFAULT 0,
  kna_knttyp smallint NOT NULL DEFAULT 32,
  kna_kntfirma int NOT NULL DEFAULT 0,
  kna_kntnumer int NOT NULL,
  kna_kntlp smallint NOT NULL DEFAULT 0,
  kna_nazwa1 varchar(250), kna_nazwa2 varchar(250), kna_nazwa3 varchar(250),
  kna_miasto varchar(30), kna_kodp varchar(10), kna_ulica varchar(100), kna_adres varchar(100),
  kna_wojewodztwo varchar(40), kna_kraj varchar(3),
  kna_nipe varchar(20), kna_nipprefiks varchar(2), kna_regon varchar(20), kna_pesel varchar(11),
  kna_telefon1 varchar(30), kna_email varchar(255),
  kna_wysylkowy smallint NOT NULL DEFAULT 0,
  kna_dataarc int NOT NULL DEFAULT 0
);

CREATE TABLE cdn.zgody (
  zgo_id serial PRIMARY KEY,
  zgo_obityp smallint NOT NULL,
  zgo_obinumer int NOT NULL,
  zgo_obilp smallint NOT NULL DEFAULT 0,
  zgo_rodzajzgody int NOT NULL,
  zgo_dataudzielenia int NOT NULL DEFAULT 0,
  zgo_datawycofania int NOT NULL DEFAULT 0,
  zgo_ip varchar(50),
  zgo_tryb smallint NOT NULL DEFAULT 0,
  zgo_esklepsync smallint NOT NULL DEFAULT 0
);

-- ZaN_Stan: 0 while the API holds the order open, 1 saved, 2 confirmed (close mode 2).
CREATE TABLE cdn.zamnag (
  zan_gidtyp smallint NOT NULL DEFAULT 960,
  zan_gidfirma int NOT NULL DEFAULT 0,
  zan_gidnumer serial PRIMARY KEY,
  zan_gidlp smallint NOT NULL DEFAULT 0,
  zan_zamtyp smallint NOT NULL DEFAULT 0,
  zan_rodzaj smallint NOT NULL DEFAULT 0,
  zan_zamnumer int NOT NULL DEFAULT 0,
  zan_zamrok smallint NOT NULL DEFAULT 0,
  zan_zammiesiac smallint NOT NULL DEFAULT 0,
  zan_zamseria varchar(5) NOT NULL DEFAULT '',
  zan_stan smallint NOT NULL DEFAULT 0,
  zan_knttyp smallint, zan_kntfirma int, zan_kntnumer int, zan_kntlp smallint,
  zan_knatyp smallint, zan_knafirma int, zan_knanumer int, zan_knalp smallint,
  zan_kndtyp smallint, zan_kndfirma int, zan_kndnumer int, zan_kndlp smallint,
  zan_adwtyp smallint, zan_adwfirma int, zan_adwnumer int, zan_adwlp smallint,
  zan_odddokid int NOT NULL DEFAULT 0,
  zan_pckid int NOT NULL DEFAULT 0,
  zan_frsid int NOT NULL DEFAULT 0,
  zan_dokumentobcy varchar(40),
  zan_datawystawienia int NOT NULL DEFAULT 0,
  zan_sposobdst varchar(40), zan_formapl int, zan_terminplatnosci int,
  zan_cecha varchar(40), zan_waluta varchar(3), zan_kursl int, zan_kursm int,
  zan_flaganb char(1), zan_exponorm smallint, zan_opis text, zan_zrodlopochodzenia varchar(100)
);

CREATE TABLE cdn.zamelem (
  zae_gidtyp smallint NOT NULL DEFAULT 960,
  zae_gidfirma int NOT NULL DEFAULT 0,
  zae_gidnumer int NOT NULL REFERENCES cdn.zamnag ON DELETE CASCADE,
  zae_gidlp smallint NOT NULL,
  zae_twrtyp smallint, zae_twrfirma int, zae_twrnumer int, zae_twrlp smallint,
  zae_oddelemid int NOT NULL DEFAULT 0,
  zae_nazwa varchar(255), zae_opis text,
  zae_ilosc numeric(15,4) NOT NULL DEFAULT 0,
  zae_wartosc numeric(15,2) NOT NULL DEFAULT 0,
  zae_cenaoferowana numeric(15,4), zae_rabat numeric(5,2) NOT NULL DEFAULT 0,
  zae_waluta varchar(3), zae_jmz varchar(8),
  zae_cecha varchar(40), zae_cchnumer int,
  PRIMARY KEY (zae_gidnumer, zae_gidlp)
);
