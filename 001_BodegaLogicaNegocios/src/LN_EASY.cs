using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Bodega.LogicaDatos;
using System.Data.SqlClient;
using Registro_EventLog;
using System.ServiceModel;
using Bodega.LogicaNegocios.ws_bodega;


namespace Bodega.LogicaNegocios
{
    public class LN_EASY : iLN_EASY
    {
        /// <summary>
        /// Every local read and write in this class goes through this single data-access instance,
        /// created with these two names when the class is constructed.
        /// </summary>
        private LD_EASY objEASY = new LD_EASY("PLBODEGA", "BODCONEASY");

        private static string EscaparTexto(string valor)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal. Null
            // stays null, and the concatenation then adds nothing between the quotes.
            return valor == null ? null : valor.Replace("'", "''");
        }

        private static string ConsultaAmbienteEmpresa(string tipoMovimiento)
        {
            // Quotes are removed from the movement type before it is escaped, so "A'B" is matched
            // as "AB". A null type is matched as the empty string.
            return " select * from VTA_PL_AmbienteEmpresa as a with(nolock) where parm_tipo_movimiento='" +
                   EscaparTexto((tipoMovimiento ?? "").Replace("'", "")) + "' and parm_estado='A' and a.pes_nombre='ws_bodega' ";
        }

        #region METODOS PUBLICOS

        /// <summary>
        /// FUNCION PARA EJECUTAR LA SQL
        /// </summary>
        /// <param name="sql">SENTENCIA SQL A EJECUTAR</param>
        /// <returns>RETORNA EL DATATABLE DE LA OPERACION</returns>
        public DataTable EjecutarSQL(string sql)
        {
            return objEASY.EjecutarSQL(sql);
        }

        /// <summary>
        /// FUNCION PARA LA UNION Y GUARDADO DE LOS PEDIDOS DEL SISTEMA DE PUNTO DE VENTA
        /// </summary>
        /// <param name="sql">SENTENCIA SQL A GRABAR</param>
        /// <returns>ESTADO DE LA TRANSACCION</returns>
        public bool UnificarPedidos(string sql)
        {
            return objEASY.UnificarPedidos(sql);
        }

