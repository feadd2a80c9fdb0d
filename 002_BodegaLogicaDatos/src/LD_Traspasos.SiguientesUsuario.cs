/*
 * Builds SQL text for warehouse transfer and consumption-order queries, runs it through the
 * inherited command members, and returns the rows as a DataTable. Two private helpers prepare
 * caller strings before they go into the SQL. EscaparTexto doubles single quotes for values placed
 * inside quoted literals, and ListaValores rewrites a comma-separated string into an IN list.
 * Every public method follows the same sequence: compose the text, assign it to ComandoSelect
 * through CrearComando, then pass a new named DataTable to Recuperar. Four of them treat a count
 * of zero or less as "nothing to fetch" and run a TOP 0 select, so the caller still gets the
 * expected columns with no rows.
 */
using System;
using System.Linq;
using EasySoft.LogicaDatos;
using System.Data;
using EasySoft.Util;


namespace Bodega.LogicaDatos
{
    public partial class LD_Traspasos:ADGenerico
    {
        /// <summary>
        /// Doubles each single quote so the value can sit between quotes in a SQL literal. For
        /// example O'Neil becomes O''Neil. Null is returned as null, and concatenating null into
        /// the SQL adds nothing between the quotes.
        /// </summary>
        private static string EscaparTexto(string valor)
        {
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated string into the body of a SQL IN list, each element handled
        /// separately. Example: " 123, 'TA',T'B" becomes "123,'TA','T''B'". A null input returns
        /// null.
        /// </summary>
        private static string ListaValores(string valores)
        {
            if (valores == null)
                return null;
            // Split is done on every comma, so an element cannot itself contain a comma. Blank
            // pieces such as those from "1,,2" survive the split and are handled below.
            return string.Join(",", valores.Split(',').Select(v =>
            {
                string elemento = v.Trim();
                // Elements made only of digits are emitted bare, so "00123" stays 00123 without
                // quotes. The length check keeps the empty string out of this branch, because All
                // returns true on an empty sequence.
                if (elemento.Length > 0 && elemento.All(c => c >= '0' && c <= '9'))
                    return elemento;
                // An element already wrapped in quotes has them stripped and its doubled quotes
                // collapsed before re-escaping. This keeps "'TA'" from turning into "'''TA'''", so
                // pre-quoted and unquoted input give the same result.
                if (elemento.Length >= 2 && elemento.StartsWith("'") && elemento.EndsWith("'"))
                    elemento = elemento.Substring(1, elemento.Length - 2).Replace("''", "'");
                // Everything that is not all digits ends up quoted; an empty element becomes ''.
                return "'" + EscaparTexto(elemento) + "'";
            }));
        }

        /// <summary>
        /// Returns the detail lines of pending transfers for printing. It takes up to the requested
        /// number of folios with priority 0 or 1 and, separately, up to the same number with any
        /// other priority, so as many as twice that count can come back.
        /// </summary>
        public DataTable getOrdenesImpresion(string cantidadtraspasos)
        {
            int cantidad;
            // The TryParse result is ignored. Text that is not a number leaves cantidad at 0,
            // which makes both TOP 0 subqueries empty, so no rows are returned.
            int.TryParse(cantidadtraspasos, out cantidad);

            // Both halves of the UNION share the same joins and outer filters: state A, not
            // confirmed, and a movement type listed as active for TRASPASOS in
            // PL_PAR_AmbienteEmpresa. Inside each subquery, a transfer whose TR_REGIONUBICACION is
            // an aisle marked imprimir = 'N' is skipped unless its origin type is PP. A missing
            // location shows as UB-TEMP. The inner join to tbl_articulos drops lines whose product
            // has no row there. Final ordering is priority, dispatch time, folio, then location.
            string comado = @"with tblmov as (
                            SELECT TRASPASOCAB.TR_FOL, TRASPASOCAB.TR_USUD, TRASPASOCAB.TR_USUA, TRASPASOCAB.TR_FECEM, TRASPASOCAB.TR_NOMBODD, 
                              TRASPASOCAB.TR_DIRBODD, TRASPASOCAB.TR_NOMBODH, TRASPASOCAB.TR_DIRBODH, TRASPASOCAB.TR_OBS, TRASPASOCAB.TR_FECDES, 
                              TRASPASODET.TRD_CODL, TRASPASODET.TRD_COD, TRASPASODET.PR_COD, TRASPASODET.PR_CODB, TRASPASODET.TRD_CAND, TRASPASODET.TRD_UME, 
                              TRASPASODET.TRD_CANF, ZONA.Z_DESC, ARTICULO.PR_NOMBRE, ISNULL(UBICACION.UB_DETAL, 'UB-TEMP') AS UB_DETAL, ISNULL(UBICACION.UB_CAJA, 
                              'UB-TEMP') AS UB_CAJA, TRASPASOCAB.TR_FOLRE, TRASPASOCAB.TR_CIUDAD, TRASPASOCAB.TR_TIPOMOV,ph.HORADESPACHO, tr_prioridad, art.status, 
                              TRASPASOCAB.tr_es_express as esexpress, TRASPASODET.TRD_LOTE LOTE  ,
                              (select ceh_parametrizacion_cliente from [pl].[fn_DescripcionClienteEspecial](TRASPASOCAB.ID_BODEGA)) CLIENTE_E, isnull (tc.tc_cantidad, '') as PROGRAMADO  
                       FROM         TRASPASOCAB WITH (nolock) INNER JOIN
                                             TRASPASODET WITH (nolock) ON TRASPASOCAB.TR_FOL = TRASPASODET.TR_FOL and TRASPASOCAB.tr_tipomov = TRASPASODET.tr_tipomov LEFT JOIN
                                         [EASY].[EASYGESTIONEMPRESARIAL].abst.tbl_TraspasoControlado tc WITH (nolock) ON TRASPASOCAB.TR_FOL = tc.tc_numero_traspaso LEFT OUTER JOIN
                                         ZONA WITH (nolock) ON TRASPASOCAB.ID_ZONA = ZONA.ID_ZONA LEFT OUTER JOIN
                                         ARTICULO WITH (nolock) ON TRASPASODET.PR_COD = ARTICULO.PR_COD INNER JOIN 
                                   EASY.easygestionempresarial.dbo.tbl_articulos AS art WITH(NOLOCK)
                                    ON dbo.TRASPASODET.PR_COD=art.codigo COLLATE Modern_Spanish_CI_AS LEFT OUTER JOIN
                                         UBICACION WITH (nolock)ON TRASPASODET.UB_ID = UBICACION.UB_ID
                                                    AND UBICACION.PR_COD = ARTICULO.PR_COD LEFT JOIN PEDIDOSHORADET ph WITH(nolock) ON
                                                    ZONA.ID_ZONA= ph.ID_ZONA
                                                    WHERE TRASPASOCAB.TR_FOL IN
                                                          (SELECT TOP " + cantidad + @" TR_FOL FROM dbo.TRASPASOCAB WITH(NOLOCK) WHERE (TRASPASOCAB.TR_ESTADO = 'A' AND TRASPASOCAB.TR_ESTCONF = 'N') 
                                                      AND (TRASPASOCAB.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'))
                                                      and (TRASPASOCAB.TR_REGIONUBICACION not in (SELECT DISTINCT pasillo COLLATE SQL_Latin1_General_CP1_CI_AS
                                                      FROM EASY.EasyGestionEmpresarial.dbo.tbl_UbicacionesCortes WHERE imprimir = 'N') OR tr_tipoorg IN ('PP') ) 
                                                       and tr_prioridad in (0,1)
                                                      order by tr_prioridad
                                                        ) 
                                  AND (TRASPASOCAB.TR_ESTADO = 'A' AND TRASPASOCAB.TR_ESTCONF = 'N') AND (TRASPASOCAB.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'))
               UNION 
            SELECT      top 100 percent TRASPASOCAB.TR_FOL, TRASPASOCAB.TR_USUD, TRASPASOCAB.TR_USUA, TRASPASOCAB.TR_FECEM, TRASPASOCAB.TR_NOMBODD, 
                              TRASPASOCAB.TR_DIRBODD, TRASPASOCAB.TR_NOMBODH, TRASPASOCAB.TR_DIRBODH, TRASPASOCAB.TR_OBS, TRASPASOCAB.TR_FECDES, 
                              TRASPASODET.TRD_CODL, TRASPASODET.TRD_COD, TRASPASODET.PR_COD, TRASPASODET.PR_CODB, TRASPASODET.TRD_CAND, TRASPASODET.TRD_UME, 
                              TRASPASODET.TRD_CANF, ZONA.Z_DESC, ARTICULO.PR_NOMBRE, ISNULL(UBICACION.UB_DETAL, 'UB-TEMP') AS UB_DETAL, ISNULL(UBICACION.UB_CAJA, 
                              'UB-TEMP') AS UB_CAJA, TRASPASOCAB.TR_FOLRE, TRASPASOCAB.TR_CIUDAD, TRASPASOCAB.TR_TIPOMOV,ph.HORADESPACHO, tr_prioridad,art.status, 
                              TRASPASOCAB.tr_es_express as esexpress, TRASPASODET.TRD_LOTE LOTE  ,
                              (select ceh_parametrizacion_cliente from [pl].[fn_DescripcionClienteEspecial](TRASPASOCAB.ID_BODEGA)) CLIENTE_E, isnull (tc.tc_cantidad, '') as PROGRAMADO  
                       FROM         TRASPASOCAB WITH (nolock) INNER JOIN
                                             TRASPASODET WITH (nolock) ON TRASPASOCAB.TR_FOL = TRASPASODET.TR_FOL and TRASPASOCAB.tr_tipomov = TRASPASODET.tr_tipomov  LEFT JOIN
                                         [EASY].[EASYGESTIONEMPRESARIAL].abst.tbl_TraspasoControlado tc WITH (nolock) ON TRASPASOCAB.TR_FOL = tc.tc_numero_traspaso LEFT OUTER JOIN
                                         ZONA WITH (nolock) ON TRASPASOCAB.ID_ZONA = ZONA.ID_ZONA LEFT OUTER JOIN
                                         ARTICULO WITH (nolock) ON TRASPASODET.PR_COD = ARTICULO.PR_COD INNER JOIN 
                                   easy.easygestionempresarial.dbo.tbl_articulos AS art WITH(NOLOCK)
                                    ON dbo.TRASPASODET.PR_COD=art.codigo COLLATE Modern_Spanish_CI_AS LEFT OUTER JOIN
                                         UBICACION WITH (nolock)ON TRASPASODET.UB_ID = UBICACION.UB_ID
                                                    AND UBICACION.PR_COD = ARTICULO.PR_COD LEFT JOIN PEDIDOSHORADET ph WITH(nolock) ON
                                                    ZONA.ID_ZONA= ph.ID_ZONA
                                                    WHERE TRASPASOCAB.TR_FOL IN
                                                          (SELECT TOP " + cantidad + @" TR_FOL FROM dbo.TRASPASOCAB WITH(NOLOCK) WHERE (TRASPASOCAB.TR_ESTADO = 'A' AND TRASPASOCAB.TR_ESTCONF = 'N') 
                                                      AND (TRASPASOCAB.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'))
                                                      and (TRASPASOCAB.TR_REGIONUBICACION not in (SELECT DISTINCT pasillo COLLATE SQL_Latin1_General_CP1_CI_AS
                                                      FROM EASY.EasyGestionEmpresarial.dbo.tbl_UbicacionesCortes WHERE imprimir = 'N') OR tr_tipoorg IN ('PP') ) 
                                                       and tr_prioridad not in (0,1)
                                                        
                                                        ) 
                                  AND (TRASPASOCAB.TR_ESTADO = 'A' AND TRASPASOCAB.TR_ESTCONF = 'N') AND (TRASPASOCAB.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'))
                    ORDER BY ph.HORADESPACHO,TRASPASOCAB.TR_FOL,UB_DETAL
                    )
                    SELECT * FROM tblmov WITH(nolock) ORDER BY tr_prioridad,HORADESPACHO,TR_FOL,UB_DETAL ";

            // The DataTable name is set here for the caller; the same name is used by
            // getTraspasoImpresion_movimientos.
            DataTable tabla = new DataTable("TraspasoDetImpresion");
            // Recuperar receives only the table, so the query reaches it through ComandoSelect,
            // which must be assigned first.
            this.ComandoSelect = this.CrearComando(comado, System.Data.CommandType.Text);
            this.Recuperar(tabla);
            return tabla;
        }

        /// <summary>
        /// Fetches the next invoiced transfers for a warehouse through a stored procedure, or an
        /// empty result when the count is not positive.
        /// </summary>
        public DataTable FacturadosUsuario(int numeropedidos, string bodega)
        {
            string busqueda = "";
            // numeropedidos is already an int, so the conversion leaves it unchanged. Zero and
            // negative values take the empty branch.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
            // The count is written from an int and needs no escaping. The warehouse code is
            // escaped because it goes inside quotes.
            busqueda = @"exec [pl].[pa_ImprimirFacturados] '" + numeropedidos.ToString() + "','" + EscaparTexto(bodega) + "' ";
            }else{
            // TOP 0 returns no rows but gives the table the same six columns (TR_FOL, TR_TIPOMOV,
            // HORAPEDIDO, HORADESPACHO, orden, TR_PRIORIDAD) that the other branch is expected to
            // give, so callers can read columns without checking.
            busqueda = @"select top 0  TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD from TRASPASOCAB(nolock)";
            }
            this.ComandoSelect = this.CrearComando(busqueda, System.Data.CommandType.Text);
            DataTable tabla = new DataTable("TRASPASOUSUARIO");
            this.Recuperar(tabla);
            return tabla;
        }

        /// <summary>
        /// Returns the print detail of specific transfers already in state C, chosen by folio list.
        /// intipos is either the word "orden" or a comma-separated list of movement types.
        /// </summary>
        public System.Data.DataTable getTraspasoImpresion_movimientos(string inmovimientos, string intipos)
        {
            string comado = "";
            // "orden" is matched exactly and case-sensitively; any other value, including null, is
            // taken as a list of movement types.
            if (intipos == "orden")
            {
                // In this branch the movement type is fixed to TA and rows follow ot_orden from
                // OrdenamientoTraspasosArchivo, then location. TR_NOMBODD and TR_DIRBODD do not
                // carry warehouse name and address here: they hold the invoiced-transfer banner
                // and the *F* marker that tell invoiced items apart on the printout. A missing
                // locality shows as S/N.
                comado = @"SELECT TRASPASOCAB.TR_FOL, TRASPASOCAB.TR_USUD, TRASPASOCAB.TR_USUA, TRASPASOCAB.TR_FECEM, 
                 CASE when tr_es_pedido_facturado = 'S' THEN '*Traspaso con Productos Facturados*' else '' end TR_NOMBODD, 
                 CASE when tr_es_pedido_facturado = 'S' and od_cantidad_facturado > 0 THEN '*F*' else '' end TR_DIRBODD, TRASPASOCAB.TR_NOMBODH, TRASPASOCAB.TR_DIRBODH, TRASPASOCAB.TR_OBS, TRASPASOCAB.TR_FECDES, 
                 TRASPASODET.TRD_CODL, TRASPASODET.TRD_COD, TRASPASODET.PR_COD, TRASPASODET.PR_CODB, TRASPASODET.TRD_CAND, TRASPASODET.TRD_UME, 
                 TRASPASODET.TRD_CANF, ZONA.Z_DESC, ARTICULO.PR_NOMBRE, ISNULL(UBICACION.UB_DETAL, 'UB-TEMP') AS UB_DETAL, ISNULL(UBICACION.UB_CAJA, 'UB-TEMP') AS UB_CAJA, TRASPASOCAB.TR_FOLRE, isnull(l.nombre,'S/N') TR_CIUDAD, TRASPASOCAB.TR_TIPOMOV,ph.HORADESPACHO,tr_prioridad,'' as status
                        , TRASPASOCAB.tr_es_express as esexpress, 
                 TRASPASODET.TRD_LOTE LOTE 
              ,(select ceh_parametrizacion_cliente from [pl].[fn_DescripcionClienteEspecial](TRASPASOCAB.ID_BODEGA)) CLIENTE_E,isnull (tc.tc_cantidad, '') as PROGRAMADO
                FROM  TRASPASOCAB WITH (nolock) INNER JOIN TRASPASODET WITH (nolock) ON TRASPASOCAB.TR_FOL = TRASPASODET.TR_FOL and TRASPASOCAB.tr_tipomov = TRASPASODET.tr_tipomov  LEFT JOIN [EASY].[EASYGESTIONEMPRESARIAL].abst.tbl_TraspasoControlado tc WITH (nolock) ON TRASPASOCAB.TR_FOL = tc.tc_numero_traspaso  LEFT OUTER JOIN ZONA WITH (nolock) ON TRASPASOCAB.ID_ZONA = ZONA.ID_ZONA LEFT OUTER JOIN
                                  ARTICULO WITH (nolock) ON TRASPASODET.PR_COD = ARTICULO.PR_COD LEFT OUTER JOIN UBICACION WITH (nolock) ON TRASPASODET.UB_ID = UBICACION.UB_ID
                AND UBICACION.PR_COD = ARTICULO.PR_COD LEFT JOIN PEDIDOSHORADET ph WITH(nolock) ON ZONA.ID_ZONA= ph.ID_ZONA  LEFT OUTER JOIN tbl_localidad l (nolock) on TRASPASOCAB.TR_IDLOCALIDAD = l.id
				LEFT JOIN [pl].[tbl_OrdenamientoTraspasosArchivo] phc with (nolock) on  phc.ot_codigo_movimiento = TRASPASOCAB.tr_fol
                WHERE TRASPASOCAB.TR_FOL IN (" + ListaValores(inmovimientos) + ") AND (TRASPASOCAB.TR_ESTADO = 'C') AND (TRASPASOCAB.TR_TIPOMOV IN ('TA')) order by ot_orden,UB_DETAL";
            }
            else
            {
                // Same columns and joins as the "orden" branch, but without the ordering table.
                // Here intipos goes through ListaValores, so "TA,TB" becomes 'TA','TB'. Rows
                // follow dispatch time, folio, then location.
                comado = @"SELECT TRASPASOCAB.TR_FOL, TRASPASOCAB.TR_USUD, TRASPASOCAB.TR_USUA, TRASPASOCAB.TR_FECEM, 
                 CASE when tr_es_pedido_facturado = 'S' THEN '*Traspaso con Productos Facturados*' else '' end TR_NOMBODD, 
                 CASE when tr_es_pedido_facturado = 'S' and od_cantidad_facturado > 0 THEN '*F*' else '' end TR_DIRBODD, TRASPASOCAB.TR_NOMBODH, TRASPASOCAB.TR_DIRBODH, TRASPASOCAB.TR_OBS, TRASPASOCAB.TR_FECDES, 
                 TRASPASODET.TRD_CODL, TRASPASODET.TRD_COD, TRASPASODET.PR_COD, TRASPASODET.PR_CODB, TRASPASODET.TRD_CAND, TRASPASODET.TRD_UME, 
                 TRASPASODET.TRD_CANF, ZONA.Z_DESC, ARTICULO.PR_NOMBRE, ISNULL(UBICACION.UB_DETAL, 'UB-TEMP') AS UB_DETAL, ISNULL(UBICACION.UB_CAJA, 'UB-TEMP') AS UB_CAJA, TRASPASOCAB.TR_FOLRE, isnull(l.nombre,'S/N') TR_CIUDAD, TRASPASOCAB.TR_TIPOMOV,ph.HORADESPACHO,tr_prioridad,'' as status
                        , TRASPASOCAB.tr_es_express as esexpress, 
                 TRASPASODET.TRD_LOTE LOTE 
              ,(select ceh_parametrizacion_cliente from [pl].[fn_DescripcionClienteEspecial](TRASPASOCAB.ID_BODEGA)) CLIENTE_E,isnull (tc.tc_cantidad, '') as PROGRAMADO
                FROM  TRASPASOCAB WITH (nolock) INNER JOIN TRASPASODET WITH (nolock) ON TRASPASOCAB.TR_FOL = TRASPASODET.TR_FOL and TRASPASOCAB.tr_tipomov = TRASPASODET.tr_tipomov  LEFT JOIN [EASY].[EASYGESTIONEMPRESARIAL].abst.tbl_TraspasoControlado tc WITH (nolock) ON TRASPASOCAB.TR_FOL = tc.tc_numero_traspaso  LEFT OUTER JOIN ZONA WITH (nolock) ON TRASPASOCAB.ID_ZONA = ZONA.ID_ZONA LEFT OUTER JOIN
                                  ARTICULO WITH (nolock) ON TRASPASODET.PR_COD = ARTICULO.PR_COD LEFT OUTER JOIN UBICACION WITH (nolock) ON TRASPASODET.UB_ID = UBICACION.UB_ID
                AND UBICACION.PR_COD = ARTICULO.PR_COD LEFT JOIN PEDIDOSHORADET ph WITH(nolock) ON ZONA.ID_ZONA= ph.ID_ZONA  LEFT OUTER JOIN tbl_localidad l (nolock) on TRASPASOCAB.TR_IDLOCALIDAD = l.id
                WHERE TRASPASOCAB.TR_FOL IN (" + ListaValores(inmovimientos) + ") AND (TRASPASOCAB.TR_ESTADO = 'C') AND (TRASPASOCAB.TR_TIPOMOV IN (" + ListaValores(intipos) + ")) ORDER BY ph.HORADESPACHO,TRASPASOCAB.TR_FOL,UB_DETAL";
            }
            // The table name matches the one used by getOrdenesImpresion, so both outputs carry
            // the same name.
            System.Data.DataTable tabla = new System.Data.DataTable("TraspasoDetImpresion");
            this.ComandoSelect = this.CrearComando(comado, System.Data.CommandType.Text);
            this.Recuperar(tabla);
            return tabla;
        }

        /// <summary>
        /// Passes three strings unchanged apart from quote escaping to a stored procedure that
        /// returns the print detail of consumption orders. The procedure's parameter order must
        /// match the order used here.
        /// </summary>
        public System.Data.DataTable getOrdenImpresion_movimientos(string cantMov, string inmovimientos, string intipos)
        {
            // Every argument is sent as a quoted string, including the count. inmovimientos and
            // intipos are escaped as whole strings rather than split the way ListaValores would
            // split them.
            string comado = "EXEC [pl].[pa_ImprimirOrdenesConsumoRpt] '" + EscaparTexto(cantMov) + "','" + EscaparTexto(inmovimientos) + "','" + EscaparTexto(intipos) + "'";
            System.Data.DataTable tabla = new System.Data.DataTable("OrdenDetImpresion");
            this.ComandoSelect = this.CrearComando(comado, System.Data.CommandType.Text);
            this.Recuperar(tabla);
            return tabla;
        }

        /// <summary>
        /// Chooses the next transfers for a picker working one aisle and a range of shelves, from
        /// four candidate sets that are merged and cut back to the requested count.
        /// </summary>
        public DataTable TraspasosSiguientesUsuario(string numeropedidos, string pasillo,string estanteini,string estantefin )
        {
            string busqueda = "";
            // Convert.ToInt32 on a string returns 0 for null, so a null count takes the empty
            // branch. Text that is not a number throws FormatException before any query is built.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // The count is re-rendered from the parsed int so only digits reach the TOP
                // clauses. For example " 5" becomes "5".
                string cantidad = Convert.ToInt32(numeropedidos).ToString();
                // Aisle and shelf values are escaped once here and then reused in all four
                // subqueries.
                pasillo = EscaparTexto(pasillo);
                estanteini = EscaparTexto(estanteini);
                estantefin = EscaparTexto(estantefin);

                // Every set keeps transfers in state A, not confirmed, issued in the last 15 days,
                // not of origin PP, not in region VARIOS or VARIOS1, and not of a type marked PF.
                // The location must match the aisle and shelf range. With UB_DETAL "A-07-3",
                // SUBSTRING(…,1,1) is 'A' and SUBSTRING(…,3,2) is '07', and '07' is compared as
                // text against estanteini and estantefin. The current time is built as zero-padded
                // HH:MM, so 9:05 gives '09:05', and this is compared as text with hora_picking. b1
                // holds transport localities whose picking time is now or later, ordered by
                // loc_orden_picking. b2 holds transport localities whose picking time is now or
                // earlier, ordered by the picking-priority function. b3 holds non-transport
                // localities, with that priority times four, or 99999 when it is null. b4 holds
                // priority 0 and 1 transfers with orden 0, so they sort first. Each set is capped
                // at the count, and the outer DISTINCT TOP applies it again. A folio found in two
                // sets with different orden values can appear twice.
                busqueda = @" WITH siguientestraspasos AS (                         
                    select * from (select DISTINCT top " + cantidad + @" tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,
                        hd.hora_transporte as HORADESPACHO, hd.loc_orden_picking as orden,TR_PRIORIDAD
                        FROM dbo.TRASPASOCAB tc WITH(NOLOCK) 
                        INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
                        INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
                        LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id
                        WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' 
                        and TR_TIPOORG not in ('PP')
                        and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')  
                        AND tc.TR_FECEM>= GETDATE()-15    
                        AND (
                        hd.hora_picking >=  
                        CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END
                            +':'+ 
                        CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END
                        ) AND SUBSTRING(ub.UB_DETAL,1,1) = '" + pasillo + @"' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + @"' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + @"'
                        and TR_TIPOORG not in ('PP')
                        and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')  
                        and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)
                                                    where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') 
            AND dbo.LG_entrega_transporte(hd.id) = 1
            ORDER BY hd.loc_orden_picking) b1
                        UNION 
            select * from (select DISTINCT top " + cantidad + @" tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,
                        hd.hora_transporte as HORADESPACHO, dbo.FN_PL_ObtenerPrioridadPicking(hd.id) as orden, TR_PRIORIDAD 
                         FROM dbo.TRASPASOCAB tc WITH(NOLOCK) 
                        INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
                        INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
                        LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id
                        WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' 
                        and TR_TIPOORG not in ('PP')
                        and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')  
                        AND tc.TR_FECEM>= GETDATE()-15        
                        AND SUBSTRING(ub.UB_DETAL,1,1) = '" + pasillo + @"' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + @"' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + @"'
                        and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)
                                                    where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') 
                        and   (hd.hora_picking <= CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE()))
                        ELSE 
                        CONVERT(VARCHAR,datepart(hour,GETDATE())) END 
                        +':'+ 
                        CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) 
                        ELSE 
                        CONVERT(VARCHAR,datepart(minute,GETDATE())) 
                        END 
                        ) 
            AND dbo.LG_entrega_transporte(hd.id) = 1
            ORDER BY orden ) b2

