-- General database (bdgeneral, behind the linked servers BDGENERAL and COMISIONES): the tables and columns the jobs use, for the SQL Server stand-in.
CREATE TABLE [dbo].[OFICINA_IP_SERVER] (
    oficina varchar(10) NOT NULL PRIMARY KEY,
    migrada bit
)
GO
CREATE TABLE [dbo].[OFICINAS] (
    CODIGO_OFICINA varchar(10) NOT NULL PRIMARY KEY,
    CODIGO_SUCURSAL varchar(10),
    NOMBRE varchar(100)
)
GO
