using System;
using System.Data;
using System.Linq;

namespace SesameIntegrator.DataLayer
{
    /// <summary>
    /// Holds a parameter name, DbType and value, with no checks; all three can be changed after
    /// construction.
    /// </summary>
    class Parm
    {

        private string _parmName = String.Empty;
        /// <summary>
        /// Defaults to DbType.String, although the constructor always overwrites it.
        /// </summary>
        private DbType _type = System.Data.DbType.String;
        /// <summary>
        /// Stored as given; null is kept as null and no conversion to DBNull is made here.
        /// </summary>
        private object _value;
        /// <summary>
        /// This class is used to create parameterized SQL queries, 
        /// these are sorta the essence of stored procedures
        /// Lets you easily create a parameter and set its type and value
        /// </summary>
        /// <param name="parmName">
        /// Name of the parameter
        /// </param>
        /// <param name="type">
        /// Type of parameter from SqlDbType
        /// will strongly affect how the query is performed
        /// so it is recommended that you match datatypes
        /// </param>
        /// <param name="value">
        /// Value of the field as a object
        /// </param>
        public Parm(String parmName, DbType type, object value)
        {
            _parmName = parmName;
            _type = type;
            _value = value;
        }

        public String ParmName
        {
            get { return _parmName; }
            set { _parmName = value; }
        }

        public DbType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
