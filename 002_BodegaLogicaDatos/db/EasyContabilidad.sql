-- EASY accounting database (EasyContabilidad): the tables and columns the jobs use, for the SQL Server stand-in.
CREATE TABLE [dbo].[CTCOSTO] (
    ctcosto varchar(20) NOT NULL PRIMARY KEY,
    oficina varchar(10),
    descripcion varchar(100),
    estado char(1),
    sucursal varchar(10)
)
GO
