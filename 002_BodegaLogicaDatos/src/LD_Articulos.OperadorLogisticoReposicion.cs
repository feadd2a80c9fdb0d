/*
 * Data-access routines for route guides, picking and replenishment settings in the warehouse
 * database, written as members of LD_Articulos on top of ADGenerico. Each public method builds SQL
 * text and assigns it to one of the inherited command fields (ComandoSelect, ComandoUpdate,
 * ComandoInsert, ComandoDelete) through CrearComando. It binds values with
 * agregarParametroConsulta and runs the command with Recuperar, EjecutarNoQuery or Grabar. Every
 * call reassigns those shared fields, and some also reassign Transaccion, so one instance serves
 * one operation at a time. Most write methods return "OK" or the exception message; most readers
 * turn failures into a fallback such as "SN|SN", null or an empty table, while
 * obtenerIncentivoPicking and the rep_Obtener readers let exceptions reach the caller. Only
 * guardarTRST_GUIA, cambiarEstadoPT and rep_GuardarParametrizacion open a transaction of their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using EasySoft.LogicaDatos;

namespace Bodega.LogicaDatos
{
    /// <summary>
    /// Clase LD_Articulos
    /// </summary>
    public partial class LD_Articulos : ADGenerico
    {
        /// <summary>
        /// Agrega un parámetro al comando indicado
        /// </summary>
        private void agregarParametroConsulta(IDbCommand comando, string nombre, object valor)
        {
            // CreateParameter lets the command's own provider build the parameter, so this helper
            // works with whatever IDbCommand CrearComando returns.
            IDbDataParameter parametro = comando.CreateParameter();
            parametro.ParameterName = nombre;
            // A null value becomes DBNull.Value because ADO.NET treats a parameter whose Value is
            // null as not supplied. Empty strings stay empty strings, so a DBNull cell turned into
            // text with ToString() arrives as "" rather than NULL.
            parametro.Value = valor ?? DBNull.Value;
            comando.Parameters.Add(parametro);
        }

        /// <summary>
        /// Método para actualizar el orden de los clientes
        /// </summary>
        /// <param name="dtClientes">tabla con el orden seteado</param>
        /// <returns>Cadena retornada OK si todo sale bien o el mensaje en caso de errores</returns>
        public string ordenGuiasHojaRuta_Localidad(DataTable dtClientes)
        {
            // Each row of dtClientes must carry ORDEN and CODIGO columns; a missing column throws
            // and the message is returned. No transaction is opened here, so this method does not
            // undo rows updated before a failing row.
            try
            {
                string sql = "";

                for (int i = 0; i < dtClientes.Rows.Count; i++)
                {
                    // The SQL text is the same for every row; only the bound values change. Both
                    // values are sent as text and converted by SQL Server to the column types.
                    sql = "update tbl_localidad set loc_orden_hoja_ruta=@orden where id=@codigo";
                    this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                    agregarParametroConsulta(this.ComandoUpdate, "@orden", dtClientes.Rows[i]["ORDEN"].ToString());
                    agregarParametroConsulta(this.ComandoUpdate, "@codigo", dtClientes.Rows[i]["CODIGO"].ToString());
                    this.EjecutarNoQuery(this.ComandoUpdate);
                }

                // "OK" is returned even when some CODIGO matched no locality, since the
                // affected-row count is not checked.
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Obtiene la información de la agencia a la que pertenece la localidad
        /// </summary>
        /// <param name="idLocalidad">id_localidad</param>
        /// <returns>Nombre de la Agencia y nombre del Destino</returns>
        public string obtenerAgenciaOpLogistico(string idLocalidad)
        {
            try
            {
                // The nested join form joins PL_Agencia to PL_Destino first and then attaches that
                // pair to the locality. A locality with no destination therefore still returns one
                // row, with both names null.
                string sql = "SELECT d.des_nombre,a.ag_nombre " +
                             "FROM dbo.tbl_localidad AS t WITH(NOLOCK) " +
                             " LEFT JOIN pl_Destino AS d WITH(NOLOCK)" +
                             "LEFT JOIN dbo.PL_Agencia AS a WITH(NOLOCK) " +
                             " ON d.ag_codigo=a.ag_codigo " +
                             "ON t.des_codigo=d.des_codigo " +
                             "WHERE t.id=@idLocalidad";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                agregarParametroConsulta(this.ComandoSelect, "@idLocalidad", idLocalidad);

                DataTable dtResultado = new DataTable();
                this.Recuperar(dtResultado);

                string res = "";
                if (dtResultado.Rows.Count > 0)
                {
                    // Only the first row is read. A null name becomes empty text, so a locality
                    // with neither destination nor agency yields "|", while "SN|SN" means the id
                    // matched no locality or the query failed.
                    res = dtResultado.Rows[0]["des_nombre"].ToString() + "|" +
                          dtResultado.Rows[0]["ag_nombre"].ToString();

                    return res;
                }
                else
                    return "SN|SN";
            }
            catch
            {
                return "SN|SN";
            }
        }

        /// <summary>
        /// Returns the localities linked to guide numGuia, one row per distinct locality and
        /// PL_LocalidadDestino combination. The table is empty when nothing matches and null when
        /// the query throws, so callers must test for null before reading Rows.
        /// </summary>
        public DataTable obtenerAgenciaOpLogisticoGuia(string numGuia)
        {
            try
            {
                // The WHERE test on ge.g_cod means only localities with a row for this guide in
                // PL_GuiasEtiquetasImpresas are returned, even though that table is left-joined.
                // Localities with no PL_LocalidadDestino row still appear, with null destination
                // columns, and DISTINCT folds repeated label rows together.
                string sql = @"select distinct loc.id, upper(loc.nombre) as nombrelocalidad, ld.ld_id_destino,ld_id_propietario,ld_nombre_corto
				from tbl_localidad loc with(nolock)
				left join PL_LocalidadDestino ld with(nolock) on
				loc.id = ld.ld_id_localidad
				left join PL_GuiasEtiquetasImpresas ge with(nolock) on
				loc.id = ge.gim_id_localidad
				where ge.g_cod =   @numGuia";
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                agregarParametroConsulta(this.ComandoSelect, "@numGuia", numGuia);

                DataTable dtResultado = new DataTable();
                this.Recuperar(dtResultado);

                return dtResultado;

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Método para obtener la información de la agencia a la que pertenece la localidad de cada movimiento
        /// </summary>
        /// <param name="NumMovimiento">Número de Movimiento</param>
        /// <param name="tipoMovimiento">Tipo de Movimiento</param>
        /// <returns>Id de la Localidad, Nombre de la Agencia y Nombre de la Localidad</returns>
        public string obtenerAgenciaOpLogistico(string NumMovimiento, string tipoMovimiento)
        {
            // Only the movement types TA, P, OC and EM have a query; any other tipoMovimiento
            // leaves sql empty. Every branch selects the same four columns (des_nombre, ag_nombre,
            // nombreLocalidad, id), so the row reading below is shared.
            try
            {
                string sql = "";
                switch (tipoMovimiento)
                {
                    // TA reads transfers from TRASPASOCAB. The inner join means a transfer whose
                    // TR_IDLOCALIDAD matches no locality returns no row, and therefore "SN|SN|SN".
                    case "TA":
                        sql = " SELECT ISNULL(d.des_nombre,'SN')AS des_nombre," +
                              "ISNULL(a.ag_nombre,'SN') AS ag_nombre,l.nombre AS nombreLocalidad,l.id " +
                              "FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) " +
                              " INNER JOIN dbo.tbl_localidad AS l WITH(NOLOCK) " +
                              "ON tc.TR_IDLOCALIDAD=l.id " +
                              "LEFT JOIN dbo.PL_Destino AS d WITH(NOLOCK) " +
                              " ON d.des_codigo=l.des_codigo " +
                              "LEFT JOIN dbo.PL_Agencia AS a WITH(NOLOCK) " +
                              "ON d.ag_codigo=a.ag_codigo " +
                              " WHERE TR_FOL=@NumMovimiento";
                        break;
                    // P reads orders from PEDIDO_CAB. Unlike TA and OC, a missing agency becomes
                    // an empty string here rather than 'SN'.
                    case "P":
                        sql = "SELECT ISNULL(p.des_nombre,'SN') AS des_nombre," +
                              "ISNULL(a.ag_nombre,'') AS ag_nombre,l.nombre AS nombreLocalidad,l.id " +
                              "FROM dbo.PEDIDO_CAB AS pc WITH(NOLOCK) " +
                              " INNER JOIN  dbo.tbl_localidad AS l WITH(NOLOCK) " +
                              "ON pc.P_IDLOCALIDAD=l.id " +
                              "LEFT JOIN dbo.PL_Destino AS p WITH(NOLOCK) " +
                              " ON l.des_codigo=p.des_codigo " +
                              "LEFT JOIN dbo.PL_Agencia AS a WITH(NOLOCK) " +
                              "ON p.ag_codigo = a.ag_codigo " +
                              " WHERE PC_COD=@NumMovimiento";
                        break;
                    // OC reads consumption orders through the EASY linked server. The order's cost
                    // centre gives an office, and ASIGNACION_ZONA_TRASPASOS maps that office to a
                    // locality. COLLATE Modern_Spanish_CI_AS lets office codes from the two
                    // databases be compared when their collations differ.
                    case "OC":
                        sql = "SELECT ISNULL(d.des_nombre,'SN') AS des_nombre," +
                              "ISNULL(a.ag_nombre,'SN') AS ag_nombre,l.nombre AS nombreLocalidad,l.id " +
                              "FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS o WITH(NOLOCK) " +
                              " INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS c WITH(NOLOCK) " +
                              "ON o.CENTRO_GESTION=c.ctcosto " +
                              " INNER JOIN dbo.ASIGNACION_ZONA_TRASPASOS AS z WITH(NOLOCK) " +
                              "ON z.AZT_OFICINA=c.oficina COLLATE Modern_Spanish_CI_AS " +
                              " LEFT JOIN dbo.tbl_localidad AS l WITH(NOLOCK) " +
                              "ON z.id_localidad=l.id " +
                              "LEFT JOIN dbo.PL_Destino AS d WITH(NOLOCK) " +
                              " ON l.des_codigo=d.des_codigo " +
                              "LEFT JOIN dbo.PL_Agencia AS a WITH(NOLOCK) " +
                              "ON d.ag_codigo=a.ag_codigo " +
                              " WHERE o.NUMERO_ORDEN=@NumMovimiento";
                        break;
                    // EM reads dispatch requests. The locality name comes from the request itself
                    // (psd_nombre_localidad), and the locality is left-joined, so a request with
                    // no matching locality still returns a row with an empty id.
                    case "EM":
                        sql = "SELECT ISNULL(p.des_nombre,'SN') AS des_nombre,"+
                              "ISNULL(a.ag_nombre,'') AS ag_nombre,sd.psd_nombre_localidad AS nombreLocalidad,l.id " +
                              " FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK)" +
                              "LEFT JOIN  dbo.tbl_localidad AS l WITH(NOLOCK) " +
                              "ON sd.psd_id_localidad=l.id " +
                              " LEFT JOIN dbo.PL_Destino AS p WITH(NOLOCK) " +
                              " ON l.des_codigo=p.des_codigo " +
                              " LEFT JOIN dbo.PL_Agencia AS a WITH(NOLOCK) " +
                              "ON p.ag_codigo = a.ag_codigo " +
                              " WHERE sd.psd_codigo=@NumMovimiento";
                        break;
                }
                // The movement number is bound as @NumMovimiento, the one placeholder every branch
                // uses.
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                agregarParametroConsulta(this.ComandoSelect, "@NumMovimiento", NumMovimiento);

                DataTable dtResultado = new DataTable();
                this.Recuperar(dtResultado);

                string res = "";
                if (dtResultado.Rows.Count > 0)
                {
                    // The result is ordered id|agency|locality name; des_nombre is selected but
                    // not placed in the string. Example: id 15, agency 'SN' and locality 'NORTE'
                    // give "15|SN|NORTE".
                    res = dtResultado.Rows[0]["id"].ToString() + "|" +
                          dtResultado.Rows[0]["ag_nombre"].ToString() + "|" +
                          dtResultado.Rows[0]["nombreLocalidad"].ToString();

                    return res;
                }
                else
                    return "SN|SN|SN";
            }
            catch
            {
                // Any exception collapses into the same "SN|SN|SN" used when no row is found, so
                // callers cannot tell the two cases apart.
                return "SN|SN|SN";
            }
        }

        /// <summary>
        /// Método para guardar los datos de las guías (hojas de ruta) en la tabla TRST_GUIA
        /// </summary>
        public string guardarTRST_GUIA(string G_FECHA, string V_COD, string CHF_COD,
                                       string G_KMINICIAL, string G_KMFINAL, string G_OBS,
                                       string G_PLACA, string G_ESTADO, string tg_estado_apertura,string tg_usuario_apertura_cierre)
        {
            string sql = "";
            // The transaction is created before the try block, so a failure while creating it is
            // thrown to the caller instead of being returned as text.
            this.Transaccion = this.CrearTransaccion();

            try
            {
                // SET LANGUAGE english runs in the same batch, so date text such as G_FECHA is
                // read with English date settings (month-day-year order) whatever the login's
                // default language is. Every value, the kilometre readings included, is sent as a
                // string and converted by SQL Server.
                sql = " SET LANGUAGE english " +
                      "INSERT INTO [TRST_GUIA] ([G_FECHA], [V_COD], [CHF_COD], " +
                      "[G_KMINICIAL], [G_KMFINAL], [G_OBS], [G_PLACA], " +
                      " [G_ESTADO],[tg_estado_apertura],[tg_usuario_apertura_cierre]) VALUES " +
                      "(@G_FECHA, @V_COD, @CHF_COD, @G_KMINICIAL, " +
                      "@G_KMFINAL, @G_OBS, @G_PLACA,@G_ESTADO ,@tg_estado_apertura,@tg_usuario_apertura_cierre ) ";

                this.ComandoInsert = this.CrearComando(sql, CommandType.Text);
                agregarParametroConsulta(this.ComandoInsert, "@G_FECHA", G_FECHA);
                agregarParametroConsulta(this.ComandoInsert, "@V_COD", V_COD);
                agregarParametroConsulta(this.ComandoInsert, "@CHF_COD", CHF_COD);
                agregarParametroConsulta(this.ComandoInsert, "@G_KMINICIAL", G_KMINICIAL);
                agregarParametroConsulta(this.ComandoInsert, "@G_KMFINAL", G_KMFINAL);
                agregarParametroConsulta(this.ComandoInsert, "@G_OBS", G_OBS);
                agregarParametroConsulta(this.ComandoInsert, "@G_PLACA", G_PLACA);
                agregarParametroConsulta(this.ComandoInsert, "@G_ESTADO", G_ESTADO);
                agregarParametroConsulta(this.ComandoInsert, "@tg_estado_apertura", tg_estado_apertura);
                agregarParametroConsulta(this.ComandoInsert, "@tg_usuario_apertura_cierre", tg_usuario_apertura_cierre);
                this.EjecutarNoQuery(this.ComandoInsert);
                // Commit follows the single insert. The catch rolls back only when a transaction
                // object exists and returns the message, so a failing insert reaches the caller as
                // text, not as an exception.
                this.Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Obtiene el reporte de las guías/hojas de ruta generadas en un rango de fechas dado
        /// </summary>
        /// <param name="codigoConductor">
        ///  codigoConductor: puede estar en blanco si no se que desea consultar por conductor
        ///  También puede venir el código del conductor seleccionado desde el formulario
        /// </param>
        /// <param name="estado">
        /// estado: puede estar en blanco si se quiere listar todas
        /// también puede venir:
        /// E: Estado Creada
        /// T: Estado Terminada
        /// C: Estado Cerrada
        /// </param>
        public DataTable obtenerReporteGuias(string codigoConductor, string estado, string fechaInicio, string fechaFin)
        {
            // A null codigoConductor or estado is not equal to "", so it adds its filter and binds
            // DBNull, which matches no row. Callers pass "" to skip a filter.
            try
            {
                string strFiltro = "";

                // strFiltro only ever holds fixed text naming @codigoConductor and @estado; the
                // caller's values travel as parameters bound further down. The checks here and the
                // checks before binding must therefore stay in step.
                if (codigoConductor != "")
                    strFiltro = " and ch.chf_cod=@codigoConductor";

                if (estado != "")
                    strFiltro = strFiltro + " and g.g_estado=@estado";

                // Five UNION ALL branches cover transfers whose type has origin PA or PF in
                // PL_PAR_AmbienteEmpresa, orders whose type has origin P, EM dispatch requests, OC
                // consumption orders from the EASY databases, and VF valija shipments with fixed
                // counts of 0, 1 and 0. Result column names come from the first branch, so the OC
                // branch's unaliased office columns come out as IdentificadorCliente and
                // NombreCliente, and the second branch's Paca comes out as Pacas. The CASE gives
                // NULL for any g_estado other than E, T or C.
                string sql = @" SET LANGUAGE english SELECT g.G_COD as HojaRuta,convert(varchar,g.G_FECHA,111) as fecha_creacion,convert(varchar,g.G_FECHA,108) as Hora_creacion, 
tc.id_bodega as IdentificadorCliente, tc.tr_nombodh as NombreCliente,gd.trst_mov as N_Movimiento, gd.trst_transaccion as Tipo, tc.id_zona as Zona,z.z_desc as NombreZona, 
ch.cedula,ch.chf_nombre as conductor, case when g.g_estado='E' then 'ABIERTA'	when g.g_estado='T' then 'TERMINADA' when g.g_estado='C' then 'CERRADA' end estado_guia, 
g.tg_estado_apertura,g.tg_usuario_apertura_cierre,g.tg_ip_maquina_uso, 
g.tg_fecha_apertura_cierre  ,tc.TR_CAJA as Cajas, tc.TR_FUNDA as Fundas, tc.TR_PACA as Pacas 
FROM dbo.TRST_GUIA AS g WITH(NOLOCK)

inner join trst_guiadet as gd with(nolock)  
on g.g_cod=gd.g_cod  

inner join traspasocab as tc with(nolock)
on gd.trst_mov=tc.tr_fol and gd.trst_transaccion=tc.tr_tipomov

inner join Zona as z on tc.id_zona=z.id_zona 
inner join trst_choferes as ch with(nolock)
on g.chf_cod=ch.chf_cod 

WHERE gd.trst_transaccion in(select parm_tipo_movimiento from 
[dbo].[PL_PAR_AmbienteEmpresa] as a with(nolock)
where parm_tipo_origen in('PA','PF')) 
and g.G_FECHA BETWEEN @fechaInicio AND @fechaFin 
@filtro 

union all 

SELECT g.G_COD as HojaRuta,convert(varchar,g.G_FECHA,111) as fecha_creacion,convert(varchar,g.G_FECHA,108) as Hora_creacion,pc.cod_cli as IdentificadorCliente, c.Cli_razon as NombreCliente, 
gd.trst_mov as N_Movimiento, gd.trst_transaccion as Tipo, pc.p_zona as Zona,z.z_desc as NombreZona,ch.cedula,ch.chf_nombre as conductor,case 
	when g.g_estado='E' then 'ABIERTA'
	when g.g_estado='T' then 
 'TERMINADA'
	when g.g_estado='C' then 'CERRADA' end estado_guia,
 g.tg_estado_apertura,g.tg_usuario_apertura_cierre,g.tg_ip_maquina_uso, 
g.tg_fecha_apertura_cierre  , pc.PC_NCAJAS as Cajas, pc.PC_NFUNDAS as Fundas, pc.PC_NPACAS as Paca 
FROM dbo.TRST_GUIA AS g WITH(NOLOCK)

inner join trst_guiadet as gd with(nolock)  
on g.g_cod=gd.g_cod 

inner join Pedido_cab as pc with(nolock)
on gd.trst_mov=pc.pc_cod and gd.trst_transaccion in(select parm_tipo_movimiento from 
[dbo].[PL_PAR_AmbienteEmpresa]where parm_tipo_origen in('P'))
inner join cliente as c with(nolock) on pc.cod_cli=c.cod_cli
inner join Zona as z on pc.p_zona=z.id_zona
inner join trst_choferes as ch with(nolock)
on g.chf_cod=ch.chf_cod 

WHERE g.G_FECHA BETWEEN @fechaInicio AND @fechaFin 
@filtro
union all 

SELECT g.G_COD as HojaRuta,convert(varchar,g.G_FECHA,111) as fecha_creacion,convert(varchar,g.G_FECHA,108) as Hora_creacion,s.psd_codigo_destino as IdentificadorCliente, s.psd_nombre_destino as NombreCliente, 
gd.trst_mov as N_Movimiento, gd.trst_transaccion as Tipo, s.psd_codigo_zona as Zona,s.psd_nombre_zona as NombreZona, ch.cedula,ch.chf_nombre as conductor, 
case
	when g.g_estado='E' then 'ABIERTA'
	when g.g_estado='T' then 'TERMINADA'
	when g.g_estado='C' then 'CERRADA' end estado_guia,
g.tg_estado_apertura,g.tg_usuario_apertura_cierre,
 g.tg_ip_maquina_uso,
g.tg_fecha_apertura_cierre  , 
 s.psd_cajas as Cajas, s.psd_fundas as Fundas, s.psd_pacas as Pacas 
FROM dbo.TRST_GUIA AS g WITH(NOLOCK)

inner join trst_guiadet as gd with(nolock)  
on g.g_cod=gd.g_cod 

inner join PL_SolicitudDespacho as s with(nolock)
on gd.trst_mov=s.psd_codigo and gd.trst_transaccion in('EM')
inner join trst_choferes as ch with(nolock)
on g.chf_cod=ch.chf_cod 

WHERE g.G_FECHA BETWEEN @fechaInicio AND @fechaFin 
@filtro

union all 

SELECT g.G_COD as HojaRuta,convert(varchar,g.G_FECHA,111) as fecha_creacion,convert(varchar,g.G_FECHA,108) as Hora_creacion,ct.oficina collate Modern_Spanish_CI_AS 
 , o.nombre_oficina  collate Modern_Spanish_CI_AS, 
 gd.trst_mov as N_Movimiento, gd.trst_transaccion as Tipo, o.zona as Zona,z.z_desc as NombreZona,ch.cedula,ch.chf_nombre as conductor,case
	when g.g_estado='E' then
	'ABIERTA'
	when g.g_estado='T' then 
 'TERMINADA'
	when g.g_estado='C' then
	'CERRADA' end estado_guia,
g.tg_estado_apertura,g.tg_usuario_apertura_cierre,
 g.tg_ip_maquina_uso,
g.tg_fecha_apertura_cierre  , o.cajas as Cajas, o.fundas as Fundas, o.pacas as Pacas 
FROM dbo.TRST_GUIA AS g WITH(NOLOCK)

inner join trst_guiadet as gd with(nolock)  
on g.g_cod=gd.g_cod 

inner join easy.easygestionempresarial.dbo.TBL_ORDENCONSUMO as o with(nolock)
on gd.trst_mov=o.numero_orden and gd.trst_transaccion in('OC')

inner join easy.easycontabilidad.dbo.ctcosto as ct with(nolock)
on o.centro_gestion=ct.ctcosto
inner join Zona as z on o.zona=z.id_zona
inner join trst_choferes as ch with(nolock)
on g.chf_cod=ch.chf_cod 

WHERE g.G_FECHA BETWEEN @fechaInicio AND @fechaFin
@filtro 

union all 

SELECT g.G_COD as HojaRuta,convert(varchar,g.G_FECHA,111) as fecha_creacion,convert(varchar,g.G_FECHA,108) as Hora_creacion,
 o.AZT_OFICINA as IdentificadorCliente, o.AZT_NOMBRE as NombreCliente,gd.trst_mov as N_Movimiento, gd.trst_transaccion as Tipo, 
 o.AZT_ZONA as Zona,z.z_desc NombreZona,
 ch.cedula,ch.chf_nombre as conductor,
 case 
	when g.g_estado='E' then 'ABIERTA'
	when g.g_estado='T' then 'TERMINADA'
	when g.g_estado='C' then 'CERRADA' end estado_guia,
g.tg_estado_apertura,g.tg_usuario_apertura_cierre,
 g.tg_ip_maquina_uso,	
g.tg_fecha_apertura_cierre ,0 as Cajas, 1 as Fundas, 0 as Pacas  FROM dbo.TRST_GUIA AS g WITH(NOLOCK) 
inner join trst_guiadet gd on g.g_cod= gd.G_COD 
inner join control_trst c on gd.trst_mov = c.trst_mov and gd.trst_transaccion = c.trst_transaccion and c.trst_transaccion = 'VF' 
inner join farmaControlValijas.dbo.tbl_envio_valija ev on ev.id_envio_valija = c.trst_mov and c.trst_transaccion = 'VF' 
inner join farmaControlValijas.dbo.tbl_valija v on v.id_valija = ev.id_valija 
inner join ASIGNACION_ZONA_TRASPASOS o on v.id_farmacia = o.AZT_OFICINA 
inner join ZONA z on o.AZT_ZONA  = z.ID_ZONA 
inner join trst_choferes as ch with(nolock)
on g.chf_cod=ch.chf_cod 
WHERE g.G_FECHA BETWEEN @fechaInicio AND @fechaFin @filtro ";

                // Every branch ends with @filtro, and Replace substitutes all five occurrences at
                // once, so a driver or state filter applies to each branch. When both filters are
                // blank the placeholder simply disappears. Example: codigoConductor "12" with
                // estado "" puts " and ch.chf_cod=@codigoConductor" in all five places.
                sql = sql.Replace("@filtro", strFiltro);

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                // Both dates are bound as text and parsed under SET LANGUAGE english. BETWEEN
                // includes both ends, so an end value without a time part means midnight and
                // leaves out guides created later that day.
                agregarParametroConsulta(this.ComandoSelect, "@fechaInicio", fechaInicio);
                agregarParametroConsulta(this.ComandoSelect, "@fechaFin", fechaFin);

                // Parameters are bound only when their fragment was added to strFiltro, mirroring
                // the checks above.
                if (codigoConductor != "")
                    agregarParametroConsulta(this.ComandoSelect, "@codigoConductor", codigoConductor);

                if (estado != "")
                    agregarParametroConsulta(this.ComandoSelect, "@estado", estado);

                DataTable dtResultado = new DataTable();
                this.Recuperar(dtResultado);

                return dtResultado;
            }
            catch (Exception)
            {
                // A failure returns null rather than an empty table, so callers must check for
                // null.
                return null;
            }
        }

        /// <summary>
        /// Metodo para actualizar el estado del Traspaso/Pedido a Cerrado
        /// </summary>
        /// <param name="dtTras_Pedidos">tabla pasada con lista de numeros de Traspasos/Pedidos</param>
        /// <returns>OK si todo salio bien y el mensaje si no</returns>
        public string actualizarEstado(DataTable dtTras_Pedidos)
        {
            // Each row needs Numero and tipo columns. Rows of type P close an order, and every
            // other type, blank included, is treated as a transfer whose TR_TIPOMOV must equal
            // tipo. No transaction is opened here, so on a failure the rows this method already
            // updated stay updated and the message is returned.
            try
            {
                string sql = "";

                for (int i = 0; i < dtTras_Pedidos.Rows.Count; i++)
                {
                    if (dtTras_Pedidos.Rows[i]["tipo"].ToString() == "P")
                    {
                        // Only orders still in state A move to C, so repeating the call on the
                        // same rows changes nothing more.
                        sql = "UPDATE pedido_cab SET estado='C' " +
                              "WHERE pc_cod=@numero"
                              + " and estado='A'";
                    }
                    else
                    {
                        // A transfer closes only while it is still A and unconfirmed (TR_ESTCONF =
                        // 'N'). A confirmed or already closed transfer is left as it is, without
                        // any error.
                        sql = "UPDATE dbo.TRASPASOCAB SET tr_estado='C' " +
                             "WHERE  tr_fol=@numero"
                             + " AND TR_ESTADO='A' AND TR_ESTCONF='N' " +
                             "AND TR_TIPOMOV=@tipo";
                    }

                    this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                    agregarParametroConsulta(this.ComandoUpdate, "@numero", dtTras_Pedidos.Rows[i]["Numero"].ToString());
                    // @tipo is bound on both paths; the order UPDATE text does not use it.
                    agregarParametroConsulta(this.ComandoUpdate, "@tipo", dtTras_Pedidos.Rows[i]["tipo"].ToString());
                    this.EjecutarNoQuery(this.ComandoUpdate);
                }

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Metodo para retrasar el proceso y cambiar de estado a los movimientos del picking teniendo
        /// en cuenta la indormaciòn de la tabla tablePicking
        /// </summary>
        /// <param name="dtTablePicking">Tabla de los movimientos a cambiarles el estado para que se active de nuevo el picking</param>
        /// <returns>string con el resultado de la transacción (OK o mensajes de error)</returns>
        public string cambiarEstadoPT(DataTable dtTablePicking)
        {
            string sql = "";
            string sql2 = "";
            // The whole batch runs in one transaction created before the try. The single Commit
            // after the loop covers every row, and any exception calls Rollback and returns the
            // message.
            this.Transaccion = this.CrearTransaccion();

            try
            {
                for (int i = 0; i < dtTablePicking.Rows.Count; i++)
                {
                    // Each P_TIPO is tested with a separate if. Only P, TA and OC are handled; a
                    // row of any other type is skipped without error.
                    if (dtTablePicking.Rows[i]["P_TIPO"].ToString() == "P")
                    {
                        sql = "UPDATE dbo.PEDIDO_CAB SET ESTADO='A' " +
                              " WHERE PC_COD=@fol" +
                              " and ESTADO='C' and ESTADOCONF='N'";

                        sql2 = "DELETE FROM dbo.PICKING " +
                              "WHERE P_FOL IN(@fol) and P_TIPO='P'";

                        // For an order, its PICKING rows are deleted first, and then the header
                        // returns from C to A, but only while ESTADOCONF is 'N'. The delete does
                        // not depend on the header's state, so the picking rows are removed even
                        // when the header is not reopened.
                        this.ComandoDelete = this.CrearComando(sql2, CommandType.Text);
                        agregarParametroConsulta(this.ComandoDelete, "@fol", dtTablePicking.Rows[i]["P_FOL"].ToString());
                        this.EjecutarNoQuery(this.ComandoDelete);

                        this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                        agregarParametroConsulta(this.ComandoUpdate, "@fol", dtTablePicking.Rows[i]["P_FOL"].ToString());
                        this.EjecutarNoQuery(this.ComandoUpdate);
                    }
                    if (dtTablePicking.Rows[i]["P_TIPO"].ToString() == "TA")
                    {
                        // Transfers follow the same delete-then-reopen order. Both TR_TIPOMOV and
                        // the PICKING P_TIPO are matched to the row's type, which is always TA in
                        // this branch.
                        sql = "UPDATE dbo.TRASPASOCAB SET tr_estado='A' " +
                               " WHERE TR_FOL=@fol" +
                               " and tr_estado='C' and TR_ESTCONF='N' and TR_TIPOMOV=@tipo";

                        sql2 = "DELETE FROM dbo.PICKING " +
                                "WHERE P_FOL IN(@fol) and P_TIPO=@tipo";

                        this.ComandoDelete = this.CrearComando(sql2, CommandType.Text);
                        agregarParametroConsulta(this.ComandoDelete, "@fol", dtTablePicking.Rows[i]["P_FOL"].ToString());
                        agregarParametroConsulta(this.ComandoDelete, "@tipo", dtTablePicking.Rows[i]["P_TIPO"].ToString());
                        this.EjecutarNoQuery(this.ComandoDelete);

                        this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                        agregarParametroConsulta(this.ComandoUpdate, "@fol", dtTablePicking.Rows[i]["P_FOL"].ToString());
                        agregarParametroConsulta(this.ComandoUpdate, "@tipo", dtTablePicking.Rows[i]["P_TIPO"].ToString());
                        this.EjecutarNoQuery(this.ComandoUpdate);
                    }
                    if (dtTablePicking.Rows[i]["P_TIPO"].ToString() == "OC")
                    {
                        // Consumption orders are reopened in pl.tbl_ordenconsumoCab by moving
                        // oco_IMPRESO from C back to A, and only while oco_ESTADO is 'N'.
                        sql = "UPDATE [pl].[tbl_ordenconsumoCab] SET oco_IMPRESO='A' " +
                               " WHERE oco_NUMERO_ORDEN=@fol" +
                               " and oco_IMPRESO='C' and oco_ESTADO='N'";

                        sql2 = "DELETE FROM dbo.PICKING " +
                                "WHERE P_FOL IN(@fol) and P_TIPO='OC'";

                        this.ComandoDelete = this.CrearComando(sql2, CommandType.Text);
                        agregarParametroConsulta(this.ComandoDelete, "@fol", dtTablePicking.Rows[i]["P_FOL"].ToString());
                        this.EjecutarNoQuery(this.ComandoDelete);

                        this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                        agregarParametroConsulta(this.ComandoUpdate, "@fol", dtTablePicking.Rows[i]["P_FOL"].ToString());
                        this.EjecutarNoQuery(this.ComandoUpdate);
                    }
                }
                this.Transaccion.Commit();
                return "OK";
            }

            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }

        }

        /// <summary>
        /// Metodo para actualizar el orden en la tabla de localidades
        /// </summary>
        /// <param name="id_Zona">id de la zona</param>
        /// <param name="hora">hora de la localidad</param>
        public string loc_ActualizarOrdenPicking(string id_Zona, string hora)
        {
            // Two separate commands run without a transaction. First every locality of the zone
            // gets the same picking hour, then all active localities are renumbered. If the second
            // step fails, the new hours stay saved and the message is returned.
            try
            {
                string sql = "";
                sql = "update dbo.tbl_localidad set hora_picking=@hora " +
                      " WHERE id_zona=@idZona";

                this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                agregarParametroConsulta(this.ComandoUpdate, "@hora", hora);
                agregarParametroConsulta(this.ComandoUpdate, "@idZona", id_Zona);
                this.EjecutarNoQuery(this.ComandoUpdate);

                // The derived table F numbers each distinct hora_picking among ACTIVO localities
                // in ascending order, and the join on the hour gives every active locality that
                // number, so localities sharing an hour share a position. Example: active hours
                // 07:00, 07:00 and 09:30 produce positions 1, 1 and 2. A null hora_picking never
                // satisfies the equality join, so that locality keeps its previous
                // loc_orden_picking. The numbering comes from ROW_NUMBER's own ORDER BY, not from
                // the ORDER BY inside F.
                sql = " update tbl_localidad set loc_orden_picking=F.Number " +
                           "from " +
                           " (select top 100 percent ROW_NUMBER() " +
                           "OVER(PARTITION BY estado " +
                               " ORDER BY hora_picking asc) " +
                               " AS 'Number',hora_picking from tbl_localidad where estado='ACTIVO' " +
                           " group by hora_picking,estado order by hora_picking " +
                           " ) F inner join tbl_localidad t " +
                           " on F.hora_picking=t.hora_picking where estado='ACTIVO' ";

                this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                this.EjecutarNoQuery(this.ComandoUpdate);

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }

        /// <summary>
        /// Metodo para actualizar el orden en la tabla de localidades
        /// </summary>
        public string loc_ActualizarOrdenPicking()
        {
            // Runs only the renumbering statement of the two-argument overload and leaves
            // hora_picking untouched; positions are assigned as described there.
            try
            {
                string sql = "";

                sql = " update tbl_localidad set loc_orden_picking=F.Number " +
                           "from " +
                           " (select top 100 percent ROW_NUMBER() " +
                           "OVER(PARTITION BY estado " +
                               " ORDER BY hora_picking asc) " +
                               " AS 'Number',hora_picking from tbl_localidad where estado='ACTIVO' " +
                           " group by hora_picking,estado order by hora_picking " +
                           " ) F inner join tbl_localidad t " +
                           " on F.hora_picking=t.hora_picking where estado='ACTIVO' ";

                this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                this.EjecutarNoQuery(this.ComandoUpdate);

                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }


        /// <summary>
        /// Metodo para obtener la estructura de la tabla pasada
        /// </summary>
        /// <param name="nombreTabla">Nombre de la tabla a obtener estructura</param>
        /// <returns>Tabla con la estructura</returns>
        public DataTable obtenerEstructuraTabla(string nombreTabla)
        {

            try
            {
                // OBJECT_ID is queried first with the name as a parameter. If the name resolves to
                // no object, an empty table with no columns is returned before any text is
                // concatenated.
                this.ComandoSelect = this.CrearComando("SELECT OBJECT_ID(@nombreTabla) AS id_objeto", CommandType.Text);
                agregarParametroConsulta(this.ComandoSelect, "@nombreTabla", nombreTabla);
                DataTable dtObjeto = new DataTable();
                this.Recuperar(dtObjeto);
                if (dtObjeto.Rows.Count == 0 || dtObjeto.Rows[0][0] == DBNull.Value)
                    return new DataTable();

                // A table name cannot be bound as a parameter, so it is placed into the text. TOP
                // 0 returns no rows, so the filled DataTable carries only the column layout, under
                // the name nombreTabla.
                string sql = "SELECT TOP 0 * FROM " + nombreTabla;
                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                DataTable dtEstructura = new DataTable(nombreTabla);
                this.Recuperar(dtEstructura);
                return dtEstructura;
            }
            catch 
            {
                // Any failure also yields an empty table with no columns, which callers cannot
                // tell apart from a name that resolves to no object.
                return new DataTable();
            }
        }

        /// <summary>
        /// Método que permite actualizar el estado si el movimiento está usándose o no
        /// si el estado es Abierto [A], busca la última máquina que lo abrió /
        /// si es diferente máquina no se actualizará y devolvera el mensaje con el usuario /
        /// que mantiene el documento en uso.
        /// </summary>
        public string actualizarEstadoAperturaMovimiento(string usuario,string ip_maquina,string estado,string numeroMovimiento,string tipoMovimiento)
        {
            try
            {
                string resultado = "";
                // All picking rows of the movement are read, but only the first row's
                // pkg_estado_apertura, pkg_ip_maquina and pkg_usuario_apertura decide the outcome.
                // The UPDATE then writes every row matching the number and type.
                string sql = "select * from picking as p with(nolock) where P_FOL=@numeroMovimiento and P_TIPO=@tipoMovimiento";
                this.ComandoSelect = this.CrearComando(sql,CommandType.Text);
                agregarParametroConsulta(this.ComandoSelect, "@numeroMovimiento", numeroMovimiento);
                agregarParametroConsulta(this.ComandoSelect, "@tipoMovimiento", tipoMovimiento);

                DataTable dtRes = new DataTable();
                this.Recuperar(dtRes);

                // When there is no picking row for the number and type, the method returns "El
                // movimiento no existe." and updates nothing.
                if (dtRes != null && dtRes.Rows.Count > 0)
                {
                    // A closing request (C) is accepted from any machine and records the closing
                    // machine and user.
                    if (estado == "C")
                    {
                        sql = "update picking set pkg_estado_apertura=@estado,pkg_ip_maquina=@ip_maquina,pkg_usuario_apertura=@usuario where P_FOL=@numeroMovimiento and P_TIPO=@tipoMovimiento";
                        this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                        agregarParametroConsulta(this.ComandoUpdate, "@estado", estado);
                        agregarParametroConsulta(this.ComandoUpdate, "@ip_maquina", ip_maquina);
                        agregarParametroConsulta(this.ComandoUpdate, "@usuario", usuario);
                        agregarParametroConsulta(this.ComandoUpdate, "@numeroMovimiento", numeroMovimiento);
                        agregarParametroConsulta(this.ComandoUpdate, "@tipoMovimiento", tipoMovimiento);
                        this.EjecutarNoQuery(this.ComandoUpdate);
                        return "OK";
                    }
                    else if (dtRes.Rows[0]["pkg_estado_apertura"].ToString() != "A" ||
                             dtRes.Rows[0]["pkg_ip_maquina"].ToString() == ip_maquina)
                    {
                        // Any other state is written when the stored state is not A, or when the
                        // movement is open on the same ip_maquina. Example: stored A on machine
                        // M1; a request from M1 succeeds, a request from M2 gets the message
                        // naming M1 and its user, and a C request from M2 still succeeds through
                        // the branch above.
                        sql = "update picking set pkg_estado_apertura=@estado,pkg_ip_maquina=@ip_maquina,pkg_usuario_apertura=@usuario where P_FOL=@numeroMovimiento and P_TIPO=@tipoMovimiento";
                        this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                        agregarParametroConsulta(this.ComandoUpdate, "@estado", estado);
                        agregarParametroConsulta(this.ComandoUpdate, "@ip_maquina", ip_maquina);
                        agregarParametroConsulta(this.ComandoUpdate, "@usuario", usuario);
                        agregarParametroConsulta(this.ComandoUpdate, "@numeroMovimiento", numeroMovimiento);
                        agregarParametroConsulta(this.ComandoUpdate, "@tipoMovimiento", tipoMovimiento);
                        this.EjecutarNoQuery(this.ComandoUpdate);
                        return "OK";
                    }
                    else
                    {
                        // A rejected request leaves the picking rows unchanged and returns this
                        // text, which starts with a space, instead of "OK".
                        resultado = " El movimiento ya se encuentra abierto en la máquina " 
                            + dtRes.Rows[0]["pkg_ip_maquina"].ToString() + " del usuario " +
                            dtRes.Rows[0]["pkg_usuario_apertura"].ToString();
                    }
                }
                else
                    resultado ="El movimiento no existe.";

                return resultado;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Obtiene la información de incentivo de Cabecera del Movimiento si existe, si
        /// no le han parametrizado incentivo al movimiento se devuelve la estructura
        /// de la Tabla PL_INCENTIVOSPICKING
        /// </summary>
        /// <param name="nMovimiento">Número del Movimiento a Consultar si no existe parametrizado incentivo pa ese movimiento, se devolverá la estructura</param>
        /// <param name="tipoMovimiento">Tipo de Movimiento a consultar si no existe parametrizado incentivo pa ese movimiento, se devolverá la estructura</param>
        /// <returns>Información de Incentivo</returns>
        public DataTable obtenerIncentivoPicking(string nMovimiento,string tipoMovimiento)
        {
            // There is no try/catch here, so database errors reach the caller.
            string sql = "";
            // When either argument is "", TOP 0 returns just the column layout of
            // PL_INCENTIVOSPICKING, so the caller always gets a table with the right columns. A
            // null argument does not count as blank here: it takes the filtered query, binds
            // DBNull and returns no rows.
            if (nMovimiento != "" && tipoMovimiento !="")
            {
                sql = "SELECT * FROM PL_INCENTIVOSPICKING (nolock) WHERE "+
                    " pip_numero_movimiento=@nMovimiento AND pip_tipo_movimiento=@tipoMovimiento";
            }
            else
            {
                sql = "SELECT TOP 0 * FROM PL_INCENTIVOSPICKING(NOLOCK)";
            }

            this.ComandoSelect = this.CrearComando(sql,CommandType.Text);

            // Parameters are bound under the same test that chose the filtered query, because the
            // TOP 0 text has no placeholders.
            if (nMovimiento != "" && tipoMovimiento != "")
            {
                agregarParametroConsulta(this.ComandoSelect, "@nMovimiento", nMovimiento);
                agregarParametroConsulta(this.ComandoSelect, "@tipoMovimiento", tipoMovimiento);
            }

            DataTable dtResultado = new DataTable("PL_INCENTIVOSPICKING");
            this.Recuperar(dtResultado);
            return dtResultado;
        }

        /// <summary>
        /// Returns the distinct first characters of UBICACION.ub_detal, skipping rows whose value
        /// is exactly 'UB-TEMP', plus the literal entries VARIOS and VARIOS1. DISTINCT applies only
        /// to the first SELECT, while ORDER BY sorts the combined rows. Exceptions are not caught.
        /// </summary>
        public List<string> rep_ObtenerPasillos()
        {
            string sql = "SELECT DISTINCT SUBSTRING(ub_detal, 1, 1) AS Pasillo FROM dbo.UBICACION(NOLOCK)   WHERE ub_detal NOT IN('UB-TEMP') union all select 'VARIOS' as Pasillo  union all select 'VARIOS1' as Pasillo ORDER BY Pasillo";
            DataTable dtResultado = new DataTable();

            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(dtResultado);

            // Rows are copied in query order; an empty result gives an empty list, never null.
            if (dtResultado != null && dtResultado.Rows.Count > 0)
            {
                List<string> lista = new List<string>();

                for (int i = 0; i < dtResultado.Rows.Count; i++)
                {
                    lista.Add(dtResultado.Rows[i]["Pasillo"].ToString());
                }

                return lista;
            }
            else
                return new List<string>();
        }

        /// <summary>
        /// Same pasillo list as rep_ObtenerPasillos, without the VARIOS and VARIOS1 entries;
        /// exceptions are not caught.
        /// </summary>
        public List<string> rep_ObtenerPasillos1()
        {
            string sql = "SELECT DISTINCT SUBSTRING(ub_detal,1,1) AS Pasillo FROM dbo.UBICACION(NOLOCK)  WHERE ub_detal NOT IN('UB-TEMP') ORDER BY Pasillo";
            DataTable dtResultado = new DataTable();

            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            this.Recuperar(dtResultado);

            if (dtResultado != null && dtResultado.Rows.Count > 0)
            {
                List<string> lista = new List<string>();

                for (int i = 0; i < dtResultado.Rows.Count; i++)
                {
                    lista.Add(dtResultado.Rows[i]["Pasillo"].ToString());
                }

                return lista;
            }
            else
                return new List<string>();
        }

        /// <summary>
        /// Returns the distinct estantes, taken as characters 3 and 4 of ub_detal, for locations
        /// whose first character is one of the given pasillos. Exceptions are not caught.
        /// </summary>
        public List<string> rep_ObtenerEstantes(string pasillos)
        {
            List<string> valoresPasillo = new List<string>();
            // pasillos is a comma-separated list whose items may be quoted SQL-style, and null
            // counts as empty. Each item is trimmed, blank items are dropped, one pair of
            // surrounding single quotes is removed and doubled quotes are collapsed. Example:
            // "'A', B,,'C''D'" gives A, B and C'D.
            foreach (string elemento in (pasillos ?? "").Split(','))
            {
                string valor = elemento.Trim();
                if (valor.Length == 0)
                    continue;
                if (valor.Length >= 2 && valor.StartsWith("'") && valor.EndsWith("'"))
                    valor = valor.Substring(1, valor.Length - 2).Replace("''", "'");
                valoresPasillo.Add(valor);
            }

            // One numbered parameter per value (@pasillo0, @pasillo1, ...) is written into the IN
            // list, so the values never enter the SQL text. Names and values are paired by index
            // in the binding loop.
            List<string> nombresParametro = new List<string>();
            for (int j = 0; j < valoresPasillo.Count; j++)
            {
                nombresParametro.Add("@pasillo" + j.ToString());
            }

            string sql = "SELECT DISTINCT SUBSTRING(ub_detal,3,2) AS Estante FROM  dbo.UBICACION(NOLOCK)  WHERE SUBSTRING(ub_detal,1,1)IN(" + string.Join(",", nombresParametro) + ")ORDER BY estante";
            DataTable dtResultado = new DataTable();

            this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
            for (int j = 0; j < valoresPasillo.Count; j++)
            {
                agregarParametroConsulta(this.ComandoSelect, nombresParametro[j], valoresPasillo[j]);
            }
            this.Recuperar(dtResultado);

            if (dtResultado != null && dtResultado.Rows.Count > 0)
            {
                List<string> lista = new List<string>();

                for (int i = 0; i < dtResultado.Rows.Count; i++)
                {
                    lista.Add(dtResultado.Rows[i]["Estante"].ToString());
                }

                return lista;
            }
            else
                return new List<string>();
        }

        /// <summary>
        /// Saves one replenishment formula, its pasillo/estante rows and its selected months under
        /// a new code taken from CONTADORES, all inside one transaction created before the try.
        /// </summary>
        public string rep_GuardarParametrizacion(DataTable dtPL_PAR_ReposicionBapFormula, DataTable dtPL_PAR_PasillosEstantes,
            DataTable dtPL_PAR_MesesSeleccionados)
        {
            string sql = "";
            this.Transaccion = this.CrearTransaccion();

            try
            {
                #region Inserciones
                //obtener el consecutivo de codigo de formula
                DataTable dtNFormula = new DataTable();
                // Reads the counter row for PL_PAR_ReposicionBapFormula. If there is none, the
                // method throws into its own catch, which rolls back and returns the message.
                sql = "select * from CONTADORES where NombreTabla = 'PL_PAR_ReposicionBapFormula'";

                this.ComandoSelect = this.CrearComando(sql, CommandType.Text);
                this.Recuperar(dtNFormula);

                if (dtNFormula.Rows.Count == 0)
                    throw new Exception("No se ha encontrado el contador para la tabla PL_PAR_ReposicionBapFormula");

                // The current counter value becomes this formula's code. Only the first row is
                // used if several match, and a null or non-numeric contador throws.
                Int64 nFormula = Convert.ToInt64(dtNFormula.Rows[0]["contador"]);
                int i;

                // The same code is written into ppr_codigo_formula of every row in all three
                // tables, so each table must already have that column. These edits change the
                // caller's DataTables and are not undone if the transaction later rolls back.
                for (i = 0; i < dtPL_PAR_ReposicionBapFormula.Rows.Count; i++)
                {
                    dtPL_PAR_ReposicionBapFormula.Rows[i]["ppr_codigo_formula"] = nFormula;
                }

                for (i = 0; i < dtPL_PAR_PasillosEstantes.Rows.Count; i++)
                {
                    dtPL_PAR_PasillosEstantes.Rows[i]["ppr_codigo_formula"] = nFormula;
                }

                for (i = 0; i < dtPL_PAR_MesesSeleccionados.Rows.Count; i++)
                {
                    dtPL_PAR_MesesSeleccionados.Rows[i]["ppr_codigo_formula"] = nFormula;
                }

                //Incrementamos la formula
                nFormula++;

                //actualizar la tabla de secuencias
                sql = "UPDATE CONTADORES SET CONTADOR=" + nFormula.ToString() + 
                    " WHERE NombreTabla='PL_PAR_ReposicionBapFormula' and tipo='Reposicion'";
                // The incremented counter is concatenated into the text; it comes from an Int64,
                // so it is digits only. Example: contador 41 gives the formula code 41 and stores
                // 42. The WHERE also requires tipo='Reposicion', which the read above does not, so
                // the stored counter moves only when the row has that tipo.
                this.ComandoUpdate = this.CrearComando(sql, CommandType.Text);
                this.EjecutarNoQuery(this.ComandoUpdate);

                // Before each Grabar call, the table gets the database table name and a primary
                // key: the formula by its code, pasillos/estantes by code, pasillo and estante,
                // and months by code, month and year. Setting PrimaryKey throws if the rows
                // already repeat a key, and that rolls everything back.
                dtPL_PAR_ReposicionBapFormula.TableName = "PL_PAR_ReposicionBapFormula";
                dtPL_PAR_ReposicionBapFormula.PrimaryKey = new DataColumn[] { dtPL_PAR_ReposicionBapFormula.Columns["ppr_codigo_formula"] };
                this.Grabar(dtPL_PAR_ReposicionBapFormula);

                dtPL_PAR_PasillosEstantes.TableName = "PL_PAR_PasillosEstantes";
                dtPL_PAR_PasillosEstantes.PrimaryKey = new DataColumn[] { dtPL_PAR_PasillosEstantes.Columns["ppr_codigo_formula"],
                    dtPL_PAR_PasillosEstantes.Columns["pes_pasillo"],dtPL_PAR_PasillosEstantes.Columns["pes_estante"]};
                this.Grabar(dtPL_PAR_PasillosEstantes);

                dtPL_PAR_MesesSeleccionados.TableName = "PL_PAR_MesesSeleccionados";
                dtPL_PAR_MesesSeleccionados.PrimaryKey = new DataColumn[]{dtPL_PAR_MesesSeleccionados.Columns["ppr_codigo_formula"],
                    dtPL_PAR_MesesSeleccionados.Columns["pme_mes_seleccionado"],dtPL_PAR_MesesSeleccionados.Columns["pme_anio_seleccionado"]};
                this.Grabar(dtPL_PAR_MesesSeleccionados);

                // Commit runs only after the counter update and all three Grabar calls succeed;
                // any exception on the way calls Rollback and returns its message.
                this.Transaccion.Commit();
                return "OK";
                #endregion
            }
            catch (Exception ex)
            {
                if (this.Transaccion != null)
                    this.Transaccion.Rollback();
                return ex.Message;
            }
        }
    }
}
