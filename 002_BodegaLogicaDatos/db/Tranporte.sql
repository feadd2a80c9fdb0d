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
    notraspasos int,
    pasillo_despacho varchar(5),
    estanteini varchar(5),
    estantefin varchar(5)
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
CREATE TABLE [dbo].[TRASPASOCAB] (
    TR_FOL varchar(20) NOT NULL,
    TR_TIPOMOV varchar(5) NOT NULL,
    TR_FECEM datetime,
    TR_FECDES datetime,
    TR_NOMBODD varchar(100),
    TR_DIRBODD varchar(200),
    TR_NOMBODH varchar(100),
    TR_DIRBODH varchar(200),
    TR_CIUDAD varchar(60),
    TR_OBS varchar(500),
    TR_USUD varchar(30),
    TR_USUA varchar(30),
    TR_FOLRE varchar(20),
    TR_ESTADO char(1),
    TR_ESTCONF char(1),
    TR_REGIONUBICACION varchar(20),
    TR_PRIORIDAD int,
    TR_TIPOORG varchar(5),
    TR_IDLOCALIDAD int,
    TR_ES_EXPRESS char(1),
    TR_ES_PEDIDO_FACTURADO char(1),
    TR_EMPRESA varchar(10),
    ID_ZONA int,
    ID_BODEGA varchar(20),
    envio_pos char(1),
    TR_CAJA int,
    TR_FUNDA int,
    TR_PACA int,
    NO_GUIA varchar(30),
    PRIMARY KEY (TR_FOL, TR_TIPOMOV)
)
GO
CREATE TABLE [dbo].[TRASPASODET] (
    TRD_CODL int,
    TRD_COD int,
    TR_FOL varchar(20) NOT NULL,
    PR_COD varchar(20) NOT NULL,
    PR_CODB varchar(30),
    UB_ID int,
    TRD_CAND int,
    TRD_UME varchar(10),
    TRD_EST char(1),
    TRD_CANF int,
    TRD_MOV varchar(10),
    TR_TIPOMOV varchar(5) NOT NULL,
    PVP decimal(18,4),
    PVF decimal(18,4),
    IVA decimal(18,4),
    TRD_CANDF int,
    TRD_CANFF int,
    tr_empresa varchar(10),
    TRD_LOTE varchar(100),
    TRD_FECHA_CAD varchar(12),
    TRD_REG_SANITARIO varchar(50),
    TRD_FECHA_ELAB varchar(12),
    od_cantidad_puntual int,
    od_cantidad_facturado int,
    od_pedidos_facturados varchar(200),
    od_pedidos_puntuales varchar(200),
    PRIMARY KEY (TR_FOL, TR_TIPOMOV, PR_COD)
)
GO
CREATE TABLE [dbo].[CONTROL_TRA] (
    TR_FOL varchar(20) NOT NULL,
    TR_TIPOMOV varchar(5) NOT NULL,
    US_LOGIN varchar(30),
    FEC_INI datetime,
    FEC_FIN datetime,
    PRIMARY KEY (TR_FOL, TR_TIPOMOV)
)
GO
CREATE TABLE [dbo].[ZONA] (
    ID_ZONA int NOT NULL PRIMARY KEY,
    Z_DESC varchar(60),
    z_operativo varchar(30),
    Z_TRANSPORTE varchar(30)
)
GO
CREATE TABLE [dbo].[ARTICULO] (
    PR_COD varchar(20) NOT NULL PRIMARY KEY,
    PR_NOMBRE varchar(150),
    PR_PRESEN varchar(60),
    PR_UMORIG varchar(10),
    PR_CANTUMORIG int,
    PR_UMCONVERT varchar(10)
)
GO
CREATE TABLE [dbo].[UBICACION] (
    UB_ID int NOT NULL,
    PR_COD varchar(20) NOT NULL,
    UB_DETAL varchar(30),
    UB_CAJA varchar(30),
    STOCKDET int,
    STOCKCAJA int,
    stockpulmon int,
    MIN int,
    MAX int,
    Porcentaje decimal(18,4),
    PRIMARY KEY (UB_ID, PR_COD)
)
GO
CREATE TABLE [dbo].[ARTCODB] (
    AC_COD int NOT NULL PRIMARY KEY,
    PR_COD varchar(20),
    PR_CODB varchar(30)
)
GO
CREATE TABLE [dbo].[INVENTARIO] (
    INV_COD int NOT NULL PRIMARY KEY,
    PR_COD varchar(20),
    UB_ID int,
    INV_CANT int
)
GO
CREATE TABLE [dbo].[PICKING] (
    P_FOL varchar(20) NOT NULL,
    US_LOGIN varchar(30) NOT NULL,
    P_FECHAINI datetime,
    P_FECHAFIN datetime,
    P_NOITEMS int,
    P_NOART int,
    P_TIPO varchar(5) NOT NULL,
    pkg_grupo varchar(20),
    pkg_estado_apertura char(1),
    pkg_ip_maquina varchar(40),
    pkg_usuario_apertura varchar(30),
    PRIMARY KEY (P_FOL, P_TIPO, US_LOGIN)
)
GO
CREATE TABLE [dbo].[DEVOLUCION_CAB] (
    DVC_COD bigint NOT NULL,
    GR_ID int NOT NULL,
    DVC_FEC datetime,
    DVC_ESTADO char(1),
    DVC_bodega_origen varchar(10),
    DVC_bodega_destino varchar(10),
    DVC_NOART decimal(18,4),
    DVC_NOART_FRAC decimal(18,4),
    dvc_usuario_revision varchar(30),
    dvc_tipo_empresa varchar(10),
    PRIMARY KEY (DVC_COD, GR_ID)
)
GO
CREATE TABLE [dbo].[DEVOLUCION_DET] (
    DVD_ITEM int NOT NULL,
    DVC_COD bigint NOT NULL,
    GR_ID int NOT NULL,
    PR_COD varchar(20),
    UB_ID int,
    CANTIDAD int,
    CANTIDADFRAC int,
    dvc_tipo_empresa varchar(10),
    PRIMARY KEY (DVD_ITEM, DVC_COD, GR_ID)
)
GO
CREATE TABLE [dbo].[PL_PAR_BodegaFraccion] (
    pbf_id_bodega varchar(10) NOT NULL PRIMARY KEY,
    pbf_nombre varchar(100)
)
GO
CREATE TABLE [dbo].[PL_PAR_BodegasCorreo] (
    pbc_id_bodega varchar(10) NOT NULL,
    pbc_codigo_oficina varchar(10) NOT NULL,
    pbc_codigo_sucursal varchar(10) NOT NULL,
    pbc_nombre_corto varchar(30) NOT NULL,
    PRIMARY KEY (pbc_id_bodega, pbc_codigo_oficina, pbc_codigo_sucursal, pbc_nombre_corto)
)
GO
CREATE TABLE [dbo].[PL_OrdenCompra_CAB] (
    oc_numero_orden_compra varchar(20) NOT NULL,
    oc_tipo varchar(5) NOT NULL,
    oc_oficina_org varchar(10) NOT NULL,
    oc_idbodega_org varchar(10) NOT NULL,
    oc_estado varchar(20),
    PRIMARY KEY (oc_numero_orden_compra, oc_tipo, oc_oficina_org, oc_idbodega_org)
)
GO
CREATE TABLE [dbo].[PL_OrdenCompra_DET] (
    oc_numero_orden_compra varchar(20) NOT NULL,
    oc_compania varchar(10) NOT NULL,
    ocd_numero_item int NOT NULL,
    ocd_codigo_producto varchar(20) NOT NULL,
    oc_tipo varchar(5) NOT NULL,
    oc_oficina_org varchar(10) NOT NULL,
    oc_idbodega_org varchar(10) NOT NULL,
    ocd_cantidad int,
    PRIMARY KEY (oc_numero_orden_compra, oc_compania, ocd_numero_item, ocd_codigo_producto, oc_tipo, oc_oficina_org, oc_idbodega_org)
)
GO
CREATE TABLE [dbo].[PL_IncentivosPicking] (
    pip_numero_movimiento varchar(20) NOT NULL,
    pip_tipo_movimiento varchar(5) NOT NULL,
    pip_codigo_articulo varchar(20) NOT NULL,
    pip_codigo_barra_articulo varchar(30) NOT NULL,
    pip_usuario_picking varchar(30),
    pip_usuario_certificado varchar(30),
    pip_fecha_picking datetime,
    pip_fecha_certificado datetime,
    pip_error_articulos_mas int,
    pip_error_no_articulos int,
    pip_total_errores int,
    PRIMARY KEY (pip_numero_movimiento, pip_tipo_movimiento, pip_codigo_articulo, pip_codigo_barra_articulo)
)
GO
CREATE TABLE [dbo].[PL_ArticulosImpulsacion] (
    imp_movimiento varchar(20),
    imp_tipo_movimiento varchar(5),
    imp_codigo_articulo varchar(20),
    imp_usuario_certificador varchar(30),
    imp_cantidad_articulos int,
    imp_usuario_Autorizador varchar(30)
)
GO
CREATE TABLE [pl].[tbl_ordenconsumoCab] (
    oco_NUMERO_ORDEN varchar(20) NOT NULL,
    oco_TIPO_ORDEN varchar(5) NOT NULL,
    oco_FECHA_INGRESO datetime,
    oco_USUARIO_INGRESO varchar(30),
    oco_CENTRO_GESTION varchar(20),
    oco_nombre_oficina varchar(100),
    oco_regionubicacion varchar(20),
    oco_zona int,
    oco_localidad int,
    oco_prioridad int,
    oco_IMPRESO char(1),
    oco_ESTADO char(1),
    PRIMARY KEY (oco_NUMERO_ORDEN, oco_TIPO_ORDEN)
)
GO
CREATE TABLE [pl].[tbl_ordenconsumoDet] (
    ocd_NUMERO_ORDEN varchar(20) NOT NULL,
    ocd_TIPO_ORDEN varchar(5) NOT NULL,
    ocd_COMPANIA varchar(10),
    ocd_SECUENCIAL int NOT NULL,
    ocd_CODIGO_PRODUCTO varchar(20),
    ocd_COD_BARRA varchar(30),
    ocd_UB_ID int,
    ocd_UME varchar(10),
    ocd_CANTIDAD_ENVIADA int,
    ocd_valor_pos int,
    ocd_CANTIDAD_DESPACHADA int,
    PRIMARY KEY (ocd_NUMERO_ORDEN, ocd_TIPO_ORDEN, ocd_SECUENCIAL)
)
GO
CREATE TABLE [pl].[tbl_controlOrden] (
    co_numero_orden varchar(20) NOT NULL PRIMARY KEY,
    co_tipo_orden varchar(5),
    co_usuario varchar(30),
    co_fecha_INI datetime,
    co_fecha_FIN datetime
)
GO
CREATE TABLE [pl].[tbl_ordenconsumo] (
    oco_NUMERO_ORDEN varchar(20) NOT NULL,
    oco_TIPO_ORDEN varchar(5) NOT NULL,
    oco_ESTADO varchar(20),
    PRIMARY KEY (oco_NUMERO_ORDEN, oco_TIPO_ORDEN)
)
GO
CREATE TABLE [pl].[tbl_ordenconsumo_detalle] (
    ocd_NUMERO_ORDEN varchar(20) NOT NULL,
    ocd_COMPANIA varchar(10) NOT NULL,
    ocd_SECUENCIAL int NOT NULL,
    ocd_codigo_producto varchar(20) NOT NULL,
    ocd_CANTIDAD_DESPACHADA int,
    PRIMARY KEY (ocd_NUMERO_ORDEN, ocd_COMPANIA, ocd_SECUENCIAL, ocd_codigo_producto)
)
GO
CREATE TABLE [pl].[tbl_TrazabilidadClientesEspecialesP] (
    tce_pedido varchar(20),
    tce_tipo_movimiento varchar(5),
    tce_codigo_articulo varchar(20),
    tce_lote varchar(30),
    tce_cantidad int
)
GO
CREATE TABLE [dbo].[PEDIDO_CAB] (
    PC_COD varchar(20) NOT NULL PRIMARY KEY,
    PC_FECELAB datetime,
    PC_FECCONF datetime,
    ESTADO char(1),
    ESTADOCONF char(1),
    COD_CLI varchar(20),
    PC_DIRCOD int,
    P_REGIONUBICACION varchar(20),
    PC_USUD varchar(30),
    P_PRIORIDAD int,
    pc_prioridad_pedido int,
    P_IDLOCALIDAD int,
    P_ZONA int,
    PC_NCAJAS int,
    PC_NFUNDAS int,
    PC_NPACAS int
)
GO
CREATE TABLE [dbo].[PEDIDO_DET] (
    PC_COD varchar(20) NOT NULL,
    PD_COD int NOT NULL,
    PR_COD varchar(20),
    PR_CODBARRA varchar(30),
    UB_ID int,
    P_CANT int,
    P_CANFACTUR int,
    PRIMARY KEY (PC_COD, PD_COD)
)
GO
CREATE TABLE [dbo].[CONTROL_TRST] (
    TRST_MOV varchar(20) NOT NULL,
    TRST_TRANSACCION varchar(5) NOT NULL,
    TRST_ESTADO char(1),
    TRST_FECHA datetime,
    TRST_OBS varchar(100),
    TRST_HOJA_RUTA int,
    TRST_CAMESTADO int,
    PRIMARY KEY (TRST_MOV, TRST_TRANSACCION)
)
GO
CREATE TABLE [dbo].[tbl_movimientos_anulados] (
    MOV varchar(20),
    TIPO_MOV varchar(5),
    FECHA datetime,
    ESTADO varchar(10),
    REFERENCIA varchar(20),
    PASILLO varchar(20),
    ITEMS int,
    ARTICULOS int,
    USUARIO_MOD varchar(30),
    FECHA_MOD datetime
)
GO
CREATE TABLE [dbo].[PL_BODEGA] (
    PR_COD varchar(20) NOT NULL,
    UB_ID int NOT NULL,
    STOCK int,
    stock_proveedor int,
    VALOR_POS int,
    VALOR_PROVEEDOR int,
    PRIMARY KEY (PR_COD, UB_ID)
)
GO
CREATE TABLE [dbo].[UBICACION_BAP] (
    UB_ID int NOT NULL PRIMARY KEY,
    NOMBRE varchar(20),
    ESTADO varchar(10)
)
GO
CREATE TABLE [dbo].[ABASTECIMIENTO_CAB] (
    ID bigint NOT NULL PRIMARY KEY,
    FECHA datetime,
    USUARIO varchar(30),
    ESTADO varchar(20)
)
GO
CREATE TABLE [dbo].[ABASTECIMIENTO_DET] (
    ID bigint NOT NULL,
    ITEM int NOT NULL,
    PR_COD varchar(20) NOT NULL,
    UB_ID int,
    CANTIDAD int,
    CANTIDAD_CAJA int,
    ESTADO varchar(20),
    PRIMARY KEY (ID, ITEM, PR_COD)
)
GO
CREATE TABLE [dbo].[ABASTESIMIENTO_UBICACION_CAB] (
    id_movimiento int NOT NULL PRIMARY KEY,
    usuario varchar(30),
    fecha datetime,
    estado varchar(10),
    tipo varchar(20),
    abu_tipo_movimiento varchar(30),
    abu_numero_documento varchar(20)
)
GO
CREATE TABLE [dbo].[ABASTESIMIENTO_UBICACION] (
    id_movimiento int NOT NULL,
    item int NOT NULL,
    codigo varchar(20),
    stock int,
    fecha datetime,
    usuario varchar(30),
    ub_id int,
    nombre_ubicaion varchar(30),
    tipo varchar(20),
    bodega_org varchar(10),
    bodega_des varchar(10),
    abu_tipo_movimiento varchar(30),
    abu_saldo int,
    abu_numero_documento varchar(20),
    PRIMARY KEY (id_movimiento, item)
)
GO
CREATE TABLE [dbo].[PL_Lote_Ub] (
    lu_codigo varchar(20) NOT NULL,
    lu_fecha_cad varchar(20) NOT NULL,
    lu_ubicacion_bap varchar(20) NOT NULL,
    lu_lote_bap varchar(20) NOT NULL,
    lu_stock int,
    lu_fecha_elab varchar(20),
    PRIMARY KEY (lu_codigo, lu_fecha_cad, lu_ubicacion_bap, lu_lote_bap)
)
GO
CREATE TABLE [dbo].[PL_PerchadoMovil] (
    pm_registro int,
    pm_codigo varchar(20),
    pm_descripcion varchar(150),
    pm_ubicacion varchar(20),
    pm_stock int,
    pm_bodega varchar(10),
    pm_cantidad int,
    pm_valor_proveedor int,
    pm_lote_asignado varchar(20),
    pm_lote_producto varchar(30),
    pm_fecha_caducidad varchar(20),
    pm_fecha_elaboracion varchar(20),
    pm_perchador varchar(30),
    pm_fecha datetime,
    pm_tiempo varchar(20),
    pm_observacion varchar(200),
    pm_creador varchar(30)
)
GO
CREATE TABLE [pl].[tbl_abastecimientoUbicacionSaldos_Cab] (
    id_movimiento int NOT NULL PRIMARY KEY,
    usuario varchar(30),
    fecha datetime,
    estado varchar(10),
    tipo varchar(20),
    abu_tipo_movimiento varchar(30),
    abu_numero_documento varchar(20)
)
GO
CREATE TABLE [pl].[tbl_abastecimientoUbicacion_Saldos] (
    id_movimiento int NOT NULL,
    item int NOT NULL,
    codigo varchar(20),
    stock int,
    fecha datetime,
    usuario varchar(30),
    ub_id int,
    nombre_ubicaion varchar(30),
    tipo varchar(20),
    bodega_org varchar(10),
    bodega_des varchar(10),
    abu_tipo_movimiento varchar(30),
    abu_saldo int,
    abu_numero_documento varchar(20),
    PRIMARY KEY (id_movimiento, item)
)
GO
CREATE TABLE [pl].[tbl_plbodega_saldos] (
    PR_COD varchar(20) NOT NULL,
    UB_ID int NOT NULL,
    STOCK int,
    stock_proveedor int,
    VALOR_POS int,
    VALOR_PROVEEDOR int,
    PRIMARY KEY (PR_COD, UB_ID)
)
GO
CREATE TABLE [pl].[tbl_plLoteUb_Saldos] (
    lu_codigo varchar(20) NOT NULL,
    lu_fecha_cad varchar(20) NOT NULL,
    lu_ubicacion_bap varchar(20) NOT NULL,
    lu_lote_bap varchar(20) NOT NULL,
    lu_stock int,
    lu_fecha_elab varchar(20),
    PRIMARY KEY (lu_codigo, lu_fecha_cad, lu_ubicacion_bap, lu_lote_bap)
)
GO
CREATE TABLE [pl].[tbl_plPerchadoMovilSaldos] (
    pm_id int IDENTITY(1,1) PRIMARY KEY,
    pm_registro int,
    pm_codigo varchar(20),
    pm_descripcion varchar(150),
    pm_ubicacion varchar(20),
    pm_stock int,
    pm_bodega varchar(10),
    pm_cantidad int,
    pm_valor_proveedor int,
    pm_lote_asignado varchar(20),
    pm_lote_producto varchar(30),
    pm_fecha_caducidad varchar(20),
    pm_fecha_elaboracion varchar(20),
    pm_perchador varchar(30),
    pm_fecha datetime,
    pm_tiempo varchar(20),
    pm_observacion varchar(200),
    pm_creador varchar(30)
)
GO
CREATE TABLE [dbo].[CONTROL_PED] (
    PC_COD varchar(20) NOT NULL PRIMARY KEY,
    US_LOGIN varchar(30),
    FEC_INI datetime,
    FEC_FIN datetime
)
GO
CREATE TABLE [dbo].[CLIENTE] (
    COD_CLI varchar(20) NOT NULL PRIMARY KEY,
    CLI_RAZON varchar(150),
    CLI_NOMBFAN varchar(150),
    CLI_RUC varchar(20),
    cli_es_especial char(1)
)
GO
CREATE TABLE [dbo].[DIR_CLI] (
    COD_CLI varchar(20) NOT NULL,
    ID_DIR int NOT NULL,
    DIR_DETALL varchar(200),
    DIR_CIUDAD varchar(60),
    DIR_TELFCTO varchar(30),
    ID_ZONA int,
    dc_order_hoja_ruta int,
    id_localidad int,
    PRIMARY KEY (COD_CLI, ID_DIR)
)
GO
CREATE TABLE [dbo].[tbl_localidad] (
    id int NOT NULL PRIMARY KEY,
    nombre varchar(100),
    id_zona int,
    estado varchar(10),
    hora_picking varchar(5),
    hora_transporte varchar(5),
    loc_orden_picking int,
    loc_orden_hoja_ruta int,
    des_codigo int,
    t_lunes varchar(30),
    t_martes varchar(30),
    t_miercoles varchar(30),
    t_jueves varchar(30),
    t_viernes varchar(30),
    t_sabado varchar(30),
    t_domingo varchar(30)
)
GO
CREATE TABLE [dbo].[PEDIDOSHORADET] (
    ID_ZONA int,
    HORADESPACHO varchar(5)
)
GO
CREATE TABLE [pl].[tbl_BodegaPasillo_Det] (
    bp_id_bodega_principal int,
    bp_id_bodega_alterna int NOT NULL,
    bp_pasillos varchar(20) NOT NULL,
    bp_descripcion_bodega varchar(100),
    PRIMARY KEY (bp_id_bodega_alterna, bp_pasillos)
)
GO
CREATE TABLE [pl].[tbl_TraspasosPedidosCertificadoM] (
    tpu_codigo_movimiento varchar(20) NOT NULL,
    tpu_tipo_movimiento varchar(5) NOT NULL,
    tpu_usuario varchar(30),
    tpu_estado char(1),
    tpu_tiempo_certificado varchar(20),
    PRIMARY KEY (tpu_codigo_movimiento, tpu_tipo_movimiento)
)
GO
CREATE TABLE [pl].[tbl_ContenedorArticulosCertificadoMovil] (
    tcm_codigo_movimiento varchar(20) NOT NULL,
    tcm_tipo_movimiento varchar(5) NOT NULL,
    tcm_contenedor_articulo varchar(30) NOT NULL,
    tcm_codigo_articulo varchar(20) NOT NULL,
    tcm_cantidad int,
    PRIMARY KEY (tcm_codigo_movimiento, tcm_tipo_movimiento, tcm_contenedor_articulo, tcm_codigo_articulo)
)
GO
CREATE TABLE [dbo].[PL_MovimientosCertificadoExpress] (
    mex_numero_movimiento varchar(20) NOT NULL,
    mex_tipo_movimiento varchar(5) NOT NULL,
    mex_usuario_impresion varchar(30),
    mex_fecha_impresion datetime,
    PRIMARY KEY (mex_numero_movimiento, mex_tipo_movimiento)
)
GO
CREATE TABLE [dbo].[PL_PAR_AmbienteEmpresa] (
    parm_tipo_movimiento varchar(5),
    parm_movimiento varchar(20),
    parm_estado char(1),
    parm_tipo_origen varchar(5),
    parm_compania varchar(10),
    parm_ip_server varchar(60)
)
GO
CREATE TABLE [dbo].[ASIGNACION_ZONA_TRASPASOS] (
    AZT_OFICINA varchar(20) NOT NULL PRIMARY KEY,
    AZT_NOMBRE varchar(100),
    AZT_ZONA int,
    AZT_DIRECCION1 varchar(200),
    ofi_empresa varchar(10),
    id_localidad int,
    azt_orden_hoja_ruta int,
    azt_es_especial char(1)
)
GO
CREATE TABLE [dbo].[ETIQUETAS_GUIAS_ZONAS] (
    id_zona int NOT NULL PRIMARY KEY,
    estado varchar(10)
)
GO
-- Only these four columns: obtenerPropietarios unites SELECT * of it with a row of four values.
CREATE TABLE [dbo].[TRST_PROPIETARIOS] (
    p_cod int NOT NULL PRIMARY KEY,
    p_nombre varchar(100),
    estado varchar(10),
    pro_imprime_etiqueta char(1)
)
GO
CREATE TABLE [dbo].[TRST_VEHICULOS] (
    v_cod int NOT NULL PRIMARY KEY,
    v_placa varchar(10),
    p_cod int
)
GO
CREATE TABLE [dbo].[TRST_CHOFERES] (
    chf_cod varchar(20) NOT NULL PRIMARY KEY,
    p_cod int,
    chf_nombre varchar(100),
    cedula varchar(20)
)
GO
CREATE TABLE [dbo].[TRST_GUIA] (
    G_COD int IDENTITY(1,1) PRIMARY KEY,
    G_FECHA datetime,
    V_COD int,
    CHF_COD varchar(20),
    G_KMINICIAL int,
    G_KMFINAL int,
    G_OBS varchar(200),
    G_PLACA varchar(10),
    G_ESTADO char(1),
    tg_estado_apertura varchar(10),
    tg_usuario_apertura_cierre varchar(30),
    tg_ip_maquina_uso varchar(30),
    tg_fecha_apertura_cierre datetime
)
GO
CREATE TABLE [dbo].[TRST_GUIADET] (
    G_COD int NOT NULL,
    TRST_MOV varchar(20) NOT NULL,
    TRST_TRANSACCION varchar(5) NOT NULL,
    fecha_hora_ingreso datetime,
    impreso char(1),
    PRIMARY KEY (G_COD, TRST_MOV, TRST_TRANSACCION)
)
GO
CREATE TABLE [dbo].[TRST_DATOSRUTA] (
    codigo bigint NOT NULL PRIMARY KEY,
    numero_guia int,
    tipo varchar(10),
    fecha_hora datetime,
    propietario int,
    chofer varchar(20),
    cliente varchar(20),
    estado varchar(10)
)
GO
CREATE TABLE [dbo].[TRST_INGRESO_PDTR] (
    movimiento varchar(20) NOT NULL,
    tipo varchar(5) NOT NULL,
    PRIMARY KEY (movimiento, tipo)
)
GO
CREATE TABLE [dbo].[TRST_PAR_EstadoValijas] (
    ev_codigoEstadoV int NOT NULL PRIMARY KEY,
    ev_nombreEstadoV varchar(60),
    ev_estadoV varchar(10)
)
GO
CREATE TABLE [dbo].[trst_tipos] (
    nombre varchar(30) NOT NULL PRIMARY KEY,
    color varchar(20)
)
GO
CREATE TABLE [dbo].[tbl_novedades_cab] (
    codigo bigint NOT NULL PRIMARY KEY,
    fecha datetime,
    cliente varchar(20),
    p_cod int,
    chf_cod varchar(20)
)
GO
CREATE TABLE [dbo].[tbl_novedades_det] (
    codigo bigint NOT NULL,
    item int NOT NULL,
    novedad varchar(200),
    serie_factura varchar(30),
    PRIMARY KEY (codigo, item)
)
GO
CREATE TABLE [dbo].[PL_DevolucionFarmaciaRuta] (
    pdf_id_devolucion_farmacia int NOT NULL,
    pdf_id_devolucion int NOT NULL,
    pdf_id_oficina varchar(10),
    pdf_id_sucursal varchar(10),
    pdf_id_bodega varchar(10),
    pdf_id_causa varchar(10),
    pdf_id_tipo_movimiento varchar(10),
    pdf_estado_transporte varchar(20),
    pdf_num_guia int,
    pdf_cajas_retirados int,
    pdf_pacas_retirados int,
    pdf_bultos_retirados int,
    PRIMARY KEY (pdf_id_devolucion_farmacia, pdf_id_devolucion)
)
GO
CREATE TABLE [dbo].[PL_SolicitudDespacho] (
    psd_codigo varchar(20) NOT NULL,
    psd_tipo_documento varchar(5) NOT NULL,
    psd_tipo_solicitud char(1),
    psd_codigo_destino varchar(20),
    psd_nombre_destino varchar(100),
    psd_codigo_direccion int,
    psd_descripcion_direccion varchar(200),
    psd_ciudad varchar(60),
    psd_telefono varchar(30),
    psd_codigo_zona int,
    psd_nombre_zona varchar(60),
    psd_id_localidad int,
    psd_nombre_localidad varchar(100),
    psd_cajas int,
    psd_fundas int,
    psd_pacas int,
    psd_empresa varchar(10),
    psd_estado char(1),
    psd_estado_impresion char(1),
    psd_usuario_modifica varchar(30),
    psd_fecha_modifica datetime,
    PRIMARY KEY (psd_codigo, psd_tipo_documento)
)
GO
CREATE TABLE [dbo].[PL_GuiasEtiquetasImpresas] (
    gim_codigo bigint NOT NULL,
    gim_secuencial bigint NOT NULL,
    p_cod int NOT NULL,
    G_COD int NOT NULL,
    gim_numero_movimiento varchar(20) NOT NULL,
    gim_tipo_movimiento varchar(5) NOT NULL,
    gim_id_cliente varchar(20),
    gim_nombre_destino varchar(100),
    gim_direccion_destino varchar(200),
    gim_id_localidad int,
    gim_peso decimal(18,4),
    gim_Cajas int,
    gim_Fundas int,
    gim_Pacas int,
    gim_codigo_remitente varchar(30),
    gim_fecha_creacion datetime,
    gim_usuario_creacion varchar(30),
    gim_usuario_modifica varchar(30),
    PRIMARY KEY (gim_codigo, gim_secuencial, p_cod, G_COD, gim_numero_movimiento, gim_tipo_movimiento)
)
GO
CREATE TABLE [dbo].[PL_PAR_SecuencialEmpresaEnvio] (
    sec_codigo bigint NOT NULL,
    p_cod int NOT NULL,
    sec_fecha_inicio datetime,
    sec_fecha_fin datetime,
    sec_rango_inicial bigint,
    sec_rango_final bigint,
    sec_contador bigint,
    sec_numero_caracteres int,
    sec_minimo_disponible int,
    sec_numero_etiquetas int,
    sec_centro_costo_externo varchar(30),
    sec_estado char(1),
    PRIMARY KEY (sec_codigo, p_cod)
)
GO
CREATE TABLE [dbo].[PL_Agencia] (
    ag_codigo int NOT NULL PRIMARY KEY,
    ag_nombre varchar(100)
)
GO
CREATE TABLE [dbo].[PL_Destino] (
    des_codigo int NOT NULL PRIMARY KEY,
    des_nombre varchar(100),
    ag_codigo int
)
GO
CREATE TABLE [dbo].[PL_LocalidadDestino] (
    ld_id_localidad int NOT NULL,
    ld_id_destino int NOT NULL,
    ld_id_propietario int NOT NULL,
    ld_nombre_corto varchar(30),
    PRIMARY KEY (ld_id_localidad, ld_id_destino, ld_id_propietario)
)
GO
CREATE TABLE [pl].[tbl_AdministracionPacksCab] (
    tap_id int IDENTITY(1,1) PRIMARY KEY,
    tap_descripcion varchar(100),
    tap_estado_pack char(1)
)
GO
CREATE TABLE [pl].[tbl_AdministracionPacksDet] (
    tap_id int NOT NULL,
    tapd_codigo_contenedor varchar(30) NOT NULL,
    tapd_descripcion varchar(100),
    tapd_serie varchar(30),
    tapd_zona int,
    tapd_estado char(1),
    PRIMARY KEY (tap_id, tapd_codigo_contenedor)
)
GO
CREATE TABLE [pl].[tbl_AdministracionContenedores] (
    tac_id int NOT NULL PRIMARY KEY,
    tac_codigo_contenedor varchar(30),
    tac_descripcion varchar(100),
    tac_serie varchar(30),
    tac_estado_contenedor char(1)
)
GO
CREATE TABLE [pl].[tbl_AsignacionMovimientosPack] (
    tap_id int NOT NULL,
    tam_movimiento varchar(20) NOT NULL,
    tam_tipo varchar(5) NOT NULL,
    tam_idzona int,
    PRIMARY KEY (tap_id, tam_movimiento, tam_tipo)
)
GO
CREATE TABLE [pl].[tbl_ControlDespachoPacks] (
    tcd_codigo_pack int NOT NULL,
    tcd_semana varchar(10) NOT NULL,
    tcd_zona int NOT NULL,
    tcd_fecha_recibePack datetime,
    PRIMARY KEY (tcd_codigo_pack, tcd_semana, tcd_zona)
)
GO
CREATE TABLE [dbo].[PL_PAR_ArticulosGuiaManual] (
    pag_codigo_articulo int NOT NULL PRIMARY KEY,
    pag_nombre_articulo varchar(100),
    pag_estado char(1),
    pag_usuario_modifica varchar(30),
    pag_fecha_modifica datetime
)
GO
CREATE TABLE [dbo].[PL_HIS_ClienteEspecial] (
    ceh_id_codigo bigint NOT NULL,
    ceh_codigo_cliente varchar(20) NOT NULL,
    ceh_estado_anterior char(1),
    ceh_estado_actual char(1),
    ceh_usuario varchar(30),
    ceh_fecha datetime,
    PRIMARY KEY (ceh_id_codigo, ceh_codigo_cliente)
)
GO
CREATE TABLE [pl].[tbl_ParametrizacionClientesEspeciales] (
    pce_codigo int NOT NULL PRIMARY KEY,
    pce_codigo_cliente varchar(20),
    pce_parametrizacion varchar(100),
    pce_estado char(1)
)
GO
CREATE TABLE [pl].[tbl_DescripcionParametrizacionCE] (
    dpce_codigo int NOT NULL PRIMARY KEY,
    dpce_descripcion varchar(100),
    dpce_estado char(1)
)
GO
CREATE TABLE [dbo].[PL_TraspasosPedidosValidados] (
    ptp_codigo_movimiento varchar(20) NOT NULL,
    ptp_tipo_movimiento varchar(5) NOT NULL,
    ptp_usuario_validador varchar(30),
    ptp_fecha datetime,
    PRIMARY KEY (ptp_codigo_movimiento, ptp_tipo_movimiento)
)
GO
CREATE TABLE [pl].[tbl_TraspasosPedidosAuditados] (
    tpa_codigo_movimiento varchar(20) NOT NULL,
    tpa_tipo_movimiento varchar(5) NOT NULL,
    tpa_usuario varchar(30),
    tpa_fecha datetime,
    PRIMARY KEY (tpa_codigo_movimiento, tpa_tipo_movimiento)
)
GO
CREATE TABLE [dbo].[PL_PAR_ReposicionBapFormula] (
    ppr_codigo_formula bigint NOT NULL PRIMARY KEY,
    ppr_descripcion varchar(100),
    ppr_porcentaje decimal(18,4),
    ppr_estado char(1),
    ppr_usuario varchar(30)
)
GO
CREATE TABLE [dbo].[PL_PAR_PasillosEstantes] (
    ppr_codigo_formula bigint NOT NULL,
    pes_pasillo varchar(5) NOT NULL,
    pes_estante varchar(5) NOT NULL,
    PRIMARY KEY (ppr_codigo_formula, pes_pasillo, pes_estante)
)
GO
CREATE TABLE [dbo].[PL_PAR_MesesSeleccionados] (
    ppr_codigo_formula bigint NOT NULL,
    pme_mes_seleccionado int NOT NULL,
    pme_anio_seleccionado int NOT NULL,
    PRIMARY KEY (ppr_codigo_formula, pme_mes_seleccionado, pme_anio_seleccionado)
)
GO
CREATE TABLE [dbo].[PL_HIS_CalculoFormulaReposicion] (
    ppc_id_codigo bigint NOT NULL,
    ppc_codigo_producto varchar(20) NOT NULL,
    ppr_codigo_formula bigint,
    ppc_min int,
    ppc_max int,
    ppc_porcentaje decimal(18,4),
    PRIMARY KEY (ppc_id_codigo, ppc_codigo_producto)
)
GO
CREATE TABLE [pl].[tbl_OrdenamientoTraspasosArchivo] (
    ot_codigo_movimiento varchar(20) NOT NULL PRIMARY KEY,
    ot_orden int
)
GO
CREATE TABLE [pl].[tbl_PrioridadPorPasilloImpresion] (
    ppi_id int NOT NULL,
    ppi_id_bodega int NOT NULL,
    ppi_pasillos varchar(20) NOT NULL,
    ppi_prioridad int,
    PRIMARY KEY (ppi_id, ppi_id_bodega, ppi_pasillos)
)
GO
CREATE TABLE [dbo].[PL_PAR_PasillosBodegasBap] (
    pbb_pasillo varchar(5) NOT NULL PRIMARY KEY,
    pbb_etl varchar(5)
)
GO
CREATE TABLE [pl].[tbl_BodegaPasillo_Cab] (
    bp_id_bodega_alterna varchar(10) NOT NULL PRIMARY KEY,
    bp_descripcion_bodega varchar(100)
)
GO
CREATE TABLE [dbo].[PL_SolicitudExtraordinaria] (
    se_solicitud varchar(20) NOT NULL,
    se_codigo varchar(20) NOT NULL,
    se_descripcion varchar(150),
    se_cajas int,
    se_convertibilidad int,
    se_usuario_bap varchar(30),
    se_estado char(1),
    se_fecha_pedido datetime,
    PRIMARY KEY (se_solicitud, se_codigo)
)
GO
CREATE TABLE [dbo].[PL_AprovisionamientoPicking] (
    ap_mov_cab varchar(20) NOT NULL,
    ap_codigo varchar(20) NOT NULL,
    ap_estado_abast varchar(20),
    PRIMARY KEY (ap_mov_cab, ap_codigo)
)
GO
CREATE TABLE [dbo].[PL_AsignaListaSalida_tmp] (
    asl_codigo varchar(20),
    asl_ubicacion varchar(20),
    asl_cantidad int,
    asl_estado varchar(20)
)
GO
CREATE TABLE [dbo].[PL_PAR_operadoresAsignacionBodega] (
    oab_usuario varchar(30) NOT NULL PRIMARY KEY,
    oab_asignados int
)
GO
