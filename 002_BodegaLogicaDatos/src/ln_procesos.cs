/*
 * Prepares the changed rows of every table in a DataSet for a set-based save. Each table with rows
 * becomes an XML string of its rows, each tagged with its original row state. Alongside it goes a
 * text descriptor naming the table, its column types, a key match on the primary key columns and a
 * SET list for the other columns. The caller's tables are changed in place: a rowstate column is
 * added, rows marked deleted are removed and all remaining changes are accepted.
 */
#region "Librerias"

using System;
using System.Data;

using System.Linq;

using System.Collections.Generic;


#endregion

namespace Bodega.LogicaDatos
{
    public class ln_procesos
    {

        /// <summary>
        /// Returns {TablasLst, ProcedurLst} when the DataSet has any table, with empty strings for
        /// empty tables so the lists stay aligned by index. It returns {OK} when there are no
        /// tables, and a one-element array holding a message for the first table with rows but no
        /// primary key or for any exception. Calling it again on the same tables fails, because
        /// rowstate already exists.
        /// </summary>
        public static object[] TablasProcedure_List(DataSet tablasProceso)
        {
            try
            {

                List<string> TablasLst = new List<string>();
                List<string> ProcedurLst = new List<string>();

                string query = "";
                string datosP_Procedure = "";

                foreach (DataTable dttabla in tablasProceso.Tables)
                {

                    if (dttabla.Rows.Count > 0)
                    {


                        DataColumn[] pk = dttabla.PrimaryKey;

                        // Sized to the column count so every autoincrement column fits; unused
                        // slots stay null.
                        DataColumn[] pk_autoincremento = new DataColumn[dttabla.Columns.Count];

                        datosP_Procedure = "";

                        string datowhere = "";
                        string datoset = "";

                        int na_key = 0;


                        foreach (DataColumn dc in dttabla.Columns)
                        {
                            if (dc.AutoIncrement == true)
                            {

                                pk_autoincremento[na_key] = dc;
                                na_key = na_key + 1;
                            }
                        }



                        //agregar columna rowstate
                        dttabla.Columns.Add("rowstate", typeof(String));
                        // Obtener los datos del estado de las filas

                        foreach (DataRow row in dttabla.Rows)
                        {
                            DataRowState estado = row.RowState;
                            // A deleted row's values cannot be read, so RejectChanges restores
                            // them. The captured state still records Deleted, and the row is
                            // deleted again below after the copy.
                            if (estado == DataRowState.Deleted) row.RejectChanges();
                            row["rowstate"] = estado;
                        }


                        // devuelve solo las filas que han cambiado
                        dttabla.DefaultView.RowFilter = "rowstate <> 'unchanged' or  rowstate <> '" + DataRowState.Unchanged.ToString() + "'";
                        dttabla.AcceptChanges();

                        DataTable dtDatos_ = dttabla.DefaultView.ToTable();

                        // dtDatos_ was copied before this point, so it still carries the deleted
                        // rows for the XML while the source table drops them.
                        foreach (DataRow row in dttabla.Select("rowstate = '" + DataRowState.Deleted.ToString() + "'")) row.Delete();
                        dttabla.AcceptChanges();

                        if (dtDatos_.Rows.Count > 0)
                        {
                            dtDatos_.TableName = "row";

                            query = cls_control_data.getXml_IgnoreSchema(dtDatos_);
                            query = query.Replace("-05:00", "");

                            foreach (DataColumn dc in dttabla.Columns)
                            {
                                if (pk_autoincremento.Contains(dc) == false)
                                    datosP_Procedure = datosP_Procedure + dc.ColumnName + " " + (cls_control_data.getDataTypeSql(dc)) + " ,";

                                if (pk.Contains(dc))
                                    datowhere = datowhere + "@tblorg." + dc.ColumnName + " = @tbltmp." + dc.ColumnName + " and ";

                                if (pk_autoincremento.Contains(dc) == false && pk.Contains(dc) == false && dc.ColumnName.Equals("rowstate") == false)

                                    datoset = datoset + dc.ColumnName + "= @tbltmp." + dc.ColumnName + ",";
                            }

                            if (!datowhere.Equals(""))
                                datowhere = datowhere.Substring(0, datowhere.Length - 4);
                            else
                                return new object[] { "Las tablas no tienen claves primarias [" + dttabla.TableName + "]..." };

                            if (!datoset.Equals(""))
                                datoset = datoset.Substring(0, datoset.Length - 1);
                            datosP_Procedure = datosP_Procedure.Substring(0, datosP_Procedure.Length - 1);

                            // Example with key ID and column NOMBRE: PRODUCTO-[TABLA]-ID t ,NOMBRE
                            // t ,rowstate t -[WHERE]-@tblorg.ID = @tbltmp.ID -[SET]-NOMBRE=
                            // @tbltmp.NOMBRE, where t is the type from getDataTypeSql.
                            // Autoincrement columns are left out of the column list and of the SET
                            // list.
                            datosP_Procedure = dttabla.TableName + "-[TABLA]-" + datosP_Procedure + "-[WHERE]-" + datowhere + "-[SET]-" + datoset;


                            TablasLst.Add(query);
                            ProcedurLst.Add(datosP_Procedure);

                        }
                    }
                    else
                    {
                        TablasLst.Add("");
                        ProcedurLst.Add("");

                    }
                }



                if (TablasLst.Count > 0)
                    return new object[] { TablasLst, ProcedurLst };

                else
                    return new object[] { "OK" };
            }
            catch (Exception ex)
            {
                return new object[] { ex.Message };
            }
        }
    }
}
