/*
 * Forwards entity, table and type-based data operations to an inner IOrmAccessor resolved from
 * ServiceContainer through the current service bridger, then mirrors the outcome onto the caller's
 * objects: copying columns, setting Exists, marking entities Synchronized and adjusting locally
 * loaded rows. Setting ServiceBridger resolves the inner accessor again, and the constructor sets
 * it, so _ormAccessor is ready once construction ends. Generic methods reduce to private methods
 * that cast the inner accessor to IDataChannel and call its "2" methods, naming types as
 * "[FullName,AssemblyName]". The explicit IDataChannel members send entity calls back through
 * those same private methods and pass type-name calls straight through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.Services;
using ZENSANIA.Data.ORM;
using ZENSANIA.Data;
using ZENSANIA.Services;
using ZENSANIA.Data.Access;
using System.Xml.Serialization;
using System.Data.Common;

namespace ZENSANIA.Distributed
{
    /// <summary>
    /// 分布式Orm访问器
    /// </summary>
    public class OrmAccessor : OrmEnvironment, IOrmAccessor, IDataChannel
    {
        /// <summary>
        /// Bridger handed to ServiceContainer when resolving the inner accessor; it is not null
        /// after construction because the setter substitutes a DirectServiceBridger for null.
        /// </summary>
        private IServiceBridger _serviceBridger;
		private IDataAccessor _dataAccessor;
        /// <summary>
        /// Target of every data operation in this class; each assignment to ServiceBridger replaces
        /// it, so it always matches the current bridger.
        /// </summary>
        private IOrmAccessor _ormAccessor;

        public IServiceBridger ServiceBridger
        {
            get
            {
                return _serviceBridger;
            }
            set
            {
                // Null falls back to a DirectServiceBridger so that createOrm below never resolves
                // with a null bridger.
                if (value == null) _serviceBridger = new DirectServiceBridger();
                else _serviceBridger = value;
                createOrm();
            }
        }

        private void createOrm()
        {
            _ormAccessor = ServiceContainer.GetService<IOrmAccessor>(_serviceBridger);
        }

        public OrmAccessor()
            : base()
        {
            // Assigning through the property rather than the field makes construction also run
            // createOrm and fill _ormAccessor.
            ServiceBridger = new DirectServiceBridger();
        }

        public override IDataAccessor DataAccessor 
        {
            get 
            {
                // Created lazily; assigning null through the setter makes the next read build a
                // fresh DataAccessor.
                if (_dataAccessor == null)
                {
                    _dataAccessor = new DataAccessor();
                }
                return _dataAccessor; 
            }
            set 
            {
                _dataAccessor = value; 
            }
        }

        public bool ExistsInDb(IEntity dataEntity)
        {
            // The inner answer is also written to the entity's Exists flag so the caller's object
            // reflects it.
            bool result = _ormAccessor.ExistsInDb(dataEntity);
            dataEntity.Exists = result;
            return result;
        }

        public IEntity Query(IEntity dataEntity)
        {
            // Exists is cleared first so that a null or non-existing remote result leaves the
            // caller's entity marked as not existing, with its column values untouched.
            dataEntity.Exists = false;
            IEntity result = _ormAccessor.Query(dataEntity);
            if (result == null || !result.Exists)
            {
                return result;
            }
            // Each column of the remote result is copied into the caller's entity by name; the
            // method still returns the remote object, not dataEntity.
            foreach (Column col in result.Columns)
            {
                dataEntity[col.Name] = result[col.Name];
            }
            dataEntity.Exists = result.Exists;
            dataEntity.State = EntityState.Synchronized;
            return result;
        }

        public void Insert(IEntity dataEntity)
        {
            _ormAccessor.Insert(dataEntity);
            // State becomes Synchronized only after the inner call returns; if it throws, the
            // entity's state is left as it was.
            dataEntity.State = EntityState.Synchronized;
        }

        public void Update(IEntity dataEntity)
        {
            _ormAccessor.Update(dataEntity);
            dataEntity.State = EntityState.Synchronized;
        }

        public void Delete(IEntity dataEntity)
        {
            _ormAccessor.Delete(dataEntity);
            dataEntity.State = EntityState.Synchronized;
        }

        #region 实体操作

        public ITable Select(ITable table)
        {
            return Select(table, null);
        }

        public ITable Select(ITable table, Condition condition)
        {
            // Local rows are cleared before the remote select, so afterwards the table holds
            // exactly the returned rows; the returned object is the remote table, not the
            // caller's.
            table.Rows.Clear();
            ITable selected = _ormAccessor.Select(table, condition);
            table.Rows.AddRange(selected.Rows);
            return selected;
        }

        public void Delete(ITable table)
        {
            // Without an explicit condition, the table's own CreateCondition supplies one.
            Delete(table, table.CreateCondition());
        }

        public void Delete(ITable table, Condition condition)
        {
            // The local rows that the condition matches are removed before the remote delete.
            table.Rows.RemoveAll(row => Condition.Holds(condition, name => row[name]));
            // Because the local removal runs first, an exception here leaves those rows already
            // gone from the local table.
            _ormAccessor.Delete(table, condition);
        }

        public void Update(ITable table, ColumnCollection colValues, Condition condition)
        {
            // Each column's DefaultValue becomes the new value for that column name; two columns
            // with the same name make Dictionary.Add throw ArgumentException.
            Dictionary<string, object> dictionary = new Dictionary<string, object>(colValues.Count);
            foreach (Column column in colValues)
            {
                dictionary.Add(column.Name, column.DefaultValue);
            }
            Update(table, dictionary, condition);
        }

        public void Update(ITable table, IDictionary<string, object> colValues, Condition condition)
        {
            // The bulk update is sent against a new instance of the table's runtime type, not the
            // caller's table. That type needs a public parameterless constructor. Only the rows
            // already loaded in the local table that the condition matches are then patched with
            // the same values. Rows the condition matched on the server are not reloaded.
            _ormAccessor.Update(Activator.CreateInstance(table.GetType()) as ITable, colValues, condition);
            foreach (IEntity row in table.Rows)
            {
                // Holds reads the row's values by column name, so the condition is tested against
                // local data, not the database.
                if (!Condition.Holds(condition, name => row[name]))
                    continue;
                foreach (var item in colValues)
                {
                    row.SetValue(item.Key, item.Value);
                    // Set inside the inner loop, so a matching row only becomes Synchronized when
                    // colValues has at least one entry. For example, colValues {Status: 1} sets
                    // Status to 1 on each matched local row and marks it Synchronized.
                    row.State = EntityState.Synchronized;
                }
            }
        }
        #endregion

        #region IDataEntity

        #region ExistsInDb<T>(DataEntity<T> dataEntity)
        public bool ExistsInDb<T>(DataEntity<T> dataEntity) where T : class,IDataEntity,new()
        {
            // The cast routes the typed entity into the non-generic path shared with
            // IDataChannel.ExistsInDb2.
            return ExistsInDb((IDataEntity)dataEntity);
        }

        /// <summary>
        /// 检查指定数据实体<see cref="IDataEntity"/>是否已存在于数据库中。
        /// </summary>
        /// <param name="dataEntity">指定的t数据实体</param>
        /// <returns>true - 数据实体已存在于数据库中</returns>
        private bool ExistsInDb(IDataEntity dataEntity)
        {
            // Requires the inner accessor to also implement IDataChannel; otherwise the cast
            // throws InvalidCastException, as in every method below that makes this cast.
            dataEntity.Exists
                = ((IDataChannel)_ormAccessor).ExistsInDb2(dataEntity);
            return dataEntity.Exists;
        }
        #endregion

        #region Read<T>(DataEntity<T> dataEntity)
        public T Read<T>(DataEntity<T> dataEntity) where T : class,IDataEntity,new()
        {
            IDataEntity result = Read((IDataEntity)dataEntity);
            // A null remote result casts to null because T is a reference type; a non-null result
            // is the remote object, not the argument.
            return (T)result;
        }

        /// <summary>
        /// 读取当前数据实体s来自数据库的最新版本并装载（try to fetch the latest data entity
        /// from database and load）。
        /// </summary>
        /// <param name="dataEntity">指定的数据实体s</param>
        private IDataEntity Read(IDataEntity dataEntity)
        {
            // Same pattern as Query above: clear Exists, copy columns only when the remote result
            // exists, then mark the argument Synchronized.
            dataEntity.Exists = false;
            IDataEntity result = ((IDataChannel)_ormAccessor).Read2(dataEntity);
            if (result == null || !result.Exists)
            {
                return result;
            }
            result.GetColumns();
            foreach (Column col in result.GetColumns())
            {
                dataEntity[col.Name] = result[col.Name];
            }
            dataEntity.Exists = result.Exists;
            // Uses SetState on IDataEntity, where the IEntity methods above assign State.
            dataEntity.SetState(EntityState.Synchronized);
            return result;
        }
        #endregion

        #region Insert<T>(DataEntity<T> dataEntity)
        public void Insert<T>(DataEntity<T> dataEntity) where T : class,IDataEntity,new()
        {
            Insert((IDataEntity)dataEntity);
        }

        /// <summary>
        /// 将当前数据实体<see cref="IDataEntity"/>插入数据库中（insert the current
        /// data entity into the database）。
        /// </summary>
        private void Insert(IDataEntity dataEntity)
        {
            ((IDataChannel)_ormAccessor).Insert2(dataEntity);
            // Marked Synchronized only after Insert2 returns without throwing.
            dataEntity.SetState(EntityState.Synchronized);
        }
        #endregion

        #region Update<T>(DataEntity<T> dataEntity)
        public int Update<T>(DataEntity<T> dataEntity) where T : class,IDataEntity,new()
        {
            return Update((IDataEntity)dataEntity);
        }

        /// <summary>
        /// 将当前数据实体s数据更新到数据库中（update the data of the current data entity
        /// to the database）。
        /// </summary>
        private int Update(IDataEntity dataEntity)
        {
            // The int from Update2 is passed back unchanged after the entity is marked
            // Synchronized.
            int result = ((IDataChannel)_ormAccessor).Update2(dataEntity);
            dataEntity.SetState(EntityState.Synchronized);
            return result;
        }
        #endregion

        #region Save
        /// <summary>
        /// 保存当前数据实体s的数据到数据库中（save the data of the current data entity to the database）。
        /// </summary>
        private void Save(IDataEntity dataEntity)
        {
            ((IDataChannel)_ormAccessor).Save2(dataEntity);
            // This private method is reached only through IDataChannel.Save2; no public generic
            // Save exists in this class.
            dataEntity.SetState(EntityState.Synchronized);
        }
        #endregion

        #region Delete<T>(DataEntity<T> dataEntity)
        public int Delete<T>(DataEntity<T> dataEntity) where T : class,IDataEntity,new()
        {
            return Delete((IDataEntity)dataEntity);
        }

		/// <summary>
		/// 从数据库中删除作为当前数据实体s的数据（delete the data as the current data entity from
		/// the database）。
		/// </summary>
		private int Delete(IDataEntity dataEntity)
		{
            int result = ((IDataChannel)_ormAccessor).Delete2(dataEntity);
            // The entity is marked Synchronized after the delete, the same as after insert or
            // update.
            dataEntity.SetState(EntityState.Synchronized);
            return result;
        }
        #endregion

        #region public int Delete<T>()
        public int Delete<T>() where T : class,IDataEntity,new()
        {
            // Condition.Empty is forwarded as the condition for the delete.
            return Delete<T>(Condition.Empty);
        }
        #endregion

        #region Delete<T>(Condition condition)
        public int Delete<T>(Condition condition) where T : class,IDataEntity,new()
        {
            return Delete(typeof(T), condition);
        }

        private int Delete(Type type, Condition condition)
        {
            // The type is sent by name, not as a Type. For example, a type Shop.Order whose
            // GetAssemblyName returns Shop is sent as "[Shop.Order,Shop]".
            return ((IDataChannel)_ormAccessor).Delete2(string.Format("[{0},{1}]", type.FullName, type.GetAssemblyName()), condition);
        }
        #endregion

        #region public int Update<T>(Dictionary<string, object> colValues, Condition condition)
        public int Update<T>(Dictionary<string, object> colValues, Condition condition) where T : class, IDataEntity,new()
        {
            return Update(typeof(T), colValues, condition);
        }

        private int Update(Type type, Dictionary<string, object> colValues, Condition condition)
        {
            // Builds the same "[FullName,AssemblyName]" type name as Delete and hands colValues
            // through as given.
            return ((IDataChannel)_ormAccessor).Update2(string.Format("[{0},{1}]", type.FullName, type.GetAssemblyName()), colValues, condition);
        }
        #endregion

        #region Select
        #region SelectAll
        public List<T> Select<T>() where T : class,IDataEntity,new()
        {
            // Chains to Select<T>(Condition.Empty), then to skip 0, count 0 and an empty property
            // list.
            return Select<T>(Condition.Empty);
        }
        #endregion

        #region Select
        public List<T> Select<T>(Condition condition) where T : class,IDataEntity,new()
        {
            return Select<T>(condition, 0, 0);
        }
        #endregion

        #region Select
        public List<T> Select<T>(Condition condition, List<string> propertys) where T : class, IDataEntity,new()
        {
            return Select<T>(condition, propertys, 0, 0);
        }
        #endregion

        #region Select
        public List<T> Select<T>(Condition condition, int skip, int count) where T : class, IDataEntity,new()
        {
            // An empty property list is passed rather than null.
            return Select<T>(condition, new List<string>(), skip, count);
        }
        #endregion

        #region Select
        public List<T> Select<T>(Condition condition, List<string> propertys, int skip, int count) where T : class,IDataEntity,new()
        {
            IList result = Select(typeof(T), condition, propertys, skip, count);
            // A direct cast, so the inner accessor must return an actual List<T>; any other IList
            // type throws InvalidCastException.
            return (List<T>)result;
        }

        private IList Select(Type type, Condition condition, List<string> propertys, int skip, int count)
        {
            return ((IDataChannel)_ormAccessor).Select2(string.Format("[{0},{1}]", type.FullName, type.GetAssemblyName()), condition, propertys, skip, count);
        }
        #endregion
		#endregion

        #region public int Count<T>()
        public int Count<T>() where T : class,IDataEntity,new()
        {
            // Passes a null condition, unlike Delete<T>() and Select<T>(), which pass
            // Condition.Empty.
            return Count<T>(null);
        }
        #endregion

        #region public int Count<T>(Condition condition)
        public int Count<T>(Condition condition) where T : class,IDataEntity,new()
        {
            return Count<T>(condition, new List<string>());
        }
        #endregion
        #region public int Count<T>(Condition condition, List<string> propertys)
        public int Count<T>(Condition condition, List<string> propertys) where T : class,IDataEntity,new()
        {
            return Count(typeof(T), condition, propertys);
        }

        private int Count(Type type, Condition condition, List<string> propertys)
        {
            // Type name is built the same way as in Select and Delete before calling Count2.
            return ((IDataChannel)_ormAccessor).Count2(string.Format("[{0},{1}]", type.FullName, type.GetAssemblyName()), condition, propertys);
        }
        #endregion
        #endregion

        #region IDataChannel 成员

        bool IDataChannel.ExistsInDb2(IDataEntity dataEntity)
        {
            // Entity-based channel calls reuse the private methods, so callers through the
            // interface also get Exists and state updated on their entity.
            return ExistsInDb(dataEntity);
        }

        IDataEntity IDataChannel.Read2(IDataEntity dataEntity)
        {
            return Read(dataEntity);
        }

        void IDataChannel.Insert2(IDataEntity dataEntity)
        {
            Insert(dataEntity);
        }

        int IDataChannel.Update2(IDataEntity dataEntity)
        {
            return Update(dataEntity);
        }

        void IDataChannel.Save2(IDataEntity dataEntity)
        {
            Save(dataEntity);
        }

        int IDataChannel.Delete2(IDataEntity dataEntity)
        {
            return Delete(dataEntity);
        }

        int IDataChannel.Delete2(string typeName, Condition condition)
        {
            // Type-name calls are forwarded as received, with no local bookkeeping.
            return ((IDataChannel)_ormAccessor).Delete2(typeName, condition);
        }

        int IDataChannel.Update2(string typeName, Dictionary<string, object> colValues, Condition condition)
        {
            return ((IDataChannel)_ormAccessor).Update2(typeName, colValues, condition);
        }


        IList IDataChannel.Select2(string typeName, Condition condition, List<string> propertys, int skip, int count)
        {
            return ((IDataChannel)_ormAccessor).Select2(typeName, condition, propertys, skip, count);
        }

        int IDataChannel.Count2(string typeName, Condition condition, List<string> propertys)
        {
            // Count2 through the channel is a plain pass-through to the inner accessor, like the
            // other type-name members.
            return ((IDataChannel)_ormAccessor).Count2(typeName, condition, propertys);
        }
        #endregion
    }
}
