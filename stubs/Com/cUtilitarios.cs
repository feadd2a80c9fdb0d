// Stand-in for the COM/DCOM component CM_EasyGestion_Inventar.cUtilitarios (EASY's inventory utilities), which
// LD_EASY creates with Microsoft.VisualBasic.Interaction.CreateObject(ProgId, server) and calls through CallByName
// "ZGrabarRecordsetServer" to write a remission guide (document type "M") from two ADO recordsets in XML. Mono's
// CreateObject finds this class by its ProgId. The original connects to the SQL Server, user, password and database
// it is handed; this one writes to the EASY stand-in database ("PLBODEGA","BODCONEASY") or the attached database the
// database argument names, through the caller's open transaction on that file when it holds one (SQLite lets one
// connection at a time write a file; see ADGenerico.ConTransaccionAbierta).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using EasySoft.LogicaDatos;

namespace CM_EasyGestion_Inventar
{
    [ComVisible(true)]
    [ProgId("CM_EasyGestion_Inventar.cUtilitarios")]
    public class cUtilitarios
    {
        private sealed class BaseEasy : ADGenerico
        {
            public BaseEasy() : base("PLBODEGA", "BODCONEASY") { }
        }

        private static BaseEasy easy;

        /// <summary>
        /// Writes a remission guide (tipoDocumento "M"): the first row of rsCabecera into tbl_maestroguiaremision and
        /// the rows of rsDetalle into tbl_detalleguiaremision, under the next guide number (NumeroGuiaRemision), with
        /// the motive, branch and auto-emission flag of the arguments and today's date where the header leaves them
        /// out, and the detail rows numbered 1, 2... where they carry no secuencial. A recordset is ADO XML whose
        /// z:row attributes are the columns; those the tables lack are left out. Answers "0001|number", or
        /// "0002|reason" having written nothing.
        /// </summary>
        public string ZGrabarRecordsetServer(string servidor, string usuarioSql, string claveSql, string usuario, string baseDatos,
            string p5, string p6, string sucursal, string p8, string p9, string p10, string p11, string tipoDocumento,
            string manejaInterfase, string interfase, string modulo, string rsCabecera, string p17, string p18, string autoEmision,
            string rsDetalle, string motivo, string p22, string p23, string p24, string p25, string p26, string p27, string p28,
            string p29, string p30, string p31, string p32, string p33, string p34, string p35, string p36, string p37, string p38,
            string p39, string p40, string p41, string p42, string p43, string p44, string p45, string sistemaNoInterfase)
        {
            if (tipoDocumento != "M")
                return "0002|Tipo de documento no soportado: " + tipoDocumento;
            try
            {
                var cabecera = Filas(rsCabecera);
                if (cabecera.Count == 0)
                    return "0002|La guia de remision no tiene cabecera";
                if (easy == null) easy = new BaseEasy();
                ADGenerico ad = easy.ConTransaccionAbierta();
                string prefijo = string.IsNullOrEmpty(baseDatos) ? "" : baseDatos + ".dbo.";
                string maestro = TSql.NombreTabla(prefijo + "tbl_maestroguiaremision", ad.BaseDatos);
                string detalle = TSql.NombreTabla(prefijo + "tbl_detalleguiaremision", ad.BaseDatos);
                long numero = Convert.ToInt64(ad.Consultar("select ifnull(max(NumeroGuiaRemision), 0) + 1 from " + maestro).Rows[0][0]);

                var guia = cabecera[0];
                guia["NumeroGuiaRemision"] = numero.ToString();
                Completar(guia, "Motivo", motivo);
                Completar(guia, "sucursal", sucursal);
                Completar(guia, "mtg_auto_emision", autoEmision);
                Completar(guia, "Fecha_Emision", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                Insertar(ad, maestro, guia);
                int secuencial = 1;
                foreach (var linea in Filas(rsDetalle))
                {
                    linea["numeroguiaremision"] = numero.ToString();
                    Completar(linea, "secuencial", (secuencial++).ToString());
                    Insertar(ad, detalle, linea);
                }
                return "0001|" + numero;
            }
            catch (Exception ex)
            {
                return "0002|" + ex.Message;
            }
        }

        private static void Completar(Dictionary<string, string> fila, string columna, string valor)
        {
            string actual;
            if (!fila.TryGetValue(columna, out actual) || string.IsNullOrEmpty(actual))
                fila[columna] = valor;
        }

        private static List<Dictionary<string, string>> Filas(string xml)
        {
            var filas = new List<Dictionary<string, string>>();
            if (string.IsNullOrWhiteSpace(xml)) return filas;
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (XmlElement fila in doc.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "row"))
                filas.Add(fila.Attributes.Cast<XmlAttribute>().Where(a => a.Prefix != "xmlns" && a.Name != "xmlns")
                    .ToDictionary(a => XmlConvert.DecodeName(a.LocalName), a => a.Value, StringComparer.OrdinalIgnoreCase));
            return filas;
        }

        /// <summary>Inserts the row's values of the columns the table has, in the writer's transaction.</summary>
        private static void Insertar(ADGenerico ad, string tabla, Dictionary<string, string> fila)
        {
            var columnas = ad.Consultar("select * from " + tabla + " limit 0").Columns.Cast<DataColumn>()
                .Select(c => c.ColumnName).Where(fila.ContainsKey).ToList();
            ad.Consultar("insert into " + tabla + " (" + string.Join(",", columnas.Select(c => "[" + c + "]")) + ") values (" +
                         string.Join(",", columnas.Select((c, i) => "@p" + i)) + ")", columnas.Select(c => (object)fila[c]).ToArray());
        }
    }
}
