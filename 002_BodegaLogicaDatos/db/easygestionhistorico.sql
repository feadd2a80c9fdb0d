-- EASY history database (easygestionhistorico): the tables and columns the jobs use, for the SQL Server stand-in.
-- tbl_ordencompra_1 holds the old purchase orders with the columns of EasyGestionEmpresarial's tbl_ordencompra,
-- in the same order (LD_EASY.ObtenerDatosGuiaRemision unions oc.* of both).
CREATE TABLE [dbo].[tbl_ordencompra_1] (
    compania varchar(10) NOT NULL,
    idbodega_org varchar(10) NOT NULL,
    numero_orden_compra varchar(20) NOT NULL,
    oficina_org varchar(10) NOT NULL,
    tipo varchar(5) NOT NULL,
    estado varchar(20),
    fecha datetime,
    oficina varchar(10),
    id_convenio int,
    PRIMARY KEY (compania, idbodega_org, numero_orden_compra, oficina_org, tipo)
)
GO
