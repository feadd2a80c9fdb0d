/*
 * Reads and writes label-reprint data, per-owner shipping-sequence settings and route-sheet state,
 * all through the ADGenerico base. Every method builds its SQL, turns it into a command with
 * CrearComando and binds values with AgregarParametro. It then either fills a DataTable with
 * Recuperar or runs EjecutarNoQuery. The inherited ComandoSelect, ComandoUpdate and Transaccion
 * members are shared by all methods, and each method assigns the command it needs before using it.
 * Only the two sequence-setting save methods open a transaction, and they commit or roll it back
 * themselves. The writers report failure as the exception text in place of "OK", and the catching
 * readers report it as an empty table.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace Bodega.LogicaDatos
{
    public partial class LD_Articulos:EasySoft.LogicaDatos.ADGenerico
    {
        #region reimprimir_etiqueta
        /// <summary>
        /// Returns the data for one printed label, found by its gim_codigo, with the owner's name
        /// and the destination details needed to print it again. The destination columns
        /// id_cliente, nombre, direccion, Ciudad and Telefono1 repeat the same CASE on the movement
        /// type. A change to how one type is resolved must therefore be made in all five blocks.
        /// </summary>
        public DataTable obtenerDatosReImprimir(string codigoEtiqueta)
        {
            try
            {
                // The first WHEN treats any type listed as active under TRASPASOS in
                // PL_PAR_AmbienteEmpresa as a transfer and reads TRASPASOCAB by folio and type.
                // Because that test runs first, a type listed there wins even if it is 'P' or
                // 'EM'. 'P' reads the order header with its client and delivery address, and 'EM'
                // reads the dispatch request. Every other type falls to the consumption order on
                // the EASY linked databases, whose text is given the Modern_Spanish_CI_AS
                // collation. Each subquery is scalar, so if one matches several rows SQL Server
                // raises an error and the catch returns an empty table.
                string sql = "SELECT 'True'AS sel,pg.G_COD AS NumGuia,pg.gim_numero_movimiento AS NumMov,gim_fecha_creacion AS fecha,pg.gim_tipo_movimiento AS tipoMov," +
                                    " CASE" +
                                    "	   WHEN pg.gim_tipo_movimiento in(select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A') THEN" +
                                    "        (SELECT ID_BODEGA FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov=pg.gim_tipo_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='P'" +
                                    "THEN" +
                                    "        (SELECT  COD_CLI FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK) WHERE p.PC_COD=pg.gim_numero_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='EM' THEN" +
                                    "        (SELECT sd.psd_codigo_destino FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento) " +
                                    "  ELSE" +
                                     "        (SELECT cc.oficina COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)" +
                                     "INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK)" +
                                     "        ON oc.CENTRO_GESTION=cc.ctcosto	" +
                                    " WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento)" +
                                    "    END AS id_cliente," +

                                    "  CASE" +
                                    "	   WHEN pg.gim_tipo_movimiento in(select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A') THEN" +
                                    "        (SELECT TR_NOMBODH FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov=pg.gim_tipo_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='P'" +
                                    "THEN" +
                                    "        (SELECT c.CLI_RAZON FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK)" +
                                    "  INNER JOIN dbo.CLIENTE AS c WITH(NOLOCK) on p.cod_cli=c.cod_cli	WHERE p.PC_COD=pg.gim_numero_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='EM' THEN" +
                                    "        (SELECT sd.psd_nombre_destino FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)" +
                                    "  ELSE" +
                                    "        (SELECT cc.descripcion COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)" +
                                    "        INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) ON oc.CENTRO_GESTION=cc.ctcosto WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento )" +
                                    "  END AS nombre," +

                                    "  CASE" +
                                    "	   WHEN pg.gim_tipo_movimiento in(select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A') THEN" +
                                    "        (SELECT tc.TR_DIRBODH FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov=pg.gim_tipo_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='P'" +
                                    "THEN" +
                                    "        (SELECT dr.DIR_DETALL  FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK)" +
                                    "	INNER JOIN dbo.DIR_CLI AS dr WITH(NOLOCK)" +
                                    "        ON p.COD_CLI = dr.COD_CLI and p.PC_DIRCOD=dr.ID_DIR WHERE p.PC_COD=pg.gim_numero_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='EM' THEN" +
                                    "        (SELECT sd.psd_descripcion_direccion FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)" +
                                    "  ELSE " +
                                    "	    (SELECT o.Direccion1 COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)" +
                                    "        INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) ON oc.CENTRO_GESTION=cc.ctcosto	INNER JOIN Easy.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK)" +
                                    "        ON cc.oficina=o.Oficina	WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento)" +
                                    "    END AS direccion," +

                                    "  CASE" +
                                    "	   WHEN pg.gim_tipo_movimiento in(select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A') THEN" +
                                    "        (SELECT tc.tr_ciudad FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov=pg.gim_tipo_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='P'" +
                                    "THEN" +
                                    "        (SELECT dr.DIR_CIUDAD  FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK)" +
                                    "INNER JOIN dbo.DIR_CLI AS dr WITH(NOLOCK) ON p.COD_CLI = dr.COD_CLI and p.PC_DIRCOD=dr.ID_DIR WHERE p.PC_COD=pg.gim_numero_movimiento)" +
                                    "	   WHEN pg.gim_tipo_movimiento='EM' THEN" +
                                    "        (SELECT sd.psd_ciudad FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)" +
                                    "  ELSE" +
                                    "        (SELECT oc.Ciudad COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)" +
                                    "        WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento)" +
                                    "    END AS Ciudad," +

                                    "  CASE" +
                                    "	   WHEN pg.gim_tipo_movimiento in(select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A') THEN" +
                                    "        (SELECT o.telefono1 FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) INNER JOIN EASY.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK)" +
                                    "        ON tc.id_bodega=o.Oficina COLLATE Modern_Spanish_CI_AS  WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov=pg.gim_tipo_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='P'" +
                                    "THEN" +
                                    "        (SELECT dr.DIR_TELFCTO FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK) INNER JOIN dbo.DIR_CLI AS dr WITH(NOLOCK)	ON p.COD_CLI = dr.COD_CLI and p.PC_DIRCOD=dr.ID_DIR WHERE p.PC_COD=pg.gim_numero_movimiento)" +
                                    "    WHEN pg.gim_tipo_movimiento='EM' THEN" +
                                    "        (SELECT sd.psd_telefono FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)" +
                                    "  ELSE" +
                                    "        (SELECT o.telefono1 COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)" +
                                    "        INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) ON oc.CENTRO_GESTION=cc.ctcosto INNER JOIN Easy.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) ON cc.oficina=o.Oficina WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento)" +
                                    "    END AS Telefono1, 0 AS Telefono2," +
                                    "pro.p_nombre AS empresa, pro.p_cod,pg.gim_peso,pg.gim_secuencial,pg.gim_Cajas as Cajas,pg.gim_Fundas as Fundas, pg.gim_Pacas as Pacas  FROM dbo.PL_GuiasEtiquetasImpresas AS pg WITH(NOLOCK)" +
                                    "INNER JOIN dbo.TRST_PROPIETARIOS AS pro WITH(NOLOCK)" +
                                    "ON pg.p_cod=pro.p_cod WHERE pg.gim_codigo=@codigoEtiqueta";
                DataTable dt = new DataTable();
                ComandoSelect = CrearComando(sql, CommandType.Text);
                AgregarParametro(ComandoSelect, "@codigoEtiqueta", codigoEtiqueta);
                // A code that matches no label gives an empty table, the same result the catch
                // gives on an error, so callers cannot tell the two apart.
                Recuperar(dt);
                return dt;
            }
            catch
            {
                // On any failure the current Transaccion is rolled back and an empty table is
                // returned instead of the exception.
                Transaccion.Rollback();
                return new DataTable();
            }
        }
        /// <summary>
        /// Returns every label row printed for one guide number and owner, with the same columns as
        /// the single-label overload plus gim_id_localidad. Transfer types are not looked up in
        /// PL_PAR_AmbienteEmpresa here. Each CASE tests 'P', 'EM', 'OC' and, in the first three
        /// destination columns, 'VF'; any other type is read from TRASPASOCAB.
        /// </summary>
        public DataTable obtenerDatosReImprimir(string numeroGuia, string idPropietario)
        {
            try
            {
                // For 'VF' rows, NumMov is cut out of gim_usuario_modifica. It starts at the third
                // character, and its length is the result of pl.fn_ObtenerIndiceAnio on that text
                // minus one. For example, a result of 12 gives the 11 characters from position 3
                // to 13. 'VF' rows take id_cliente, nombre and direccion from their own label
                // columns. Ciudad and Telefono1 have no 'VF' branch, so for those rows both come
                // from the TRASPASOCAB subquery.
                string sql = @"SELECT 'True'AS sel,pg.G_COD AS NumGuia,
                            case when pg.gim_tipo_movimiento='VF'
                            then 
                                     substring(pg.gim_usuario_modifica,3,convert (int,(select pl.fn_ObtenerIndiceAnio(pg.gim_usuario_modifica)-1))) --substring(pg.gim_usuario_modifica,3,10)
                            else
                                    pg.gim_numero_movimiento 
                            END AS NumMov,
                            gim_fecha_creacion AS fecha,pg.gim_tipo_movimiento AS tipoMov,  
                            CASE WHEN pg.gim_tipo_movimiento='P'
		                            THEN        
			                            (SELECT  COD_CLI FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK) WHERE p.PC_COD=pg.gim_numero_movimiento)    
		                            WHEN pg.gim_tipo_movimiento='EM' 
		                            THEN        
			                            (SELECT sd.psd_codigo_destino FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)   
		                            WHEN pg.gim_tipo_movimiento='OC' 
		                            THEN        
			                            (SELECT cc.oficina COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)
			                            INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) ON oc.CENTRO_GESTION=cc.ctcosto	
			                            WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento)    
                                    when pg.gim_tipo_movimiento='VF'
									then
										 gim_id_cliente
		                            ELSE       
			                            (SELECT ID_BODEGA FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov=pg.gim_tipo_movimiento)
                            END AS id_cliente,  
                            CASE WHEN pg.gim_tipo_movimiento='P'
		                            THEN        
			                            (SELECT c.CLI_RAZON FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK)  INNER JOIN dbo.CLIENTE AS c WITH(NOLOCK) on p.cod_cli=c.cod_cli	WHERE p.PC_COD=pg.gim_numero_movimiento)    
		                            WHEN pg.gim_tipo_movimiento='EM' 
		                            THEN        
			                            (SELECT sd.psd_nombre_destino FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)   
		                            When  pg.gim_tipo_movimiento='OC'
			                            then        
			                            (SELECT cc.descripcion COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)
			                            INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) ON oc.CENTRO_GESTION=cc.ctcosto WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento )   
                                    when pg.gim_tipo_movimiento='VF'
									then
										 gim_nombre_destino
		                            else        
			                            (SELECT TR_NOMBODH FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov = pg.gim_tipo_movimiento ) 
                            END AS nombre,  
                            CASE WHEN pg.gim_tipo_movimiento='P'
		                            THEN        
			                            (SELECT dr.DIR_DETALL  FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK)	
			                            INNER JOIN dbo.DIR_CLI AS dr WITH(NOLOCK)        ON p.COD_CLI = dr.COD_CLI and p.PC_DIRCOD=dr.ID_DIR 
			                            WHERE p.PC_COD=pg.gim_numero_movimiento)    
		                            WHEN pg.gim_tipo_movimiento='EM' 
		                            THEN        
			                            (SELECT sd.psd_descripcion_direccion FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)   
		                            WHEN pg.gim_tipo_movimiento='OC' 
		                            THEN  	    
			                            (SELECT o.Direccion1 COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)        
			                            INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) ON oc.CENTRO_GESTION=cc.ctcosto	
			                            INNER JOIN Easy.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) ON cc.oficina=o.Oficina	
			                            WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento)    
                                    when pg.gim_tipo_movimiento='VF'
									then
										 gim_direccion_destino
		                            ELSE        
			                            (SELECT tc.TR_DIRBODH FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov = pg.gim_tipo_movimiento) 
                            END AS direccion, 
                            CASE WHEN pg.gim_tipo_movimiento='P'
		                            THEN        
			                            (SELECT dr.DIR_CIUDAD  FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK)
			                            INNER JOIN dbo.DIR_CLI AS dr WITH(NOLOCK) ON p.COD_CLI = dr.COD_CLI and p.PC_DIRCOD=dr.ID_DIR 
			                            WHERE p.PC_COD=pg.gim_numero_movimiento)	   
		                            WHEN pg.gim_tipo_movimiento='EM' 
		                            THEN        
			                            (SELECT sd.psd_ciudad FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)   
		                            WHEN pg.gim_tipo_movimiento='OC' 
		                            THEN         
			                            (SELECT oc.Ciudad COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)        
			                            WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento)    
		                            else        
			                            (SELECT tc.tr_ciudad FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov =pg.gim_tipo_movimiento )
                            END AS Ciudad,  
                            CASE 
		                            WHEN pg.gim_tipo_movimiento='P'
		                            THEN        
			                            (SELECT dr.DIR_TELFCTO FROM  dbo.PEDIDO_CAB AS p WITH(NOLOCK) 
			                            INNER JOIN dbo.DIR_CLI AS dr WITH(NOLOCK)	ON p.COD_CLI = dr.COD_CLI and p.PC_DIRCOD=dr.ID_DIR 
			                            WHERE p.PC_COD=pg.gim_numero_movimiento)    
		                            WHEN pg.gim_tipo_movimiento='EM' 
		                            THEN        
			                            (SELECT sd.psd_telefono FROM dbo.PL_SolicitudDespacho AS sd WITH(NOLOCK) WHERE sd.psd_codigo=pg.gim_numero_movimiento)   
		                            WHEN pg.gim_tipo_movimiento='OC' 
		                            THEN         
			                            (SELECT o.telefono1 COLLATE Modern_Spanish_CI_AS FROM EASY.EasyGestionEmpresarial.dbo.TBL_ORDENCONSUMO AS oc WITH(NOLOCK)        
			                            INNER JOIN EASY.EasyContabilidad.dbo.CTCOSTO AS cc WITH(NOLOCK) ON oc.CENTRO_GESTION=cc.ctcosto 
			                            INNER JOIN Easy.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK) ON cc.oficina=o.Oficina 
			                            WHERE oc.NUMERO_ORDEN=pg.gim_numero_movimiento)    
		                            ELSE        
			                            (SELECT o.telefono1 FROM dbo.TRASPASOCAB AS tc WITH(NOLOCK) 
			                            INNER JOIN EASY.EasyGestionEmpresarial.dbo.Oficina AS o WITH(NOLOCK)        ON tc.id_bodega=o.Oficina COLLATE Modern_Spanish_CI_AS  
			                            WHERE tc.TR_FOL=pg.gim_numero_movimiento AND tc.tr_tipomov = pg.gim_tipo_movimiento)    
                            END AS Telefono1, 0 AS Telefono2,pro.p_nombre AS empresa, pro.p_cod,pg.gim_peso,pg.gim_secuencial,pg.gim_Cajas as Cajas,pg.gim_Fundas as Fundas, pg.gim_Pacas as Pacas,pg.gim_id_localidad  
                            FROM dbo.PL_GuiasEtiquetasImpresas AS pg WITH(NOLOCK)INNER JOIN dbo.TRST_PROPIETARIOS AS pro WITH(NOLOCK)ON pg.p_cod=pro.p_cod 
                            WHERE pg.g_cod=@numeroGuia and pg.p_cod = @idPropietario"; 
                DataTable dt = new DataTable();
                ComandoSelect = CrearComando(sql, CommandType.Text);
                // Rows must match both the guide number and the owner code, so labels of the same
                // guide number under another owner are not returned.
                AgregarParametro(ComandoSelect, "@numeroGuia", numeroGuia);
                AgregarParametro(ComandoSelect, "@idPropietario", idPropietario);
                Recuperar(dt);
                return dt;
            }
            catch
            {
                // As in the other overload, an error rolls back Transaccion and reaches the caller
                // only as an empty table.
                Transaccion.Rollback();
                return new DataTable();
            }
        }
        #endregion reimprimir_etiqueta


        /// <summary>
        /// Returns the first active sequence setting for an owner. The query has no ORDER BY, so
        /// when an owner has more than one active row, SQL Server may return any of them. There is
        /// no catch, so a database error reaches the caller.
        /// </summary>
        public DataTable obtenerSecuencial(string codigoEmpresa)
        {
            string sql = " set language 'us_english' SELECT top 1* FROM PL_PAR_SecuencialEmpresaEnvio AS ps WITH(NOLOCK) "+
                                " WHERE ps.p_cod=@codigoEmpresa AND ps.sec_estado='A' ";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            AgregarParametro(ComandoSelect, "@codigoEmpresa", codigoEmpresa);
            DataTable dtSecuencial= new DataTable();
            Recuperar(dtSecuencial);
            return dtSecuencial;
        }
        /// <summary>
        /// Returns the owners enabled for label printing, headed by a placeholder row with code
        /// '-1' and the text '[Seleccionar]'.
        /// </summary>
        public DataTable obtenerPropietarios()
        {
            // UNION ALL pairs the placeholder's four columns with SELECT * by position.
            // TRST_PROPIETARIOS must therefore have exactly these four columns, in this order and
            // with compatible types. Any added column makes the query fail, and the catch then
            // returns an empty table.
            string sql = " set language 'us_english' SELECT '-1' AS p_cod,'[Seleccionar]' AS p_nombre,'ACTIVO' AS estado,'S' AS pro_imprime_etiqueta "+
                            "UNION all SELECT * FROM dbo.TRST_PROPIETARIOS AS p WITH(NOLOCK) WHERE p.pro_imprime_etiqueta='S' AND estado='ACTIVO' ";
            try
            {
                ComandoSelect = CrearComando(sql, CommandType.Text);
                DataTable dt = new DataTable();
                Recuperar(dt);
                return dt;
            }
            catch (Exception ex)
            {
                Transaccion.Rollback();
                return new DataTable();
            }
        }
        /// <summary>
        /// Saves a new sequence setting per owner and retires the previous ones inside one
        /// transaction. Every row of dtSecuencial gets the same new sec_codigo taken from
        /// CONTADORES, and each row of dtSecuencialAnterior is marked inactive. The counter is then
        /// advanced and the new rows are passed to Grabar. The result is "OK|" plus the assigned
        /// code, or the exception message after a rollback.
        /// </summary>
        public string guardarConfiguracionSecuencial(DataTable dtSecuencial,DataTable dtSecuencialAnterior)
        {
            string sql = "";
            // The transaction is created before any statement runs, so the counter read, the
            // deactivations, the counter update and Grabar commit or roll back together.
            Transaccion = CrearTransaccion();
            try
            {
                LD_EASY ld_catalogos = new LD_EASY("PLBODEGA", "BODCONEASY");
                Int64 contador = 0;
                // The counter row is found by table name alone, while the later UPDATE also
                // requires tipo='Secuencial'. The value read here becomes the code given to the
                // new rows.
                sql = " select * from CONTADORES where NombreTabla = 'PL_PAR_SecuencialEmpresaEnvio'";
                ComandoSelect = CrearComando(sql, CommandType.Text);
                DataTable dtContador = new DataTable();
                Recuperar(dtContador);
                // A missing counter row throws; the catch then rolls back and returns this
                // message.
                if (dtContador.Rows.Count == 0) throw new Exception("No se ha encontrado el contador para la tabla DEVOLUCIONES");
                contador = Convert.ToInt64(dtContador.Rows[0]["contador"]);
                // All new rows share one sec_codigo, so they differ only by p_cod, and the primary
                // key set below depends on that.
                for (int i = 0; i < dtSecuencial.Rows.Count; i++)
                {
                    dtSecuencial.Rows[i]["sec_codigo"] = contador;
                }
                    // The counter is moved one past the code just used. Example: a stored counter
                    // of 57 gives the new rows sec_codigo 57, writes 58 back to CONTADORES and
                    // returns "OK|57".
                    contador = contador + 1;
                // Each earlier setting is set to 'I' by its own sec_codigo and p_cod before the
                // new rows are saved. This happens in the same transaction, so a later failure
                // also undoes these deactivations.
                for (int j = 0; j < dtSecuencialAnterior.Rows.Count; j++)
                {
                    sql = " UPDATE PL_PAR_SecuencialEmpresaEnvio SET sec_ESTADO='I' WHERE sec_codigo=@sec_codigo and p_cod=@p_cod";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@sec_codigo", dtSecuencialAnterior.Rows[j]["sec_codigo"].ToString());
                    AgregarParametro(ComandoUpdate, "@p_cod", dtSecuencialAnterior.Rows[j]["p_cod"].ToString());
                    EjecutarNoQuery(ComandoUpdate);
                }
                
                // Writes back the advanced counter. This UPDATE also filters on tipo='Secuencial',
                // so it changes no row when the counter row read above has another tipo.
                sql = "UPDATE CONTADORES SET CONTADOR=" + contador.ToString() + " WHERE NombreTabla='PL_PAR_SecuencialEmpresaEnvio' and tipo='Secuencial'";
                ComandoUpdate = CrearComando(sql, CommandType.Text);
                EjecutarNoQuery(ComandoUpdate);

                dtSecuencial.TableName = "PL_PAR_SecuencialEmpresaEnvio";
                // Grabar receives the table named after the target table, keyed on sec_codigo and
                // p_cod. Setting PrimaryKey throws when two rows share both values. Since all rows
                // share one sec_codigo, that happens when two rows have the same p_cod.
                dtSecuencial.PrimaryKey = new DataColumn[] { dtSecuencial.Columns["sec_codigo"],dtSecuencial.Columns["p_cod"] };
                Grabar(dtSecuencial);
                Transaccion.Commit();
                // The counter was advanced before saving, so subtracting one gives back the
                // sec_codigo actually assigned to the new rows for the returned text.
                contador = contador - 1;

                return "OK|" + contador.ToString(); 
            }
            catch (Exception ex)
            {
                // On failure, callers get the exception message in place of an "OK|" result, so
                // they must check that prefix to detect errors.
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }
        /// <summary>
        /// Overwrites the dates, ranges, character count, minimum available and label count of
        /// existing sequence settings. It runs one UPDATE per row, matched by sec_codigo and p_cod,
        /// inside one transaction. A row whose key matches nothing updates zero rows without an
        /// error. Returns "OK", or the exception text after a rollback.
        /// </summary>
        public string updateConfiguracionSecuencial( DataTable dtSecuencial)
        {
            string sql = "";
            Transaccion = CrearTransaccion();
            try
            {
                LD_EASY ld_catalogos = new LD_EASY("PLBODEGA", "BODCONEASY");
                for (int i = 0; i < dtSecuencial.Rows.Count; i++)
                {
                    // SET LANGUAGE us_english fixes the date order to month-day-year for the
                    // string dates below. DateTime cells are sent as typed values, so the
                    // client culture does not change their day and month.
                    sql = " set language 'us_english' UPDATE PL_PAR_SecuencialEmpresaEnvio SET  sec_fecha_inicio=@sec_fecha_inicio , sec_fecha_fin=@sec_fecha_fin, sec_rango_inicial=@sec_rango_inicial , sec_rango_final=@sec_rango_final, sec_numero_caracteres=@sec_numero_caracteres , sec_minimo_disponible=@sec_minimo_disponible, sec_numero_etiquetas=@sec_numero_etiquetas WHERE sec_codigo=@sec_codigo and p_cod=@p_cod";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@sec_fecha_inicio", dtSecuencial.Rows[i]["sec_fecha_inicio"] is DateTime ? dtSecuencial.Rows[i]["sec_fecha_inicio"] : dtSecuencial.Rows[i]["sec_fecha_inicio"].ToString());
                    AgregarParametro(ComandoUpdate, "@sec_fecha_fin", dtSecuencial.Rows[i]["sec_fecha_fin"] is DateTime ? dtSecuencial.Rows[i]["sec_fecha_fin"] : dtSecuencial.Rows[i]["sec_fecha_fin"].ToString());
                    // The range, count and minimum values are bound as text, and SQL Server
                    // converts them to the column types. A value that does not convert raises an
                    // error and rolls back every row of the batch.
                    AgregarParametro(ComandoUpdate, "@sec_rango_inicial", dtSecuencial.Rows[i]["sec_rango_inicial"].ToString());
                    AgregarParametro(ComandoUpdate, "@sec_rango_final", dtSecuencial.Rows[i]["sec_rango_final"].ToString());
                    AgregarParametro(ComandoUpdate, "@sec_numero_caracteres", dtSecuencial.Rows[i]["sec_numero_caracteres"].ToString());
                    AgregarParametro(ComandoUpdate, "@sec_minimo_disponible", dtSecuencial.Rows[i]["sec_minimo_disponible"].ToString());
                    AgregarParametro(ComandoUpdate, "@sec_numero_etiquetas", dtSecuencial.Rows[i]["sec_numero_etiquetas"].ToString());
                    AgregarParametro(ComandoUpdate, "@sec_codigo", dtSecuencial.Rows[i]["sec_codigo"].ToString());
                    AgregarParametro(ComandoUpdate, "@p_cod", dtSecuencial.Rows[i]["p_cod"].ToString());
                    EjecutarNoQuery(ComandoUpdate);
                }
                // Commit is reached only after every row's UPDATE has succeeded; any failure also
                // undoes the rows updated before it.
                Transaccion.Commit();
                return "OK";
            }
            catch (Exception ex)
            {
                if (Transaccion != null)
                    Transaccion.Rollback();
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns the label count of the owner's active sequence setting, or 0 when the owner has
        /// none. If several active rows exist, the first one returned is used. A value that is not
        /// an integer makes int.Parse throw, and with no catch here that exception reaches the
        /// caller.
        /// </summary>
        public int numeroImpresionEtiquetas(string operadorLogistico)
        {
            string sql = " SELECT sec_numero_etiquetas FROM dbo.PL_PAR_SecuencialEmpresaEnvio AS s WITH(NOLOCK) "+
                               " WHERE s.sec_estado = 'A' and s.p_cod=@operadorLogistico";
            ComandoSelect = CrearComando(sql, CommandType.Text);
            AgregarParametro(ComandoSelect, "@operadorLogistico", operadorLogistico);
            DataTable dt = new DataTable();
            Recuperar(dt);
            if (dt.Rows.Count > 0)
                return int.Parse(dt.Rows[0]["sec_numero_etiquetas"].ToString());
            else return 0;
        }
        /// <summary>
        /// Marks a route sheet as opened by setting G_ESTADO to 'E' on the trst_guia row with that
        /// g_cod. It also records the machine IP, the given date text and the user. Returns "OK" or
        /// the exception message.
        /// </summary>
        public string abrirHojaRuta(string usuario, string fecha, string ip,string numeroHojaRuta)
        {
            string sql;
            try
            {
                // SET LANGUAGE english fixes the month-day-year order SQL Server uses when it
                // converts date text such as @fecha.
                sql = "SET LANGUAGE english update trst_guia set G_ESTADO='E',tg_ip_maquina_uso=@ip,tg_fecha_apertura_cierre=@fecha,tg_usuario_apertura_cierre=@usuario where g_cod=@numeroHojaRuta";
                ComandoUpdate = CrearComando(sql, CommandType.Text);
                AgregarParametro(ComandoUpdate, "@ip", ip);
                AgregarParametro(ComandoUpdate, "@fecha", fecha);
                AgregarParametro(ComandoUpdate, "@usuario", usuario);
                AgregarParametro(ComandoUpdate, "@numeroHojaRuta", numeroHojaRuta);
                // The affected-row count is not checked, so a number that matches no route sheet
                // still returns "OK".
                int res=EjecutarNoQuery(ComandoUpdate);
                return "OK";
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Updates a guide's opening state in trst_guia together with the machine IP and the user.
        /// Only when cierre is exactly "OK" (case-sensitive) is fecha also written to
        /// tg_fecha_apertura_cierre. Any other value, including null, leaves the stored date
        /// unchanged and ignores fecha.
        /// </summary>
        public string ActualizarGuia(string estado,string usuario,string fecha,string ip,string numeroGuia,string cierre)
        {
            string sql;
            try
            {
                if (cierre == "OK")
                {
                    sql = "SET LANGUAGE english update trst_guia set tg_estado_apertura=@estado,tg_ip_maquina_uso=@ip,tg_fecha_apertura_cierre=@fecha,tg_usuario_apertura_cierre=@usuario where g_cod=@numeroGuia";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@estado", estado);
                    AgregarParametro(ComandoUpdate, "@ip", ip);
                    AgregarParametro(ComandoUpdate, "@fecha", fecha);
                    AgregarParametro(ComandoUpdate, "@usuario", usuario);
                    AgregarParametro(ComandoUpdate, "@numeroGuia", numeroGuia);
                    int res2 = EjecutarNoQuery(ComandoUpdate);
                }
                else
                {
                    sql = "SET LANGUAGE english update trst_guia set tg_estado_apertura=@estado,tg_ip_maquina_uso=@ip,tg_usuario_apertura_cierre=@usuario where g_cod=@numeroGuia";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@estado", estado);
                    AgregarParametro(ComandoUpdate, "@ip", ip);
                    AgregarParametro(ComandoUpdate, "@usuario", usuario);
                    AgregarParametro(ComandoUpdate, "@numeroGuia", numeroGuia);
                    int res = EjecutarNoQuery(ComandoUpdate);
                }
                // As in abrirHojaRuta, "OK" is returned whether or not any row matched numeroGuia.
                return "OK";
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Stores the route-sheet order of client addresses. Each row of dtClientes sets
        /// dc_order_hoja_ruta on the DIR_CLI row matched by address, client and zone. The table
        /// must have the columns ORDEN, ID_DIR, CODIGO and ID_ZONA; a missing one throws and its
        /// message is returned.
        /// </summary>
        public string ordenGuiasHojaRuta_Clientes(DataTable dtClientes)
        {
            try
            {
               
                // No transaction is begun or rolled back here. When a row fails, updates already
                // sent for earlier rows are not undone by this method.
                for (int i = 0; i < dtClientes.Rows.Count; i++)
                {
                    // The values are bound as text. The update changes every DIR_CLI row that
                    // matches all three keys, and changes none, without an error, when none match.
                    string sql = "update DIR_CLI set dc_order_hoja_ruta=@orden where ID_DIR=@id_dir AND COD_CLI=@codigo and ID_ZONA=@id_zona";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@orden", dtClientes.Rows[i]["ORDEN"].ToString());
                    AgregarParametro(ComandoUpdate, "@id_dir", dtClientes.Rows[i]["ID_DIR"].ToString());
                    AgregarParametro(ComandoUpdate, "@codigo", dtClientes.Rows[i]["CODIGO"].ToString());
                    AgregarParametro(ComandoUpdate, "@id_zona", dtClientes.Rows[i]["ID_ZONA"].ToString());
                    EjecutarNoQuery(ComandoUpdate);
                }
                return "OK"; 
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        /// <summary>
        /// Same as the client version but for offices. Each row sets azt_orden_hoja_ruta on the
        /// ASIGNACION_ZONA_TRASPASOS rows matched by office code and name, read from the columns
        /// ORDEN, CODIGO and NOMBRE. Every assignment row with the same office and name receives
        /// the same order.
        /// </summary>
        public string ordenGuiasHojaRuta_Oficinas(DataTable dtClientes)
        {
            try
            {

                // As with the client ordering, a failure partway leaves the earlier rows updated
                // and returns only the exception message.
                for (int i = 0; i < dtClientes.Rows.Count; i++)
                {
                    string sql = "update ASIGNACION_ZONA_TRASPASOS set azt_orden_hoja_ruta=@orden where azt_oficina=@codigo AND AZT_NOMBRE=@nombre";
                    ComandoUpdate = CrearComando(sql, CommandType.Text);
                    AgregarParametro(ComandoUpdate, "@orden", dtClientes.Rows[i]["ORDEN"].ToString());
                    AgregarParametro(ComandoUpdate, "@codigo", dtClientes.Rows[i]["CODIGO"].ToString());
                    AgregarParametro(ComandoUpdate, "@nombre", dtClientes.Rows[i]["NOMBRE"].ToString());
                    EjecutarNoQuery(ComandoUpdate);
                }
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
