// Part of the SQL Server stand-in (see ADGenerico.cs): the T-SQL built-ins SQLite lacks, as SQLite functions
// (GETDATE, LEN, YEAR, MONTH, DAY, CONVERT, DATEPART, DATEADD, DATEDIFF), and the database's own SQL
// functions the jobs call, written from their names and callers as SQL that replaces the call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace EasySoft.LogicaDatos
{
    internal static class Funciones
    {
        private static bool registradas;

        /// <summary>The database's own functions: name, then the SQL that stands for a call, {0}... its arguments.</summary>
        private static readonly Dictionary<string, string> Macros = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "object_id", "select rowid from sqlite_master where type in ('table', 'view') and name = nombre_tabla({0})" },
            // EASY: the lots of a product received up to a day, latest expiry first (a table), and the lot of its
            // latest receipt up to a day (a value).
            { "FN_PL_Lote_Actualizada", "select rfl_lote as lote, rfl_fecha_cad as fecha_caducidad from [RM_RecibirDetalleFacturaLote] where rfl_codigo = {0} and date(rfl_fecha_registro) <= date({1}) order by rfl_fecha_cad desc" },
            { "FN_PL_Lote", "select rfl_lote from [RM_RecibirDetalleFacturaLote] where rfl_codigo = {0} and date(rfl_fecha_registro) <= date({1}) order by rfl_fecha_registro desc limit 1" },
            // YEAR, MONTH and DAY keep int affinity, so they compare with quoted numbers (MONTH(x) IN ('3')) as on SQL Server.
            { "year", "cast(datepart('year', {0}) as integer)" },
            { "month", "cast(datepart('month', {0}) as integer)" },
            { "day", "cast(datepart('day', {0}) as integer)" },
            // The shelves of an aisle after its active dispatch cuts in EASY: '' when it has no cut, '-1' when the
            // cuts reach its last shelf, else 'next-last' (a cut A 01-02 of an aisle up to 05 gives '03-05').
            { "LG_next_estante", "case when (select max(estantefin) from [EasyGestionEmpresarial].[tbl_UbicacionesCortes] where pasillo = {0} and estado = 'ACTIVO') is null then '' " +
                "when (select max(estantefin) from [EasyGestionEmpresarial].[tbl_UbicacionesCortes] where pasillo = {0} and estado = 'ACTIVO') >= (select max(f_est) from (select substr(UB_DETAL, 1, 1) f_pas, substr(UB_DETAL, 3, 2) f_est from [UBICACION]) where f_pas = {0}) then '-1' " +
                "else substr('0' || (cast((select max(estantefin) from [EasyGestionEmpresarial].[tbl_UbicacionesCortes] where pasillo = {0} and estado = 'ACTIVO') as integer) + 1), -2) || '-' || (select max(f_est) from (select substr(UB_DETAL, 1, 1) f_pas, substr(UB_DETAL, 3, 2) f_est from [UBICACION]) where f_pas = {0}) end" },
            // Units of a product processed in a month and year (-1: none) at the aisles and shelves of the lists
            // ('A,B,', quotes ignored), from transfers (TRD_CANF + TRD_CANFF) and from customer orders (P_CANFACTUR).
            { "FN_PL_ObtenerUnidadesProcesadasTraspasos", "select ifnull(sum(f_cant), 0) from (select u.PR_COD f_cod, d.TRD_CANF + ifnull(d.TRD_CANFF, 0) f_cant, substr(u.UB_DETAL, 1, 1) f_pas, substr(u.UB_DETAL, 3, 2) f_est, c.TR_FECEM f_fec " +
                "from [TRASPASOCAB] c join [TRASPASODET] d on c.TR_FOL = d.TR_FOL and c.TR_TIPOMOV = d.TR_TIPOMOV join [UBICACION] u on d.UB_ID = u.UB_ID) where f_cod = {4} " +
                "and instr(',' || replace({0}, '''', ''), ',' || f_pas || ',') > 0 and instr(',' || replace({1}, '''', ''), ',' || f_est || ',') > 0 and month(f_fec) = cast({2} as integer) and year(f_fec) = cast({3} as integer)" },
            { "FN_PL_ObtenerUnidadesProcesadasPedidos", "select ifnull(sum(f_cant), 0) from (select u.PR_COD f_cod, d.P_CANFACTUR f_cant, substr(u.UB_DETAL, 1, 1) f_pas, substr(u.UB_DETAL, 3, 2) f_est, c.PC_FECELAB f_fec " +
                "from [PEDIDO_CAB] c join [PEDIDO_DET] d on c.PC_COD = d.PC_COD join [UBICACION] u on d.UB_ID = u.UB_ID) where f_cod = {4} " +
                "and instr(',' || replace({0}, '''', ''), ',' || f_pas || ',') > 0 and instr(',' || replace({1}, '''', ''), ',' || f_est || ',') > 0 and month(f_fec) = cast({2} as integer) and year(f_fec) = cast({3} as integer)" },
            // Lines and units of a transfer, a customer order and a consumption order (the dispatch cut lists). The
            // arguments stand in a subquery over renamed columns, so they still name the caller's columns.
            { "NoItemsTotal_TRA", "select count(*) from (select TR_FOL f_fol, TR_TIPOMOV f_tipo from [TRASPASODET]) where f_fol = {0} and f_tipo = {1}" },
            { "FN_PL_NoArticulosTotalTraspaso", "select sum(f_cant) from (select TR_FOL f_fol, TR_TIPOMOV f_tipo, TRD_CAND f_cant from [TRASPASODET]) where f_fol = {0} and f_tipo = {1}" },
            { "NoItemsTotal_PED", "select count(*) from (select PC_COD f_cod from [PEDIDO_DET]) where f_cod = {0}" },
            { "FN_PL_NoArticulosTotalPedidos", "select sum(f_cant) from (select PC_COD f_cod, P_CANT f_cant from [PEDIDO_DET]) where f_cod = {0}" },
            { "fn_noItemsTotal_OC", "select count(*) from (select ocd_NUMERO_ORDEN f_cod from [pl.tbl_ordenconsumoDet]) where f_cod = {0}" },
            { "fn_pl_NoArticulosTotalOrdenC", "select sum(ifnull(convert('bigint', f_env / f_pos), 0)) from (select ocd_NUMERO_ORDEN f_cod, ocd_CANTIDAD_ENVIADA f_env, ocd_valor_pos f_pos from [pl.tbl_ordenconsumoDet]) where f_cod = {0}" },
            // A locality's delivery by transport (1 when it has a transport hour, else 0) and its picking priority (its
            // picking order), for the lists of the next movements of a picker.
            { "LG_entrega_transporte", "select count(*) from (select id f_id from [tbl_localidad] where hora_transporte is not null) where f_id = {0}" },
            { "FN_PL_ObtenerPrioridadPicking", "select f_orden from (select id f_id, loc_orden_picking f_orden from [tbl_localidad]) where f_id = {0}" },
            // The parametrisations of a special client (table-valued: one row, ceh_parametrizacion_cliente, null when none).
            { "fn_DescripcionClienteEspecial", "select group_concat(f_par, ', ') ceh_parametrizacion_cliente from (select pce_codigo_cliente f_cli, pce_parametrizacion f_par from [pl.tbl_ParametrizacionClientesEspeciales]) where f_cli = {0}" },
            // Where the year starts in a pouch label's code ('VF' + pouch number + year, as 'VF1532024'), counted after
            // its two-letter type: the year is its last four characters.
            { "fn_ObtenerIndiceAnio", "length({0}) - 5" },
        };

        private static readonly string[] Nativas = { "getdate", "len", "year", "month", "day", "convert", "datepart", "dateadd", "datediff", "ifnull", "isnull", "stuff" };

        public static bool EsConocida(string nombre)
        {
            return Nativas.Contains(nombre) || Macros.ContainsKey(nombre);
        }

        public static void Registrar()
        {
            if (registradas) return;
            registradas = true;
            foreach (var tipo in new[] { typeof(FnGetDate), typeof(FnLen), typeof(FnYear), typeof(FnMonth), typeof(FnDay), typeof(FnConvert2), typeof(FnConvert3), typeof(FnDatePart), typeof(FnDateAdd), typeof(FnDateDiff), typeof(FnNombreTabla), typeof(FnStuff) })
                SqliteFunction.RegisterFunction(tipo);
        }

        /// <summary>Replaces each call of a database function in the rewritten SQL by its SQL.</summary>
        public static string Expandir(string sql)
        {
            foreach (var macro in Macros)
            {
                int desde = 0;
                while (true)
                {
                    int i = Buscar(sql, macro.Key, desde);
                    if (i < 0) break;
                    int abre = sql.IndexOf('(', i + macro.Key.Length);
                    var args = new List<string>();
                    int nivel = 0, inicio = abre + 1, j = abre;
                    for (; j < sql.Length; j++)
                    {
                        char c = sql[j];
                        if (c == '\'') { j = sql.IndexOf('\'', j + 1); while (j + 1 < sql.Length && sql[j + 1] == '\'') j = sql.IndexOf('\'', j + 2); continue; }
                        if (c == '(') nivel++;
                        if (c == ')' && --nivel == 0) break;
                        if (c == ',' && nivel == 1) { args.Add(sql.Substring(inicio, j - inicio)); inicio = j + 1; }
                    }
                    args.Add(sql.Substring(inicio, j - inicio));
                    string cuerpo = "(" + string.Format(macro.Value, args.Select(a => (object)("(" + a.Trim() + ")")).ToArray()) + ")";
                    sql = sql.Substring(0, i) + cuerpo + sql.Substring(j + 1);
                    desde = i + cuerpo.Length;
                }
            }
            return sql;
        }

        private static int Buscar(string sql, string nombre, int desde)
        {
            for (int i = sql.IndexOf(nombre, desde, StringComparison.OrdinalIgnoreCase); i >= 0; i = sql.IndexOf(nombre, i + 1, StringComparison.OrdinalIgnoreCase))
            {
                int fin = i + nombre.Length;
                bool antes = i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_');
                while (fin < sql.Length && sql[fin] == ' ') fin++;
                if (antes && fin < sql.Length && sql[fin] == '(') return i;
            }
            return -1;
        }

        internal static string Iso(DateTime fecha)
        {
            return fecha.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        private static readonly string[] Formatos = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyyMMdd", "yyyy/MM/dd", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "dd-MM-yyyy HH:mm:ss", "dd-MM-yyyy" };

        /// <summary>A date from a value: ISO text as stored, other usual forms, or a number of days from 1900-01-01.</summary>
        internal static DateTime? Fecha(object valor)
        {
            if (valor == null || valor is DBNull) return null;
            if (valor is DateTime) return (DateTime)valor;
            if (valor is long || valor is int || valor is double) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(valor));
            DateTime f;
            string texto = valor.ToString().Trim();
            if (DateTime.TryParseExact(texto, Formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out f)) return f;
            if (DateTime.TryParse(texto, CultureInfo.InvariantCulture, DateTimeStyles.None, out f)) return f;
            return null;
        }

        private static string Unidad(object unidad)
        {
            switch (unidad.ToString().ToLowerInvariant())
            {
                case "yy": case "yyyy": case "year": return "year";
                case "m": case "mm": case "month": return "month";
                case "d": case "dd": case "day": return "day";
                case "dy": case "y": case "dayofyear": return "dayofyear";
                case "dw": case "weekday": return "weekday";
                case "wk": case "ww": case "week": return "week";
                case "hh": case "hour": return "hour";
                case "mi": case "n": case "minute": return "minute";
                case "ss": case "s": case "second": return "second";
                default: return unidad.ToString().ToLowerInvariant();
            }
        }

        internal static object DatePart(object unidad, object valor)
        {
            var f = Fecha(valor);
            if (f == null) return null;
            var d = f.Value;
            switch (Unidad(unidad))
            {
                case "year": return (long)d.Year;
                case "month": return (long)d.Month;
                case "day": return (long)d.Day;
                case "dayofyear": return (long)d.DayOfYear;
                case "weekday": return (long)d.DayOfWeek + 1;
                // The weekday number is fixed with Sunday as 1, as under SQL Server's us_english
                // default of DATEFIRST 7. SQL Server instead follows the session's SET DATEFIRST.
                case "week": return (long)CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
                case "hour": return (long)d.Hour;
                case "minute": return (long)d.Minute;
                case "second": return (long)d.Second;
                default: throw new NotSupportedException("DATEPART " + unidad);
            }
        }

        internal static object DateAdd(object unidad, object cantidad, object valor)
        {
            var f = Fecha(valor);
            if (f == null || cantidad == null || cantidad is DBNull) return null;
            int n = Convert.ToInt32(cantidad, CultureInfo.InvariantCulture);
            var d = f.Value;
            switch (Unidad(unidad))
            {
                case "year": return Iso(d.AddYears(n));
                case "month": return Iso(d.AddMonths(n));
                case "day": case "dayofyear": case "weekday": return Iso(d.AddDays(n));
                case "week": return Iso(d.AddDays(7 * n));
                case "hour": return Iso(d.AddHours(n));
                case "minute": return Iso(d.AddMinutes(n));
                case "second": return Iso(d.AddSeconds(n));
                default: throw new NotSupportedException("DATEADD " + unidad);
            }
        }

        internal static object DateDiff(object unidad, object desde, object hasta)
        {
            var a = Fecha(desde); var b = Fecha(hasta);
            if (a == null || b == null) return null;
            switch (Unidad(unidad))
            {
                case "year": return (long)(b.Value.Year - a.Value.Year);
                case "month": return (long)((b.Value.Year - a.Value.Year) * 12 + b.Value.Month - a.Value.Month);
                case "day": case "dayofyear": case "weekday": return (long)(b.Value.Date - a.Value.Date).TotalDays;
                // Weeks are counted here as whole seven-day spans, rounded down. SQL Server's
                // DATEDIFF(week) counts the Sundays crossed instead, so 2024-01-06 (a Saturday) to
                // 2024-01-07 gives 0 here and 1 there.
                case "week": return (long)Math.Floor((b.Value.Date - a.Value.Date).TotalDays / 7);
                // Hours, minutes and seconds are counted here as elapsed time, rounded down. SQL
                // Server counts the unit boundaries crossed instead, so 10:59 to 11:01 gives 0
                // hours here and 1 there.
                case "hour": return (long)Math.Floor((b.Value - a.Value).TotalHours);
                case "minute": return (long)Math.Floor((b.Value - a.Value).TotalMinutes);
                case "second": return (long)Math.Floor((b.Value - a.Value).TotalSeconds);
                default: throw new NotSupportedException("DATEDIFF " + unidad);
            }
        }

        /// <summary>CONVERT(type, value[, style]) with the styles the code uses (12, 23, 103, 108, 111, 112, 120).</summary>
        internal static object Convertir(object tipo, object valor, object estilo)
        {
            if (valor == null || valor is DBNull) return null;
            string t = tipo.ToString().ToLowerInvariant();
            if (t.Contains("char") || t.Contains("text"))
            {
                string texto;
                var f = estilo == null ? (valor is DateTime ? (DateTime?)valor : null) : Fecha(valor);
                if (f != null)
                {
                    switch (estilo == null ? 0 : Convert.ToInt32(estilo))
                    {
                        case 12: texto = f.Value.ToString("yyMMdd"); break;
                        case 23: texto = f.Value.ToString("yyyy-MM-dd"); break;
                        case 103: texto = f.Value.ToString("dd/MM/yyyy"); break;
                        case 108: texto = f.Value.ToString("HH:mm:ss"); break;
                        case 111: texto = f.Value.ToString("yyyy/MM/dd"); break;
                        case 112: texto = f.Value.ToString("yyyyMMdd"); break;
                        case 120: texto = f.Value.ToString("yyyy-MM-dd HH:mm:ss"); break;
                        // In SQL Server's default style, a one-digit day and hour are padded with
                        // a space, as in 'Jan  5 2024  9:05AM'. Here neither is padded, which
                        // gives 'Jan 5 2024 9:05AM'.
                        default: texto = f.Value.ToString("MMM d yyyy h:mmtt", CultureInfo.InvariantCulture); break;
                    }
                }
                else
                    texto = Convert.ToString(valor, CultureInfo.InvariantCulture);
                int abre = t.IndexOf('('), largo;
                if (abre > 0 && int.TryParse(t.Substring(abre + 1).TrimEnd(')'), out largo) && texto.Length > largo)
                    texto = texto.Substring(0, largo);
                return texto;
            }
            if (t.StartsWith("date") || t.StartsWith("smalldatetime"))
            {
                var f = Fecha(valor);
                if (f == null) throw new FormatException("No se puede convertir '" + valor + "' a fecha.");
                return t == "date" ? f.Value.ToString("yyyy-MM-dd") : Iso(f.Value);
            }
            if (t == "bit")
                return Convert.ToDouble(valor, CultureInfo.InvariantCulture) != 0 ? 1L : 0L;
            if (t.Contains("int"))
                return Convert.ToInt64(Convert.ToDecimal(valor, CultureInfo.InvariantCulture));
            return Convert.ToDouble(valor, CultureInfo.InvariantCulture);
        }
    }

    [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class FnGetDate : SqliteFunction
    {
        /// <summary>
        /// This returns text in the form yyyy-MM-dd HH:mm:ss.fff. SQL Server's GETDATE returns a
        /// datetime value.
        /// </summary>
        public override object Invoke(object[] args) { return Funciones.Iso(DateTime.Now); }
    }

    [SqliteFunction(Name = "len", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FnLen : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] == null || args[0] is DBNull ? null : (object)(long)Convert.ToString(args[0], CultureInfo.InvariantCulture).TrimEnd(' ').Length;
        }
    }

    [SqliteFunction(Name = "year", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FnYear : SqliteFunction
    {
        public override object Invoke(object[] args) { return Funciones.DatePart("year", args[0]); }
    }

    [SqliteFunction(Name = "month", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FnMonth : SqliteFunction
    {
        public override object Invoke(object[] args) { return Funciones.DatePart("month", args[0]); }
    }

    [SqliteFunction(Name = "day", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FnDay : SqliteFunction
    {
        public override object Invoke(object[] args) { return Funciones.DatePart("day", args[0]); }
    }

    [SqliteFunction(Name = "convert", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class FnConvert2 : SqliteFunction
    {
        public override object Invoke(object[] args) { return Funciones.Convertir(args[0], args[1], null); }
    }

    [SqliteFunction(Name = "convert", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class FnConvert3 : SqliteFunction
    {
        public override object Invoke(object[] args) { return Funciones.Convertir(args[0], args[1], args[2]); }
    }

    [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal sealed class FnDatePart : SqliteFunction
    {
        public override object Invoke(object[] args) { return Funciones.DatePart(args[0], args[1]); }
    }

    [SqliteFunction(Name = "dateadd", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class FnDateAdd : SqliteFunction
    {
        public override object Invoke(object[] args) { return Funciones.DateAdd(args[0], args[1], args[2]); }
    }

    [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
    internal sealed class FnDateDiff : SqliteFunction
    {
        public override object Invoke(object[] args) { return Funciones.DateDiff(args[0], args[1], args[2]); }
    }

    /// <summary>STUFF(text, start, length, insert): the text with length characters from start (1-based) replaced.</summary>
    [SqliteFunction(Name = "stuff", Arguments = 4, FuncType = FunctionType.Scalar)]
    internal sealed class FnStuff : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args.Take(3).Any(a => a == null || a is DBNull)) return null;
            string texto = Convert.ToString(args[0], CultureInfo.InvariantCulture);
            int inicio = Convert.ToInt32(args[1]), largo = Convert.ToInt32(args[2]);
            if (inicio < 1 || inicio > texto.Length || largo < 0) return null;
            return texto.Substring(0, inicio - 1) + Convert.ToString(args[3], CultureInfo.InvariantCulture) + texto.Substring(Math.Min(texto.Length, inicio - 1 + largo));
        }
    }

    /// <summary>The SQLite name of a table named as T-SQL writes it (for OBJECT_ID).</summary>
    [SqliteFunction(Name = "nombre_tabla", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class FnNombreTabla : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0] == null || args[0] is DBNull ? null : TSql.NombreTabla(args[0].ToString(), null).Trim('[', ']');
        }
    }
}
