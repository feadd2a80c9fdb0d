/*
 * Builds and runs SQL queries over the transfer header and detail tables, returning the rows as
 * DataTables through the shared data-access base class. TraspasosSiguientesUsuarioMenorMayorZEx
 * merges four filtered candidate lists of pending transfers for a set of aisles and a shelf range,
 * then keeps the first N by priority, order and quantity. getTraspasoImpresion returns detail
 * lines for printing for a batch of pending transfers. Both methods follow the same sequence:
 * assign base.ComandoSelect from CrearComando, attach parameters with AgregarParametroTraspaso,
 * then call Recuperar to fill the table. ValorNumericoTraspaso turns numeric text into an int
 * before it is bound, so SQL compares numbers rather than text.
 */
using System;
using System.Data;
using EasySoft.LogicaDatos;
using System.Data.SqlClient;

namespace Bodega.LogicaDatos
{
    public partial class LD_Traspasos : ADGenerico
    {

        /// <summary>
        /// Returns up to numeropedidos pending transfers, one row per transfer, with picking hour,
        /// dispatch hour, an order key, priority, summed quantity, line count and issue date. A
        /// count of zero or less yields an empty table instead of running the full query. pasillo
        /// holds aisle letters separated by '|'. estanteini and estantefin bound the shelf part of
        /// the location code. A transfer must exceed both nArticulos and nItems to qualify.
        /// </summary>
        public DataTable TraspasosSiguientesUsuarioMenorMayorZEx(string numeropedidos,
                                                           string pasillo,
                                                           string estanteini,
                                                           string estantefin,
                                                           string nArticulos,
                                                           string nItems)
        {
            // Holds either the full four-branch query or the empty-result query, depending on the
            // count.
            string sConsulta;
            // Stays null when the count is not positive, and that null later tells the binding
            // step that the query has no placeholders.
            string[] pasillos = null;
            // Convert.ToInt32 returns 0 for null and throws on non-numeric text. The value is
            // inserted directly as the TOP count of every branch and of the final select.
            int nPedidos = System.Convert.ToInt32(numeropedidos);

            // Only a positive count builds the real query. For example, "0" or "-3" fall through
            // to the TOP 0 query below.
            if (nPedidos > 0)
            {
                // For "A|B|C" this gives three aisle values. An empty pasillo gives one empty
                // value, and a null pasillo throws here.
                pasillos = pasillo.Split('|');
                string listaPasillos = "";
                // For three aisles this produces "@pasillo0,@pasillo1,@pasillo2", which goes into
                // the IN list of every branch. The binding loop below uses the same index-based
                // names, so the two loops must stay aligned.
                for (int i = 0; i < pasillos.Length; i++)
                    listaPasillos += (i > 0 ? "," : "") + "@pasillo" + i;

                // Each UNION branch selects the TOP nPedidos active, unconfirmed transfers issued
                // within the last 15 days. The location code's first character must be in the
                // aisle list, and characters 3-4 must fall between the shelf bounds. Results are
                // grouped per transfer, keeping those whose quantity exceeds @nArticulos and whose
                // line count exceeds @nItems. Branches t1 and t4 require a picking time at or
                // after now, as zero-padded text (9:05 becomes '09:05'); t2 requires one at or
                // before now. t1 and t2 need LG_entrega_transporte = 1, t3 needs 0, and t4 needs
                // priority 0 or 1.
                sConsulta = "WITH siguientestraspasos AS (select * from (" +
                            " select  top " + nPedidos +
                            " tc.TR_FOL,td.TR_TIPOMOV, ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, isnull(hd.loc_orden_picking,99999) as orden,TR_PRIORIDAD " +
                    " " +
                            " ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems" +
                            " ,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM" +
                            " FROM dbo.TRASPASOCAB tc WITH(NOLOCK)" +
                            " INNER JOIN dbo.TRASPASODET td WITH(NOLOCK)" +
                            " ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV" +
                            " INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod" +
               " LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id" +
                            " WHERE tc.TR_ESTADO = 'A'" +
                            " AND tc.TR_ESTCONF = 'N' " +
                            " and TR_TIPOORG not in ('PP') " +
                " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
                "AND tc.TR_FECEM>= GETDATE()-15 " +
               " AND ( " +
               "     hd.hora_picking >= " +
               "       CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END " +
               "     +':' +" +
               "      CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END ) " +
               "AND SUBSTRING(ub.UB_DETAL,1,1) in (" + listaPasillos + ") " +
               " " +
               "AND SUBSTRING(ub.UB_DETAL,3,2)>= @estanteini " +
               "AND SUBSTRING(ub.UB_DETAL,3,2) <= @estantefin " +
                            "  and TR_TIPOORG not in ('PP') " +
                " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
                "and tc.TR_TIPOMOV not in (select parm_tipo_movimiento " +
                                          "from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
                                          "where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
                                          "AND parm_tipo_origen='PF') " +
                                          " AND dbo.LG_entrega_transporte(hd.id) = 1 " +
                            " group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,TR_PRIORIDAD,hd.loc_orden_picking," +
                            "TR_FECEM" +
                            " having sum(td.trd_cand)> @nArticulos and count(td.PR_COD)> @nItems" +
                            " order BY hd.loc_orden_picking, CantidadItems asc) t1 " +

                            " UNION " +

                            " select * from (select  top " + nPedidos +
                            " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, " +
                            " isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id),99999) as orden, TR_PRIORIDAD " +
                            " ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems" +
                            " ,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM " +
                            " FROM dbo.TRASPASOCAB tc WITH(NOLOCK)" +
                            " INNER JOIN dbo.TRASPASODET td WITH(NOLOCK)" +
                            " ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV" +
                            " INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod" +
                " LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id" +
                            " WHERE tc.TR_ESTADO = 'A'" +
                            " AND tc.TR_ESTCONF = 'N' " +
                            " and TR_TIPOORG not in ('PP') " +
                " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
                "AND tc.TR_FECEM>= GETDATE()-15 " +
               "AND SUBSTRING(ub.UB_DETAL,1,1) in (" + listaPasillos + ") " +
               "AND SUBSTRING(ub.UB_DETAL,3,2)>= @estanteini " +
               "AND SUBSTRING(ub.UB_DETAL,3,2) <= @estantefin " +
                "and tc.TR_TIPOMOV not in (select parm_tipo_movimiento " +
                                          "from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
                                          "where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
                                          "AND parm_tipo_origen='PF') " +
                                          " and ( hd.hora_picking <=	CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) " +
                                          " ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END " +
                                          " +':'+ CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN " +
                                          "'0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END " +
                                          " )  " +
                                          "AND dbo.LG_entrega_transporte(hd.id) = 1 " +
                            " group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD," +
                            "TR_FECEM " +
                            " having sum(td.trd_cand)> @nArticulos and count(td.PR_COD)> @nItems" +
                            " order BY Orden, CantidadItems asc) t2 " +

                            " UNION " +

                            " select * from (select  top " + nPedidos +
                            " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking,'23:59') AS HORAPEDIDO,hd.hora_transporte as HORADESPACHO, " +
                           " isnull(dbo.FN_PL_ObtenerPrioridadPicking(hd.id)*4,99999) as orden, TR_PRIORIDAD " +
                            " ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems" +
                                        " ,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM " +
                            " FROM dbo.TRASPASOCAB tc WITH(NOLOCK)" +
                            " INNER JOIN dbo.TRASPASODET td WITH(NOLOCK)" +
                            " ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV" +
                            " INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod" +
                " LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id" +
                            " WHERE tc.TR_ESTADO = 'A'" +
                            " AND tc.TR_ESTCONF = 'N' " +
                            " and TR_TIPOORG not in ('PP') " +
                " and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
                "AND tc.TR_FECEM>= GETDATE()-15 " +
               "AND SUBSTRING(ub.UB_DETAL,1,1) in (" + listaPasillos + ") " +
               "AND SUBSTRING(ub.UB_DETAL,3,2)>= @estanteini " +
               "AND SUBSTRING(ub.UB_DETAL,3,2) <= @estantefin " +
                "and tc.TR_TIPOMOV not in (select parm_tipo_movimiento " +
                                          "from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
                                          "where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
                                          "AND parm_tipo_origen='PF') " +
                                          "AND dbo.LG_entrega_transporte(hd.id) = 0 " +
                            " group by tc.TR_FOL,td.TR_TIPOMOV,hd.hora_picking,hd.hora_transporte,hd.id,TR_PRIORIDAD," +
                            "TR_FECEM " +
                            " having sum(td.trd_cand)> @nArticulos and count(td.PR_COD)> @nItems" +
                            " order BY orden, CantidadItems asc) t3 " +
                " UNION select * from (" +

                " select  top " + nPedidos +
                            " tc.TR_FOL,td.TR_TIPOMOV,ISNULL(hd.hora_picking, '23:59') AS HORAPEDIDO, hd.hora_transporte as HORADESPACHO," +
                " hd.loc_orden_picking as orden,TR_PRIORIDAD " +

                            " ,sum(td.trd_cand) as CantidadItems,count(td.PR_COD) as numItems" +
                            " ,convert(nvarchar(8),tc.TR_FECEM,12) TR_FECEM" +
                            " FROM dbo.TRASPASOCAB tc WITH(NOLOCK)" +
                " INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV" +
                " INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id = ub.ub_id AND td.pr_cod = ub.pr_cod" +
                " LEFT JOIN dbo.tbl_localidad hd WITH(NOLOCK) on tc.tr_idlocalidad = hd.id " +
                " WHERE tc.TR_ESTADO = 'A' AND tc.TR_ESTCONF = 'N'" +
                " and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') AND tc.TR_FECEM >= GETDATE() - 15 " +
               " AND (" +
               "     hd.hora_picking >= " +
               "       CASE WHEN LEN(CONVERT(VARCHAR,datepart(hour,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(hour,GETDATE())) ELSE CONVERT(VARCHAR,datepart(hour,GETDATE())) END " +
               "     +':' +" +
               "      CASE WHEN LEN(CONVERT(VARCHAR,datepart(minute,GETDATE())))=1 THEN '0'+CONVERT(VARCHAR,datepart(minute,GETDATE())) ELSE CONVERT(VARCHAR,datepart(minute,GETDATE())) END ) " +
               "AND SUBSTRING(ub.UB_DETAL, 1, 1) in (" + listaPasillos + ") " +
                            "AND SUBSTRING(ub.UB_DETAL, 3, 2)>= @estanteini " +
                            "AND SUBSTRING(ub.UB_DETAL, 3, 2) <= @estantefin " +
                "  and tc.TR_TIPOMOV not in (select parm_tipo_movimiento " +
                                            "from[dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) " +
                                            "where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
                                            "AND parm_tipo_origen='PF') " +
                " AND TR_PRIORIDAD IN (0,1) " +
                            " group by tc.TR_FOL, td.TR_TIPOMOV, hd.hora_picking, hd.hora_transporte, TR_PRIORIDAD," +
                 "hd.loc_orden_picking,TR_FECEM " +

                            " having sum(td.trd_cand)> @nArticulos and count(td.PR_COD)> @nItems" +
                            " order BY TR_PRIORIDAD asc,orden asc, CantidadItems asc) t4)" +

                            " SELECT DISTINCT top " + nPedidos + " * FROM siguientestraspasos WITH(NOLOCK) " +
                " ORDER BY TR_PRIORIDAD asc,orden asc, CantidadItems asc ";
            }
            else
            {
                // Returns no rows but keeps the column names of the full query, except TR_FECEM,
                // so callers can still read the columns. It has no placeholders.
                sConsulta = "select Top 0 tc.TR_FOL,TR_TIPOMOV, '' AS HORAPEDIDO,'' as HORADESPACHO, 1 as orden,TR_PRIORIDAD " +
                           " " +
                            " ,0 as CantidadItems,0 as numItems" +
                " FROM dbo.TRASPASOCAB tc WITH(NOLOCK)";
            }

            // The parameters below are attached to the command stored here, so this assignment
            // must come before any binding.
            base.ComandoSelect = base.CrearComando(sConsulta, CommandType.Text);
            // Skips binding for the TOP 0 query, which declares none of these parameters.
            if (pasillos != null)
            {
                // Binds each split aisle to its @pasilloN name in the same order, so pasillos[0]
                // fills @pasillo0.
                for (int i = 0; i < pasillos.Length; i++)
                    AgregarParametroTraspaso(base.ComandoSelect, "@pasillo" + i, pasillos[i]);
                // The shelf bounds are compared as text against two characters of the location
                // code, so an end bound of '9' admits '10', because '10' sorts before '9'. A null
                // bound becomes an empty string.
                AgregarParametroTraspaso(base.ComandoSelect, "@estanteini", estanteini ?? string.Empty);
                AgregarParametroTraspaso(base.ComandoSelect, "@estantefin", estantefin ?? string.Empty);
                // "12" is bound as the int 12 so the HAVING test compares numbers. Text that does
                // not parse is sent unchanged as a string.
                AgregarParametroTraspaso(base.ComandoSelect, "@nArticulos", ValorNumericoTraspaso(nArticulos));
                // Same conversion as nArticulos, but applied to the per-transfer line count
                // threshold.
                AgregarParametroTraspaso(base.ComandoSelect, "@nItems", ValorNumericoTraspaso(nItems));
            }
            // Recuperar fills this named table from base.ComandoSelect.
            DataTable oTabla = new DataTable("TRASPASOUSUARIO");
            base.Recuperar(oTabla);
            // When no transfer passes the filters, the table is empty.
            return oTabla;
        }

