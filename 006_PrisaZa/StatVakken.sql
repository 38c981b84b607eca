-- The StatVakken database: table VAKKEN with one row per ICES statistical rectangle.
-- Rows of 0.5 degree latitude numbered 01 to 99 from 36N; columns of 1 degree longitude from 44W
-- coded A0-A3, then B0-B9, C, D, E (E9 ends at 0), F (F0 starts at 0E), G, H, J (no I), K, L, M0-M8.
-- ICESNAME is row then column: 54.0-54.5N, 2-3E is 37F2.
CREATE TABLE VAKKEN (ICESNAME TEXT NOT NULL PRIMARY KEY, NORTH REAL NOT NULL, SOUTH REAL NOT NULL, EAST REAL NOT NULL, WEST REAL NOT NULL);
INSERT INTO VAKKEN (ICESNAME, NORTH, SOUTH, EAST, WEST)
WITH RECURSIVE
  grid_row(r) AS (SELECT 1 UNION ALL SELECT r + 1 FROM grid_row WHERE r < 99),
  grid_column(c) AS (SELECT 0 UNION ALL SELECT c + 1 FROM grid_column WHERE c < 112)
SELECT printf('%02d', r)
       || CASE WHEN c < 4 THEN 'A' || c ELSE substr('BCDEFGHJKLM', (c - 4) / 10 + 1, 1) || ((c - 4) % 10) END,
       36.5 + (r - 1) * 0.5, 36 + (r - 1) * 0.5, c - 43, c - 44
FROM grid_row, grid_column;
