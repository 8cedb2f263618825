-- The Opera data layout for the VFP OLE DB stand-in (stubs/System.Data.OleDb), as SQLite: the system container's
-- tables and the fields that ElreNex's SQL reads or writes. CHAR(n) is a fixed-width character
-- field, NUMERIC a number, LOGICAL a true/false field, DATE a date (blank is 1899-12-30) and TEXT a
-- memo. _deleted holds each record's deletion mark.
CREATE TABLE seqco (
  co_code CHAR(1) DEFAULT '',
  co_subdir CHAR(254) DEFAULT '',
  co_debtors NUMERIC DEFAULT 0,
  co_crdtors NUMERIC DEFAULT 0,
  co_stockv NUMERIC DEFAULT 0,
  co_ordrbal NUMERIC DEFAULT 0,
  co_bankbal NUMERIC DEFAULT 0,
  _deleted LOGICAL DEFAULT 0);
