/*
 * Tests OrmAccessor with two entity shapes: Order, a property-based DataEntity, and Person, a
 * dictionary-backed IEntity whose table type is People. The constructor empties both tables before
 * each test, so the same ids can be inserted again. The tests cover insert, read, update, delete,
 * counting, conditions, paging and column selection. They also check how the accessor sets each
 * entity's Exists and State flags and changes rows already loaded into a table object.
 */
using System.Collections.Generic;
using System.Linq;
using ZENSANIA.Data.ORM;
using ZENSANIA.Distributed;
using Xunit;

namespace ZENSANIA.Tests
{
    public class Order : DataEntity<Order>
    {
        public int Id { get; set; }

        public string Customer { get; set; }

        public string Kind { get; set; }
    }

    public class Person : IEntity
    {
        /// <summary>
        /// Holds column values by name; the indexer reads a missing name as null.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Person()
        {
        }

        /// <summary>
        /// Seeds Id and Name; passing a null name still stores an entry, which Query later
        /// overwrites.
        /// </summary>
        public Person(int id, string name)
        {
            values["Id"] = id;
            values["Name"] = name;
        }

        public string TableName => "people";

        public bool Exists { get; set; }

        public EntityState State { get; set; }

        /// <summary>
        /// Built anew on each read; Id is marked as the primary key, and Query and ExistsInDb find
        /// the row by it.
        /// </summary>
        public ColumnCollection Columns => new ColumnCollection { new Column { Name = "Id", IsPrimaryKey = true }, new Column { Name = "Name" } };

        public object this[string name]
        {
            get { return values.TryGetValue(name, out object value) ? value : null; }
            set { values[name] = value; }
        }

        public void SetValue(string name, object value)
        {
            this[name] = value;
        }
    }

    public class People : ITable
    {
        public string TableName => "people";

        public List<IEntity> Rows { get; } = new List<IEntity>();

        /// <summary>
        /// Returns no filter, so selects against this table match every row unless a condition is
        /// passed.
        /// </summary>
        public Condition CreateCondition() => Condition.Empty;
    }

    public class OrmTests
    {
        private readonly OrmAccessor orm = new OrmAccessor();

        public OrmTests()
        {
            TestServer.Start();
            // Deletes with no condition clear both tables.
            orm.Delete<Order>();
            orm.Delete(new People());
        }

        [Fact]
        public void OrmAccessorKeepsDataEntities()
        {
            var order = new Order { Id = 1, Customer = "ada" };
            orm.Insert(order);
            orm.Insert(new Order { Id = 2, Customer = "bob" });
            // Insert moves the entity to Synchronized.
            Assert.Equal(EntityState.Synchronized, order.State);
            Assert.True(orm.ExistsInDb(order));

            order.Customer = "cy";
            // Update returns the number of affected rows.
            Assert.Equal(1, orm.Update(order));
            var read = new Order { Id = 1 };
            // Read fills the instance it is given and returns it, so both the result and read show
            // the stored Customer and Exists becomes true.
            Assert.Equal("cy", orm.Read(read).Customer);
            Assert.Equal("cy", read.Customer);
            Assert.True(read.Exists);

            Assert.Equal(new[] { 1, 2 }, orm.Select<Order>().Select(o => o.Id));
            Assert.Equal(2, orm.Count<Order>());
            // An empty condition makes the dictionary update touch both rows, so it returns 2.
            Assert.Equal(2, orm.Update<Order>(new Dictionary<string, object> { { "Kind", "paid" } }, Condition.Empty));
            Assert.Equal("paid", orm.Read(new Order { Id = 2 }).Kind);

            Assert.Equal(1, orm.Delete(order));
            Assert.False(orm.ExistsInDb(order));
            // After order 1 is deleted, only order 2 is left, so deleting everything returns 1.
            Assert.Equal(1, orm.Delete<Order>(Condition.Empty));
            Assert.Equal(0, orm.Count<Order>());
        }

