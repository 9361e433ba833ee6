-- Stand-in for a Sage Line 50 company's customers (SALES_LEDGER), read through the SQLite3 ODBC driver.
CREATE TABLE SALES_LEDGER (ACCOUNT_REF TEXT, NAME TEXT, ADDRESS_1 TEXT, ADDRESS_2 TEXT, ADDRESS_3 TEXT,
  ADDRESS_4 TEXT, ADDRESS_5 TEXT, TELEPHONE TEXT, E_MAIL TEXT, STATUS_NUMBER INTEGER);
INSERT INTO SALES_LEDGER VALUES
  ('ABB01', 'Abbey Joinery', '12 Mill Lane', 'Eastgate', 'Lincoln', 'Lincs', 'LN2 4AB', '01522 555101', 'a@abbey.example', 0),
  ('BRO02', 'Brook Farm', 'Brook Lane', NULL, 'Thirsk', 'Yorks', 'YO7 3CD', '01845 555202', 'b@brook.example', 0),
  ('DAL04', 'Dale Haulage', 'Dale Yard', NULL, 'Hexham', 'Northd', 'NE46 2GH', '01434 555404', 'd@dale.example', 1);
