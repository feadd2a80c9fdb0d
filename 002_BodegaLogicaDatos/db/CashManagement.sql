-- Cash-management database (CashManagement, on the EASY server): the tables and columns the jobs use, for the SQL
-- Server stand-in.
CREATE TABLE [dbo].[CM_LOG] (
    Id_Log int IDENTITY(1,1) PRIMARY KEY,
    FechaTransaccion datetime,
    HoraTransaccion datetime,
    CodigoAplicacion varchar(10),
    UserID varchar(30),
    MaquinaID varchar(30),
    NodoProceso varchar(30),
    Id_Sobre int,
    Id_Item int,
    Id_Contrato int,
    id_empresa int,
    id_servicio int,
    CodigoTransaccion varchar(20),
    TIPO_LOG varchar(20),
    Descripcion varchar(500)
)
GO
