-- The day database: the tables that the library's queries read, with a small sample.
-- Dates are dd/MM/yyyy text; quarters are numbered from the first quarter of 1980 as 0.
CREATE TABLE Client_Acompcat (Code INTEGER PRIMARY KEY, Anaf TEXT);
INSERT INTO Client_Acompcat VALUES (1, 'תעשייה'), (2, 'נדל"ן');
CREATE TABLE Client_Acompany (ID INTEGER PRIMARY KEY, Name TEXT, FullName TEXT, Anaf INTEGER, IDbursa INTEGER, Kind TEXT);
INSERT INTO Client_Acompany VALUES
  (1, 'Delta Tech', 'Delta Technologies Ltd', 1, 520, 'ר'),
  (2, 'Migdal Build', 'Migdal Buildings Ltd', 2, 610, 'נ'),
  (3, 'Orion Holdings', 'Orion Holdings Ltd', 1, 700, 'ר'),
  (4, 'Shaked Invest', 'Shaked Investments Ltd', 1, 800, 'ש');
CREATE TABLE client_aqtrindx (Qtr INTEGER, Qtr_date TEXT, Cpi REAL, Dollar_rate REAL, CAD_rate REAL);
INSERT INTO client_aqtrindx VALUES
  (160, '31/03/2020', 100.0, 3.4, 2.6),
  (161, '30/06/2020', 100.5, 3.42, 2.61),
  (162, '30/09/2020', 101.0, 3.44, 2.62),
  (163, '31/12/2020', 101.5, 3.46, 2.63),
  (164, '31/03/2021', 102.0, 3.48, 2.64),
  (165, '30/06/2021', 102.5, 3.5, 2.65),
  (166, '30/09/2021', 103.0, 3.52, 2.66),
  (167, '31/12/2021', 103.5, 3.54, 2.67);
CREATE TABLE vClient_abaln (ID INTEGER, Qtr INTEGER, Date_balance TEXT, Comments TEXT, Comp_kind TEXT, Currency TEXT, Date_CPI TEXT,
  Total_balance REAL, Curr_asset REAL, Curr_liability REAL, Inventory REAL, Customer REAL, Receivable REAL, Securities_and_cash REAL, Shareholder_equity REAL, Long_term_liabl REAL, Minority_interest REAL, Revenues REAL, Cost_of_sales REAL, Gross_profit REAL, Oper_profit REAL, Finance_expenses REAL, Profit_before_tax REAL, Net_earnings REAL, Uncosolidated_part REAL, CF_oper_act REAL, CF_dividend REAL, cNa_market_val REAL);
INSERT INTO vClient_abaln VALUES
  (1, 160, '31/03/2020', '', 'ר', 'NIS', '15/03/2020', 1800, 900, 450, 200, 150, 50, 300, 1000, 350, 20, 100, 60, 40, 20, 5, 15, 12, 1, 30, 0, 3000),
  (1, 161, '30/06/2020', '', 'ר', 'NIS', '15/06/2020', 1850, 920, 460, 210, 155, 50, 310, 1020, 370, 20, 250, 150, 100, 50, 10, 40, 32, 2, 70, -10, 3100),
  (1, 162, '30/09/2020', '', 'ר', 'NIS', '15/09/2020', 1900, 940, 470, 220, 160, 50, 320, 1040, 390, 20, 420, 250, 170, 85, 15, 70, 56, 3, 110, -10, 3200),
  (1, 163, '31/12/2020', '', 'ר', 'NIS', '15/12/2020', 1950, 960, 480, 230, 165, 50, 330, 1060, 410, 20, 600, 360, 240, 120, 20, 100, 80, 4, 160, -20, 3300),
  (1, 164, '31/03/2021', '', 'ר', 'NIS', '15/03/2021', 1980, 980, 490, 240, 170, 60, 340, 1080, 410, 20, 150, 90, 60, 30, 5, 25, 20, 1, 40, 0, 3400),
  (1, 165, '30/06/2021', '', 'ר', 'NIS', '15/06/2021', 2000, 1000, 500, 250, 175, 60, 350, 1100, 400, 20, 320, 190, 130, 65, 10, 55, 44, 2, 90, -15, 3500),
  (1, 166, '30/09/2021', 'תקינה IFRS', 'ר', 'NIS', '15/09/2021', 2050, 1020, 510, 260, 180, 60, 360, 1120, 420, 20, 500, 300, 200, 100, 16, 84, 67, 3, 130, -15, 3600),
  (1, 167, '31/12/2021', 'מוזן חלקית', 'ר', 'NIS', '15/12/2021', 2100, NULL, NULL, NULL, NULL, NULL, NULL, 1140, NULL, NULL, 700, NULL, NULL, NULL, NULL, NULL, 90, NULL, NULL, NULL, 3700),
  (2, 164, '31/03/2021', '', 'נ', 'NIS', '15/03/2021', 5000, 1200, 800, NULL, 100, 40, 400, 2500, 1700, 0, 300, 180, 120, 90, 30, 60, 48, 0, 70, 0, 4200),
  (2, 165, '30/06/2021', '', 'נ', 'NIS', '15/06/2021', 5200, 1300, 820, NULL, 110, 45, 420, 2560, 1820, 0, 620, 370, 250, 190, 62, 128, 100, 0, 150, -40, 4400),
  (4, 164, '31/03/2021', '', 'ש', 'NIS', '15/03/2021', 900, 300, 100, NULL, 20, 10, 250, 600, 200, 0, 40, 0, 40, 30, 5, 25, 20, 6, 15, 0, 700),
  (4, 165, '30/06/2021', '', 'ש', 'NIS', '15/06/2021', 950, 320, 110, NULL, 25, 10, 270, 620, 220, 0, 85, 0, 85, 65, 10, 55, 44, 12, 35, -10, 760);
CREATE TABLE Items (Symbol TEXT PRIMARY KEY, issuer_num REAL);
INSERT INTO Items VALUES ('DLTA', 520), ('MGDL', 610), ('ORIN', 700), ('SHKD', 800), ('GHST', 999);
