using System;
using System.IO;
using System.Data;

namespace Bodega.LogicaDatos
{
    static class cls_control_data
    {
       /// <summary>
       /// The DiffGram keeps each row's current and original values and its row state, so changes
       /// survive the round trip. The table needs a TableName, because WriteXmlSchema throws on an
       /// unnamed DataTable.
       /// </summary>
       public static String xmlDataTable(DataTable dtData) {
            StringWriter swData = new StringWriter();
            StringWriter swShema = new StringWriter();
            // se guarda el DataTable con el "esquema" en "swData"
            dtData.WriteXml(swData, XmlWriteMode.DiffGram);
            // se guarda el esquema del DataTable en "swShema"
            dtData.WriteXmlSchema(swShema);
            // se devuelve el "DataTable" como un XML y el esquema del DataTable separados por "[-|schema|-]" 
            return swData.ToString() + "[-|schema|-]" + swShema.ToString();
        }

        /// <summary>
        /// The input must be text from xmlDataTable. If the "[-|schema|-]" marker is missing,
        /// indexing part [1] throws IndexOutOfRangeException.
        /// </summary>
        public static DataTable getDataTable(String xmlDataTable) {
            // se obtiene el esquema alojado en "datatable[-|schema|-]"
            String sSchema = xmlDataTable.Split(new string[] { "[-|schema|-]" }, StringSplitOptions.None)[1];
            // se obtiene el XML alojado en "[-|schema|-]datatable"
            String sDataTable = xmlDataTable.Split(new string[] { "[-|schema|-]" }, StringSplitOptions.None)[0];

            // se pasan las cadenas del esquema y del "DataTable" a StringReader
            StringReader srDataTable = new StringReader(sDataTable);
            StringReader srSchema = new StringReader(sSchema);

            // se declara el DataTable
            DataTable dtData = new DataTable();

            // se lee el esquema y los datos del DataTable
            dtData.ReadXmlSchema(srSchema);
            // The schema is loaded first so the DiffGram rows land in typed columns and keep their
            // row states. Without it, ReadXml has no columns to map them to.
            dtData.ReadXml(srDataTable);

            return dtData;
        }

        public static String xmlDataSet(DataSet dtData) {
            StringWriter swData = new StringWriter();
            StringWriter swShema = new StringWriter();
            // se guarda el DataSet con el "esquema" en "swData"
            dtData.WriteXml(swData,XmlWriteMode.DiffGram);
            // se guarda el esquema del DataSet en "swShema"
            dtData.WriteXmlSchema(swShema);
            // se devuelve el "DataSet" como un XML y el esquema del DataSet separados por "[-|schema|-]" 
            return swData.ToString() + "[-|schema|-]" + swShema.ToString();
        }

        /// <summary>
        /// This expects text from xmlDataSet. With no marker, indexing part [1] throws.
        /// </summary>
        public static DataSet getDataSet(String xmlDataSet) {
            // se obtiene el esquema alojado en "dataset[-|schema|-]"
            String sSchema = xmlDataSet.Split(new string[] { "[-|schema|-]" }, StringSplitOptions.None)[1];
            // se obtiene el XML alojado en "[-|schema|-]dataset"
            String sDataSet = xmlDataSet.Split(new string[] { "[-|schema|-]" }, StringSplitOptions.None)[0];

            // se pasan las cadenas del esquema y del "DataSet" a StringReader
            StringReader srDataSet = new StringReader(sDataSet);
            StringReader srSchema = new StringReader(sSchema);

            // se declara el DataSet y sus tablas
            DataSet dsData = new DataSet();

            // se lee el esquema para cada tabla del DataSet
            dsData.ReadXmlSchema(srSchema);
            // The schema must be loaded before the DiffGram data so that each table's rows match
            // its declared columns.
            dsData.ReadXml(srDataSet);

            return dsData;
        }

        public static DataTable getDataTable_WriteSchema(String xmlDataTable) {
            StringReader srData = new StringReader(xmlDataTable);

            DataTable dtData = new DataTable();

            // There is no separate schema here, so the column types come from any schema inside
            // the XML or are inferred from it.
            dtData.ReadXml(srData);

            return dtData;
        }

        public static string getXml_IgnoreSchema(DataTable dataTable) {
            StringWriter xmlWriterTable = new StringWriter();
            // No schema is written, so reading this text back gives columns whose types are
            // inferred rather than the original ones.
            dataTable.WriteXml(xmlWriterTable, XmlWriteMode.IgnoreSchema);

            return xmlWriterTable.ToString();
        }

        /// <summary>
        /// The match is on the short type name only. Any type not listed falls back to
        /// varchar(MAX), the same as String.
        /// </summary>
        public static string getDataTypeSql(DataColumn columna) {
            switch (columna.DataType.Name) {
                case "String": {
                        return "varchar(MAX)";
                    }
                case "Int16": {
                        return "smallint";
                    }
                case "Int32": {
                        return "int";
                    }
                case "Int64": {
                        return "bigint";
                    }
                case "Double": {
                        return "float";
                    }
                case "DateTime": {
                        return "datetime";
                    }
                case "Single": {
                        return "real";
                    }
                case "Decimal": {
                        // The fixed scale of 4 holds values such as 12.34567 only as 12.3457.
                        return "decimal(18,4)";
                    }
                case "Byte[]": {
                        return "varbinary(MAX)";
                    }
                case "Boolean": {
                        return "bit";
                    }
                case "Object": {
                        return "sql_variant";
                    }
                case "Byte": {
                        return "tinyint";
                    }
                case "Guid": {
                        return "uniqueidentifier";
                    }
                default: {
                        return "varchar(MAX)";
                    }
            }
        }
    }
}
