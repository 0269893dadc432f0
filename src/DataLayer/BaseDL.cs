using log4net;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace SesameIntegrator.DataLayer
{
    /// <summary>
    /// Base for data-access classes: reads typed columns with fixed defaults in place of DBNull,
    /// and maps those defaults back to null for stored procedure parameters.
    /// </summary>
    abstract class BaseDL
    {
        private static readonly ILog log =
           LogManager.GetLogger(typeof(BaseDL));

        /// <summary>
        /// This function gets the query from the DbCommand object and constructs a readable formated parameterized query
        /// to be executed on said command
        /// </summary>
        /// <param name="cmd">The DbCommand to parse</param>
        /// <returns>Formatted string representation of the Sql</returns>
        protected String ParseQuery(DbCommand cmd)
        {
            try
            {
                String ret = "Query: " + cmd.CommandText + " ";
                for (int i = 0; i < cmd.Parameters.Count; i++)
                {
                    // The cast means every parameter must be a SqlParameter; any other DbParameter
                    // throws InvalidCastException, which is caught below and turns the whole
                    // result into the failure text.
                    SqlParameter parm = (SqlParameter)cmd.Parameters[i];
                    // Numeric types are written bare and every other type is wrapped in single
                    // quotes, e.g. @id=5,@name='Bob'. Embedded quotes are not escaped, so the text
                    // is for reading in logs, not for running.
                    switch (parm.DbType)
                    {
                        case DbType.Decimal:
                        case DbType.Double:
                        case DbType.Int16:
                        case DbType.Int32:
                        case DbType.Int64:
                        case DbType.Single:
                        case DbType.UInt16:
                        case DbType.UInt32:
                        case DbType.UInt64:
                            {
                                // Only a C# null prints as empty; a DBNull.Value prints through
                                // its ToString, which gives an empty string, so both show as @p=
                                // or @p=''.
                                if (i == 0) // no comma infront of first value
                                    ret += parm.ParameterName + "=" + (parm.Value == null ? "" : parm.Value.ToString());
                                else
                                    ret += "," + parm.ParameterName + "=" + (parm.Value == null ? "" : parm.Value.ToString());
                                break;
                            }
                        default:
                            {
                                // The first parameter follows the command text with a space and no
                                // comma, e.g. "Query: usp_Get @id=5,@name='Bob'".
                                if (i == 0) // no comma infront of first value
                                    ret += parm.ParameterName + "='" + (parm.Value == null ? "" : parm.Value.ToString()) + "'";
                                else
                                    ret += "," + parm.ParameterName + "='" + (parm.Value == null ? "" : parm.Value.ToString()) + "'";

                                break;
                            }
                    }
                }
                return ret;
            }
            catch (Exception e)
            {
                // Parsing is only for logging, so a failure is logged and swallowed instead of
                // stopping the caller's command.
                AppLogger.Error(log, ": Failed to parse query!", e);
                return "Failed to parse query!";
            }
        }

        /// <summary>
        /// This function gets the value of a column returned on an IDataReader as a string,
        /// it handles DBNulls by simply returning string.Empty instead
        /// </summary>
        /// <param name="rdr">The DataReader to check</param>
        /// <param name="column">The Column to check</param>
        /// <returns>Value of Column as string or string.Empty if value is DBNull</returns>
        protected String getValueString(IDataReader rdr, String column)
        {
            // GetOrdinal throws when the column name is not in the result set; no default is
            // returned for a missing column.
            int ordinal = rdr.GetOrdinal(column);

            if (rdr.GetValue(ordinal) == DBNull.Value)
                return string.Empty;

            // GetString expects a string column; other column types are not converted here and may
            // throw.
            return rdr.GetString(ordinal);
        }

        /// <summary>
        /// This function gets the value of a column returned on an IDataReader as an int,
        /// it handles DBNulls by simply returnig int.MinValue instead
        /// </summary>
        /// <param name="rdr">The DataReader to check</param>
        /// <param name="column">The Column to check</param>
        /// <returns>Value of Column as an int or int.MinValue if value is DBNull</returns>
        protected int getValueInt(IDataReader rdr, String column)
        {
            int ordinal = rdr.GetOrdinal(column);

            // int.MinValue stands for null, so a real stored int.MinValue cannot be told apart
            // from a null and SqlNullable(int) will send it back as null.
            if (rdr.GetValue(ordinal) == DBNull.Value)
                return int.MinValue;

            return rdr.GetInt32(ordinal);
        }

        /// <summary>
        /// This function gets the value of a column returned on an IDataReader as a short,
        /// it handles DBNulls by simply returnig Int16.MinValue instead
        /// </summary>
        /// <param name="rdr">The DataReader to check</param>
        /// <param name="column">The Column to check</param>
        /// <returns>Value of Column as a short or Int16.MinValue if value is DBNull</returns>
        protected short getValueSmallInt(IDataReader rdr, String column)
        {
            int ordinal = rdr.GetOrdinal(column);

            if (rdr.GetValue(ordinal) == DBNull.Value)
                return Int16.MinValue;

            return rdr.GetInt16(ordinal);
        }

        /// <summary>
        /// This functions gets the value of a column returned on an IDataReader as a DateTime,
        /// it handles DBNulls by returning DateTime.MinValue instead
        /// </summary>
        /// <param name="rdr">The DataReader to check</param>
        /// <param name="column">The Column to check</param>
        /// <returns>Value of Column as a DateTime or DateTime.MinValue if value is DBNull</returns>
        protected DateTime getValueDateTime(IDataReader rdr, String column)
        {
            int ordinal = rdr.GetOrdinal(column);

            if (rdr.GetValue(ordinal) == DBNull.Value)
                return DateTime.MinValue;

            return rdr.GetDateTime(ordinal);
        }

        /// <summary>
        /// This function gets the value of a column returned on an IDataReader as a bool,
        /// it handles DBNulls by returning a default value of false for false
        /// </summary>
        /// <param name="rdr">The DataReader to check</param>
        /// <param name="column">The Column to check</param>
        /// <returns>Value of Column as a bool or false if the value is DBNull</returns>
        protected bool getValueBool(IDataReader rdr, String column)
        {
            int ordinal = rdr.GetOrdinal(column);

            // False is returned for null, so a null column and a stored false read the same, and
            // there is no matching SqlNullable for bool.
            if (rdr.GetValue(ordinal) == DBNull.Value)
                return false;

            return rdr.GetBoolean(ordinal);
        }

        /// <summary>
        /// This function gets the value of a column returned on an IDataReader as a decimal,
        /// it handles DBNulls by returning a value of decimal.MinValue instead
        /// </summary>
        /// <param name="rdr">The DataReader to check</param>
        /// <param name="column">The Column to check</param>
        /// <returns>Value of Column as a decimal or decimal.MinValue if the value is DBNull</returns>
        protected decimal getValueDecimal(IDataReader rdr, String column)
        {
            int ordinal = rdr.GetOrdinal(column);

            // decimal.MinValue stands for null and is turned back into null by
            // SqlNullable(decimal).
            if (rdr.GetValue(ordinal) == DBNull.Value)
                return decimal.MinValue;

            return rdr.GetDecimal(ordinal);
        }

        /// <summary>
        /// This function gets the value of a column returned on an IDataReader as a double,
        /// it handles DBNulls by returning a value of double.MinValue instead
        /// </summary>
        /// <param name="rdr">The DataReader to check</param>
        /// <param name="column">The Column to check</param>
        /// <returns>Value of Column as a double or double.MinValue if the value is DBNull</returns>
        protected double getValueDouble(IDataReader rdr, String column)
        {
            int ordinal = rdr.GetOrdinal(column);

            // double.MinValue stands for null here, but there is no SqlNullable(double), so this
            // default goes out as a real value unless the caller maps it.
            if (rdr.GetValue(ordinal) == DBNull.Value)
                return double.MinValue;

            return rdr.GetDouble(ordinal);
        }

        /// <summary>
        /// This function gets the value of a column returned on an IDataReader as a Guid,
        /// it handles DBNulls by returning a value of Guid.Empty instead
        /// </summary>
        /// <param name="rdr">The DataReader to check</param>
        /// <param name="column">The Column to check</param>
        /// <returns>Value of Column as a Guid or Guid.Empty if the value is DBNull</returns>
        protected Guid getValueGuid(IDataReader rdr, String column)
        {
            int ordinal = rdr.GetOrdinal(column);

            // Guid.Empty stands for null; there is no SqlNullable(Guid) to reverse it.
            if (rdr.GetValue(ordinal) == DBNull.Value)
                return Guid.Empty;

            return rdr.GetGuid(ordinal);
        }

        /// <summary>
        /// Reads a money column as a decimal, with decimal.MinValue in place of DBNull, the same as
        /// getValueDecimal.
        /// </summary>
        protected decimal getValueMoney(IDataReader rdr, String column)
        {
            int ordinal = rdr.GetOrdinal(column);

            if (rdr.GetValue(ordinal) == DBNull.Value)
                return decimal.MinValue;

            return rdr.GetDecimal(ordinal);
        }

        #region Sql Converters

        /// <summary>
        /// This function takes a DateTime argument and converts it for use in a stored procedure,
        /// it handles DateTime.MinValues by returning a null object instead
        /// </summary>
        /// <param name="dateTime">The DateTime object to convert</param>
        /// <returns>The actual DateTime object or Null if the DateTime is DateTime.MinValue</returns>
        protected object SqlConvertDate(DateTime dateTime)
        {
            // Compares the whole value, ticks included, so only exactly DateTime.MinValue, the
            // getValueDateTime default, becomes null.
            if (dateTime.CompareTo(DateTime.MinValue) == 0)
                return null;

            return dateTime;
        }

        /// <summary>
        /// This function takes a string argument and converts it for use in a stored procedure,
        /// it handles strings with no length by returning a null object instead or the string if it has length
        /// </summary>
        /// <param name="s">The string to convert</param>
        /// <returns>The actual string or Null if the string has no length</returns>
        protected object SqlNullable(String s)
        {
            // A null string throws NullReferenceException here. The empty string that
            // getValueString returns for DBNull goes back as null, so a real stored empty string
            // is also sent as null.
            if (s.Length == 0)
                return null;

            return s;
        }

        /// <summary>
        /// This function takes a int argument and converts it for use in a stored procedure,
        /// it handles ints that are int.MinValue by returning a null object
        /// </summary>
        /// <param name="i">The int to convert</param>
        /// <returns>The actual int or null if the int is int.MinValue</returns>
        protected object SqlNullable(int i)
        {
            // Reverses the int.MinValue default from getValueInt; any other value is boxed and
            // returned.
            if (i == int.MinValue)
                return null;

            return i;
        }

        /// <summary>
        /// This function takes a short argument and converts it for use in a stored procedure
        /// it handles shorts that are Int16.MinValue by returning a null object
        /// </summary>
        /// <param name="s">The short to convert</param>
        /// <returns>The actual short or null if the short is Int16.MinValue</returns>
        protected object SqlNullable(short s)
        {
            // Reverses the Int16.MinValue default from getValueSmallInt.
            if (s == Int16.MinValue)
                return null;

            return s;
        }

        /// <summary>
        /// This function takes a decimal argument and converts it for use in a stored procedure,
        /// it handles decimals that are decimal.MinValue by returning a null object
        /// </summary>
        /// <param name="d">The decimal to convert</param>
        /// <returns>The actual decimal or null if the decimal is decimal.MinValue</returns>
        protected object SqlNullable(decimal d)
        {
            // Reverses the decimal.MinValue default from getValueDecimal and getValueMoney.
            if (d == decimal.MinValue)
                return null;

            return d;
        }

        /// <summary>
        /// This function takes a DateTime argument and converts it for use in a stored procedure,
        /// it handles a DateTime that is DateTime.MinValue by returning a null object
        /// </summary>
        /// <param name="d">The DateTime to convert</param>
        /// <returns>The actual DateTime or null if the DateTime is DateTime.MinValue</returns>
        protected object SqlNullable(DateTime d)
        {
            // Same check as SqlConvertDate, given as an overload of SqlNullable.
            if (d == DateTime.MinValue)
                return null;

            return d;
        }
        #endregion

    }
}
