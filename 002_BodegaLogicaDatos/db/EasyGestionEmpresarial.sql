-- EASY ERP database (EasyGestionEmpresarial): the tables and columns the jobs use, for the SQL Server stand-in.
CREATE TABLE [dbo].[VTA_PL_AmbienteEmpresa] (
    parm_compania varchar(10),
    parm_movimiento varchar(30),
    parm_tipo_movimiento varchar(20),
    parm_tipo_origen varchar(10),
    parm_estado char(1),
    parm_ip_server varchar(60),
    pes_nombre varchar(60),
    pes_ip_url varchar(100),
    pes_usuario varchar(60),
    pes_clave varchar(60),
    parm_nombre_empresa varchar(100)
)
GO
CREATE TABLE [dbo].[GE_PAR_Empresas] (
    pem_codigo varchar(10) NOT NULL PRIMARY KEY,
    pem_nombre varchar(100),
    pem_estado varchar(10),
    pem_logo varchar(200)
)
GO
CREATE TABLE [dbo].[GE_PAR_EmpresasIpServicios] (
    pem_codigo varchar(10) NOT NULL,
    pes_nombre varchar(60) NOT NULL,
    pes_ip_url varchar(100),
    pes_estado varchar(10),
    pes_usuario varchar(60),
    pes_clave varchar(60),
    PRIMARY KEY (pem_codigo, pes_nombre)
)
GO
CREATE TABLE [dbo].[PV_IPSERVIDOR] (
    pem_codigo varchar(10)
)
GO
CREATE TABLE [dbo].[tbl_ambiente] (
    nombre_compania varchar(100)
)
GO
CREATE TABLE [dbo].[tbl_articulos] (
    codigo varchar(20) NOT NULL PRIMARY KEY,
    descripcion varchar(100),
    valor_POS int,
    valor_proveedor decimal(18,4),
    status varchar(10)
)
GO
CREATE TABLE [dbo].[tbl_bodegaproducto] (
    oficina varchar(10) NOT NULL,
    sucursal varchar(10) NOT NULL,
    idbodega varchar(10) NOT NULL,
    codigo varchar(20) NOT NULL,
    existencias int,
    reservados int,
    PRIMARY KEY (oficina, sucursal, idbodega, codigo)
)
GO
CREATE TABLE [dbo].[PL_PAR_TransferenciasBodegas] (
    ptb_id_oficina varchar(10) NOT NULL,
    ptb_id_bodega varchar(10) NOT NULL,
    pbt_estado char(1),
    PRIMARY KEY (ptb_id_oficina, ptb_id_bodega)
)
GO
-- easygestionhistorico.tbl_ordencompra_1 repeats the columns of tbl_ordencompra, in the same order.
CREATE TABLE [dbo].[tbl_ordencompra] (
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
CREATE TABLE [dbo].[tbl_ordencompra_detalle] (
    compania varchar(10) NOT NULL,
    idbodega_org varchar(10) NOT NULL,
    numero_orden_compra varchar(20) NOT NULL,
    oficina_org varchar(10) NOT NULL,
    tipo varchar(5) NOT NULL,
    codigo_producto varchar(20) NOT NULL,
    cantidad_despachada int,
    PRIMARY KEY (compania, idbodega_org, numero_orden_compra, oficina_org, tipo, codigo_producto)
)
GO
CREATE TABLE [dbo].[tbl_ordenconsumo] (
    numero_orden varchar(20) NOT NULL PRIMARY KEY,
    estado varchar(20),
    centro_gestion varchar(20),
    cajas int,
    fundas int,
    pacas int,
    zona int,
    ciudad varchar(60),
    fecha datetime,
    bodega varchar(10),
    nombre_oficina varchar(100)
)
GO
CREATE TABLE [dbo].[tbl_ordenconsumo_detalle] (
    numero_orden varchar(20) NOT NULL,
    secuencial int NOT NULL,
    codigo_producto varchar(20),
    cantidad_despachada int,
    PRIMARY KEY (numero_orden, secuencial)
)
GO
CREATE TABLE [dbo].[com_orden_pedidos] (
    numero_ordenpedido varchar(20) NOT NULL PRIMARY KEY,
    estado_pedido varchar(5),
    usuario_digitador varchar(30),
    fecha_pedido datetime,
    numero_idcliente varchar(20),
    tipo_movimiento varchar(10)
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
CREATE TABLE [dbo].[com_detalle_ordenpedido] (
    numero_ordenpedido varchar(20) NOT NULL,
    codigo_producto varchar(20) NOT NULL,
    cantidad_despachada int,
    PRIMARY KEY (numero_ordenpedido, codigo_producto)
)
GO
CREATE TABLE [dbo].[Oficina] (
    Oficina varchar(10) NOT NULL PRIMARY KEY,
    Direccion1 varchar(200),
    Telefono1 varchar(30),
    Telefono2 varchar(30),
    canton varchar(10),
    Sucursal varchar(10),
    Nombre varchar(100),
    ofi_tipo_facturacion varchar(20),
    ofi_codigo_auxiliar varchar(10)
)
GO
CREATE TABLE [dbo].[tbl_maestrofact] (
    Serie_Factura varchar(30) NOT NULL,
    tipo_documento char(1) NOT NULL,
    oficina varchar(10),
    numeropedido varchar(20),
    NombreTransporte varchar(100),
    totalfactura decimal(18,4),
    PRIMARY KEY (Serie_Factura, tipo_documento)
)
GO
CREATE TABLE [dbo].[tbl_maestromovinvent] (
    numero_doc_inv varchar(20) NOT NULL,
    Serie_Factura varchar(30),
    fecha_mov datetime,
    compania varchar(10),
    sucursal varchar(10),
    oficina varchar(10),
    tipo_mov varchar(10),
    num_mov varchar(20),
    num_documento varchar(20),
    tipo_documento varchar(5),
    tx_referencia varchar(200),
    idbodega varchar(10),
    PRIMARY KEY (compania, sucursal, oficina, tipo_mov, num_mov)
)
GO
CREATE TABLE [dbo].[PV_CAB_DEVFARMACIAS] (
    IDDEVOLUCIONES int NOT NULL,
    IDBODEGA varchar(10) NOT NULL,
    NOMBRE_OFICINA varchar(100),
    NUMERO_FACTURA varchar(20),
    FECHA_DEVOLUCION datetime,
    estado varchar(20),
    PRIMARY KEY (IDDEVOLUCIONES, IDBODEGA)
)
GO
CREATE TABLE [dbo].[tbl_ciudad] (
    ciudad varchar(10) NOT NULL PRIMARY KEY,
    descripcion varchar(100)
)
GO
CREATE TABLE [dbo].[Sucursal] (
    Sucursal varchar(10) NOT NULL PRIMARY KEY,
    nombre varchar(100)
)
GO
CREATE TABLE [dbo].[tbl_clientes] (
    numero_idcliente varchar(20) NOT NULL,
    tipo_idcliente varchar(5) NOT NULL,
    nombre_razon varchar(100),
    nombre_comercial varchar(100),
    PRIMARY KEY (numero_idcliente, tipo_idcliente)
)
GO
CREATE TABLE [dbo].[tbl_direcciones] (
    id_direccion int NOT NULL PRIMARY KEY,
    numero_idcliente varchar(20),
    tipo_idcliente varchar(5),
    direccion varchar(200),
    contacto varchar(100),
    num_fono3 varchar(30),
    pais varchar(10),
    provincia varchar(10),
    ciudad varchar(10)
)
GO
CREATE TABLE [dbo].[tbl_pais] (
    IdPais varchar(10) NOT NULL PRIMARY KEY,
    Descripcion varchar(100)
)
GO
CREATE TABLE [dbo].[tbl_zona] (
    zona varchar(10) NOT NULL PRIMARY KEY,
    descripcion varchar(100)
)
GO
CREATE TABLE [dbo].[VIRT_TRASPASOCAB] (
    TR_FOL int NOT NULL,
    TR_TIPOMOV varchar(5) NOT NULL,
    ID_BODEGA varchar(10),
    ID_BODEGA_ORG varchar(10),
    TR_FECEM datetime,
    TR_FECDES datetime,
    NO_GUIA varchar(30),
    tr_folre int,
    tr_es_pedido_facturado char(1),
    vtc_numero_pedido_sap varchar(50),
    PRIMARY KEY (TR_FOL, TR_TIPOMOV)
)
GO
CREATE TABLE [dbo].[VIRT_TRASPASODET] (
    TR_FOL int NOT NULL,
    TR_TIPOMOV varchar(5) NOT NULL,
    TRD_CODL int NOT NULL,
    ID_BODEGA_ORG varchar(10) NOT NULL,
    PR_COD varchar(20),
    TRD_CAND int,
    TRD_CANF int,
    TRD_CANFF int,
    TRD_LOTE varchar(30),
    od_cantidad_facturado int,
    PRIMARY KEY (TR_FOL, TR_TIPOMOV, TRD_CODL, ID_BODEGA_ORG)
)
GO
CREATE TABLE [dbo].[GEN_MovTraspasosDevoluciones_Cab] (
    mtc_numero_tras_dev int NOT NULL,
    mtc_tipo_movimiento varchar(5) NOT NULL,
    mtc_oficina varchar(10) NOT NULL,
    mtc_sucursal varchar(10) NOT NULL,
    mtc_destino varchar(10) NOT NULL,
    mtc_estado varchar(20),
    PRIMARY KEY (mtc_numero_tras_dev, mtc_tipo_movimiento, mtc_oficina, mtc_sucursal, mtc_destino)
)
GO
CREATE TABLE [dbo].[GEN_MovTraspasosDevoluciones_Det] (
    mtc_numero_tras_dev int NOT NULL,
    mtc_tipo_movimiento varchar(5) NOT NULL,
    mtc_oficina varchar(10) NOT NULL,
    mtc_sucursal varchar(10) NOT NULL,
    mtc_destino varchar(10) NOT NULL,
    mtd_codigo varchar(20) NOT NULL,
    mtd_cantidad int,
    PRIMARY KEY (mtc_numero_tras_dev, mtc_tipo_movimiento, mtc_oficina, mtc_sucursal, mtc_destino, mtd_codigo)
)
GO
CREATE TABLE [par].[tbl_par_EjecucionEasyGestionEmpresarialSAP] (
    eje_sistema varchar(50) NOT NULL PRIMARY KEY,
    eje_ejecucion varchar(10)
)
GO
CREATE TABLE [inv].[tbl_TransferenciaBC_cab] (
    tbcc_num_pedido int NOT NULL PRIMARY KEY,
    tbcc_retira_matriz char(1)
)
GO
CREATE TABLE [inv].[tbl_DetalleTransferenciaBC] (
    dtbc_num_pedido int NOT NULL,
    dtbc_tr_fol varchar(20) NOT NULL,
    PRIMARY KEY (dtbc_num_pedido, dtbc_tr_fol)
)
GO
CREATE TABLE [sap].[tbl_LogSeguimientoSAP] (
    lsa_id int IDENTITY(1,1) PRIMARY KEY,
    lsa_fecha datetime,
    lsa_proceso varchar(50),
    lsa_documento int,
    lsa_respuesta varchar(500),
    lsa_detalle varchar(100),
    lsa_estado varchar(20)
)
GO
CREATE TABLE [sap].[tbl_LogSeguimientoTraspasosSAP] (
    lsp_id int IDENTITY(1,1) PRIMARY KEY,
    lsp_fecha datetime,
    lsp_proceso varchar(50),
    lsp_traspaso int,
    lsp_estado varchar(20),
    lsp_respuesta varchar(100)
)
GO
CREATE TABLE [dbo].[tbl_maestroguiaremision] (
    NumeroGuiaRemision int NOT NULL PRIMARY KEY,
    num_mov varchar(20),
    Motivo varchar(5),
    serie_factura varchar(30),
    comentario2 varchar(30),
    Fecha_Emision datetime,
    sucursal varchar(10),
    oficina varchar(10),
    mtg_auto_emision char(1),
    mtg_estado_sri char(1),
    mtg_estado_envio varchar(20),
    placa varchar(20),
    NombreDestinatario varchar(100),
    NombreDestinatario2 varchar(100),
    NumeroIdDestinatario varchar(20),
    NombreTransporte varchar(100),
    IdTransporte varchar(20),
    Direccion_Matriz varchar(200),
    Telefono_Matriz varchar(30),
    contribuyente_especial varchar(20),
    razon_social varchar(100),
    mtg_tipo_id_transportista varchar(5)
)
GO
CREATE TABLE [dbo].[tbl_detalleguiaremision] (
    numeroguiaremision int NOT NULL,
    secuencial int NOT NULL,
    codigo_producto varchar(20),
    cantidad int,
    PRIMARY KEY (numeroguiaremision, secuencial)
)
GO
CREATE TABLE [dbo].[tbl_bodegas] (
    idbodega varchar(10) NOT NULL PRIMARY KEY,
    id_almacen_sap varchar(10),
    nombre varchar(100),
    Sucursal varchar(10),
    oficina varchar(10)
)
GO
CREATE TABLE [dbo].[Secuencia] (
    Oficina varchar(10) NOT NULL,
    tipo_doc varchar(5) NOT NULL,
    estado_autorizacion varchar(10),
    estado_secuencia varchar(10),
    digitos_secuencia_SRI int,
    PRIMARY KEY (Oficina, tipo_doc)
)
GO
CREATE TABLE [dbo].[tbl_movinvent] (
    compania varchar(10) NOT NULL,
    sucursal varchar(10) NOT NULL,
    oficina varchar(10) NOT NULL,
    tipo_mov varchar(10) NOT NULL,
    num_mov varchar(20) NOT NULL,
    secuencial int NOT NULL,
    codigo_producto varchar(20),
    cantidad bigint,
    idbodega varchar(10),
    PRIMARY KEY (compania, sucursal, oficina, tipo_mov, num_mov, secuencial)
)
GO
CREATE TABLE [dbo].[tbl_movinvent_tmp] (
    compania varchar(10) NOT NULL,
    sucursal varchar(10) NOT NULL,
    oficina varchar(10) NOT NULL,
    tipo_mov varchar(10) NOT NULL,
    num_mov varchar(20) NOT NULL,
    secuencial int NOT NULL,
    codigo_producto varchar(20),
    cantidad bigint,
    idbodega varchar(10),
    PRIMARY KEY (compania, sucursal, oficina, tipo_mov, num_mov, secuencial)
)
GO
CREATE TABLE [dbo].[RM_RecibirDetalleFacturaLote] (
    rfl_codigo varchar(20) NOT NULL,
    rfl_identificador_lote varchar(30),
    rfl_lote varchar(30) NOT NULL,
    rfl_fecha_cad datetime,
    rfl_fecha_registro datetime,
    rfl_fecha_elaboracion varchar(20),
    rfl_codigo_barras_unificado varchar(40),
    PRIMARY KEY (rfl_codigo, rfl_lote)
)
GO
CREATE TABLE [abst].[tbl_TraspasoControlado] (
    tc_numero_traspaso varchar(20) NOT NULL PRIMARY KEY,
    tc_cantidad varchar(20)
)
GO
CREATE TABLE [dbo].[PL_PAR_UbicacionesCortesPedidos] (
    ucp_id int NOT NULL PRIMARY KEY,
    ucp_estado varchar(10),
    pasillo varchar(20),
    estanteini varchar(5),
    estantefin varchar(5),
    estado varchar(10),
    imprimir char(1)
)
GO
CREATE TABLE [dbo].[tbl_articulos_codigosbarra] (
    codigo varchar(20) NOT NULL,
    codigo_barra varchar(30) NOT NULL,
    estado char(1),
    es_principal char(1),
    PRIMARY KEY (codigo, codigo_barra)
)
GO
CREATE TABLE [dbo].[RM_lotesAsignadosProducto] (
    lap_codigo varchar(20) NOT NULL,
    lap_lote varchar(30),
    lap_asignacion varchar(10) NOT NULL,
    lap_cantidad int,
    lap_estado char(1),
    PRIMARY KEY (lap_codigo, lap_asignacion)
)
GO
