// AppServer's ORM engine: a stand-in for the framework server's ORM, keeping rows in memory, by
// table name for IEntity classes and by entity type for IDataEntity classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ZENSANIA;
using ZENSANIA.Data.ORM;
using ZENSANIA.Objects;

namespace AppServer
{
    public class MemoryOrm : IOrmAccessor, IDataChannel
    {
        private class Row
        {
            public Type Type;
            public Dictionary<string, object> Values;
        }

        /// <summary>
        /// What the engine needs of an entity of either kind.
        /// </summary>
        private class Entity
        {
            public string Table;
            public ColumnCollection Columns;
            public Func<string, object> Get;

            /// <summary>
            /// Whether the row has the entity's key: the values of its IsPrimaryKey columns.
            /// </summary>
            public bool HasKeyOf(Row row)
            {
                return Columns.Where(c => c.IsPrimaryKey).All(c => Equals(row.Values[c.Name], Get(c.Name)));
            }
        }

        private readonly Dictionary<string, List<Row>> tables = new Dictionary<string, List<Row>>();

        /// <summary>
        /// The "[FullName,AssemblyName]" name of a type, as the library sends it.
        /// </summary>
        internal static string TypeName(Type type)
        {
            return string.Format("[{0},{1}]", type.FullName, type.GetAssemblyName());
        }

        private static Entity Of(IEntity entity)
        {
            return new Entity { Table = entity.TableName, Columns = entity.Columns, Get = name => entity[name] };
        }

        private static Entity Of(IDataEntity entity)
        {
            return new Entity { Table = TypeName(entity.GetType()), Columns = entity.GetColumns(), Get = name => entity[name] };
        }

        private List<Row> Rows(string table)
        {
            List<Row> rows;
            if (!tables.TryGetValue(table, out rows))
                tables[table] = rows = new List<Row>();
            return rows;
        }

        private List<Row> Matching(string table, Condition condition)
        {
            return Rows(table).Where(row => Holds(condition, row)).ToList();
        }

        private static bool Holds(Condition condition, Row row)
        {
            return Condition.Holds(condition, name => row.Values[name]);
        }

        private Row Find(Entity entity)
        {
            return Rows(entity.Table).FirstOrDefault(entity.HasKeyOf);
        }

        /// <summary>
        /// A new entity of the row's class, with the named properties, or all when none are named.
        /// </summary>
        private static object Load(Row row, List<string> propertys)
        {
            if (row == null)
                return null;
            object entity = Activator.CreateInstance(row.Type);
            IEntity plain = entity as IEntity;
            IDataEntity data = entity as IDataEntity;
            foreach (KeyValuePair<string, object> value in row.Values.Where(v => propertys == null || propertys.Count == 0 || propertys.Contains(v.Key)))
            {
                if (plain != null)
                    plain[value.Key] = value.Value;
                else
                    data[value.Key] = value.Value;
            }
            if (plain != null)
                plain.Exists = true;
            else
                data.Exists = true;
            return entity;
        }

        private void Add(object source, Entity entity)
        {
            Rows(entity.Table).Add(new Row { Type = source.GetType(), Values = entity.Columns.ToDictionary(c => c.Name, c => entity.Get(c.Name)) });
        }

        private int Change(Entity entity)
        {
            Row row = Find(entity);
            if (row == null)
                return 0;
            foreach (Column column in entity.Columns)
                row.Values[column.Name] = entity.Get(column.Name);
            return 1;
        }

        private static int Change(List<Row> rows, IDictionary<string, object> colValues)
        {
            foreach (Row row in rows)
                foreach (KeyValuePair<string, object> value in colValues)
                    row.Values[value.Key] = value.Value;
            return rows.Count;
        }

        private int Remove(Entity entity)
        {
            return Rows(entity.Table).RemoveAll(entity.HasKeyOf);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ExistsInDb(IEntity dataEntity)
        {
            return Find(Of(dataEntity)) != null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IEntity Query(IEntity dataEntity)
        {
            return (IEntity)Load(Find(Of(dataEntity)), null);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Insert(IEntity dataEntity)
        {
            Add(dataEntity, Of(dataEntity));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Update(IEntity dataEntity)
        {
            Change(Of(dataEntity));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Delete(IEntity dataEntity)
        {
            Remove(Of(dataEntity));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public ITable Select(ITable table, Condition condition)
        {
            ITable result = (ITable)Activator.CreateInstance(table.GetType());
            result.Rows.AddRange(Matching(table.TableName, condition).Select(row => (IEntity)Load(row, null)));
            return result;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Update(ITable table, IDictionary<string, object> colValues, Condition condition)
        {
            Change(Matching(table.TableName, condition), colValues);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Delete(ITable table, Condition condition)
        {
            Rows(table.TableName).RemoveAll(row => Holds(condition, row));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool ExistsInDb2(IDataEntity dataEntity)
        {
            return Find(Of(dataEntity)) != null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IDataEntity Read2(IDataEntity dataEntity)
        {
            return (IDataEntity)Load(Find(Of(dataEntity)), null);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Insert2(IDataEntity dataEntity)
        {
            Add(dataEntity, Of(dataEntity));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int Update2(IDataEntity dataEntity)
        {
            return Change(Of(dataEntity));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Save2(IDataEntity dataEntity)
        {
            Entity entity = Of(dataEntity);
            if (Change(entity) == 0)
                Add(dataEntity, entity);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int Delete2(IDataEntity dataEntity)
        {
            return Remove(Of(dataEntity));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int Delete2(string typeName, Condition condition)
        {
            return Rows(typeName).RemoveAll(row => Holds(condition, row));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int Update2(string typeName, Dictionary<string, object> colValues, Condition condition)
        {
            return Change(Matching(typeName, condition), colValues);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public IList Select2(string typeName, Condition condition, List<string> propertys, int skip, int count)
        {
            IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ClassProvider.GetType(typeName)));
            IEnumerable<Row> rows = Matching(typeName, condition).Skip(skip);
            foreach (Row row in count > 0 ? rows.Take(count) : rows)
                list.Add(Load(row, propertys));
            return list;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public int Count2(string typeName, Condition condition, List<string> propertys)
        {
            return Matching(typeName, condition).Count;
        }
    }
}
