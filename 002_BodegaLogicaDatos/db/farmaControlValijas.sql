-- Pouch control database (farmaControlValijas) on the warehouse server: the tables and columns the jobs use, for the
-- SQL Server stand-in.
CREATE TABLE [dbo].[tbl_valija] (
    id_valija int NOT NULL PRIMARY KEY,
    id_farmacia varchar(10)
)
GO
CREATE TABLE [dbo].[tbl_envio_valija] (
    id_envio_valija int NOT NULL PRIMARY KEY,
    id_valija int
)
GO
