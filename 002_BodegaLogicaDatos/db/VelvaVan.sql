-- VelvaVan: the second company's EASY database, reached from the warehouse through the linked server EASY
-- (EASY.VelvaVan...): the tables and columns the jobs use, for the SQL Server stand-in.
CREATE TABLE [dbo].[tbl_articulos] (
    codigo varchar(20) NOT NULL PRIMARY KEY,
    descripcion varchar(100),
    status varchar(10)
)
GO
CREATE TABLE [dbo].[tbl_UbicacionesCortes] (
    pasillo varchar(20),
    estanteini varchar(5),
    estantefin varchar(5),
    estado varchar(10),
    imprimir char(1)
)
GO
CREATE TABLE [abst].[tbl_TraspasoControlado] (
    tc_numero_traspaso varchar(20) NOT NULL PRIMARY KEY,
    tc_cantidad varchar(20)
)
GO
