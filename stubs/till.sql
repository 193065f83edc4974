-- Stand-in for the till's SQL Server database, loaded into SQLite by the SQL Server stand-in.
CREATE TABLE Store_Detail (Trading_Entitiy_Name NVARCHAR(100));
INSERT INTO Store_Detail (Trading_Entitiy_Name) VALUES ('Harbour Street Store');