        /// <summary>
        /// Returns printable detail lines for pending transfers, selecting up to cantidadtraspasos
        /// transfers with priority 0 or 1 and, separately, up to the same number with any other
        /// priority. Each row is one transfer line with header, zone, article, location and
        /// dispatch data.
        /// </summary>
        public DataTable getTraspasoImpresion(string cantidadtraspasos)
        {
            // Both UNION parts restrict TR_FOL to a TOP (@cantidadtraspasos) subquery. It takes
            // active, unconfirmed transfers whose movement type is in the active TRASPASOS list,
            // and whose region is not a no-print aisle unless the origin is 'PP'. The total can
            // therefore reach twice the requested count. A missing location becomes 'UB-TEMP', a
            // missing city becomes 'S/N', and a missing controlled quantity becomes an empty
            // PROGRAMADO. The inner join to the external article table drops lines without a
            // matching code. The final sort is priority, dispatch hour, folio, then location.
            string sConsulta = "with tblmov as (  SELECT TRASPASOCAB.TR_FOL, TRASPASOCAB.TR_USUD, TRASPASOCAB.TR_USUA, TRASPASOCAB.TR_FECEM, TRASPASOCAB.TR_NOMBODD,    TRASPASOCAB.TR_DIRBODD, TRASPASOCAB.TR_NOMBODH, TRASPASOCAB.TR_DIRBODH, TRASPASOCAB.TR_OBS, TRASPASOCAB.TR_FECDES,    TRASPASODET.TRD_CODL, TRASPASODET.TRD_COD, TRASPASODET.PR_COD, TRASPASODET.PR_CODB, TRASPASODET.TRD_CAND, TRASPASODET.TRD_UME,    TRASPASODET.TRD_CANF, ZONA.Z_DESC, ARTICULO.PR_NOMBRE, ISNULL(UBICACION.UB_DETAL, 'UB-TEMP') AS UB_DETAL, ISNULL(UBICACION.UB_CAJA,   'UB-TEMP') AS UB_CAJA, TRASPASOCAB.TR_FOLRE, isnull(l.nombre,'S/N') TR_CIUDAD, TRASPASOCAB.TR_TIPOMOV,ph.HORADESPACHO, tr_prioridad, art.status, TRASPASOCAB.tr_es_express as esexpress, TRASPASODET.TRD_LOTE LOTE  " +
" , (select ceh_parametrizacion_cliente from [pl].[fn_DescripcionClienteEspecial](TRASPASOCAB.ID_BODEGA)) CLIENTE_E" +
", isnull (tc.tc_cantidad, '') as PROGRAMADO " +
" FROM "+
"TRASPASOCAB WITH (nolock) " +
"INNER JOIN "+
"  TRASPASODET WITH (nolock) " +
"ON TRASPASOCAB.TR_FOL = TRASPASODET.TR_FOL " +
"   and TRASPASOCAB.tr_tipomov = TRASPASODET.tr_tipomov " +
"LEFT JOIN [EASY].[VELVAVAN].abst.tbl_TraspasoControlado tc WITH (nolock) " +
"ON TRASPASOCAB.TR_FOL = tc.tc_numero_traspaso " +
"LEFT OUTER JOIN "+
"  ZONA WITH (nolock) "+
"ON TRASPASOCAB.ID_ZONA = ZONA.ID_ZONA" +
" LEFT OUTER JOIN " +
" " +
"ARTICULO WITH (nolock) ON TRASPASODET.PR_COD = ARTICULO.PR_COD   " +
" LEFT OUTER JOIN tbl_localidad l (nolock) on TRASPASOCAB.TR_IDLOCALIDAD = l.id " +
" INNER JOIN EASY.velvavan.dbo.tbl_articulos AS art " +
" WITH(NOLOCK) ON dbo.TRASPASODET.PR_COD=art.codigo COLLATE Modern_Spanish_CI_AS  " +
" LEFT OUTER JOIN UBICACION WITH (nolock) ON TRASPASODET.UB_ID = UBICACION.UB_ID AND UBICACION.PR_COD = " +
"ARTICULO.PR_COD  LEFT JOIN PEDIDOSHORADET ph WITH(nolock) ON   ZONA.ID_ZONA= ph.ID_ZONA " +
" " +
"WHERE TRASPASOCAB.TR_FOL IN " +
"   ( " +
"      SELECT TOP (@cantidadtraspasos) TR_FOL FROM dbo.TRASPASOCAB WITH(NOLOCK) WHERE (TRASPASOCAB.TR_ESTADO = 'A' AND TRASPASOCAB.TR_ESTCONF = 'N') " +
"       AND (TRASPASOCAB.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A')) "+
       "and (TRASPASOCAB.TR_REGIONUBICACION not in (SELECT DISTINCT pasillo COLLATE SQL_Latin1_General_CP1_CI_AS "+
      "FROM EASY.VelvaVan.dbo.tbl_UbicacionesCortes WHERE imprimir = 'N') OR tr_tipoorg IN ('PP') ) " +
        " and tr_prioridad in (0,1) " +

      "order by tr_prioridad  " +
" ) " +
" AND (TRASPASOCAB.TR_ESTADO = 'A' AND TRASPASOCAB.TR_ESTCONF = 'N') AND (TRASPASOCAB.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'))" +


"UNION " +
"  SELECT top 100 percent TRASPASOCAB.TR_FOL, TRASPASOCAB.TR_USUD, TRASPASOCAB.TR_USUA, TRASPASOCAB.TR_FECEM, TRASPASOCAB.TR_NOMBODD,    TRASPASOCAB.TR_DIRBODD, TRASPASOCAB.TR_NOMBODH, TRASPASOCAB.TR_DIRBODH, TRASPASOCAB.TR_OBS, TRASPASOCAB.TR_FECDES, " +
"    TRASPASODET.TRD_CODL, TRASPASODET.TRD_COD, TRASPASODET.PR_COD, TRASPASODET.PR_CODB, TRASPASODET.TRD_CAND, TRASPASODET.TRD_UME, " +
"   TRASPASODET.TRD_CANF, ZONA.Z_DESC, ARTICULO.PR_NOMBRE, ISNULL(UBICACION.UB_DETAL, 'UB-TEMP') AS UB_DETAL, ISNULL(UBICACION.UB_CAJA, " +
"'UB-TEMP') AS UB_CAJA, TRASPASOCAB.TR_FOLRE, isnull(l.nombre,'S/N') TR_CIUDAD, TRASPASOCAB.TR_TIPOMOV,ph.HORADESPACHO, tr_prioridad,art.status, TRASPASOCAB.tr_es_express as esexpress, TRASPASODET.TRD_LOTE LOTE " +
" , (select ceh_parametrizacion_cliente from [pl].[fn_DescripcionClienteEspecial](TRASPASOCAB.ID_BODEGA)) CLIENTE_E" +
",isnull (tc.tc_cantidad, '') as PROGRAMADO " +
" FROM "+
" TRASPASOCAB WITH (nolock) "+
" INNER JOIN "+
" TRASPASODET WITH (nolock) "+
" ON TRASPASOCAB.TR_FOL = TRASPASODET.TR_FOL " +
 "   and TRASPASOCAB.tr_tipomov = TRASPASODET.tr_tipomov "+
 " LEFT JOIN [EASY].[VELVAVAN].abst.tbl_TraspasoControlado tc WITH (nolock) " +
"ON TRASPASOCAB.TR_FOL = tc.tc_numero_traspaso " +
 "LEFT OUTER JOIN "+
 " ZONA WITH (nolock) ON TRASPASOCAB.ID_ZONA = ZONA.ID_ZONA "+
" LEFT OUTER JOIN "+
 "ARTICULO WITH (nolock) ON TRASPASODET.PR_COD = ARTICULO.PR_COD   " +
" LEFT OUTER JOIN tbl_localidad l (nolock) on TRASPASOCAB.TR_IDLOCALIDAD = l.id " +
 " INNER JOIN easy.velvavan.dbo.tbl_articulos AS art " +
 " WITH(NOLOCK) ON dbo.TRASPASODET.PR_COD=art.codigo COLLATE Modern_Spanish_CI_AS  " +
 " LEFT OUTER JOIN UBICACION WITH (nolock) ON TRASPASODET.UB_ID = UBICACION.UB_ID AND UBICACION.PR_COD = " +
 "ARTICULO.PR_COD  LEFT JOIN PEDIDOSHORADET ph WITH(nolock) ON   ZONA.ID_ZONA= ph.ID_ZONA " +
 " " +
 "WHERE TRASPASOCAB.TR_FOL IN " +
 "   ( " +
 "      SELECT TOP (@cantidadtraspasos) TR_FOL FROM dbo.TRASPASOCAB WITH(NOLOCK) WHERE (TRASPASOCAB.TR_ESTADO = 'A' AND TRASPASOCAB.TR_ESTCONF = 'N') " +
 "       AND (TRASPASOCAB.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A')) " +
       "and (TRASPASOCAB.TR_REGIONUBICACION not in (SELECT DISTINCT pasillo COLLATE SQL_Latin1_General_CP1_CI_AS " +
      "FROM EASY.VelvaVan.dbo.tbl_UbicacionesCortes WHERE imprimir = 'N') OR tr_tipoorg IN ('PP') ) "+
        " and tr_prioridad not in (0,1) "+

      " ) " +
" AND (TRASPASOCAB.TR_ESTADO = 'A' AND TRASPASOCAB.TR_ESTCONF = 'N')" + 
" AND (TRASPASOCAB.TR_TIPOMOV IN (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock) where p.parm_movimiento='TRASPASOS' and parm_estado='A'))" +
" ORDER BY ph.HORADESPACHO,TRASPASOCAB.TR_FOL,UB_DETAL " +
" )SELECT * FROM tblmov WITH(nolock) ORDER BY tr_prioridad,HORADESPACHO,TR_FOL,UB_DETAL ";

            // Result table filled by Recuperar, with one row per transfer line returned by the
            // query.
            DataTable oTablaPedido = new DataTable("TraspasoDetImpresion");

            // Assigned before binding, because the parameter is added to this stored command.
            base.ComandoSelect = base.CrearComando(sConsulta, CommandType.Text);
            // One parameter feeds both TOP subqueries. "20" becomes the int 20, while non-numeric
            // text is passed as a string.
            AgregarParametroTraspaso(base.ComandoSelect, "@cantidadtraspasos", ValorNumericoTraspaso(cantidadtraspasos));
            // Runs the query and fills the table.
            base.Recuperar(oTablaPedido);

            return oTablaPedido;
        }

