using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace ZENSANIA.Data
{
    /// <summary>
    /// The form in which a query's result comes back.
    /// </summary>
    public enum ResultType
    {
        Scalar,
        DataReader,
        DataSet,
        DataTable,
        Dictionary,
        ArrayList,
        Matrix,
        Schema
    }

    /// <summary>
    /// A query's result as its column names and its rows.
    /// </summary>
    [Serializable]
    public class Matrix
    {
        public List<string> Columns { get; } = new List<string>();

        public List<object[]> Rows { get; } = new List<object[]>();
    }

    public class DbTransaction
    {
    }
}

namespace ZENSANIA.Data.Access
{
    public interface IDataAccessor
    {
        int Execute(DbCommand command);

        object Query(DbCommand command);

        /// <summary>
        /// The name of the accessor's QueryLanguage type, as ClassProvider reads it.
        /// </summary>
        string GetQueryLanguage();
    }

    [Serializable]
    public class DbCommand
    {
        public DbCommand(string commandText, CommandType commandType, ParameterCollection parameters)
            : this(commandText, commandType, parameters, ResultType.Scalar)
        {
        }

        public DbCommand(string commandText, CommandType commandType, ParameterCollection parameters, ResultType resultType)
        {
            CommandText = commandText;
            CommandType = commandType;
            Parameters = parameters;
            ResultType = resultType;
        }

        public string CommandText { get; private set; }

        public CommandType CommandType { get; private set; }

        public ParameterCollection Parameters { get; private set; }

        public ResultType ResultType { get; private set; }
    }

    /// <summary>
    /// A command's parameters: name to value.
    /// </summary>
    [Serializable]
    public class ParameterCollection : Dictionary<string, object>
    {
        public ParameterCollection()
        {
        }

        protected ParameterCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    public delegate void TransactionHandler(IDataAccessor accessor);

    public delegate void TransactionHandler2(IDataAccessor accessor, params object[] parameters);

    public delegate void DataReaderHandler(IDataReader reader);
}

namespace ZENSANIA.Data.Linq
{
    public abstract class QueryLanguage
    {
    }

    public class TSqlLanguage : QueryLanguage
    {
    }
}

namespace ZENSANIA.Data.Mapping
{
    /// <summary>
    /// A query's columns: their names and their types.
    /// </summary>
    [Serializable]
    public class DbTableSchema
    {
        public List<string> Columns { get; } = new List<string>();

        public List<Type> Types { get; } = new List<Type>();
    }
}