        public string GrabarTablasRemoto(object[] tablas, string tipoMovimiento)
        {
            string sqlLocal = ConsultaAmbienteEmpresa(tipoMovimiento);
            string strIpServer = "";

            if (tipoMovimiento == "")// el caso de tipo movimiento esta vacio, es para conectarse a bodega local
            {
                try
                {
                    return objEASY.GrabarTablas(tablas);
                }
                catch (Exception e)
                {
                    MensajeLog.Mensaje("BODEGA", e.Message, MensajeLog.EventLogEntryType.Error);
                    // On a local failure, the stack trace is returned as the result string. The
                    // message goes to the event log.
                    return e.StackTrace;
                }

            }
            else
            {
                DataTable dtDatosEmp = objEASY.EjecutarSQL(sqlLocal);
                if (dtDatosEmp != null && dtDatosEmp.Rows.Count > 0)
                {
                    //verificar si el origen va a bodega local o remota

                    strIpServer = dtDatosEmp.Rows[0]["parm_ip_server"].ToString();
                    // This is an exact text comparison. "localhost" or a value with spaces around
                    // it takes the remote branch.
                    if (strIpServer == "127.0.0.1")
                    {
                        return objEASY.GrabarTablas(tablas);
                    }
                    else
                    {
                        strIpServer = dtDatosEmp.Rows[0]["pes_ip_url"].ToString();


                        ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
                        // pes_ip_url must hold only the host and an optional port. The scheme and
                        // the service path are added here.
                        objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + strIpServer + "/WS_BODEGA/ws_bodega.asmx");


                        tipoMovimiento = tipoMovimiento.Replace("'", "");

                        //adaptar el dataset
                        DataSet dsTablas = new DataSet("Tablas");
                        foreach (DataTable tbl in tablas)
                        {
                            // Each element of tablas must be a DataTable, or the foreach cast
                            // throws InvalidCastException. A table that already belongs to another
                            // DataSet, or that shares a name with one added earlier, makes
                            // Tables.Add throw.
                            dsTablas.Tables.Add(tbl);
                        }

                        // Unlike the local branch, this branch catches nothing. Failures in the
                        // lookup, the endpoint or the service call reach the caller as exceptions.
                        return objServiceBodega.GrabarTablas_Easy(dsTablas);

                    }
                }

                // Returned when no active environment row exists for the movement type. Callers
                // tell this apart from a success only by the text.
                return "No existe ambiente de empresas";
            }
        }

        public DataTable ObtenerArticulos_Remoto(string TOP, string Where, string tipoMovimiento)
        {
            string sqlLocal = ConsultaAmbienteEmpresa(tipoMovimiento);
            string strIpServer = "";

            if (tipoMovimiento == "")// el caso de tipo movimiento esta vacio, es para conectarse a bodega local
            {
                try
                {
                    return objEASY.ObtenerArticulos(TOP, Where);
                }
                catch (Exception e)
                {
                    MensajeLog.Mensaje("BODEGA", e.Message, MensajeLog.EventLogEntryType.Error);
                    // A table named "Error" marks a local failure. When the environment is
                    // missing, an empty table with no name is returned instead.
                    return new DataTable("Error");
                }
            }
            else
            {
                DataTable dtDatosEmp = objEASY.EjecutarSQL(sqlLocal);
                if (dtDatosEmp != null && dtDatosEmp.Rows.Count > 0)
                {
                    //verificar si el origen va a bodega local o remota

                    strIpServer = dtDatosEmp.Rows[0]["parm_ip_server"].ToString();
                    if (strIpServer == "127.0.0.1")
                    {
                        return objEASY.ObtenerArticulos(TOP, Where);
                    }
                    else
                    {
                        strIpServer = dtDatosEmp.Rows[0]["pes_ip_url"].ToString();


                        ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
                        objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + strIpServer + "/WS_BODEGA/ws_bodega.asmx");

                        tipoMovimiento = tipoMovimiento.Replace("'", "");

                        // TOP is placed verbatim between "select" and "*", so it must be empty or
                        // a full clause such as "top 10".
                        string sql = "select " + TOP + " * from TBL_ARTICULOS (nolock) ";

                        // Where must not be null, because Equals is called on it. An empty string
                        // means no filter.
                        if (!Where.Equals(""))
                            sql = sql + " Where " + Where;

                        DataTable dtBodega = objServiceBodega.EjecutarConsulta(sql);
                        return dtBodega;

                    }
                }

                return new DataTable();
            }
        }

        public DataTable ejecutarSQLRemoto(string sql, string tipoMovimiento)
        {
            string sqlLocal = ConsultaAmbienteEmpresa(tipoMovimiento);
            string strIpServer = "";

            if (tipoMovimiento == "")// el caso de tipo movimiento esta vacio, es para conectarse a bodega local
            {
                try
                {
                    return objEASY.EjecutarSQL(sql);
                }
                catch (Exception e)
                {
                    MensajeLog.Mensaje("BODEGA", e.Message, MensajeLog.EventLogEntryType.Error);
                    return new DataTable("Error");
                }
            }
            else
            {
                DataTable dtDatosEmp = objEASY.EjecutarSQL(sqlLocal);
                if (dtDatosEmp != null && dtDatosEmp.Rows.Count > 0)
                {
                    //verificar si el origen va a bodega local o remota

                    strIpServer = dtDatosEmp.Rows[0]["parm_ip_server"].ToString();
                    if (strIpServer == "127.0.0.1")
                    {
                        return objEASY.EjecutarSQL(sql);
                    }
                    else
                    {
                        strIpServer = dtDatosEmp.Rows[0]["pes_ip_url"].ToString();


                        ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
                        objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + strIpServer + "/WS_BODEGA/ws_bodega.asmx");

                        tipoMovimiento = tipoMovimiento.Replace("'", "");

                        DataTable dtBodega = objServiceBodega.EjecutarConsulta(sql);
                        return dtBodega;

                    }
                }
                return new DataTable();
            }
        }

        /// <summary>
        /// Always goes to the remote service at the given host. Nothing is caught, so service
        /// errors reach the caller.
        /// </summary>
        public DataTable ejecutarSQLWebService(string sql, string ipwsbodega)
        {

            ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
            objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + ipwsbodega + "/WS_BODEGA/ws_bodega.asmx");

            DataTable dtBodega = objServiceBodega.EjecutarConsulta(sql);
            return dtBodega;

        }

        public string guardarTablasWebService(object[] tablas, string ipwsbodega)
        {
            string resultado = "";

            try
            {
                ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
                objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + ipwsbodega + "/WS_BODEGA/ws_bodega.asmx");
                DataSet dsTablas = new DataSet("Easy");
                foreach (DataTable tbl in tablas)
                    dsTablas.Tables.Add(tbl);

                // The service's own result is discarded. "OK" means only that the call returned
                // without an exception; otherwise the exception message is returned.
                objServiceBodega.GrabarTablas_Easy(dsTablas);
                resultado = "OK";
            }
            catch (Exception ex)
            {
                resultado = ex.Message;

            }

            return resultado;

        }

        public string obtenerNombreEmpresa(string tipoMovimiento,string tipo)
        {
            // This query runs against whichever database the environment row selects, local or
            // remote.
            string strSql = "select nombre_compania from tbl_ambiente";

            string sqlLocal = ConsultaAmbienteEmpresa(tipoMovimiento);
            string strIpServer = "";


            DataTable dtDatosEmp = objEASY.EjecutarSQL(sqlLocal);
            if (dtDatosEmp != null && dtDatosEmp.Rows.Count > 0)
            {
                //verificar si el origen va a bodega local o remota
                DataTable dtInfo;
                strIpServer = dtDatosEmp.Rows[0]["parm_ip_server"].ToString();
                if (strIpServer == "127.0.0.1")
                {
                    dtInfo = objEASY.EjecutarSQL(strSql);
                }
                else
                {
                    strIpServer = dtDatosEmp.Rows[0]["pes_ip_url"].ToString();


                    ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
                    objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + strIpServer + "/WS_BODEGA/ws_bodega.asmx");

                    tipoMovimiento = tipoMovimiento.Replace("'", "");

                    dtInfo = objServiceBodega.EjecutarConsulta(strSql);

                }


                // With "T", the company comes from the environment row. It is still returned only
                // when the target's tbl_ambiente has a row.
                if (dtInfo!= null&&dtInfo.Rows.Count > 0)
                {
                    switch (tipo)
                    {
                        case "N":
                            return dtInfo.Rows[0]["nombre_compania"].ToString();
                        case "T":
                            return dtDatosEmp.Rows[0]["parm_compania"].ToString();
                        default:
                            // An unknown tipo, a missing environment and an empty tbl_ambiente all
                            // produce this same text.
                            return "NO HAY CONFIGURACION DE EMPRESAS";
                    }
                }

                return "NO HAY CONFIGURACION DE EMPRESAS";
            }
            else
            {
                return "NO HAY CONFIGURACION DE EMPRESAS";
            }

          
        }

        public DataTable obtenerLogoEmpresa(string tipoMovimiento)
        {
            string strSql = "select nombre_compania from tbl_ambiente";

            string sqlLocal = ConsultaAmbienteEmpresa(tipoMovimiento);
            string strIpServer = "";


            DataTable dtDatosEmp = objEASY.EjecutarSQL(sqlLocal);
            if (dtDatosEmp != null && dtDatosEmp.Rows.Count > 0)
            {
                //verificar si el origen va a bodega local o remota

                strIpServer = dtDatosEmp.Rows[0]["parm_ip_server"].ToString();
                // The logo is returned twice, under the aliases logo and ubicacion. Only companies
                // listed in pv_ipservidor are included.
                strSql = "select pem_logo as logo,pem_logo as ubicacion from GE_PAR_Empresas as e with(nolock) where e.pem_codigo in(select pem_codigo from pv_ipservidor as p with(nolock))";

                DataTable dtInfo;
                if (strIpServer == "127.0.0.1")
                {
                   
                 dtInfo = objEASY.EjecutarSQL(strSql);
                }
                else
                {
                    strIpServer = dtDatosEmp.Rows[0]["pes_ip_url"].ToString();


                    ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
                    objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + strIpServer + "/WS_BODEGA/ws_bodega.asmx");


                    dtInfo = objServiceBodega.EjecutarConsulta(strSql);
                       
                }

                // This can be null if the remote service returns no table.
                return dtInfo;
            }
            else
            {
                return new DataTable();
            }

        }

        /// <summary>
        /// FUNCION PARA OBTENER LAS EMPRESAS DE EASY
        /// </summary>
        /// <param name="estado">INDICA EL ESTADO DE LA EMPRESA A CONSULTAR</param>
        /// <returns>INFORMACION RESULTANTE</returns>
        public DataTable ObtenerEmpresas(string estado)
        {
            string strSql = "select * from GE_PAR_Empresas with(nolock) ";

            // estado must not be null, because this check runs outside the try. An empty string
            // returns every company.
            if (!estado.Equals(""))
                strSql = strSql + " where pem_estado = '" + EscaparTexto(estado) + "' ";

            try
            {
                DataTable dt = objEASY.EjecutarSQL(strSql);
                return dt;
            }
            catch
            {
                // Any query failure yields null instead of an exception, so callers must check for
                // null.
                return null;
            }

        }

        /// <summary>
        /// METODO PARA OBTENER EL TIPO DE EMPRESA A LA QUE PERTENECE 
        /// SE CONSULTA A PARTIR DEL PUNTO DE VENTA 
        /// ENTONCES ES PRINCIPAL SINO DE TOMAR EN CUENTA QUE SOLO EXISTEN DOS TIPOS
        /// DE EMPRESAS
        /// PRINCIPAL Y SECUNDARIO
        /// </summary>
        /// <returns>INFORMACION RESULTANTE</returns>
        public DataTable obtenerTipoEmpresas()
        {
            // A company counts as PRINCIPAL when its code appears in pv_ipservidor and as
            // SECUNDARIO otherwise. Only active companies with a ws_bodega service row are listed.
            string strSql = "select " +
                            "case when e.pem_codigo in (select pem_codigo  from pv_ipservidor) then 'PRINCIPAL' else 'SECUNDARIO' end tipoEmpresa" +
                            ",  ei.* from [dbo].[GE_PAR_Empresas] e " +
                            "inner join [GE_PAR_EmpresasIpServicios] ei " +
                            "on e.pem_codigo = ei.pem_codigo " +
                            " where pem_estado = 'ACTIVO' " +
                            "and pes_nombre = 'ws_bodega' ";
            
            try
            {
                DataTable dt = objEASY.EjecutarSQL(strSql);
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// METODO PARA OBTENER EL LISTADO DESPUES DE VERIFICAR SI LOS REGISTROS CUMPLEN
        /// CON LOS SIGUIENTES REQUISITOS
        /// 1. QUE LA EMPRESA ESTE ACTIVA
        /// 2. QUE EL SERVICIO QUE SEA WS_BODEGA
        /// 3. QUE EL ESTADO DEL SERVICIO ESTE ACTIVO
        /// </summary>
        public DataTable obtenerEmpresasIps()
        {
            // The outer join yields one row per ws_bodega or ws_puntoventa service row, so a
            // company with both services appears twice. Each scalar subquery must return at most
            // one distinct value, or SQL Server raises an error and the method returns null. The
            // union adds a "[Seleccionar]" row with empty codes, which is sorted with the rest,
            // not kept first.
            string sql=" " +
                       " select " +
                       " e.pem_codigo," +
                       "e.pem_nombre, " +
                       " (select distinct es1.pes_nombre " +
                       " from GE_PAR_Empresas as e1 with(nolock) " +
                       " inner join " +
                       "[dbo].[GE_PAR_EmpresasIpServicios] as es1 with(nolock) " +
                       " on e1.pem_codigo=es1.pem_codigo " +
                       " and e1.pem_estado='Activo' " +
                       "and es1.pes_nombre in('ws_bodega') " +
                       " and es1.pes_estado='ACTIVO' " +
                       " and  e1.pem_codigo=e.pem_codigo) as pes_nombre," +
                       "(select distinct es2.pes_ip_url " +
                       " from GE_PAR_Empresas as e2 with(nolock) " +
                       " inner join " +
                       "[dbo].[GE_PAR_EmpresasIpServicios] as es2 with(nolock) " +
                       " on e2.pem_codigo=es2.pem_codigo " +
                       " and e2.pem_estado='Activo' " +
                       "and es2.pes_nombre in('ws_bodega') " +
                       " and es2.pes_estado='ACTIVO' " +
                       " and e2.pem_codigo=e.pem_codigo) as pes_ip_url, " +

                       " (select distinct es2.pes_nombre " +
                       " from GE_PAR_Empresas as e1 with(nolock) " +
                       " inner join " +
                       "[dbo].[GE_PAR_EmpresasIpServicios] as es2 with(nolock) " +
                       " on e1.pem_codigo=es2.pem_codigo " +
                       " and e1.pem_estado='Activo' " +
                       "and es2.pes_nombre in('ws_puntoventa') " +
                       " and es2.pes_estado='ACTIVO' " +
                       " and e1.pem_codigo=e.pem_codigo) as pes_nombre1, " +
                       " (select distinct es2.pes_ip_url " +
                       " from GE_PAR_Empresas as e2 with(nolock) " +
                       " inner join " +
                       "[dbo].[GE_PAR_EmpresasIpServicios] as es2 with(nolock) " +
                       " on e2.pem_codigo=es2.pem_codigo " +
                       " and e2.pem_estado='Activo' " +
                       "and es2.pes_nombre in('ws_puntoventa') " +
                       " and es2.pes_estado='ACTIVO' " +
                       " and  e2.pem_codigo=e.pem_codigo) as pes_ip_url1 " +
                       " from GE_PAR_Empresas as e with(nolock) " +
                       " inner join " +
                       "[dbo].[GE_PAR_EmpresasIpServicios] as es with(nolock) " +
                       " on e.pem_codigo=es.pem_codigo " +
                       " and e.pem_estado='Activo' " +
                       " and es.pes_nombre in('ws_bodega','ws_puntoventa') " +
                       "  union all " +
                       "  select '',"+
                       "'[Seleccionar]' ,"+
                       "'','','','' ";

                       
            try
            {
                DataTable dt = objEASY.EjecutarSQL(sql);
                // Setting Sort only orders the view. ToTable copies the rows in that order into a
                // new table, so the returned table itself is sorted.
                dt.DefaultView.Sort = "pem_nombre";
                dt = dt.DefaultView.ToTable().Copy();
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// FUNCION PARA OBTENER LA CONEXION 
        /// </summary>
        /// <param name="baseDatos">NOMBRE DE LA BASE DE DATOS</param>
        /// <returns>DICCIONARIO PARA LA CONEXION</returns>
        public Dictionary<string, string> obtenerConexionBaseReportes(string baseDatos)
        {
            Dictionary<string, string> diccionario = new Dictionary<string, string>();
            // The collate clause makes both sides of the join compare under one collation. Without
            // it, columns with different collations fail with a collation-conflict error.
            string sql = " select distinct parm_compania,parm_ip_server,pes_nombre,pes_ip_url,pes_usuario,pes_clave from [dbo].[VTA_PL_AmbienteEmpresa] as a with(nolock) " +
               " inner join PV_IPSERVIDOR as p with(nolock) on a.parm_compania=p.pem_codigo collate SQL_Latin1_General_CP1_CI_AS " +
               " where pes_nombre='" + EscaparTexto(baseDatos) + "' and parm_estado='A'"; ;
            DataTable dtDatos = this.EjecutarSQL(sql);
            // Only the first matching row is used. When no row matches, the dictionary comes back
            // empty, not null.
            if (dtDatos != null && dtDatos.Rows.Count > 0)
            {

                diccionario.Add("server", dtDatos.Rows[0]["pes_ip_url"].ToString());
                diccionario.Add("database", dtDatos.Rows[0]["pes_nombre"].ToString());
                diccionario.Add("username", dtDatos.Rows[0]["pes_usuario"].ToString());
                diccionario.Add("password", dtDatos.Rows[0]["pes_clave"].ToString());
                return diccionario;
            }
            else
                return diccionario;
        }



        #endregion
        public DataTable TraspasosCabecera(string FechaDesde, string FechaHasta, string BodegaOrigen)
        { return objEASY.TraspasosCabecera(FechaDesde, FechaHasta, BodegaOrigen); }
        public DataTable OrdenCabecera(string FechaDesde, string FechaHasta, string BodegaOrigen)
        { return objEASY.OrdenCabecera(FechaDesde, FechaHasta, BodegaOrigen); }
        public DataTable TraspasosDetalle(string FechaDesde, string FechaHasta, string BodegaOrigen, Int64 OrdenMin, Int64 OrdenMax)
        { return objEASY.TraspasosDetalle(FechaDesde, FechaHasta, BodegaOrigen, OrdenMin, OrdenMax); }
        public DataTable OrdenDetalle(string FechaDesde, string FechaHasta, string BodegaOrigen, Int64 OrdenMin, Int64 OrdenMax)
        { return objEASY.OrdenDetalle(FechaDesde, FechaHasta, BodegaOrigen, OrdenMin, OrdenMax); }
        public DataTable PedidosCabecera(string FechaDesde, string FechaHasta)
        { return objEASY.PedidosCabecera(FechaDesde, FechaHasta); }
        public DataTable PedidosDetalle(string FechaDesde, string FechaHasta, Int64 OrdenMin, Int64 OrdenMax)
        { return objEASY.PedidosDetalle(FechaDesde, FechaHasta, OrdenMin, OrdenMax); }
        public DataTable cortesPedidosDistribucion()
        {
            return objEASY.cortesPedidosDistribucion();
        }
        public String maxCortesPedidosDistribucion()
        {
            return objEASY.maxCortesPedidosDistribucion();
        }
        public String inactivarCortePedidos()
        {
            return objEASY.inactivarCortePedidos();
        }
        public DataTable ObtenerOficinasPelraro()
        {
            return objEASY.ObtenerOficinasPelraro();
        }
        public DataTable ObtenerOrdenCompra(string TOP, string Where, string tipoMovimiento)
        {
            string sqlLocal = ConsultaAmbienteEmpresa(tipoMovimiento);
            
            string strIpServer = "";

            if (tipoMovimiento == "")// el caso de tipo movimiento esta vacio, es para conectarse a bodega local
            { 
                    // Unlike the other routed reads, the local path here does not catch
                    // exceptions.
                    return objEASY.ObtenerOrdenCompra(TOP, Where);
            }
            else
            {
                DataTable dtDatosEmp = EjecutarSQL(sqlLocal);
                if (dtDatosEmp != null && dtDatosEmp.Rows.Count > 0)
                {
                    //verificar si el origen va a bodega local o remota

                    strIpServer = dtDatosEmp.Rows[0]["parm_ip_server"].ToString();
                    if (strIpServer == "127.0.0.1")
                    {
                        return objEASY.ObtenerOrdenCompra(TOP, Where);
                    }
                    else
                    {
                        strIpServer = dtDatosEmp.Rows[0]["pes_ip_url"].ToString();


                        ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
                        objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + strIpServer + "/WS_BODEGA/ws_bodega.asmx");

                        // sqlLocal is reused for the remote query. TOP and Where follow the same
                        // rules as in ObtenerArticulos_Remoto.
                        sqlLocal = "select " + TOP + " * from tbl_ordencompra with(nolock) ";

                        if (!Where.Equals(""))
                            sqlLocal = sqlLocal + " Where " + Where;

                        DataTable dtBodega = objServiceBodega.EjecutarConsulta(sqlLocal);

                        return dtBodega;
                    }
                }

                return new DataTable();
            }
            
           
        }
        public DataTable ObtenerOrdenConsumo(string TOP, string Where)
        {
            return objEASY.ObtenerOrdenConsumo(TOP, Where);
        }
        public DataTable ObtenerDatosGuiaRemision(string Where)
        {
            return objEASY.ObtenerDatosGuiaRemision(Where);
        }
        public DataTable ObtenerOrdenCompraDetalle(string TOP, string Where, string tipoMovimiento)
        {

            string sqlLocal = ConsultaAmbienteEmpresa(tipoMovimiento);
            string strIpServer = "";

            if (tipoMovimiento == "")// el caso de tipo movimiento esta vacio, es para conectarse a bodega local
            {
               
                    return objEASY.ObtenerOrdenCompraDetalle(TOP, Where);
                
            }
            else
            {
                DataTable dtDet = new DataTable("tbl_ordencompra_detalle");
                DataTable dtDatosEmp = EjecutarSQL(sqlLocal);
                if (dtDatosEmp != null && dtDatosEmp.Rows.Count > 0)
                {
                    //verificar si el origen va a bodega local o remota

                    strIpServer = dtDatosEmp.Rows[0]["parm_ip_server"].ToString();
                    if (strIpServer == "127.0.0.1")
                    {
                        return objEASY.ObtenerOrdenCompraDetalle(TOP, Where);
                    }
                    else
                    {
                        strIpServer = dtDatosEmp.Rows[0]["pes_ip_url"].ToString();


                        ws_bodega.ws_bodegaSoapClient objServiceBodega = new ws_bodega.ws_bodegaSoapClient();
                        objServiceBodega.Endpoint.Address = new EndpointAddress("http://" + strIpServer + "/WS_BODEGA/ws_bodega.asmx");



                        sqlLocal = "select " + TOP + " * from tbl_ordencompra_detalle with(nolock) ";

                        if (!Where.Equals(""))
                            sqlLocal = sqlLocal + " Where " + Where;

                        dtDet = objServiceBodega.EjecutarConsulta(sqlLocal);
                        // The table is renamed so callers can find it by this name whatever the
                        // service called it. A null result from the service throws here.
                        dtDet.TableName = "tbl_ordencompra_detalle";
                        return dtDet;

                    }
                }

                // Even when no environment exists, the empty result keeps the expected table name.
                return new DataTable("tbl_ordencompra_detalle");
            }
        }
        public DataTable ObtenerOrdenConsumoDetalle(string TOP, string Where)
        {
            return objEASY.ObtenerOrdenConsumoDetalle(TOP, Where);
        }
        public string GrabarTabla(DataTable dtTable)
        {
            return objEASY.GrabarTabla(dtTable);
        }
        public string GrabarTablas(object[] dtTables)
        {
            return objEASY.GrabarTablas(dtTables);
        }
        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, DataTable TraspasoOrg, object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS)
        {
            return objEASY.GrabarTraspasoVirtual(TrasCab, TrasDet, TraspasoOrg, tblKardek, DatosGuia, xml_rsUNO, xml_rsDOS);
        }
        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet)
        {
            return objEASY.GrabarTraspasoVirtual(TrasCab, TrasDet);
        }

        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, object tblKardek)
        {
            return objEASY.GrabarTraspasoVirtual(TrasCab, TrasDet, tblKardek);
        }

        public DataTable ObtenerTraspasosCabeceraVirtual(string TOP, string Where)
        {
            return objEASY.ObtenerTraspasosCabeceraVirtual(TOP, Where);
        }
        public DataTable ObtenerTraspasosDetalleVirtual(string TOP, string Where)
        {
            return objEASY.ObtenerTraspasosDetalleVirtual(TOP, Where);
        }
        /// <summary>
        /// FUNCION PARA ARTICULOS
        /// </summary>
        public DataTable ObtenerArticulos(string TOP, string Where)
        {
            return objEASY.ObtenerArticulos(TOP, Where);
        }

        /// <summary>
        /// FUNCION PARA OBTENER LOS LOTES
        /// </summary>
        /// <param name="codigo">CODIGO DE ARTICULO</param>
        /// <param name="fechaRegistro">FECHA DE REGISTRO</param>
        public DataTable ObtenerLote(string codigo, string fechaRegistro)
        {
            return objEASY.ObtenerLote(codigo,fechaRegistro);
        }

        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, object[] kardex)
        {
            return objEASY.GrabarTraspasoVirtual(TrasCab, TrasDet, kardex);
        }

        /// <summary>
        /// FUNCION PARA OBTENER LOS DATOS DE LA CABECERA DE LOS PEDIDOS DEL SISTEMA
        /// </summary>
        /// <param name="TOP">NUMERO DE REGISTROS A CONSULTAR</param>
        /// <param name="Where">CONDICIONANTE DEL FILTRADO DE LA INFORMACION</param>
        /// <returns>INFORMACION RESULTANTE DE LA CONSULTA</returns>
        public DataTable ObtenerOrdenPedido(string TOP, string Where)
        {
            return objEASY.ObtenerOrdenPedido(TOP, Where);
        }

        /// <summary>
        /// FUNCION PARA OBTENER LOS DATOS DE DETALLE DE LOS PEDIDOS DEL SISTEMA
        /// </summary>
        /// <param name="TOP">NUMERO DE REGISTROS A CONSULTAR</param>
        /// <param name="Where">CONDICIONANTE DEL FILTRADO DE LA INFORMACION</param>
        /// <returns>INFORMACION RESULTANTE DE LA CONSULTA</returns>
        public DataTable ObtenerOrdenPedidoDetalle(string TOP, string Where)
        {
            return objEASY.ObtenerOrdenPedidoDetalle(TOP, Where);
        }

        /// <summary>
        /// FUNCION PARA MODIFICAR LOS PEDIDOS
        /// </summary>
        /// <param name="dtOrdenPedido">DATOS DE LA CABECERA DEL PEDIDO</param>
        public string ModificarOrdenPedido(DataTable dtOrdenPedido, DataTable dtOrdenPedidoaDet)
        {
            return objEASY.ModificarOrdenPedido(dtOrdenPedido, dtOrdenPedidoaDet);
        }


        /// <summary>
        /// FUNCION PARA OBTENER LOS CLIENTES POR CODIGO
        /// </summary>
        /// <param name="Where">CODIGO DEL CLIENTE</param>
        /// <returns>INFORMACION DE RESULTADO</returns>
        public DataTable ObtenerClientes(string Where)
        {
            return objEASY.ObtenerClientes(Where);
        }

        /// <summary>
        /// FUNCION PARA OBTENER LAS DIRECCIONES POR PEDIDO
        /// </summary>
        /// <param name="Where">CONDICION DE FILTRADO</param>
        /// <returns>INFORMACION DE RESULTADO</returns>
        public DataTable ObtenerDirecciones(string Where)
        {
            return objEASY.ObtenerDirecciones(Where);
        }

        /// <summary>
        /// FUNCION PARA OBTENER LOS PEDIDOS
        /// </summary>
        /// <param name="fechadesde">fECHA DESDE</param>
        /// <param name="fechahasta">FECHA HASTA</param>
        /// <param name="movimiento">TIPO DE MOVIMIENTO</param>
        /// <param name="seriefactura">SERIE DE FACTURA</param>
        /// <param name="idproveedor">IDENTIFICACION PROVEEDOR</param>
        /// <param name="nombreproveeedor">NOMBRE DEL PRPVEEDOR</param>
        /// <returns>INFORMACION CONSULTADA</returns>
        public DataTable ObtenerPedidosFacturas(string fechadesde, string fechahasta, string movimiento,
                                                string seriefactura, string idproveedor, string nombreproveeedor)
        {
            return objEASY.ObtenerPedidosFacturas(fechadesde, fechahasta, movimiento,
                                                  seriefactura, idproveedor, nombreproveeedor);
        }
        /// <summary>
        /// F1UNCION PARA GRABAR TRASPASO BODEGA - BODEGA DE FARMACIA
        /// </summary>
        public string GrabarTraspasoFarmacia(DataTable TrasVirCab, DataTable TrasVirDet, DataTable TrasCab, DataTable TrasDet, object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS, string esSap)
        {
            return objEASY.GrabarTraspasoFarmacia(TrasVirCab, TrasVirDet, TrasCab, TrasDet, tblKardek, DatosGuia, xml_rsUNO, xml_rsDOS,esSap);
        }
        private DataTable ObtenerEstrLog()
        {
            return objEASY.ObtenerEstrLog();
        }
        /// <summary>
        /// FUNCIO PARA OBTENER LA UBICACIO DEL CORTE
        /// </summary>
        public DataTable ObtenerUbicacionCorte()
        {
            return objEASY.ObtenerUbicacionCorte();
        }
        /// <summary>
        /// FUNCION PARA OBTENER LA UBICACION DE CORTE PEDIDOS
        /// </summary>
        public DataTable ObtenerUbicacionCortePedidos()
        {
            return objEASY.ObtenerUbicacionCortePedidos();
        }
        /// <summary>
        /// BGUARDAR LOG 
        /// </summary>
        public string GrabarLOG_Easy(DataTable dtDatosLOG, string Usuario, string estacionID, string TIPO, string numFact, string OFicina, string Sucursal, string TipoDoc, string Aplicacion)
        {

            try
            {

                DataTable dtDLG = dtDatosLOG.Copy();

                // The date comes from LN_GENERAL, not the local clock, so the date and time fields
                // follow that source.
                DateTime fecSer = new LN_GENERAL().ObtenerFecha();
                DataTable dtCab = this.ObtenerEstrLog();
                DataRow drNew = dtCab.NewRow();
                // A fixed value of 1 is enough for the single new row. The column is switched to
                // auto-increment and made the key only after the row is added.
                drNew["Id_Log"] = 1;
                drNew["FechaTransaccion"] = fecSer.Date.ToShortDateString();
                drNew["HoraTransaccion"] = fecSer;
                drNew["CodigoAplicacion"] = "FA";
                drNew["UserID"] = Usuario;
                drNew["MaquinaID"] = estacionID;
                drNew["NodoProceso"] = Aplicacion;
                drNew["Id_Sobre"] = 0;
                drNew["Id_Item"] = 0;
                drNew["Id_Contrato"] = 0;
                drNew["id_empresa"] = 0;
                drNew["id_servicio"] = 0;
                String sNDUMEN = "FACTURA";
                // Any TipoDoc other than D, N or M is logged as FACTURA.
                if (TipoDoc.Equals("D"))
                    sNDUMEN = "NOTA DE CRÉDITO";

                if (TipoDoc.Equals("N"))
                    sNDUMEN = "NOTA DE VENTA";
                if (TipoDoc.Equals("M"))
                    sNDUMEN = "GUIA REMISION";

                drNew["CodigoTransaccion"] = "IMPRIME";
                drNew["TIPO_LOG"] = "TRIBUTARIA";

                // Descripcion is filled only for the "IMPRESION" type. Any other TIPO saves the
                // row without it.
                if (TIPO.Equals("IMPRESION"))
                {

                    // The number gets dashes after its third and sixth characters, so
                    // "001002000123456" becomes "001-002-000123456". The second Insert counts the
                    // first dash, which is why it uses 7. numFact must have at least six
                    // characters. A shorter one throws ArgumentOutOfRangeException, and the catch
                    // below turns that into an error string. Guides ("M") leave out the TOTAL
                    // part, but every type reads NUMIMPRESIONES from the first row of dtDLG, so
                    // that table needs at least one row.
                    if (!TipoDoc.Equals("M"))
                        drNew["Descripcion"] =
                            "IMPRIME: LA " + sNDUMEN + " NUMERO:" + numFact.Insert(3, "-").Insert(7, "-") + " VALOR:" + dtDLG.Rows[0]["TOTAL"].ToString() + " EN LA SUCURSAL:" + Sucursal + " Y OFICINA:" + OFicina + " POR, " + dtDLG.Rows[0]["NUMIMPRESIONES"].ToString() + " VEZ";
                    else
                        drNew["Descripcion"] =
                            "IMPRIME: LA " + sNDUMEN + " NUMERO:" + numFact.Insert(3, "-").Insert(7, "-")  + " EN LA SUCURSAL:" + Sucursal + " Y OFICINA:" + OFicina + " POR, " + dtDLG.Rows[0]["NUMIMPRESIONES"].ToString() + " VEZ";
                }

                dtCab.Rows.Add(drNew);

           
                dtCab.Columns["Id_Log"].AutoIncrement = true;
                dtCab.PrimaryKey = new DataColumn[] { dtCab.Columns["Id_Log"] };
                DataSet dsHlp = new DataSet("dsCMLOG");
                dsHlp.Tables.Add(dtCab);

                string strRes = objEASY.GrabarLog(dsHlp);
                // Only the exact string "OK" from GrabarLog counts as success. Any other result
                // becomes the generic error message.
                if (strRes.Equals("OK"))
                {
                    return "LOG DE IMPRESIÓN GUARDADO CORRECTAMENTE";
                }
                else
                {
                    return "ERROR AL GUARDAR EL LOG DE IMPRESION";
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing column or a bad number, is returned as text
                // with the stack trace, never thrown.
                return "ERROR:" + ex.Message + " Stack: " + ex.StackTrace;
            }
        }
        public DataTable UbicacionCorte_Procesadas()
        {
            return objEASY.UbicacionCorte_Procesadas();
        }
        public DataTable UbicacionCortePedidos_Procesadas()
        {
            return objEASY.UbicacionCortePedidos_Procesadas();
        }
        /// <summary>
        /// FUNCION PARA OBTENER LA INFORMACION DE LA ORDEN DE CONSUMO
        /// </summary>
        /// <param name="orden">NRO. DE FACTURA</param>
        /// <returns>INFORMACION CON LA ORDEN DE CONSUMO RESULTANTE</returns>
        public DataTable getOrdenConsumo(string orden)
        {
            return objEASY.getOrdenConsumo(orden);
        }
        public int NoItems(string Movimiento)
        {
            return objEASY.NoItems(Movimiento);
        }
        public int NoArticulos(string Movimiento)
        {
            return objEASY.NoArticulos(Movimiento);
        }
        public string GenerarGuiaResmision(DataTable TrasCab, string DatosGuia, string xml_rsUNO, string xml_rsDOS)
        {
            return objEASY.GenerarGuiaResmision(TrasCab, DatosGuia, xml_rsUNO, xml_rsDOS);
        }
        public string getSqlGuiasSinTransportista(string fechaInicio, string fechaFin)
        {
            return objEASY.getSqlGuiasSinTransportista(fechaInicio, fechaFin);
        }

        public DataTable getGuiasSinTransportista(string fechaInicio,string fechaFin)
        {
            return objEASY.getGuiasSinTransportista(fechaInicio, fechaFin);
        }

        public DataTable ObtenerPedido(string numPedido)
        {
            return objEASY.ObtenerPedido(numPedido);
        }

        public string actualizarInformacionGuias(DataTable dtPedidos,DataTable dtTraspasos,string numeroGuia)
        {
            return objEASY.actualizarInformacionGuias(dtPedidos,dtTraspasos,numeroGuia);
        }

        /// <summary>
        /// FUNCION PARA OBTENER EL STOCK DEL PRODUCTO CONSULTADO
        /// </summary>
        /// <param name="codigoArticulo">CODIGO DEL ARTICULO</param>
        /// <param name="oficina">CODIGO DE LA OFICINA</param>
        /// <param name="sucursal">CODIGO DE LA SUCURSAL</param>
        /// <param name="idBodega">ID DE LA BODEGA</param>
        /// <returns>STOCK DEL PRODUCTO CONSULTADO</returns>
        public long stockProductoRemoto(string codigoArticulo, string oficina, string sucursal, string idBodega,string ipWebService)
        {
            try
            {
                // Reservations are subtracted only when the transfer row has pbt_estado 'A';
                // otherwise the raw existencias are returned. The inner join drops any product
                // that has no transfer row for its bodega and oficina, and the result is then "not
                // found" (-1).
                string sql = "SELECT case when tb.pbt_estado='A' then (existencias-reservados) else" +
                          "	existencias end as existencias " +
                          " FROM dbo.tbl_bodegaproducto as bp with(nolock) " +
                          " inner join PL_PAR_TransferenciasBodegas as tb with(nolock) " +
                          " on tb.ptb_id_bodega=bp.idbodega " +
                          " and  tb.ptb_id_oficina=bp.oficina  " +
                          " WHERE oficina='" + EscaparTexto(oficina) + "' AND sucursal='" + EscaparTexto(sucursal) + "' AND idbodega='" + EscaparTexto(idBodega) + "' AND codigo IN('" + EscaparTexto(codigoArticulo) + "')";

                DataTable dtExistencias = new DataTable("tbl_Stock");
                dtExistencias = ejecutarSQLWebService(sql,ipWebService);

                // If the service returns null, reading Rows throws here, and the catch turns that
                // into -999.
                if (dtExistencias.Rows.Count > 0)
                {
                    // long.Parse only takes whole-number text. A stored value such as "12.5"
                    // throws FormatException and ends up as -999, not as a stock figure.
                    return long.Parse(dtExistencias.Rows[0]["existencias"].ToString());
                }

                // -1 means no matching row was found, and -999 means the query or the parse
                // failed. Real stock values are never negative unless reservations exceed
                // existencias.
                return -1;
            }
            catch (Exception)
            {
                return -999;
            }
            
        }

        /// <summary>
        /// FUNCION PARA OBTENER EL STOCK DE LOS PRODUCTOS CONSULTADOS
        /// </summary>
        /// <param name="codigoArticulos">CODIGO DE LOS ARTICULOS</param>
        /// <param name="oficina">CODIGO DE LA OFICINA</param>
        /// <param name="sucursal">CODIGO DE LA SUCURSAL</param>
        /// <param name="idBodega">CODIGO DE LA BODEGA</param>
        /// <returns>STOCK DE LOS PRODUCTOS CONSULTADOS</returns>
        public DataTable stockProductos_Remoto(string codigoArticulos, string oficina, string sucursal, string idBodega,string ipWebService)
        {
            try
            {
                string sql = " SELECT CODIGO,IDBODEGA, case when tb.pbt_estado='A' then (existencias-reservados) else" +
                          "	existencias end as existencias " +
                          " FROM dbo.tbl_bodegaproducto as bp with(nolock) " +
                          " inner join PL_PAR_TransferenciasBodegas as tb with(nolock) " +
                          " on tb.ptb_id_bodega=bp.idbodega " +
                          " and  tb.ptb_id_oficina=bp.oficina  " +
                          " WHERE oficina='" + EscaparTexto(oficina) + "' AND sucursal='" + EscaparTexto(sucursal) + "' AND idbodega='" + EscaparTexto(idBodega) + "' AND codigo IN(" + codigoArticulos + ")";

                DataTable dtExistencias = new DataTable("tbl_ValorPos");
                dtExistencias = ejecutarSQLWebService(sql, ipWebService);

                if (dtExistencias != null && dtExistencias.Rows.Count > 0)
                {
                    return dtExistencias;
                }

                // An empty table means no stock rows were found. null means the query failed.
                return new DataTable();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// FUNCION PARA OBBTENER EL VALOR POS DEL PRODUCTO CONSULTADO
        /// </summary>
        /// <param name="codigoArticulo">CODIGO DEL PRODUCTO</param> 
        /// <returns>STOCK DEL PRODUCTO CONSULTADO</returns>
        public long valor_Pos_ArticuloRemoto(string codigoArticulo, string ipWebService)
        {
            try
            {
                // The quoted code is compared exactly. A missing article gives -1, and any
                // failure, including a non-integer valor_POS, gives -999.
                string sql = "SELECT valor_POS FROM dbo.tbl_articulos AS a WITH(NOLOCK)" +
                             "WHERE a.codigo='" + EscaparTexto(codigoArticulo) + "'";

                DataTable dtExistencias = new DataTable("tbl_ValorPos");
                dtExistencias = ejecutarSQLWebService(sql,ipWebService);

                if (dtExistencias.Rows.Count > 0)
                {
                    return long.Parse(dtExistencias.Rows[0]["valor_POS"].ToString());
                }

                return -1;
            }
            catch (Exception)
            {
                return -999;
            }
        }

 

        /// <summary>
        /// FUNCION PARA OBTENER EL STOCK DEL PRODUCTO CONSULTADO
        /// </summary>
        /// <param name="codigoArticulo">CODIGO DEL ARTICULO</param>
        /// <param name="oficina">CODIGO DE LA OFICINA</param>
        /// <param name="sucursal">CODIGO DE LA SUCURSAL</param>
        /// <param name="idBodega">ID DE LA BODEGA</param>
        /// <returns>STOCK DEL PRODUCTO CONSULTADO</returns>
        public long stockProducto(string codigoArticulo, string oficina, string sucursal, string idBodega)
        {
            return objEASY.stockProducto(codigoArticulo, oficina, sucursal, idBodega);
        }


       

        /// <summary>
        /// FUNCION PARA OBBTENER EL VALOR POS DEL PRODUCTO CONSULTADO
        /// </summary>
        /// <param name="codigoArticulo">CODIGO DEL PRODUCTO</param>
        /// <returns>STOCK DEL PRODUCTO CONSULTADO</returns>
        public long valor_Pos_Articulo(string codigoArticulo)
        {
            return objEASY.valor_Pos_Articulo(codigoArticulo);
        }

        
        /// <summary>
        /// FUNCION PARA OBTENER EL STOCK DE LOS PRODUCTOS CONSULTADOS
        /// </summary>
        /// <param name="codigoArticulos">CODIGO DE LOS ARTICULOS</param>
        /// <param name="oficina">CODIGO DE LA OFICINA</param>
        /// <param name="sucursal">CODIGO DE LA SUCURSAL</param>
        /// <param name="idBodega">CODIGO DE LA BODEGA</param>
        /// <returns>STOCK DE LOS PRODUCTOS CONSULTADOS</returns>
        public DataTable stockProductos(string codigoArticulos, string oficina, string sucursal, string idBodega)
        {
            return objEASY.stockProductos(codigoArticulos, oficina, sucursal, idBodega);
        }


        /// <summary>
        /// FUNCION PARA OBBTENER EL VALOR POS DE LOS PRODUCTO CONSULTADOS
        /// </summary>
        /// <param name="codigoArticulos">CODIGO DEL PRODUCTO</param>
        /// <returns>STOCK DE LOS PRODUCTOS CONSULTADOS</returns>
        public DataTable valor_Pos_Articulos(string codigoArticulos)
        {
            return objEASY.valor_Pos_Articulos(codigoArticulos);
        }

        /// <summary>
        /// FUNCION PARA RESERVAR STOCK
        /// </summary>
        /// <param name="dtDevolucionDet">LISTA DE DEVOLUCIONES</param>
        /// <param name="bodegaOrigen">BODEGA ORIGEN</param>
        /// <returns>RESULTADO OCURRIDO</returns>
        public string reservarArticulos_Easy(DataTable dtDevolucionDet, string bodegaOrigen)
        {
            return objEASY.reservarArticulos_Easy(dtDevolucionDet,bodegaOrigen);
        }

        /// <summary>
        /// FUNCION PARA GRABAR EL TRASPADO VIRTUAL.TRASPADO DE MERCADERIA DE UNA BODEGA A OTRA
        /// </summary>
        /// <param name="Kardex">INFORMACION DE KARDEX</param>
        /// <returns>RESULTADO OCURRIDO</returns>
        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, DataTable dtGen_MovTrasDevCab, object[] Kardex)
        {
          return objEASY.GrabarTraspasoVirtual(TrasCab, TrasDet,dtGen_MovTrasDevCab, Kardex);
        }

        /// <summary>
        /// FUNCION PARA OBTENER LOS TRASPASOS PENDIENTES DE DEVOLUCION
        /// </summary>
        /// <param name="Top">CONDICIONAL TOP</param>
        /// <param name="Where">CONDICIONAL WHERE</param>
        /// <returns>INFORMACION FILTRADA</returns>
        public DataTable obtenerTraspasoPendienteCab(string Top, string Where)
        {
            return objEASY.obtenerTraspasoPendienteCab(Top, Where);
        }

        /// <summary>
        /// FUNCION PARA OBTENER LOS TRASPASOS PENDIENTES DE DEVOLUCION
        /// </summary>
        /// <param name="Top">CONDICIONAL TOP</param>
        /// <param name="Where">CONDICIONAL WHERE</param>
        /// <returns>INFORMACION FILTRADA</returns>
        public DataTable obtenerTraspasoPendienteDet(string Top, string Where)
        {
            return objEASY.obtenerTraspasoPendienteDet(Top, Where);
        }

        /// <summary>
        /// FUNCION PARA GRABAR EL TRASPASO VIRTUAL
        /// </summary>
        /// <param name="TrasCab">TRASPASOS CABECERA</param>
        /// <param name="TrasDet">TRASPASO DETALLE</param>
        /// <param name="tblKardek">KARDEX GENERADO</param>
        /// <param name="DatosGuia">DATOS DE LA GUIA</param>
        /// <param name="xml_rsUNO">XML RESULTADO UNO</param>
        /// <param name="xml_rsDOS">XML RESULTADO DOS</param>
        /// <param name="dtGenCab">GENMOVOTCAB</param>
        /// <param name="dtGenDet">GENMOVTRDDET</param>
        public string GrabarTraspasoVirtual(DataTable TrasCab, DataTable TrasDet, DataTable TraspasoOrg, object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS, DataTable dtGenCab, DataTable dtGenDet)
        {
            return objEASY.GrabarTraspasoVirtual(TrasCab, TrasDet, TraspasoOrg, tblKardek, DatosGuia, xml_rsUNO, xml_rsDOS, dtGenCab, dtGenDet);
        }

        /// <summary>
        /// funcion para grabar traspaso desde farmacia
        /// </summary>
        public string GrabarTraspasoFarmacia(DataTable TrasVirCab, DataTable TrasVirDet, DataTable TrasCab, DataTable TrasDet, object tblKardek, string DatosGuia, string xml_rsUNO, string xml_rsDOS, DataTable dtGenCab, DataTable dtGenDet, string esSap)
        {
            return objEASY.GrabarTraspasoFarmacia(TrasVirCab, TrasVirDet, TrasCab, TrasDet, tblKardek, DatosGuia, xml_rsUNO, xml_rsDOS, dtGenCab, dtGenDet, esSap);
        }

        public string archivossistemas(string rootCompleted)
        {
            return objEASY.archivossistemas(rootCompleted);
        }

        /// <summary>
        /// FUNCION PARA CONSULTAR LOS RESULTADOS DE GUIAS DE REMISION POR META KEY
        /// </summary>
        public DataTable guiasm_ObtenerOficinas()
        {
            return objEASY.guiasm_ObtenerOficinas();
        }

        /// <summary>
        /// FUNCION PARA CONSULTAR LOS RESULTADOS DE GUIAS DE REMISION POR META KEY
        /// </summary>
        public DataTable guiasm_ObtenerSucursales(string sucursales)
        {
            return objEASY.guiasm_ObtenerSucursales(sucursales);
        }

        /// <summary>
        /// FUNCION PARA CONSULTAR LOS RESULTADOS DE GUIAS DE REMISION POR META KEY
        /// </summary>
        public DataTable guiasm_ObtenerCentroCostos(string oficinas)
        {
            return objEASY.guiasm_ObtenerCentroCostos(oficinas);
        }

    }
}
