/*
 * Acts as an IDataAccessor that runs nothing itself and forwards commands to another
 * IDataAccessor, which the service container resolves from the current service bridger. Every
 * Execute and Query overload ends up building a DbCommand and passing it to that inner accessor.
 * The typed Query* helpers choose a ResultType and cast the returned object with "as", so a result
 * of another type comes back as null. The inner accessor stays null until ServiceBridger is
 * assigned, so the bridger must be set before any command, query or Language lookup. Transactions
 * and delegate queries throw, and Open, Close and Dispose do nothing.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

using ZENSANIA.Data;
using ZENSANIA.Data.Access;
using ZENSANIA.Data.Linq;
using ZENSANIA.Objects;
using ZENSANIA.Services;
using ZENSANIA.Distributed.Services;
using ZENSANIA.Data.Mapping;

namespace ZENSANIA.Distributed
{
	public class DataAccessor:IDataAccessor
	{
		/// <summary>
		/// Set only through the ServiceBridger setter, so once assigned it is never null.
		/// </summary>
		private IServiceBridger _serviceBridger;
        //关联的远程数据访问工厂
        private IDataAccessor _dataAccessor;

		//关联的远程服务桥接器
		public IServiceBridger ServiceBridger { 
            get { return _serviceBridger; }
            // A null value is replaced by a DirectServiceBridger, so the inner accessor is always
            // resolved from some bridger.
            set 
            {
                //远程访问器服务桥接器
                if (value == null)
                    _serviceBridger = new DirectServiceBridger();
                else
                    _serviceBridger = value;
                // Resolving again on every assignment means swapping the bridger also swaps the
                // inner accessor that later commands reach.
                SetDataAccessor();
            }
        }

        private void SetDataAccessor()
        {
            // Resolves the inner accessor through the container with the bridger as its argument;
            // Execute, Query and GetQueryLanguage all go through this field.
            _dataAccessor = ServiceContainer.GetService<IDataAccessor>(_serviceBridger);
        }
        //当前使用的数据库查询语言类
        private QueryLanguage _language;
		/// <summary>
		/// The language type name is fetched through the inner accessor, and only the first
		/// successful result is cached.
		/// </summary>
		public QueryLanguage Language
		{
			get
			{
				// The fetch and the instantiation are tried only while nothing is cached. Any
				// failure is swallowed, including an unresolvable type name or a type that is not
				// a QueryLanguage. In that case a new TSqlLanguage is returned but not stored, so
				// the next read tries the fetch again and returns a different fallback instance.
				if (_language == null)
					try
					{
                        //从远程服务器端获取数据查询语言
                        Type type = ClassProvider.GetType(_dataAccessor.GetQueryLanguage());
                        //如果反射类型成功且数据查询语言类有效，则创建新的实例
                        _language = Activator.CreateInstance(type) as QueryLanguage;
					}
					catch
					{
					}
                //如果是新创建的引用则返回，否则创建一个新的查询语言类的引用
                if (_language != null)
                    return _language;
                else
                    return new TSqlLanguage();
			}
			set
			{
                // Assigning null clears the cache, so the next read fetches the language again.
                _language = value;
			}
		}

		#region IDataAccessor 成员

        public int Execute(string commandText)
        {
            return this.Execute(commandText, CommandType.Text, null);
        }

        public int Execute(string commandText, ParameterCollection parameters)
        {
            return this.Execute(commandText, CommandType.Text, parameters);
        }

        public int Execute(string commandText, CommandType commandType)
        {
            return this.Execute(commandText, commandType, null);
        }

        /// <summary>
        /// The plain-text and no-parameter overloads above all reach this method, with
        /// CommandType.Text and null parameters as their defaults.
        /// </summary>
        public int Execute(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            DbCommand command = new DbCommand(commandText, commandType, parameters);
            return Execute(command);
        }

        /// <summary>
        /// This is the only place Execute leaves this class: the command goes unchanged to the
        /// inner accessor, and that accessor's return value is passed straight back.
        /// </summary>
        public int Execute(DbCommand command)
        {
            return this._dataAccessor.Execute(command);
        }

        /// <summary>
        /// With no result type given, Query asks for a scalar, matching QueryScalar.
        /// </summary>
        public object Query(string commandText)
        {
            return this.Query(commandText, CommandType.Text, null, ResultType.Scalar);
        }

        public object Query(string commandText, ResultType resultType)
        {
            return this.Query(commandText, CommandType.Text, null, resultType);
        }

        public object Query(string commandText, ParameterCollection parameters)
        {
            return this.Query(commandText, CommandType.Text, parameters, ResultType.Scalar);

        }

        public object Query(string commandText, ParameterCollection parameters, ResultType resultType)
        {
            return this.Query(commandText, CommandType.Text, parameters, resultType);
        }

        public object Query(string commandText, CommandType commandType, ParameterCollection parameters, ResultType resultType)
        {
            // The result type travels inside the command, so the inner accessor decides the shape
            // of the returned object from it.
            DbCommand command = new DbCommand(commandText, commandType, parameters, resultType);
            return this.Query(command);
        }

        public object Query(DbCommand command)
        {
            // This is the only exit point for every Query and Query* call in this class.
            return this._dataAccessor.Query(command);
        }

        /// <summary>
        /// Transactions cannot be run through this accessor; all three TransactionExecute overloads
        /// throw InvalidOperationException.
        /// </summary>
        public void TransactionExecute(TransactionHandler handler)
        {
            throw new System.InvalidOperationException(Res.Get("InvalidDataAccessOper"));
        }

        public void TransactionExecute(TransactionHandler2 handler, params object[] parameters)
        {
            throw new System.InvalidOperationException(Res.Get("InvalidDataAccessOper"));
        }

        public void TransactionExecute(System.Action<IDataAccessor> handler)
        {
            throw new System.InvalidOperationException(Res.Get("InvalidDataAccessOper"));
        }

        /// <summary>
        /// Delegate queries throw a plain Exception rather than InvalidOperationException.
        /// </summary>
        public virtual void DelegateQuery(System.Action<IDataReader> handler, string commandText, CommandType commandType, ParameterCollection parameters)
        {
            throw new Exception(Res.Get("InvalidDataBaseOperation"));
        }

        public void DelegateQuery(DataReaderHandler handler, string commandText, CommandType commandType, ParameterCollection parameters)
        {
            throw new Exception(Res.Get("InvalidDataBaseOperation"));
        }

        /// <summary>
        /// This convenience overload forwards to the throwing overload above, so it always throws
        /// as well.
        /// </summary>
        public void DelegateQuery(DataReaderHandler handler, string commandText)
        {
            this.DelegateQuery(handler, commandText, CommandType.Text, null);
        }

		#endregion

		#region IQueryProvider 成员

        public object QueryScalar(string commandText)
        {
            return this.QueryScalar(commandText, null);
        }

        public object QueryScalar(string commandText, ParameterCollection parameters)
        {
            return this.QueryScalar(commandText, CommandType.Text, parameters);
        }

        /// <summary>
        /// The command is taken apart and rebuilt with ResultType.Scalar, so any result type
        /// already set on the command is ignored. The same holds for the other DbCommand overloads
        /// below.
        /// </summary>
        public object QueryScalar(DbCommand command)
        {
            return this.QueryScalar(command.CommandText, command.CommandType, command.Parameters);
        }

        public object QueryScalar(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            return this.Query(commandText, commandType, parameters, ResultType.Scalar);
        }

        public IDataReader QueryDataReader(string commandText)
        {
            return this.QueryDataReader(commandText, null);
        }

        public IDataReader QueryDataReader(string commandText, ParameterCollection parameters)
        {
            return this.QueryDataReader(commandText, CommandType.Text, parameters);
        }

        public IDataReader QueryDataReader(DbCommand command)
        {
            return this.QueryDataReader(command.CommandText, command.CommandType, command.Parameters);
        }

        /// <summary>
        /// The "as" cast yields null if the inner accessor returns something that is not an
        /// IDataReader.
        /// </summary>
        public IDataReader QueryDataReader(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            return this.Query(commandText, commandType, parameters, ResultType.DataReader) as IDataReader;
        }

        public DataSet QueryDataSet(string commandText)
        {
            return this.QueryDataSet(commandText, null);
        }

        public DataSet QueryDataSet(string commandText, ParameterCollection parameters)
        {
            return this.QueryDataSet(commandText, CommandType.Text, parameters);
        }

        public DataSet QueryDataSet(DbCommand command)
        {
            return this.QueryDataSet(command.CommandText, command.CommandType, command.Parameters);
        }

        public DataSet QueryDataSet(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            return this.Query(commandText, commandType, parameters, ResultType.DataSet) as DataSet;
        }

        public DataTable QueryDataTable(string commandText)
        {
            return this.QueryDataTable(commandText, null);
        }

        public DataTable QueryDataTable(string commandText, ParameterCollection parameters)
        {
            return this.QueryDataTable(commandText, CommandType.Text, parameters);
        }

        public DataTable QueryDataTable(DbCommand command)
        {
            return this.QueryDataTable(command.CommandText, command.CommandType, command.Parameters);
        }

        public DataTable QueryDataTable(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            return this.Query(commandText, commandType, parameters, ResultType.DataTable) as DataTable;
        }

        public IDictionary<string, object> QueryDictionary(string commandText)
        {
            return this.QueryDictionary(commandText, null);
        }

        public IDictionary<string, object> QueryDictionary(string commandText, ParameterCollection parameters)
        {
            return this.QueryDictionary(commandText, CommandType.Text, parameters);
        }

        public IDictionary<string, object> QueryDictionary(DbCommand command)
        {
            return this.QueryDictionary(command.CommandText, command.CommandType, command.Parameters);
        }

        public IDictionary<string, object> QueryDictionary(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            return this.Query(commandText, commandType, parameters, ResultType.Dictionary) as IDictionary<string, object>;
        }

        public IList<object> QueryList(string commandText)
        {
            return this.QueryList(commandText, null);
        }

        public IList<object> QueryList(string commandText, ParameterCollection parameters)
        {
            return this.QueryList(commandText, CommandType.Text, parameters);
        }

        public IList<object> QueryList(DbCommand command)
        {
            return this.QueryList(command.CommandText, command.CommandType, command.Parameters);
        }

        public IList<object> QueryList(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            // ResultType.ArrayList is requested, but the result is cast to IList<object>; a
            // non-generic ArrayList does not implement that interface, so such a result would come
            // back as null.
            return this.Query(commandText, commandType, parameters, ResultType.ArrayList) as IList<object>;
        }

        public Matrix QueryMatrix(string commandText)
        {
            return this.QueryMatrix(commandText, null);
        }

        public Matrix QueryMatrix(string commandText, ParameterCollection parameters)
        {
            return this.QueryMatrix(commandText, CommandType.Text, parameters);
        }

        public Matrix QueryMatrix(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            // As with the other helpers, the cast yields null if the returned object is not a
            // Matrix.
            return this.Query(commandText, commandType, parameters, ResultType.Matrix) as Matrix;
        }

        public Matrix QueryMatrix(DbCommand command)
        {
            return this.QueryMatrix(command.CommandText, command.CommandType, command.Parameters);
        }

        public DbTableSchema QuerySchema(string commandText)
        {
            return this.QuerySchema(commandText, null);
        }

        public DbTableSchema QuerySchema(string commandText, ParameterCollection parameters)
        {
            return this.QuerySchema(commandText, CommandType.Text, parameters);
        }

        public DbTableSchema QuerySchema(string commandText, CommandType commandType, ParameterCollection parameters)
        {
            // As with the other helpers, the cast yields null if the returned object is not a
            // DbTableSchema.
            return this.Query(commandText, commandType, parameters, ResultType.Schema) as DbTableSchema;
        }

        public DbTableSchema QuerySchema(DbCommand command)
        {
            return this.QuerySchema(command.CommandText, command.CommandType, command.Parameters);
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Returns this same instance, so callers share its bridger and its cached language.
        /// </summary>
        public IDataAccessor CreateDataAccessor()
        {
            return this;
        }

        /// <summary>
        /// There is no connection to manage here, so Close, Open and Dispose are empty, and Dispose
        /// does not release the inner accessor.
        /// </summary>
        public void Close()
        {

        }

        public void Open()
        {

        }

		public void Dispose()
		{
		}

		public DbTransaction CreateTransaction()
		{
			// The default isolation is ReadCommitted, but the overload it calls throws, so no
			// transaction is ever created.
			return CreateTransaction(IsolationLevel.ReadCommitted);
		}

        public DbTransaction CreateTransaction(IsolationLevel il)
        {
            throw new Exception(Res.Get("InvalidDataAccessOper"));
        }

		#endregion

        /// <summary>
        /// Returns the inner accessor's language type name as a raw string. Unlike the Language
        /// property, it adds no caching and no fallback.
        /// </summary>
        string IDataAccessor.GetQueryLanguage()
        {
            return _dataAccessor.GetQueryLanguage();
        }

        public override int GetHashCode()
        {
            // The hash comes from the bridger, so two DataAccessor instances on the same bridger
            // hash alike. The hash is read through the property, so it depends on ServiceBridger
            // having been assigned first.
            return this.ServiceBridger.GetHashCode();
        }
    }
}
