-- Warehouse database (Tranporte): the tables and columns the jobs use, for the SQL Server stand-in.
CREATE TABLE [dbo].[USUARIO] (
    US_LOGIN varchar(30) NOT NULL PRIMARY KEY,
    US_NOMBRE varchar(60),
    US_APELLIDO varchar(60),
    US_CARGO varchar(30),
    US_ESTADO char(1),
    us_clave_usuario_validador char(1),
    us_certificador_express char(1),
    us_tipo_express varchar(10),
    us_usuario_movil char(1),
    nopedidos int,
    notraspasos int
)
GO
CREATE TABLE [dbo].[USER_DESPACHO] (
    US_LOGIN varchar(30) NOT NULL PRIMARY KEY,
    US_NOMBRE varchar(60)
)
GO
CREATE TABLE [dbo].[CONTADORES] (
    NombreTabla varchar(100) NOT NULL,
    Tipo varchar(100) NOT NULL,
    Contador bigint,
    PRIMARY KEY (NombreTabla, Tipo)
)
GO