        [Fact]
        public void OrmAccessorKeepsEntitiesAndTables()
        {
            var ada = new Person(1, "ada");
            orm.Insert(ada);
            orm.Insert(new Person(2, "bob"));
            Assert.Equal(EntityState.Synchronized, ada.State);
            Assert.True(orm.ExistsInDb(ada));
            Assert.True(ada.Exists);

            ada["Name"] = "ann";
            orm.Update(ada);
            var query = new Person(1, null);
            orm.Query(query);
            Assert.Equal("ann", query["Name"]);
            Assert.True(query.Exists);

            var people = new People();
            // Select replaces people.Rows with the matching rows: only bob.
            orm.Select(people, new Condition().Add("Name", "bob"));
            Assert.Equal(2, Assert.Single(people.Rows)["Id"]);
            // With a ColumnCollection, each column's DefaultValue is the new value, and the
            // matching loaded row changes as well.
            orm.Update(people, new ColumnCollection { new Column { Name = "Name", DefaultValue = "bo" } }, new Condition().Add("Id", 2));
            Assert.Equal("bo", people.Rows[0]["Name"]);
            // Of the loaded rows, only those that the condition matches take the new values.
            orm.Select(people);
            // The reload puts both rows in people.Rows, and only id 2 matches the condition.
            orm.Update(people, new Dictionary<string, object> { { "Name", "b" } }, new Condition().Add("Id", 2));
            Assert.Equal(new object[] { "ann", "b" }, people.Rows.Select(p => p["Name"]));
            // Reloading shows the database holds the same values as the loaded rows.
            orm.Select(people);
            Assert.Equal(new object[] { "ann", "b" }, people.Rows.Select(p => p["Name"]));

            // A conditional delete also removes the matching row from people.Rows.
            orm.Delete(people, new Condition().Add("Id", 2));
            Assert.Equal(1, Assert.Single(people.Rows)["Id"]);
            // A fresh People confirms that the delete reached the database.
            Assert.Equal(1, Assert.Single(orm.Select(new People()).Rows)["Id"]);
            orm.Delete(ada);
            orm.Insert(new Person(3, "cy"));
            // people.Rows holds only ada, yet cy (id 3) is also gone afterwards: a delete with no
            // condition clears the whole table, not just the loaded rows.
            orm.Delete(people);
            Assert.Empty(orm.Select(people).Rows);
        }

        [Fact]
        public void ConditionsPagingAndPropertiesChooseTheRows()
        {
            // Inserts ids 1 to 5, with odd ids of Kind odd and even ids of Kind even.
            for (int i = 1; i <= 5; i++)
                orm.Insert(new Order { Id = i, Customer = "c" + i, Kind = i % 2 == 0 ? "even" : "odd" });

            Assert.Equal(new[] { 1, 3, 5 }, orm.Select<Order>(new Condition().Add("Kind", "odd")).Select(o => o.Id));
            // Conditions combine with AND: no row is both odd and id 2.
            Assert.Empty(orm.Select<Order>(new Condition().Add("Kind", "odd").Add("Id", 2)));
            // Skip 1 and take 2 over ids 1 to 5 gives 2 and 3.
            Assert.Equal(new[] { 2, 3 }, orm.Select<Order>(Condition.Empty, 1, 2).Select(o => o.Id));
            // Skip 3 with a count of 0 returns every remaining row, 4 and 5, so 0 means no limit.
            Assert.Equal(new[] { 4, 5 }, orm.Select<Order>(Condition.Empty, 3, 0).Select(o => o.Id));

            // Only the listed columns are loaded, so Customer keeps its default null.
            var partial = orm.Select<Order>(new Condition().Add("Id", 1), new List<string> { "Id", "Kind" }).Single();
            Assert.Equal("odd", partial.Kind);
            Assert.Null(partial.Customer);

            Assert.Equal(2, orm.Count<Order>(new Condition().Add("Kind", "even")));
            // Returns the three odd rows deleted: ids 1, 3 and 5.
            Assert.Equal(3, orm.Delete<Order>(new Condition().Add("Kind", "odd")));
            Assert.Equal(2, orm.Count<Order>());
        }

        [Fact]
        public void AMissingEntityIsNotFound()
        {
            // Id 99 is never inserted.
            var ghost = new Order { Id = 99 };
            Assert.False(orm.ExistsInDb(ghost));
            // A failed Read returns null and leaves Exists false and State New.
            Assert.Null(orm.Read(ghost));
            Assert.False(ghost.Exists);
            Assert.Equal(EntityState.New, ghost.State);
            // Update and Delete of a missing row affect nothing and return 0.
            Assert.Equal(0, orm.Update(ghost));
            Assert.Equal(0, orm.Delete(ghost));

            var nobody = new Person(99, null) { State = EntityState.New };
            // A failed Query likewise returns null and leaves the flags as they were.
            Assert.Null(orm.Query(nobody));
            Assert.False(nobody.Exists);
            Assert.Equal(EntityState.New, nobody.State);
        }
    }
}
