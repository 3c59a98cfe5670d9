using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZENSANIA.Data.Access;

namespace ZENSANIA.Data.ORM
{
    public abstract class OrmEnvironment
    {
        public abstract IDataAccessor DataAccessor { get; set; }
    }

    public enum EntityState
    {
        New,
        Synchronized
    }

    [Serializable]
    public class Column
    {
        public string Name { get; set; }

        public object DefaultValue { get; set; }

        public bool IsPrimaryKey { get; set; }
    }

    [Serializable]
    public class ColumnCollection : List<Column>
    {
    }

    /// <summary>
    /// Terms of the form column = value, which must all hold; with none, every row holds it.
    /// </summary>
    [Serializable]
    public class Condition
    {
        private readonly Dictionary<string, object> terms = new Dictionary<string, object>();

        public static Condition Empty
        {
            get { return new Condition(); }
        }

        public Condition Add(string column, object value)
        {
            terms[column] = value;
            return this;
        }

        public bool IsMatch(Func<string, object> valueOf)
        {
            return terms.All(term => Equals(valueOf(term.Key), term.Value));
        }

        /// <summary>
        /// No condition holds for every row.
        /// </summary>
        public static bool Holds(Condition condition, Func<string, object> valueOf)
        {
            return condition == null || condition.IsMatch(valueOf);
        }
    }

    /// <summary>
    /// A caller's entity class; its key columns are those marked IsPrimaryKey.
    /// </summary>
    public interface IEntity
    {
        string TableName { get; }

        bool Exists { get; set; }

        EntityState State { get; set; }

        ColumnCollection Columns { get; }

        object this[string name] { get; set; }

        void SetValue(string name, object value);
    }

    /// <summary>
    /// A caller's table class: the entities of one table.
    /// </summary>
    public interface ITable
    {
        string TableName { get; }

        List<IEntity> Rows { get; }

        Condition CreateCondition();
    }

    public interface IDataEntity
    {
        bool Exists { get; set; }

        object this[string name] { get; set; }

        ColumnCollection GetColumns();

        void SetState(EntityState state);
    }

    /// <summary>
    /// An entity whose columns are T's own public properties; the first is the key.
    /// </summary>
    [Serializable]
    public abstract class DataEntity<T> : IDataEntity where T : class, IDataEntity, new()
    {
        public bool Exists { get; set; }

        public EntityState State { get; private set; }

        public object this[string name]
        {
            get { return typeof(T).GetProperty(name).GetValue(this, null); }
            set { typeof(T).GetProperty(name).SetValue(this, value, null); }
        }

        public ColumnCollection GetColumns()
        {
            ColumnCollection columns = new ColumnCollection();
            foreach (PropertyInfo property in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                columns.Add(new Column { Name = property.Name, IsPrimaryKey = columns.Count == 0 });
            return columns;
        }

        public void SetState(EntityState state)
        {
            State = state;
        }
    }

    public interface IOrmAccessor
    {
        bool ExistsInDb(IEntity dataEntity);

        IEntity Query(IEntity dataEntity);

        void Insert(IEntity dataEntity);

        void Update(IEntity dataEntity);

        void Delete(IEntity dataEntity);

        ITable Select(ITable table, Condition condition);

        void Update(ITable table, IDictionary<string, object> colValues, Condition condition);

        void Delete(ITable table, Condition condition);
    }

    /// <summary>
    /// Calls on IDataEntity classes; typeName names the class as "[FullName,AssemblyName]".
    /// </summary>
    public interface IDataChannel
    {
        bool ExistsInDb2(IDataEntity dataEntity);

        IDataEntity Read2(IDataEntity dataEntity);

        void Insert2(IDataEntity dataEntity);

        int Update2(IDataEntity dataEntity);

        void Save2(IDataEntity dataEntity);

        int Delete2(IDataEntity dataEntity);

        int Delete2(string typeName, Condition condition);

        int Update2(string typeName, Dictionary<string, object> colValues, Condition condition);

        /// <summary>
        /// A List of the named class; skip rows, then count of them (all when count is 0), with
        /// only the named properties loaded when propertys names any.
        /// </summary>
        IList Select2(string typeName, Condition condition, List<string> propertys, int skip, int count);

        int Count2(string typeName, Condition condition, List<string> propertys);
    }
}
