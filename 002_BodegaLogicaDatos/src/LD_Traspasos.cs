/*
 * Reads transfer headers and details, consumption orders, control rows and picking progress from
 * SQL Server and returns each result as a DataTable. Every method builds a T-SQL string, passes it
 * to the inherited CrearComando, stores the command in the inherited ComandoSelect and then calls
 * Recuperar on a new named DataTable. Each call replaces the command left by the previous one.
 * Single values are passed through EscaparTexto before being quoted, while TOP, Where and the IN
 * lists are spliced in exactly as the caller gives them. The family of "sinimprimir" queries
 * returns the same column set in different row orders.
 */
using EasySoft.LogicaDatos;
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Data.SqlTypes;

namespace Bodega.LogicaDatos
{
    public partial class LD_Traspasos: ADGenerico
    {
        public System.Data.SqlClient.SqlConnection objCon = null;
        SqlCommand objComand = null;
        public string strConexion = "";
        /// <summary>
        /// App and Clave are passed unchanged to the ADGenerico constructor.
        /// </summary>
        public LD_Traspasos(string App, string Clave) : base(App, Clave) { }

        #region Traspasos
        /// <summary>
        /// Generic header reader. TOP must be a complete clause such as "top 10", or an empty
        /// string for no limit. Where is a bare condition without the keyword.
        /// </summary>
        public DataTable ObtenerTraspasosCabecera(string TOP, string Where)
        {
            // With TOP "top 10" and Where "" the text is "select top 10 * from traspasocab
            // (nolock) ", and no WHERE is appended. A null Where throws NullReferenceException at
            // the Equals call on the next line.
            string comandoCadena = "select " + TOP + " * from traspasocab (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            // Recuperar takes only the table, so ComandoSelect has to be set before it is called.
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOCAB");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Returns transfer detail lines with the lot column replaced by the list of lots recorded
        /// in the traceability table, when there is one. TOP is not used here. Where is a bare
        /// condition.
        /// </summary>
        public DataTable ObtenerTraspasosDetalle(string TOP, string Where)
        {
            // The batch first fills @lotes with one row per order and article from the 'TA'
            // traceability rows. FOR XML PATH('') concatenates ", " plus each lot, and
            // STUFF(...,1,1,'') drops the first character. For lots L1 and L2 this gives ", L1,
            // L2" and then " L1, L2". If @lotes has rows, the detail is left-joined to it and
            // isnull(lotes, TRD_LOTE) keeps the stored lot for unmatched lines. Otherwise the
            // plain detail is returned. Where is spliced into all three SELECTs. The detail table
            // is aliased fa in the first and td in the others, so Where must use unqualified
            // columns that resolve in each. The COLLATE clause gives the order comparison an
            // explicit collation across the two tables.
            string comandoCadena = " declare @lotes table( " +
                                  "    tce_pedido nvarchar(10), " +
                                  "    codigo nvarchar(10), " +
                                  "    lotes nvarchar(max) " +
                                  "    ) " +

                                  "insert into @lotes " +
                                  "SELECT a.tce_pedido " +
                                  ",tce_codigo_articulo codigo " +
                                  ", stuff(( " +
                                  "SELECT ', ' + b.tce_lote " +
                                  "FROM [tranporte].[pl].[tbl_TrazabilidadClientesEspecialesP] b " +
                                  "WHERE b.tce_pedido = a.tce_pedido and b.tce_codigo_articulo = a.tce_codigo_articulo " +
                                  "  FOR XML PATH('') " +
                                  "      ), 1, 1, '') lotes " +
                                  "FROM[tranporte].[pl].[tbl_TrazabilidadClientesEspecialesP] " +
                                  "a " +
                                   "inner join TRASPASODET fa(nolock) on a.tce_pedido collate Modern_Spanish_CI_AS = fa.tr_fol and a.tce_tipo_movimiento = 'TA' " +
                                   "Where " + Where +
                                   " GROUP BY a.tce_pedido, tce_codigo_articulo " +
                                   "ORDER BY a.tce_pedido, tce_codigo_articulo " +
                                   "if((select count(*) from @lotes)>0) " +
                                   "select TRD_CODL, TRD_COD, TR_FOL, PR_COD, PR_CODB, UB_ID, TRD_CAND, TRD_UME, " +
                                   "TRD_EST, TRD_CANF, TRD_MOV, TR_TIPOMOV, PVP, PVF, IVA, TRD_CANDF, " +
                                   "TRD_CANFF, tr_empresa, isnull(lotes, TRD_LOTE) TRD_LOTE, TRD_FECHA_CAD, TRD_REG_SANITARIO, TRD_FECHA_ELAB, " +
                                   "od_cantidad_puntual, od_cantidad_facturado, od_pedidos_facturados, od_pedidos_puntuales " +
                                   "FROM    TRASPASODET td (nolock)" +
                                   "left join  @lotes tc on " +
                                   "td.TR_FOL = tc.tce_pedido and td.PR_COD = tc.codigo " +
                                   "Where " + Where +

                                   " else " +

                                   "select TRD_CODL, TRD_COD, TR_FOL, PR_COD, PR_CODB, UB_ID, TRD_CAND, TRD_UME, " +
                                   "TRD_EST, TRD_CANF, TRD_MOV, TR_TIPOMOV, PVP, PVF, IVA, TRD_CANDF, " +
                                   "TRD_CANFF, tr_empresa, TRD_LOTE, TRD_FECHA_CAD, TRD_REG_SANITARIO, TRD_FECHA_ELAB, " +
                                   "od_cantidad_puntual, od_cantidad_facturado, od_pedidos_facturados, od_pedidos_puntuales " +
                                   "FROM    TRASPASODET td (nolock)" +
                                   "Where " + Where + " " ;


            // Both branches of the IF return the same column list, so the filled table has the
            // same shape whichever branch runs.
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASODET");
            Recuperar(objTable);
            return objTable;
        }
        #endregion

        #region Ordenes
        /// <summary>
        /// Same pattern as ObtenerTraspasosCabecera, applied to the consumption-order header table.
        /// The bracketed schema name is only the DataTable's name.
        /// </summary>
        public DataTable ObtenerOrdenCabecera(string TOP, string Where)
        {
            string comandoCadena = "select "+ TOP + " * from [pl].[tbl_ordenconsumoCab] (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("[pl].[tbl_ordenconsumoCab]");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Same pattern for consumption-order detail rows. An empty Where returns every row,
        /// limited only by TOP.
        /// </summary>
        public DataTable ObtenerOrdenDetalle(string TOP, string Where)
        {
            string comandoCadena = "select " + TOP + " * from [pl].[tbl_ordenconsumoDet] (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("[pl].[tbl_ordenconsumoDet]");
            Recuperar(objTable);
            return objTable;
        }
        #endregion


        #region Control
        /// <summary>
        /// Same pattern for CONTROL_TRA rows.
        /// </summary>
        public DataTable ObtenerControlTraspasos(string TOP, string Where)
        {
            string comandoCadena = "select " + TOP + " * from CONTROL_TRA (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("CONTROL_TRA");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Same pattern for the order control table.
        /// </summary>
        public DataTable ObtenerControlOrdenes(string TOP, string Where)
        {
            string comandoCadena = "select " + TOP + " * from [pl].[tbl_controlOrden] (nolock) ";
            if (!Where.Equals("")) comandoCadena += "Where " + Where;
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("[pl].[tbl_controlOrden]");
            Recuperar(objTable);
            return objTable;
        }
        #endregion

        #region SP
        /// <summary>
        /// Returns one row per user with counts of pending and processed transfers and the item and
        /// unit totals already picked. estanteini and estantefin are not used here; the shelf range
        /// comes from the USUARIO row instead.
        /// </summary>
        public DataTable Picking_Pendientes(string usuario,string fechadesde, string fechahasta, string pasillo, string estanteini, string estantefin)
        {
            // The CTE pairs each user with every transfer whose region equals the user's
            // pasillo_despacho. It keeps only detail lines whose location shelf is within the
            // user's range; the shelf is characters 3–4 of UB_DETAL, compared as text. The PICKING
            // left join sets tipo to 1 when that user has a picking row for the transfer, and
            // NoItems and NoArticulos count only then. The outer query counts tipo 0 as faltante
            // and tipo 1 as procesados per user. The DATEADD/DATEDIFF expression is the start of
            // the month after the current one. The end date gets " 23:59" so the last day is
            // included up to that minute.
            string comandoCadena = "WITH tblpedidosusuario AS ( " +
                                    "select " +
                                    "MAX(CASE WHEN p.US_LOGIN IS NULL THEN 0 ELSE 1 END) AS tipo, " +
                                    "usu.US_LOGIN, " +
                                    "tc.TR_FOL, td.TR_TIPOMOV, " +
                                    "COUNT(CASE WHEN p.US_LOGIN IS NULL THEN NULL ELSE td.PR_COD END ) AS NoItems, " +
                                    "SUM(CASE WHEN p.US_LOGIN IS NULL THEN 0 ELSE td.TRD_CAND END)AS NoArticulos " +
                                    "FROM dbo.TRASPASOCAB tc WITH(NOLOCK) " +
                                    "INNER JOIN dbo.USUARIO usu WITH(NOLOCK) ON usu.pasillo_despacho = tc.tr_regionubicacion " +
                                    "INNER JOIN dbo.TRASPASODET td WITH(NOLOCK) ON tc.TR_FOL = td.TR_FOL AND tc.TR_TIPOMOV = td.TR_TIPOMOV " +
                                    "INNER JOIN dbo.UBICACION ub WITH(NOLOCK) ON td.ub_id=ub.ub_id AND td.pr_cod = ub.pr_cod " +
                                    "LEFT JOIN dbo.PICKING p WITH(NOLOCK) ON p.P_FOL = tc.TR_FOL AND p.P_TIPO = tc.TR_TIPOMOV AND p.US_LOGIN = usu.US_LOGIN " +
                                    "WHERE " +
                                     " TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1')  " +
                                     " and tc.TR_FECEM <= DATEADD(mm, 1, DATEADD(mm, DATEDIFF(mm, 0, GETDATE()), 0))" +
                                    "AND SUBSTRING(ub.UB_DETAL,3,2)>= usu.estanteini  AND SUBSTRING(ub.UB_DETAL,3,2) <= usu.estantefin " +
                                    "and TR_TIPOORG not in ('PP') and TR_REGIONUBICACION not in ('VARIOS','VARIOS1') " +
                                    "and tc.TR_TIPOMOV not in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
                                    "where p.parm_movimiento='TRASPASOS' and parm_estado='A'" +
                                    "AND parm_tipo_origen='PF' ) " +
                                    "AND TR_FECEM BETWEEN '" + EscaparTexto(fechadesde) + "' AND '"+EscaparTexto(fechahasta)+" 23:59' " +
                                    "GROUP BY tc.TR_FOL,td.TR_TIPOMOV,usu.US_LOGIN " +
                                    ") " +
                                    "SELECT " +
                                    "COUNT(CASE WHEN tipo = 0 THEN 1 " +
                                    "      ELSE NULL " +
                                    "    end) AS faltante, " +
                                    " COUNT(CASE WHEN tipo = 1 THEN 1 " +
                                    "       ELSE NULL " +
                                    "     end) AS procesados, " +
                                    "SUM(NoItems) AS NoItems, " +
                                    "SUM(NoArticulos) AS NoArticulos, " +
                                    "us_login " +
                                    "FROM  tblpedidosusuario WITH(NOLOCK) GROUP BY us_login ";

            DataTable objTable = new DataTable("PICKING_PEDIDOS");
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            // CommandTimeout is in seconds, so this query may run up to ten minutes. It is set on
            // the command just created, so it must follow CrearComando.
            ComandoSelect.CommandTimeout = 600;
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Counts lines and sums TRD_CAND per (folio, type) pair. Both arguments are inserted raw
        /// into IN (...), so each must already be a comma-separated list of quoted values, such as
        /// "'100','101'". Every combination of the listed folios and types that exists is returned.
        /// For example, folios 100 and 101 with types TA and TB can give up to four rows. An empty
        /// string produces "in ()", which is not valid T-SQL.
        /// </summary>
        public DataTable Obtener_NoItems_NoArticulos(string inmovimientos, string intipos)
        {
            string comandocadena = "select tr_fol, tr_tipomov, count(tr_fol) as noitems,SUM(TRD_CAND)  as noarticulos " +
                                    " from dbo.TRASPASODET WITH(NOLOCK) " +
                                    " where tr_fol in ("+ inmovimientos+ ") and tr_tipomov in ("+ intipos + ") " +
                                    " group by tr_fol, tr_tipomov ";
            ComandoSelect = CrearComando(comandocadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASODET");
            Recuperar(objTable);
            return objTable;
           
        }

        /// <summary>
        /// Returns the number of detail lines of one transfer.
        /// </summary>
        public int NoItems(string Movimiento , string TipoMovimiento)
        {
            string comandoCadena = "SELECT COUNT(tr_fol) AS totalitem " +
                                    "FROM dbo.TRASPASODET WITH(NOLOCK) " +
                                    "where tr_fol = '"+ EscaparTexto(Movimiento) + "' and tr_tipomov = '"+ EscaparTexto(TipoMovimiento) + "' ";
                                   
           ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("Traspaso");
            Recuperar(objTable);
            // COUNT with no GROUP BY always yields exactly one row, so Rows[0] exists and the
            // result is 0 when nothing matches.
            return Convert.ToInt32(objTable.Rows[0]["totalitem"]);
        }

        /// <summary>
        /// Returns the sum of TRD_CAND for one transfer.
        /// </summary>
        public int NoArticulos(string Movimiento, string TipoMovimiento)
        {
            string comandoCadena = "SELECT sum(TRD_CAND) AS totalarticulos " +
                                    "FROM dbo.TRASPASODET WITH(NOLOCK) " +
                                    "where tr_fol = '" + EscaparTexto(Movimiento) + "' and tr_tipomov = '" + EscaparTexto(TipoMovimiento) + "' ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("Traspaso");
            Recuperar(objTable);
            // SUM over no rows is NULL, and Convert.ToInt32 on DBNull.Value throws
            // InvalidCastException, so a transfer with no lines raises rather than returning 0. A
            // fractional sum would be rounded by Convert.ToInt32.
            return Convert.ToInt32(objTable.Rows[0]["totalarticulos"]);
        }


        /// <summary>
        /// Header data for printing a transfer. It returns a row only when tr_estconf is 'D';
        /// otherwise the table is empty.
        /// </summary>
        public DataTable ObtenerTraspasoCabImpresion(string NoTraspaso, string TipoMov)
        {
            // The ZONA left outer join keeps the header even without a matching zone, in which
            // case Zona is null.
            string comandoCadena = "select tc.TR_FOL , tc.TR_FECEM as FechaGuia, tc.TR_NOMBODD as bodegaOrg, tc.TR_NOMBODH as bodegaDes,tc.TR_TIPOMOV," +
                                    "tc.id_zona, z_desc as Zona,tc.tr_estconf as estado,  tr_ciudad,tc.tr_dirbodh, id_bodega,tr_obs , envio_pos from traspasocab tc (nolock) left outer join ZONA z (nolock) on tc.id_zona = z.id_zona where tc.tr_fol = '"+EscaparTexto(NoTraspaso)+"' and tr_tipomov = '"+EscaparTexto(TipoMov)+"' and tr_estconf = 'D'";

            DataTable objTable = new DataTable("TraspasoCabImpresion");
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Detail lines for printing one transfer, with article name, price, total and lot.
        /// </summary>
        public DataTable ObtenerTraspasoDetImpresion(string NoTraspaso, string TipoMov)
        {
            // When 'TA' traceability rows exist for an article, their quantity and lot replace
            // trd_canf and TRD_LOTE. An article with two traced lots therefore prints as two
            // lines. For example, 4 and 6 units at pvp 2.5 give Totals of 10 and 15. The line
            // starting "--" is a SQL comment ended by its \r\n; without those line breaks the FROM
            // clause after it would be commented out as well.
            string comandoCadena = "  select \r\n" +
                                    "td.pr_cod as codigoarticulo\r\n" +
                                    ", art.pr_nombre as nombrearticulo\r\n" +
                                    ", isnull(a.tce_cantidad,td.trd_canf) as cantidadfacturada\r\n" +
                                    ", trd_canff as fraccion\r\n" +
                                    ", pvf,pvp, isnull(a.tce_cantidad,td.trd_canf) * pvp as Total\r\n" +
                                    ", td.trd_ume\r\n" +
                                    ",  isnull(a.tce_lote,(td.TRD_LOTE))lote_bap \r\n" +
                                    "--isnull(dbo.[FN_PL_Lote](art.PR_COD,tc.tr_fecem),'0')) \r\n" +
                                    "from traspasodet td (nolock) \r\n" +
                                    "inner join traspasocab tc (nolock) on tc.TR_FOL=td.TR_FOL " +
                                    " and tc.TR_TIPOMOV=td.TR_TIPOMOV \r\n" +
                                    "inner join articulo art (nolock) on td.pr_cod = art.pr_cod \r\n" +
                                    "left join [tranporte].[pl].[tbl_TrazabilidadClientesEspecialesP] a(nolock)\r\n" +
                                    "on a.tce_pedido = tc.TR_FOL and td.PR_COD = a.tce_codigo_articulo and a.tce_tipo_movimiento = 'TA'\r\n" +
                                    "                            where td.tr_fol = '"+EscaparTexto(NoTraspaso)+"' and td.tr_tipomov = '"+EscaparTexto(TipoMov)+"'";

            DataTable objTable = new DataTable("TraspasoDetImpresion");
            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            Recuperar(objTable);
            return objTable;
        }


        /// <summary>
        /// Lists active, unconfirmed transfers from the last 60 days that are waiting to be
        /// printed, excluding region 'L'. Each row carries its zone, item count and unit count.
        /// estado 'ESPERA' and selected false are constants in every row. GETDATE()-60 subtracts
        /// days.
        /// </summary>
        public DataTable Traspasos_sinimprimir(string movimiento , string bodega , string operativo, int zona, string prioridad)
        {
            string comandoCadena = "SELECT tr_fol AS movimiento, tr_tipomov AS tipo, tc.TR_NOMBODH AS cliente , " +
                                    "z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    " convert(bit,0) as selected,tc.tr_regionubicacion as region, " +
                                    "dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items, " +
                                    "dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos " +
                                    "FROM dbo.TRASPASOCAB tc WITH(nolock)  " +
                                    "INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA " +
                                    "WHERE TR_ESTADO = 'A' AND TR_ESTCONF = 'N' and tc.tr_regionubicacion not in('L') " +
                                    " AND tr_fecem >= GETDATE()-60 ";

            // A non-empty movimiento narrows the result to that folio and to transfer types active
            // for 'TRASPASOS' in PL_PAR_AmbienteEmpresa.
            if (!movimiento.Equals("")) comandoCadena += " and tc.tr_fol = '" + EscaparTexto(movimiento) + "' and tc.tr_tipomov in (select parm_tipo_movimiento from [dbo].[PL_PAR_AmbienteEmpresa] as p with(nolock)" +
                                                        " where p.parm_movimiento='TRASPASOS' and parm_estado='A') ";

            // A non-empty bodega keeps only regions listed for it as alternate warehouse in the
            // BodegaPasillo detail table.
            if (!bodega.Equals("")) comandoCadena += " and tc.TR_REGIONUBICACION in (select bp_pasillos from [pl].[tbl_BodegaPasillo_Det] " +
                                                    "where [bp_id_bodega_alterna] = '"+EscaparTexto(bodega)+"' )";
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '"+EscaparTexto(operativo)+"' ";
            // Zone 0 and 1000 both mean no zone filter. Any other value is appended as a bare
            // integer; for example, zona 5 adds " and z.id_zona = 5 ".
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            // Only the exact value "S" restricts the result to TR_PRIORIDAD = 0. Any other string
            // adds nothing.
            if (prioridad.Equals("S")) comandoCadena += " and TR_PRIORIDAD = 0 ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOS");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Same listing for consumption orders. The column aliases match Traspasos_sinimprimir, so
        /// both results have the same columns. A missing office name becomes 'S/N'.
        /// </summary>
        public DataTable Ordenes_sinimprimir(string movimiento, string bodega, string operativo, int zona, string prioridad)
        {
            string comandoCadena = "SELECT oco_NUMERO_ORDEN AS movimiento, oco_TIPO_ORDEN AS tipo, isnull(tc.oco_nombre_oficina,'S/N') AS cliente , " +
                                    "z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    " convert(bit,0) as selected,tc.oco_regionubicacion as region, " +
                                    "[pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items, " +
                                    "[pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos " +
                                    "FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  " +
                                    "INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA " +
                                    "WHERE oco_IMPRESO = 'A' AND oco_ESTADO = 'N' AND oco_FECHA_INGRESO >= GETDATE()-60 ";

            // Here movimiento filters only on the order number. There is no type restriction as in
            // the transfer version.
            if (!movimiento.Equals("")) comandoCadena += " and tc.oco_NUMERO_ORDEN = '" + EscaparTexto(movimiento) + "' ";

            if (!bodega.Equals("")) comandoCadena += " and oco_REGIONUBICACION in (select bp_pasillos from [pl].[tbl_BodegaPasillo_Det] " +
                                                    "where [bp_id_bodega_alterna] = '" + EscaparTexto(bodega) + "' )";
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '" + EscaparTexto(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) comandoCadena += " and oco_prioridad = 0 ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("ORDENES");
            Recuperar(objTable);
            return objTable;
        }
        /// <summary>
        /// Transfers for one required region, filtered like Traspasos_sinimprimir, ordered by the
        /// locality's picking order.
        /// </summary>
        public DataTable Traspasos_sinimprimir_Z(string region, string operativo, int zona, string prioridad)
        {
            // The localidad join is a LEFT JOIN so transfers without a locality are still listed.
            // Their null loc_orden_picking sorts first in ascending order in SQL Server.
            string comandoCadena = "SELECT tr_fol AS movimiento, tr_tipomov AS tipo, tc.TR_NOMBODH AS cliente , " +
                                    "z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    " convert(bit,0) as selected,tc.tr_regionubicacion as region, " +
                                    "dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items, " +
                                    "dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos " +
                                    "FROM dbo.TRASPASOCAB tc WITH(nolock)  " +
                                    "INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA " +
                                    "LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id " +
                                    " WHERE TR_ESTADO = 'A' AND TR_ESTCONF = 'N' " +
                                    " AND tr_fecem >= GETDATE() - 60 " +
                                    "  and tc.TR_REGIONUBICACION = '" + EscaparTexto(region) + "' ";
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '" + EscaparTexto(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) comandoCadena += " and TR_PRIORIDAD = 0 ";
            // ORDER BY has to be appended after all optional filters. It relies on the trailing
            // space that every earlier fragment ends with.
            comandoCadena += "order by loc.loc_orden_picking asc  ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOS");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Order version of Traspasos_sinimprimir_Z. It joins localidad through oco_localidad and
        /// requires the region.
        /// </summary>
        public DataTable Ordens_sinimprimir_Z(string region, string operativo, int zona, string prioridad)
        {
            string comandoCadena = "SELECT oco_NUMERO_ORDEN AS movimiento, oco_TIPO_ORDEN AS tipo, isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, " +
                                    "        z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    "				 convert(bit,0) as selected,tc.oco_regionubicacion as region,  " +
                                    "		[pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items, [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos " +
                                    "	FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  " +
                                    "					INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA " +
                                    "				LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id " +
                                    "				WHERE oco_IMPRESO = 'A' AND oco_ESTADO = 'N' AND oco_FECHA_INGRESO >= GETDATE()-60 " +
                                    "					and tc.oco_regionubicacion = '" + EscaparTexto(region) + "'                                              " +
                                    "		 ";
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '" + EscaparTexto(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) comandoCadena += " and oco_prioridad = 0 ";

            // Added last so the optional "and" filters stay inside the WHERE clause.
            comandoCadena += "order by loc.loc_orden_picking asc  ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOS");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Same filter as Traspasos_sinimprimir_Z, but the largest transfers by unit count come
        /// first.
        /// </summary>
        public DataTable Traspasos_sinimprimir_Mayor_Menor(string region, string operativo, int zona, string prioridad)
        {
            string comandoCadena = "SELECT tr_fol AS movimiento, tr_tipomov AS tipo, tc.TR_NOMBODH AS cliente , " +
                                    "z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    " convert(bit,0) as selected,tc.tr_regionubicacion as region, " +
                                    "dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items, " +
                                    "dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos " +
                                    "FROM dbo.TRASPASOCAB tc WITH(nolock)  " +
                                    "INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA " +
                                    "LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id " +
                                    " WHERE TR_ESTADO = 'A' AND TR_ESTCONF = 'N' " +
                                    " AND tr_fecem >= GETDATE() - 60 " +
                                    "  and tc.TR_REGIONUBICACION = '" + EscaparTexto(region) + "'   " ;
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '" + EscaparTexto(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) comandoCadena += " and TR_PRIORIDAD = 0 ";
            // SQL Server accepts the SELECT alias articulos in ORDER BY, so the scalar function's
            // result is sorted without being repeated.
            comandoCadena += " order by articulos desc ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOS");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Order version of the descending-by-units listing for one region.
        /// </summary>
        public DataTable Ordenes_sinimprimir_Mayor_Menor(string region, string operativo, int zona, string prioridad)
        {
            string comandoCadena = "SELECT oco_NUMERO_ORDEN AS movimiento, oco_TIPO_ORDEN AS tipo, isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, " +
                                    "        z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    "				 convert(bit,0) as selected,tc.oco_regionubicacion as region,  " +
                                    "		[pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items, [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos " +
                                    "	FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  " +
                                    "					INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA " +
                                    "				LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id " +
                                    "				WHERE oco_IMPRESO = 'A' AND oco_ESTADO = 'N' AND oco_FECHA_INGRESO >= GETDATE()-60 " +
                                    "					and tc.oco_regionubicacion = '" + EscaparTexto(region) + "' ";
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '" + EscaparTexto(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) comandoCadena += " and oco_prioridad = 0 ";
            // Sorts by the articulos alias computed by fn_pl_NoArticulosTotalOrdenC, largest
            // first.
            comandoCadena += " order by articulos desc ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOS");
            Recuperar(objTable);
            return objTable;
        }
        /// <summary>
        /// Same region filter, with the smallest transfers by unit count first.
        /// </summary>
        public DataTable Traspasos_sinimprimir_Menor_Mayor(string region, string operativo, int zona, string prioridad)
        {
            string comandoCadena = "SELECT tr_fol AS movimiento, tr_tipomov AS tipo, tc.TR_NOMBODH AS cliente , " +
                                    "z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    " convert(bit,0) as selected,tc.tr_regionubicacion as region, " +
                                    "dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items, " +
                                    "dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos " +
                                    "FROM dbo.TRASPASOCAB tc WITH(nolock)  " +
                                    "INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA " +
                                    "LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id " +
                                    " WHERE TR_ESTADO = 'A' AND TR_ESTCONF = 'N' " +
                                    " AND tr_fecem >= GETDATE() - 60 " +
                                    "  and tc.TR_REGIONUBICACION = '" + EscaparTexto(region) + "'           ";
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '" + EscaparTexto(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) comandoCadena += " and TR_PRIORIDAD = 0 ";
            // Ascending by the articulos alias. Ties keep no guaranteed order.
            comandoCadena += " order by articulos asc  ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOS");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Order version of the ascending-by-units listing for one region.
        /// </summary>
        public DataTable Ordenes_sinimprimir_Menor_Mayor(string region, string operativo, int zona, string prioridad)
        {
            string comandoCadena = "SELECT oco_NUMERO_ORDEN AS movimiento, oco_TIPO_ORDEN AS tipo, isnull(tc.oco_nombre_oficina, 'S/N') AS cliente, " +
                                    "        z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    "				 convert(bit,0) as selected,tc.oco_regionubicacion as region,  " +
                                    "		[pl].[fn_noItemsTotal_OC](oco_NUMERO_ORDEN) AS items, [pl].[fn_pl_NoArticulosTotalOrdenC](oco_NUMERO_ORDEN) AS articulos " +
                                    "	FROM [pl].[tbl_ordenconsumoCab] tc WITH(nolock)  " +
                                    "					INNER JOIN dbo.ZONA z WITH(nolock) ON tc.oco_zona = z.ID_ZONA " +
                                    "				LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.oco_localidad = loc.id " +
                                    "				WHERE oco_IMPRESO = 'A' AND oco_ESTADO = 'N' AND oco_FECHA_INGRESO >= GETDATE()-60 " +
                                    "					and tc.oco_regionubicacion = '" + EscaparTexto(region) + "' ";
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '" + EscaparTexto(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) comandoCadena += " and oco_prioridad = 0 ";
            // Sorted by units, smallest first. The localidad join is present but does not affect
            // the order here.
            comandoCadena += " order by articulos asc  ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOS");
            Recuperar(objTable);
            return objTable;
        }

        /// <summary>
        /// Same region filter as Traspasos_sinimprimir_Z, combining both sort keys.
        /// </summary>
        public DataTable Traspasos_sinimprimir_Mayor_Menor_Z(string region, string operativo, int zona, string prioridad)
        {
            string comandoCadena = "SELECT tr_fol AS movimiento, tr_tipomov AS tipo, tc.TR_NOMBODH AS cliente , " +
                                    "z.ID_ZONA,z_operativo,z.Z_DESC as zona, 'ESPERA' AS estado,  " +
                                    " convert(bit,0) as selected,tc.tr_regionubicacion as region, " +
                                    "dbo.NoItemsTotal_TRA(TR_FOL,TR_TIPOMOV) AS items, " +
                                    "dbo.FN_PL_NoArticulosTotalTraspaso(TR_FOL,TR_TIPOMOV) AS articulos " +
                                    "FROM dbo.TRASPASOCAB tc WITH(nolock)  " +
                                    "INNER JOIN dbo.ZONA z WITH(nolock) ON tc.ID_ZONA = z.ID_ZONA " +
                                    "LEFT JOIN dbo.tbl_localidad AS loc WITH(NOLOCK)ON tc.TR_IDLOCALIDAD = loc.id " +
                                    " WHERE TR_ESTADO = 'A' AND TR_ESTCONF = 'N' " +
                                    " AND tr_fecem >= GETDATE() - 60 " +
                                    "  and tc.TR_REGIONUBICACION = '" + EscaparTexto(region) + "'   ";
            if (!operativo.Equals("")) comandoCadena += " and z_operativo = '" + EscaparTexto(operativo) + "' ";
            if (!zona.Equals(0) && !zona.Equals(1000)) comandoCadena += " and z.id_zona = " + zona.ToString() + " ";
            if (prioridad.Equals("S")) comandoCadena += " and TR_PRIORIDAD = 0 ";
            // Rows are grouped by locality picking order, and within one locality the transfer
            // with the most units comes first.
            comandoCadena += "  order by loc.loc_orden_picking asc,articulos desc   ";

            ComandoSelect = CrearComando(comandoCadena, CommandType.Text);
            DataTable objTable = new DataTable("TRASPASOS");
            Recuperar(objTable);
            return objTable;
        }
        #endregion
    }
}