            UNION  
            select * from (select DISTINCT top " + cantidad + @" tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,
                        hd.hora_transporte as HORADESPACHO, 
                        isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999)  as orden, TR_PRIORIDAD  
                         FROM dbo.TRASPASOCAB tc WITH(NOLOCK) 
                        INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV 
                        INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
                        LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id 
                        WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' 
                        and TR_TIPOORG not in ('PP')
                        and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')  
                        AND  tc.TR_FECEM>= GETDATE()-15        
                        AND SUBSTRING(ub.UB_DETAL,1,1) = '" + pasillo + @"' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + @"' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + @"'  
                        and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)
                                                    where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') 
				and	dbo.LG_entrega_transporte(hd.id) = 0  
            ORDER BY orden ) b3
            UNION
            select * from (select DISTINCT top " + cantidad + @" tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,
                        hd.hora_transporte as HORADESPACHO, 0 as orden,dbo.FN_PL_ObtenerPrioridadPicking(hd.id) TR_PRIORIDAD
                        FROM dbo.TRASPASOCAB tc WITH(NOLOCK) 
                        INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV
                        INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod
                        LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id
                        WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N' and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') 
                        AND tc.TR_FECEM>= GETDATE()-15    
                        AND SUBSTRING(ub.UB_DETAL,1,1) = '" + pasillo + @"' AND SUBSTRING(ub.UB_DETAL,3,2)>= '" + estanteini + @"' AND SUBSTRING(ub.UB_DETAL,3,2) <= '" + estantefin + @"' 
                        and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)
                                                    where p.parm_movimiento='TRASPASOS' and parm_estado='A'AND parm_tipo_origen='PF') AND TR_PRIORIDAD IN (0,1)
            ORDER BY TR_PRIORIDAD) b4
            ) SELECT DISTINCT top " + cantidad + @" * FROM siguientestraspasos WITH(NOLOCK) ORDER BY orden,TR_PRIORIDAD ";

            }
            else
            {
                // Empty result with the same column layout as the query above.
                busqueda = @"select top 0  TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD from TRASPASOCAB(nolock)";
            }
            // Same command-then-fill sequence as the other methods; ComandoSelect is overwritten
            // on each call.
            this.ComandoSelect = this.CrearComando(busqueda, System.Data.CommandType.Text);
            DataTable tabla = new DataTable("TRASPASOUSUARIO");
            this.Recuperar(tabla);
            return tabla;
        }

        /// <summary>
        /// Runs the stored procedure for specific transfers of a warehouse and type when the count
        /// is positive, or returns an empty table with the same columns.
        /// </summary>
        public DataTable TraspasosPuntualSiguientesUsuario(string numeropedidos, string bodega, string tipo)
        {
            string busqueda = "";
            // The string is parsed only to test that it is positive. A null value gives 0 and
            // takes the empty branch, and text that is not a number throws.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // The original count text, escaped, is sent rather than the parsed int, so a value
                // like " 3" reaches the procedure with its spaces.
                busqueda = @"exec [pl].[pa_ImprimirTraspasosVarios] '" + EscaparTexto(numeropedidos) + "','" + EscaparTexto(bodega) + "','" + EscaparTexto(tipo) + "'";
            }
            else
            {
                busqueda = @"select top 0  TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD from TRASPASOCAB(nolock)";
            }
            this.ComandoSelect = this.CrearComando(busqueda, System.Data.CommandType.Text);
            DataTable tabla = new DataTable("TRASPASOUSUARIO");
            this.Recuperar(tabla);
            return tabla;
        }

        /// <summary>
        /// Consumption-order version of the next-work lookup: a stored procedure receives the
        /// count, aisle, shelf range, warehouse and type.
        /// </summary>
        public DataTable OrdenConsumoUsuario(int numeropedidos, string pasillo, string estanteini, string estantefin, string bodega, string tipo)
        {
            string busqueda = "";
            // As in FacturadosUsuario, the int is already an int. Zero or negative values return
            // the empty layout.
            if (Convert.ToInt32(numeropedidos) > 0)
            {
                // Every argument goes in as a quoted string; the five text arguments are escaped
                // and the count is written from the int.
                busqueda = @"exec [pl].[pa_ImprimirOrdenesConsumo] '" + numeropedidos.ToString() + "','" + EscaparTexto(pasillo) + "','" + EscaparTexto(estanteini) + "','" + EscaparTexto(estantefin) + "','" + EscaparTexto(bodega) + "','" + EscaparTexto(tipo) + "'  ";
 
            }
            else
            {
                // The empty layout here comes from the consumption-order header, so its columns
                // are oco_NUMERO_ORDEN, oco_TIPO_ORDEN and oco_prioridad instead of the transfer
                // column names.
                busqueda = @"select top 0  oco_NUMERO_ORDEN,oco_TIPO_ORDEN, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,oco_prioridad from [pl].[tbl_ordenconsumoCab] (nolock)";
            }
            // The result table is named TRASPASOUSUARIO even for consumption orders, the same name
            // used by the three transfer lookups above.
            this.ComandoSelect = this.CrearComando(busqueda, System.Data.CommandType.Text);
            DataTable tabla = new DataTable("TRASPASOUSUARIO");
            this.Recuperar(tabla);
            return tabla;
        }
    }
}