        /// <summary>
        /// Converts a numeric text parameter when possible. For example, "25" becomes the boxed int
        /// 25. "2.5", "", text with letters and null fail the parse and are returned as they were.
        /// </summary>
        private static object ValorNumericoTraspaso(string valor)
        {
            int numero;
            // int.TryParse rejects values outside the Int32 range, so an oversized number stays
            // text.
            if (int.TryParse(valor, out numero))
                return numero;
            // A null falls through here and is turned into DBNull.Value when bound.
            return valor;
        }

        /// <summary>
        /// Adds a named parameter to any IDbCommand through the command's own factory, so the
        /// provider-specific parameter type is used. The name must match the placeholder in the
        /// SQL, including the '@'.
        /// </summary>
        private static void AgregarParametroTraspaso(IDbCommand comando, string nombre, object valor)
        {
            // CreateParameter only builds the parameter, so the Add below is what attaches it to
            // the command.
            IDbDataParameter parametro = comando.CreateParameter();
            parametro.ParameterName = nombre;
            // A null Value is not sent as SQL NULL by ADO.NET providers, so null is replaced with
            // DBNull.Value.
            parametro.Value = valor ?? DBNull.Value;
            // Parameters are added in call order, and the SQL text refers to them only by name.
            comando.Parameters.Add(parametro);
        }
    }
}
