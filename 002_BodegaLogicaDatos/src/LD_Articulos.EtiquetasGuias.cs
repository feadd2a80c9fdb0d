/*
 * Builds the rows for printing shipping labels of dispatch guides and records which labels were
 * printed, using the inherited CrearComando, Recuperar, EjecutarNoQuery and Grabar for all SQL.
 * obtenerDatosAEnviar lists movements that meet three conditions: their guide is in state 'E', the
 * guide's carrier owner is active and prints labels, and they have no row yet in
 * PL_GuiasEtiquetasImpresas. obtenerNumeroHojaRuta finds the guide of one movement.
 * guardarEtiquetasImpresar opens a transaction and locks the label counter, takes the company's
 * number range from obtenerSecuencial, checks each new number with obtenerSecuencialRepetido and
 * saves the rows. Every method reassigns the shared ComandoSelect before reading, so a query must
 * run before the next one is built.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using EasySoft.LogicaDatos;
using System.Data.SqlTypes;
using Registro_EventLog;

namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos : ADGenerico
    {
        /// <summary>
        /// Returns the label data in a table named ImprimirEtiqueta, one row per movement and
        /// guide, with recipient, address, phones, carrier owner, locality and box, bag and bale
        /// counts. Any exception is swallowed and yields an empty table, so the caller sees a
        /// failure the same way as nothing pending.
        /// </summary>
        public DataTable obtenerDatosAEnviar(string numMov, string tipoMov)
        {
            string sql = "";

            try
            {

                // The caller's tipoMov is replaced here, so the switch always takes the "TA"
                // branch and the "P" and "OC" query texts are built only if this assignment
                // changes.
                tipoMov = "TA";
                switch (tipoMov)
                {
                    // The order @numMov only supplies a client code: the subquery turns it into
                    // its client, so every unprinted order of that client on an 'E' guide is
                    // returned, not just @numMov. The address row must match on both client and
                    // PC_DIRCOD, or the order drops out through the inner join.
                    case "P":
                        sql = "SELECT DISTINCT 'True' AS sel,tg.G_COD AS NumGuia,"+
                              "pc.PC_COD AS NumMov,tg.G_FECHA AS fecha,td.TRST_TRANSACCION AS tipoMov,"+
                              "pc.COD_CLI id_cliente,  " +
	                          "c.CLI_RAZON AS  nombre,pc.PC_DIRCOD as IDDIR,"+ 
	                          "dr.DIR_DETALL AS direccion,"+
	                          "dr.DIR_CIUDAD AS ciudad,dr.DIR_TELFCTO AS telefono1,"+
                              "'' AS telefono2 ,pro.p_Nombre AS empresa,pro.p_cod,pc.p_idlocalidad AS idLocalidad,"+ 
	                          "ISNULL(tl.nombre,'SIN LOCALIDAD') AS nombreLocalidad,"+   
                              "PC.PC_NCAJAS AS CAJAS,PC.PC_NFUNDAS AS FUNDAS,PC.PC_NPACAS AS PACAS "+ 
                              "FROM dbo.TRST_GUIA AS tg WITH(NOLOCK)"+
                              "INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK)"+
                              "ON tg.G_COD = td.G_COD "+
                              "INNER JOIN dbo.PEDIDO_CAB AS pc WITH(NOLOCK) "+
                              "ON td.TRST_MOV=pc.PC_COD AND td.TRST_TRANSACCION='P'"+
                              "INNER JOIN  dbo.DIR_CLI AS dr WITH(NOLOCK)"+
                              "ON pc.COD_CLI = dr.COD_CLI and pc.PC_DIRCOD=dr.ID_DIR  " +
                              "INNER JOIN  dbo.CLIENTE AS c WITH(NOLOCK) ON c.COD_CLI=pc.COD_CLI "+
                              "INNER JOIN dbo.TRST_CHOFERES AS ch WITH(NOLOCK) ON ch.chf_cod=tg.chf_cod "+
                              "INNER JOIN dbo.TRST_PROPIETARIOS AS pro WITH(NOLOCK) "+
                              "ON ch.p_cod=pro.p_cod "+ 
	                          "LEFT JOIN dbo.tbl_localidad AS tl WITH(NOLOCK) ON tl.id=pc.P_IDLOCALIDAD "+
                              "WHERE  tg.G_ESTADO='E' AND "+
                              "pro.p_cod IN( SELECT p_cod FROM dbo.TRST_PROPIETARIOS " +
                              " WHERE estado='ACTIVO' AND pro_imprime_etiqueta='S')  AND " +
                              "pc.COD_CLI IN(SELECT pe.COD_CLI FROM dbo.PEDIDO_CAB AS pe WITH(NOLOCK)" +
	                          "WHERE pe.pc_cod=@numMov) and  pc.pc_cod not in" +
                              "(SELECT DISTINCT pim.gim_numero_movimiento FROM dbo.PL_GuiasEtiquetasImpresas AS pim WITH(NOLOCK)" +
	                          "WHERE pim.gim_tipo_movimiento='P' )";
                        break;

                    // Four branches are joined by UNION ALL: transfers (TRASPASOCAB), consumption
                    // orders from the EASY databases, customer orders, and dispatch requests with
                    // transaction 'EM'. The text never refers to @numMov, so it lists every
                    // pending movement of every qualifying guide. DISTINCT works inside each
                    // branch only, and UNION ALL keeps repeats across branches. All branches must
                    // keep the same column count and order.
                    case "TA":
                        // Result column names come from the first branch alone, so the twentieth
                        // column is named tr_empresa even though later branches alias it empresa.
                        // The COLLATE clauses give text from databases of different collations one
                        // collation, so the joins and the union can resolve it. Telefono2 turns a
                        // non-empty extension such as 25 into ' ext.25'. Transfers count as
                        // printed only when number and type both match. Missing localities become
                        // -1 and 'SIN LOCALIDAD' for transfers, and 0 and 'SN' for consumption
                        // orders.
                        sql = @" 
                              SELECT DISTINCT 'True' AS sel,tg.G_COD AS NumGuia,
                              tc.tr_fol AS NumMov,tg.G_FECHA AS Fecha,
                              td.TRST_TRANSACCION AS tipoMov,
                              tc.id_bodega  COLLATE Modern_Spanish_CI_AS AS id_cliente, 
                              tc.tr_nombodh COLLATE Modern_Spanish_CI_AS AS nombre,
                              '-1' as IDDIR,tc.TR_DIRBODH COLLATE Modern_Spanish_CI_AS AS direccion,
                              tc.tr_ciudad COLLATE Modern_Spanish_CI_AS AS ciudad 
                               ,o.Telefono1,CASE WHEN o.telefono2='' THEN ''
                                     ELSE ' ext.'+CONVERT(VARCHAR,o.Telefono2) END as Telefono2,
                               pro.p_Nombre 
                               AS empresa,
                               pro.p_cod,ISNULL(tc.tr_idlocalidad,-1) AS idLocalidad,
                              ISNULL(tl.nombre,'SIN LOCALIDAD') AS nombreLocalidad, 
                              tc.TR_CAJA AS CAJAS,tc.TR_FUNDA AS FUNDAS,
                              tc.TR_PACA AS PACAS, isnull(tr_empresa,'FAR') as tr_empresa 
	                          FROM dbo.TRST_GUIA AS tg WITH(NOLOCK) 
	                          INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK) ON tg.G_COD = td.G_COD 
	                          INNER JOIN  dbo.TRASPASOCAB AS tc WITH(NOLOCK) 
                               ON tc.TR_FOL=td.TRST_MOV AND tc.TR_TIPOMOV=td.TRST_TRANSACCION 
	                           INNER JOIN EASY.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) ON tc.id_bodega=o.Oficina 
                                            COLLATE Modern_Spanish_CI_AS  
                               INNER JOIN dbo.TRST_CHOFERES AS ch WITH(NOLOCK) ON ch.chf_cod=tg.chf_cod 
	                           INNER JOIN dbo.TRST_PROPIETARIOS AS pro WITH(NOLOCK) ON ch.p_cod=pro.p_cod 
                               LEFT JOIN dbo.tbl_localidad AS
                                         tl WITH(NOLOCK) ON tc.tr_idlocalidad=tl.id AND tl.estado='ACTIVO' 
	                           left join PL_GuiasEtiquetasImpresas gp on
	                           tc.tr_fol = gp.gim_numero_movimiento and tc.tr_tipomov = gp.gim_tipo_movimiento
	                           WHERE    tg.G_ESTADO='E' AND gp.gim_numero_movimiento is null
		                        and pro.p_cod IN( SELECT p_cod FROM dbo.TRST_PROPIETARIOS 
                                                  WHERE estado='ACTIVO' AND 
                                                  pro_imprime_etiqueta='S') 
		                        --and tg.G_COD = 51649

                               UNION ALL 
                               SELECT DISTINCT 'True' AS sel,tg.G_COD AS NumGuia,
                               tc.numero_orden AS NumMov,tg.G_FECHA AS Fecha,
                               td.TRST_TRANSACCION AS tipoMov,
                               cc.oficina COLLATE Modern_Spanish_CI_AS AS id_cliente, 
                               cc.descripcion COLLATE Modern_Spanish_CI_AS AS nombre
	                           ,'-1' as IDDIR,o.Direccion1 COLLATE Modern_Spanish_CI_AS AS direccion,
	                           tc.ciudad COLLATE Modern_Spanish_CI_AS AS ciudad, 
                               o.telefono1,CASE WHEN o.telefono2='' THEN ''
                                       ELSE ' ext.'+CONVERT(VARCHAR,o.Telefono2) END as Telefono2,
                               pro.p_Nombre AS 
                               empresa,pro.p_cod,
	                           ISNULL(loc.id,0)  AS idLocalidad,
                               ISNULL(loc.nombre,'SN') AS nombreLocalidad, tc.CAJAS AS CAJAS,
                               tc.FUNDAS AS FUNDAS,tc.PACAS AS PACAS , 'FAR' as empresa
                               FROM dbo.TRST_GUIA AS tg WITH(NOLOCK) 
	                           INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK) ON tg.G_COD = td.G_COD 
	                           INNER JOIN  EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS tc WITH(NOLOCK) 
                               ON tc.numero_orden=td.TRST_MOV INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) ON tc.centro_gestion=cc.ctcosto INNER JOIN easy.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) 
                               ON cc.oficina=o.Oficina INNER JOIN dbo.TRST_CHOFERES AS ch WITH(NOLOCK)ON ch.chf_cod=tg.chf_cod INNER JOIN dbo.TRST_PROPIETARIOS AS pro WITH(NOLOCK)ON ch.p_cod=pro.p_cod 
                               INNER JOIN ASIGNACION_ZONA_TRASPASOS AS z WITH(NOLOCK) ON o.oficina=z.azt_oficina COLLATE SQL_Latin1_General_CP1_CI_AS 
                               LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK) ON loc.id=z.id_localidad 
                               WHERE 
                           tg.G_ESTADO='E' AND 
                           pro.p_cod IN( SELECT p_cod FROM dbo.TRST_PROPIETARIOS 
                           WHERE estado='ACTIVO' AND pro_imprime_etiqueta='S')                             
                               AND td.trst_transaccion='OC' AND tc.Numero_orden not in
                               (SELECT DISTINCT pim.gim_numero_movimiento FROM dbo.PL_GuiasEtiquetasImpresas AS pim WITH(NOLOCK)
                               WHERE pim.gim_tipo_movimiento='OC')
                           UNION ALL 
                           SELECT 
	                        DISTINCT 'True' AS sel,tg.G_COD AS NumGuia,
	                        pc.PC_COD AS NumMov,tg.G_FECHA AS fecha,
	                        td.TRST_TRANSACCION AS tipoMov,
	                        pc.COD_CLI COLLATE Modern_Spanish_CI_AS AS id_cliente, 
	                        c.CLI_RAZON COLLATE Modern_Spanish_CI_AS AS  nombre,
	                        pc.PC_DIRCOD as IDDIR, 
	                        dr.DIR_DETALL COLLATE Modern_Spanish_CI_AS AS direccion,
	                        dr.DIR_CIUDAD COLLATE Modern_Spanish_CI_AS AS ciudad,
	                        dr.DIR_TELFCTO COLLATE Modern_Spanish_CI_AS AS telefono1, '' AS telefono2 ,
	                        pro.p_Nombre COLLATE Modern_Spanish_CI_AS AS empresa,
	                        pro.p_cod,pc.p_idlocalidad AS idLocalidad,
	                        ISNULL(tl.nombre,'SIN LOCALIDAD') AS nombreLocalidad,
	                        PC.PC_NCAJAS AS CAJAS,PC.PC_NFUNDAS AS FUNDAS, 
	                        PC.PC_NPACAS AS PACAS , 'FAR' as empresa
	                        FROM dbo.TRST_GUIA AS tg WITH(NOLOCK)
	                        INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK)
	                        ON tg.G_COD = td.G_COD 
	                        INNER JOIN dbo.PEDIDO_CAB AS pc WITH(NOLOCK) ON td.TRST_MOV=pc.PC_COD 
	                        AND td.TRST_TRANSACCION='P' 
	                        INNER JOIN  dbo.DIR_CLI AS dr WITH(NOLOCK)
	                        ON pc.COD_CLI = dr.COD_CLI and pc.PC_DIRCOD=dr.ID_DIR
	                        INNER JOIN  dbo.CLIENTE AS c WITH(NOLOCK) ON c.COD_CLI=pc.COD_CLI
	                        INNER JOIN dbo.TRST_CHOFERES AS ch WITH(NOLOCK) ON ch.chf_cod=tg.chf_cod 
	                        INNER JOIN dbo.TRST_PROPIETARIOS AS pro WITH(NOLOCK) 
	                        ON ch.p_cod=pro.p_cod 
	                        LEFT JOIN dbo.tbl_localidad AS tl WITH(NOLOCK) 
	                        ON tl.id=pc.P_IDLOCALIDAD WHERE 
	                        tg.G_ESTADO='E' AND
	                        pro.p_cod IN( SELECT p_cod FROM dbo.TRST_PROPIETARIOS  
	                        WHERE estado='ACTIVO' AND 
	                        pro_imprime_etiqueta='S') and pc.pc_cod not in(
	                        SELECT DISTINCT pim.gim_numero_movimiento FROM dbo.PL_GuiasEtiquetasImpresas AS pim WITH(NOLOCK)
	                        WHERE pim.gim_tipo_movimiento='P')
   
                           UNION ALL
                           SELECT 
	                        DISTINCT 'True' AS sel,tg.G_COD AS NumGuia,
	                        sd.psd_codigo AS NumMov,
	                        tg.G_FECHA AS fecha,
	                        td.TRST_TRANSACCION AS tipoMov, 
	                        sd.psd_codigo_destino AS id_cliente, 
	                        sd.psd_nombre_destino AS  nombre, 
	                        sd.psd_codigo_direccion as IDDIR, 
	                        sd.psd_descripcion_direccion COLLATE Modern_Spanish_CI_AS AS direccion, 
	                        sd.psd_ciudad COLLATE Modern_Spanish_CI_AS AS ciudad, 
                           (SELECT 
                            CASE WHEN ps1.psd_tipo_solicitud='F' THEN
                              (SELECT TOP 1 o1.telefono1 COLLATE Modern_Spanish_CI_AS 
                                FROM easy.EasyGestionEmpresarial.dbo.Oficina AS o1 WITH(NOLOCK) 
                                WHERE o1.oficina=ps1.psd_codigo_destino COLLATE Modern_Spanish_CI_AS)
	                            WHEN ps1.psd_tipo_solicitud='C' THEN (SELECT TOP 1 cl1.DIR_TELFCTO FROM 
                            cliente AS c1 WITH(NOLOCK) 
                              INNER JOIN dbo.DIR_CLI AS cl1 WITH(NOLOCK) ON c1.COD_CLI=cl1.COD_CLI
	                               WHERE c1.COD_CLI=ps1.psd_codigo_destino )  
                               WHEN ps1.psd_tipo_solicitud='O' THEN 
                              '0' END AS telefono1
	                        FROM dbo.PL_SolicitudDespacho AS ps1 WITH(NOLOCK) 
	                        WHERE ps1.psd_codigo=sd.psd_codigo) 
                       AS telefono1, 
                       '' AS telefono2 ,
	                   pro.p_Nombre COLLATE Modern_Spanish_CI_AS AS empresa, pro.p_cod,
                       sd.psd_id_localidad AS idLocalidad,
	                   ISNULL(sd.psd_nombre_localidad,'SIN LOCALIDAD') AS nombreLocalidad,
                       sd.psd_cajas AS CAJAS, 
                       sd.psd_fundas AS FUNDAS,  sd.psd_pacas AS PACAS ,isnull(psd_empresa,'FAR') as empresa 
	                   FROM 
	                   dbo.TRST_GUIA AS tg WITH(NOLOCK) 
                       INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK)ON tg.G_COD = td.G_COD  
                       INNER JOIN dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) ON td.TRST_MOV=sd.psd_codigo 
                       AND td.TRST_TRANSACCION='EM' 
                       INNER JOIN dbo.TRST_CHOFERES AS ch WITH(NOLOCK) ON ch.chf_cod=tg.chf_cod  
                       INNER JOIN dbo.TRST_PROPIETARIOS AS pro WITH(NOLOCK) 
                       ON ch.p_cod=pro.p_cod  LEFT JOIN dbo.tbl_localidad AS tl WITH(NOLOCK) 
                       ON tl.id= sd.psd_id_localidad WHERE tg.G_ESTADO='E' AND pro.p_cod  
                       IN( SELECT p_cod FROM dbo.TRST_PROPIETARIOS 
                       WHERE estado='ACTIVO' AND 
                       pro_imprime_etiqueta='S') and sd.psd_codigo not in(
                       SELECT DISTINCT pim.gim_numero_movimiento FROM dbo.PL_GuiasEtiquetasImpresas AS pim WITH(NOLOCK) 
                       WHERE pim.gim_tipo_movimiento='EM' ) ";
                        break;

                    // The consumption order @numMov anchors this search. The first branch returns
                    // unprinted consumption orders that share its centro_gestion. The second
                    // returns unprinted transfers whose id_bodega equals the office of that cost
                    // centre. A transfer counts as printed under any movement type listed in
                    // PL_PAR_AmbienteEmpresa as an active 'TRASPASOS' entry with origin 'PA'.
                    case "OC":
                        // In the dispatch-request branch further down, telefono1 depends on
                        // psd_tipo_solicitud. 'F' takes the office phone, 'C' takes the phone of
                        // one client address picked by TOP 1 with no ORDER BY, and 'O' gives '0'.
                        // Any other type gives NULL, since the CASE has no ELSE. This OC text
                        // returns 19 columns, one fewer than the TA text, and has no company
                        // column.
                        sql = @" 
                           SELECT DISTINCT
	                        'True' AS sel,tg.G_COD AS NumGuia,
	                        tc.numero_orden AS NumMov,
	                        tg.G_FECHA AS fecha,td.TRST_TRANSACCION AS tipoMov,
	                        cc.oficina COLLATE Modern_Spanish_CI_AS AS id_cliente, 
	                        cc.descripcion COLLATE Modern_Spanish_CI_AS AS nombre,
	                        '-1' as IDDIR,o.Direccion1 COLLATE Modern_Spanish_CI_AS AS direccion,
	                        tc.ciudad COLLATE Modern_Spanish_CI_AS AS ciudad, 
                            o.telefono1, 
	                        o.telefono2, 
	                        pro.p_Nombre AS empresa,pro.p_cod,ISNULL(loc.id,0)
	                        AS idLocalidad

                            ,ISNULL(loc.nombre,'SN') AS nombreLocalidad, tc.CAJAS AS CAJAS,
                            tc.FUNDAS AS FUNDAS,tc.PACAS AS PACAS FROM dbo.TRST_GUIA AS tg WITH(NOLOCK) 
	                        INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK) 
	                        ON tg.G_COD = td.G_COD 
	                        INNER JOIN  EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS tc WITH(NOLOCK) 
	                        ON tc.numero_orden=td.TRST_MOV 
                            INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK)
	                        ON tc.centro_gestion=cc.ctcosto 
                            INNER JOIN easy.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) 
                            ON cc.oficina=o.Oficina 
                            INNER JOIN dbo.TRST_CHOFERES AS ch WITH(NOLOCK) 
                            ON ch.chf_cod=tg.chf_cod 
                            INNER JOIN dbo.TRST_PROPIETARIOS AS pro WITH(NOLOCK) 
                            ON ch.p_cod=pro.p_cod 
                             INNER JOIN ASIGNACION_ZONA_TRASPASOS AS z WITH(NOLOCK) 
                            ON o.oficina=z.azt_oficina COLLATE SQL_Latin1_General_CP1_CI_AS 
                            LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK) 
                            ON loc.id=z.id_localidad WHERE 
                            tg.G_ESTADO='E' AND pro.p_cod IN( SELECT p_cod 
                            FROM dbo.TRST_PROPIETARIOS  WHERE estado='ACTIVO' AND 
                            pro_imprime_etiqueta='S')  AND 
                            tc.centro_gestion IN(
	                        SELECT toc.centro_gestion FROM dbo.TRST_GUIA AS tg WITH(NOLOCK)
	                        INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK)
	                        ON tg.G_COD=td.G_COD 
	                        INNER JOIN EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS toc WITH(NOLOCK) 
	                        ON td.trst_mov=toc.numero_orden 
	                        WHERE td.trst_transaccion='OC' AND
	                        td.trst_mov=@numMov
                            ) AND td.trst_transaccion='OC' and tc.numero_orden not in(
                            SELECT DISTINCT pim.gim_numero_movimiento FROM dbo.PL_GuiasEtiquetasImpresas AS pim WITH(NOLOCK)
                            WHERE pim.gim_tipo_movimiento='OC')
                            UNION ALL 
                            SELECT DISTINCT 
	                        'True' AS sel,tg.G_COD AS NumGuia,
	                        tc.tr_fol AS NumMov,tg.G_FECHA AS fecha,td.TRST_TRANSACCION AS tipoMov,
	                        tc.id_bodega  COLLATE Modern_Spanish_CI_AS AS id_cliente, 
	                        tc.tr_nombodh COLLATE Modern_Spanish_CI_AS AS nombre,'-1' as IDDIR,tc.TR_DIRBODH COLLATE Modern_Spanish_CI_AS AS direccion,
	                        tc.tr_ciudad COLLATE Modern_Spanish_CI_AS AS ciudad, o.Telefono1,o.Telefono2,pro.p_Nombre AS empresa,pro.p_cod,
	                        tc.tr_idlocalidad AS idLocalidad,ISNULL(tl.nombre,'SIN LOCALIDAD') AS nombreLocalidad, 
	                        tc.TR_CAJA AS CAJAS,tc.TR_FUNDA AS FUNDAS,tc.TR_PACA AS PACAS 

                            FROM dbo.TRST_GUIA AS tg WITH(NOLOCK) INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK) 
                            ON tg.G_COD = td.G_COD INNER JOIN  dbo.TRASPASOCAB AS tc WITH(NOLOCK) 
                            ON tc.TR_FOL=td.TRST_MOV AND tc.TR_TIPOMOV=td.TRST_TRANSACCION  INNER JOIN EASY.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) 
                            ON tc.id_bodega=o.Oficina COLLATE Modern_Spanish_CI_AS
                            INNER JOIN dbo.TRST_CHOFERES AS ch WITH(NOLOCK)ON ch.chf_cod=tg.chf_cod INNER JOIN dbo.TRST_PROPIETARIOS AS 
                            pro WITH(NOLOCK)ON ch.p_cod=pro.p_cod  LEFT JOIN dbo.tbl_localidad AS tl WITH(NOLOCK) 
                            ON tc.tr_idlocalidad=tl.id AND tl.estado='ACTIVO' WHERE tg.G_ESTADO='E' AND 
                            pro.p_cod IN( SELECT p_cod FROM dbo.TRST_PROPIETARIOS 
                             WHERE estado='ACTIVO' AND 
                            pro_imprime_etiqueta='S')  AND 
                            tc.id_bodega IN(

                            SELECT cc.oficina COLLATE Modern_Spanish_CI_AS FROM dbo.TRST_GUIA AS tg WITH(NOLOCK)
                            INNER JOIN dbo.TRST_GUIADET AS td WITH(NOLOCK) 
                            ON tg.G_COD=td.G_COD  INNER JOIN EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS toc WITH(NOLOCK) 
                            ON td.trst_mov=toc.numero_orden INNER JOIN 

                            EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) 
                            ON toc.centro_gestion=cc.ctcosto WHERE td.trst_transaccion='OC' AND 
                            td.trst_mov=@numMov) and tc.TR_FOL not in(
                            SELECT DISTINCT pim.gim_numero_movimiento FROM dbo.PL_GuiasEtiquetasImpresas AS pim WITH(NOLOCK)
                            WHERE pim.gim_tipo_movimiento in
							(select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)
							where p.parm_movimiento='TRASPASOS' and parm_estado='A'
							AND parm_tipo_origen='PA'))";
                        break;
                }

                // @numMov is added even when the chosen text does not use it, and SQL Server
                // ignores an unused parameter. A null numMov is sent as SQL NULL, which '=' never
                // matches, so the P and OC texts would then return no rows.
                ComandoSelect = CrearComando(sql, CommandType.Text);
                ComandoSelect.Parameters.Add(new SqlParameter("@numMov", (object)numMov ?? DBNull.Value));

                DataTable dtDatos = new DataTable("ImprimirEtiqueta");
                Recuperar(dtDatos);

                return dtDatos;

            }
            catch (Exception )
            {
                // The exception object is dropped; no message reaches the caller.
                return new DataTable();
            }

        }

        /// <summary>
        /// Returns the guide code G_COD that holds the movement with this number and transaction
        /// type, or "" when none does. With no ORDER BY, a movement found on several guides returns
        /// whichever row the server yields first. Exceptions are not caught here and reach the
        /// caller.
        /// </summary>
        public string obtenerNumeroHojaRuta(string NumeroMovimiento,string tipoMov)
        {
            string sql = @" SELECT G_COD AS NumHojaRuta FROM dbo.TRST_GUIADET AS td WITH(NOLOCK) 
            WHERE TRST_MOV=@numeroMovimiento AND TRST_TRANSACCION=@tipoMov";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            // A null argument becomes SQL NULL, which never satisfies '=', so the method then
            // returns "".
            ComandoSelect.Parameters.Add(new SqlParameter("@numeroMovimiento", (object)NumeroMovimiento ?? DBNull.Value));
            ComandoSelect.Parameters.Add(new SqlParameter("@tipoMov", (object)tipoMov ?? DBNull.Value));

            DataTable dtDatos = new DataTable();
            Recuperar(dtDatos);

            if (dtDatos != null && dtDatos.Rows.Count > 0)
                return dtDatos.Rows[0]["NumHojaRuta"].ToString();
            else
                return "";
        }

        /// <summary>
        /// Returns the company's active ('A') number ranges whose start and end dates enclose
        /// fechaActual, with both ends inclusive. Callers use only the first row, and overlapping
        /// ranges give several rows in no set order.
        /// </summary>
        public DataTable obtenerSecuencial(string codigoEmpresa, string fechaActual)
        {
            // set language 'us_english' also sets the date format to month-day-year. That format
            // decides how the string @fechaActual is read when SQL Server converts it to compare
            // with the range dates.
            string sql = @" set language 'us_english'
                            SELECT * FROM PL_PAR_SecuencialEmpresaEnvio AS ps WITH(NOLOCK) 
                            WHERE ps.p_cod=@codigoEmpresa 
                            AND ps.sec_fecha_inicio<=@fechaActual 
                            AND @fechaActual<=ps.sec_fecha_fin 
                            AND ps.sec_estado='A' ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            ComandoSelect.Parameters.Add(new SqlParameter("@codigoEmpresa", (object)codigoEmpresa ?? DBNull.Value));
            ComandoSelect.Parameters.Add(new SqlParameter("@fechaActual", (object)fechaActual ?? DBNull.Value));
            DataTable dtSecuencial = new DataTable();
            Recuperar(dtSecuencial);
            return dtSecuencial;
        }
        /// <summary>
        /// Numbers and saves a batch of label rows. Each row arrives with an offset in
        /// gim_secuencial. That offset is added to the company counter sec_contador to give the
        /// label number, and to the CONTADORES value to give gim_Codigo. Both stored counters then
        /// advance by the row count of dtMovimientos, not of the label table. Returns "OK|" plus
        /// the last label number on success, or a plain message after a rollback, so callers tell
        /// the outcomes apart by the prefix.
        /// </summary>
        public string guardarEtiquetasImpresar(DataTable dtPL_GuiasEtiquetasImpresas, string codigoEmpresa, string fechaActual, DataTable dtMovimientos)
        {
            string sql = "";
            // The counters are read, advanced and the labels saved in one transaction, so a failed or
            // refused batch gives its numbers back and a second print waits for the first.
            Transaccion = CrearTransaccion();
            try
            {
                //####Obtener contador y guardar etiquetas
                LD_EASY bdd = new LD_EASY("PLBODEGA", "BODCONEASY");
                long cont = 0;
                long secuencialEntrante=0;
                double secuencialInicio = 0;
                double secuencialFin = 0;
                double CodSecuencialCodigo;

                DataTable dtContador = new DataTable();
                DataTable dtSecuencial = new DataTable();
                
                // updlock with holdlock keeps the lock on this counter row until commit or
                // rollback, not just for the read. Without holdlock, two saves could read the same
                // base value.
                sql = "select * from CONTADORES with(updlock, holdlock) where NombreTabla = 'PL_GuiasEtiquetasImpresas'";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                Recuperar(dtContador);
                // A missing counter row throws, and the outer catch rolls back and returns the
                // message.
                if (dtContador.Rows.Count == 0)
                    throw (new Exception("No se ha encontrado el contador para la tabla DEVOLUCIONES"));
                else
                    cont = Convert.ToInt64(dtContador.Rows[0]["contador"]);

                //####Obtener Secuencial
                dtSecuencial = obtenerSecuencial(codigoEmpresa, fechaActual);
                if (dtSecuencial.Rows.Count == 0) throw (new Exception("No se ha encontrado el secuencial de " + codigoEmpresa));
                // These values pass through ToString and Parse. A NULL column becomes "" and
                // throws FormatException, which the outer catch turns into a rollback.
                // double.Parse reads with the current culture's decimal separator.
                secuencialEntrante = long.Parse(dtSecuencial.Rows[0]["sec_contador"].ToString());
                secuencialInicio = double.Parse(dtSecuencial.Rows[0]["sec_rango_inicial"].ToString());
                secuencialFin = double.Parse(dtSecuencial.Rows[0]["sec_rango_final"].ToString());
    
                CodSecuencialCodigo = double.Parse(dtSecuencial.Rows[0]["sec_codigo"].ToString());

                long nuevoSecuencial = 0;
                long nuevoCont = 0;
                long aumentoSecuencial = 0;
                long aumentoSecuencialContador = 0;
                

                // Both bounds are inclusive. A stored counter outside them rolls back with
                // "Secuencial fuera de rango" before any counter is updated.
                if (secuencialInicio <= secuencialEntrante && secuencialEntrante <= secuencialFin)
                {
                    nuevoSecuencial = secuencialEntrante;
                    nuevoCont = cont;
                    int cuentaFilas = dtMovimientos.Rows.Count; //En este caso el número de registros o filas se van a aumentar en base a las guias de la impresion
                

                    // Worked numbers: sec_contador 500, contador 1200 and three movements give new
                    // stored values 503 and 1203. Label rows with offsets 1, 2 and 3 then become
                    // labels 501 to 503 with codes 1201 to 1203. So when the offsets run from 1 to
                    // the movement count, each stored counter ends at the last number used.
                    aumentoSecuencial = secuencialEntrante + cuentaFilas;
                    aumentoSecuencialContador = nuevoCont + cuentaFilas;

                    //####Actualizando Secuencial de Guias
                    sql = @"UPDATE CONTADORES SET CONTADOR=" + aumentoSecuencialContador.ToString()
                        + " WHERE NombreTabla='PL_GuiasEtiquetasImpresas' and tipo='IMPRIMIR_GUIAS'";
                    // These two UPDATEs run in the transaction: they are undone when the duplicate
                    // check returns early or when the save is rolled back.
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    EjecutarNoQuery(ComandoUpdate);

                    //####Actualizando Secuencial de Empresas
                    sql = "UPDATE PL_PAR_SecuencialEmpresaEnvio set sec_contador="
                        + aumentoSecuencial + " where sec_codigo=" + CodSecuencialCodigo
                        + " and p_cod=@codigoEmpresa";
                    // The range row is picked by its sec_codigo together with the company. The new
                    // counter value and sec_codigo are written into the SQL text, and only the
                    // company code is passed as a parameter.
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    ComandoUpdate.Parameters.Add(new SqlParameter("@codigoEmpresa", (object)codigoEmpresa ?? DBNull.Value));
                    EjecutarNoQuery(ComandoUpdate);

                    //####Guardando y Validando Guias
                    for (int i = 0; i < dtPL_GuiasEtiquetasImpresas.Rows.Count; i++)
                    {
                        // This checks the number this row is about to receive. Any match rolls
                        // back, so no label row of this batch is saved and no counter advances.
                        secuencialEntrante = nuevoSecuencial + Convert.ToInt64(dtPL_GuiasEtiquetasImpresas.Rows[i]["gim_secuencial"]);
                        // The number checked is the stored counter plus this row's offset, e.g.
                        // 500 + 2 = 502, the exact label number the row will get.
                        DataTable dtSecuencial_repetido = obtenerSecuencialRepetido(secuencialEntrante); //Valida que el secuencial de guia sean unicos antes de hacer cualquier modificacion

                        if (dtSecuencial_repetido.Rows.Count == 0)
                        {
                            //Se modifican el codigo de guia y el secuencial de la guia en cada fila a modificar
                            dtPL_GuiasEtiquetasImpresas.Rows[i]["gim_Codigo"] = nuevoCont + Convert.ToInt64(dtPL_GuiasEtiquetasImpresas.Rows[i]["gim_secuencial"]);
                            // gim_Codigo on the line above was computed from the raw offset, and
                            // this line then replaces the offset with the label number. Swapping
                            // the two lines would add the counter to an already shifted value.
                            // Offset 2 with counters 500 and 1200 gives code 1202 and label 502.
                            dtPL_GuiasEtiquetasImpresas.Rows[i]["gim_secuencial"] = nuevoSecuencial + Convert.ToInt64(dtPL_GuiasEtiquetasImpresas.Rows[i]["gim_secuencial"]);
                            // Every row gets the remitente code of the first range row found,
                            // whatever company the row itself names.
                            dtPL_GuiasEtiquetasImpresas.Rows[i]["gim_codigo_remitente"] = dtSecuencial.Rows[0]["sec_centro_costo_externo"].ToString();
                            // cont and secuencialEntrante carry the values of the row just
                            // numbered.
                            cont = Convert.ToInt64(dtPL_GuiasEtiquetasImpresas.Rows[i]["gim_Codigo"]); //Se guarda el contador de guías para la siguiente iteración
                            secuencialEntrante = Convert.ToInt64(dtPL_GuiasEtiquetasImpresas.Rows[i]["gim_secuencial"]);//Se guarda el secuencial de guías para la siguiente iteración
                        }
                        else
                        {
                            Transaccion.Rollback();
                            // The guide named in the message is G_COD of the first saved label
                            // that already holds the number.
                            return "El secuencial " + secuencialEntrante.ToString() + " ya existe en la Hoja de Ruta "+ dtSecuencial_repetido.Rows[0]["G_COD"].ToString() + ", Vuelva a Imprimir las Guias.";
                        }
                    }
                    // Adding one here and subtracting one after the commit leaves
                    // secuencialEntrante at the last label number assigned, 503 in the example
                    // above. With no label rows it stays at the stored counter, 500.
                    cont = cont + 1;
                    secuencialEntrante = secuencialEntrante + 1;

                    //Se guardan la tabla de guias con los nuevos cambios sus modificaciones.
                    try
                    {
                        dtPL_GuiasEtiquetasImpresas.TableName = "PL_GuiasEtiquetasImpresas";
                        // Setting PrimaryKey adds a unique constraint over these six columns. Two
                        // rows sharing all six values make it throw, and the catch below rolls
                        // back. Columns lookup falls back to a case-insensitive match, so
                        // "gim_codigo" finds the gim_Codigo column.
                        dtPL_GuiasEtiquetasImpresas.PrimaryKey = new DataColumn[] { dtPL_GuiasEtiquetasImpresas.Columns["gim_codigo"], dtPL_GuiasEtiquetasImpresas.Columns["gim_secuencial"], dtPL_GuiasEtiquetasImpresas.Columns["p_cod"], dtPL_GuiasEtiquetasImpresas.Columns["G_COD"], dtPL_GuiasEtiquetasImpresas.Columns["gim_numero_movimiento"], dtPL_GuiasEtiquetasImpresas.Columns["gim_tipo_movimiento"] };
                        Grabar(dtPL_GuiasEtiquetasImpresas);
                        Transaccion.Commit();
                        secuencialEntrante = secuencialEntrante - 1;
                        return "OK|" + secuencialEntrante.ToString();
                    }
                    catch (Exception ex)
                    {
                        // Rollback undoes the label save and the counter updates made earlier.
                        if (Transaccion != null) Transaccion.Rollback();
                        // Only the exception message text is returned; it has no "OK|" prefix.
                        return ex.Message;
                    }
                }
                else
                {
                    Transaccion.Rollback();
                    return "Secuencial fuera de rango";
                }

            }
            catch (Exception ex)
            {
                // Errors raised before the save land here, anywhere from the counter read through
                // the numbering loop. The whole transaction is rolled back, undoing any counter
                // update already run, and only the message text is returned.
                Transaccion.Rollback();
                return ex.Message;
            }

        }

        /// <summary>
        /// Returns every saved label whose gim_secuencial equals the number, for any company; an
        /// empty table means the number is unused. WITH(NOLOCK) also reads rows that other
        /// transactions have written but not yet committed.
        /// </summary>
        public DataTable obtenerSecuencialRepetido(long secuencial)
        {
            // The number is a long, so it enters the SQL text only as digits inside the quoted
            // literal.
            string sql = "select * from PL_GuiasEtiquetasImpresas WITH(NOLOCK) where gim_secuencial ='" +secuencial.ToString()+"' ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            DataTable dtSecuencial = new DataTable();
            Recuperar(dtSecuencial);
            return dtSecuencial;
        }//Valida que el secuencial no sean repetidos


    }
}
