-- Stand-in for the ERP database (not the ERP's real schema): the tables torteDor reads
-- and the import tables that the stand-in procedures of tds_server.py write.
-- Loaded by tds_server.py when its SQLite file is new.

-- partneri (vlastni firma = partner z volby 1201)
create table axpart16200 (
  ide_part00000 integer primary key,
  nazev16202 text collate nocase,
  icood16201 text collate nocase,
  dic16207 text collate nocase
);

-- volby modulu
create table axoption17500 (
  modname17501 text collate nocase,
  DOUBLE17556 real
);

-- okruhy dokladu
create table axokruh16100 (
  ide_okruh00000 integer primary key,
  okruh16101 text collate nocase
);

-- dokladove rady (sto00000 = 1 zruseny rad)
create table axdrady15400 (
  ide_drady00000 integer primary key,
  rada15401 text collate nocase,
  nazev15402 text collate nocase,
  sto00000 integer default 0,
  ide_okruh00000 integer
);

-- nastaveni modulu eFakturace (sp_efa_paramsave / sp_efa_paramload)
create table efa_param (
  switch integer primary key,
  dofrada text, dofradazal text, dofstr text, dofarchiv text, dofmask text,
  odfarchiv text, odfexport text, dofimport text, adresa integer,
  skkcislo text, skkaltcislo text, skkplu text, skkean text, shoda integer,
  skkname text, baseurl text, clientid text, clientsec text
);

-- importovane hlavicky dosle faktury (sp_impisdoc_dof)
create table imp_dof (
  ide integer primary key autoincrement,
  RadaCislo text collate nocase, Doklad text, Textdof text, DokladID text collate nocase,
  DatDoj text, DatVys text, DatDph text, DatSpl text, Uhrada text,
  UcetCislo text, UcetIban text, UcetBankaKod text, UcetBankaBic text,
  KonSym text, SpeSym text, VarSym text, Mena text, Kurs real,
  dodUserID text, dodFirmID text, dodIco text, dodName text, dodUlice text, dodDum text,
  dodMesto text, dodPsc text, dodStatZkr text, dodStatNaz text, dodDic text, dodDrcSk text,
  dodZapisOR text, konJmeno text, konTel text, konEmail text,
  Zakl1 real, Dph1 real, Sazba1 real, IsDph1 integer, TuRch1 integer,
  Zakl2 real, Dph2 real, Sazba2 real, IsDph2 integer, TuRch2 integer,
  Zakl3 real, Dph3 real, Sazba3 real, IsDph3 integer, TuRch3 integer,
  Zakl4 real, Dph4 real, Sazba4 real, IsDph4 integer, TuRch4 integer,
  Zakl5 real, Dph5 real, Sazba5 real, IsDph5 integer, TuRch5 integer,
  Zakl6 real, Dph6 real, Sazba6 real, IsDph6 integer, TuRch6 integer,
  zaok real, celkem real, stredisko text, idepartin real
);

-- importovane radky (sp_impisdoc_pol)
create table imp_pol (
  ide integer primary key autoincrement,
  DokladID text collate nocase, rada text, cispol text, altcislo text, plu text, ean text,
  nazev text, mj text, zaruka text, dph real, evidvcs integer, poradi text,
  pocet real, cena real, datceny text, typ text, shoda integer, nazevskk integer, nezakskk integer
);

-- importovane zalohy (sp_impisdoc_zal)
create table imp_zal (
  ide integer primary key autoincrement,
  DokladID text collate nocase, doklad text, varsym text, castka real, castkadph real,
  dph real, mena text
);

-- vzorova data: vlastni firma, okruhy, rady
insert into axpart16200 values (1, 'Odberateľ Vzor s.r.o.', '36123456', 'SK2020123456');
insert into axpart16200 values (2, 'Dodávateľ Príklad a.s.', '45678901', 'SK2021987654');
insert into axoption17500 values ('1201', 1);
insert into axokruh16100 values (1, 'DOF');
insert into axokruh16100 values (2, 'ODF');
insert into axdrady15400 values (1, 'D1', 'Došlé faktúry', 0, 1);
insert into axdrady15400 values (2, 'D2', 'Došlé zálohové faktúry', 0, 1);
insert into axdrady15400 values (3, 'D9', 'Zrušený rad', 1, 1);
insert into axdrady15400 values (4, 'O1', 'Odoslané faktúry', 0, 2);
