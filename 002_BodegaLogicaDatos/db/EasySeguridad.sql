-- EASY security database (EasySeguridad): the tables and columns the jobs use, for the SQL Server stand-in.
CREATE TABLE [dbo].[Usuarios] (
    NombreCorto varchar(30) NOT NULL PRIMARY KEY,
    Email varchar(100)
)
GO
