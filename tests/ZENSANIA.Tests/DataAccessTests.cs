/*
 * Exercises DataAccessor against the test server: each test first starts the server, then Fill
 * rebuilds a two-row table through a chosen bridger. The tests check the shape of every query
 * result, how provider errors reach the caller, how Language is resolved and cached, and that
 * transactions and data-reader delegates are refused with fixed messages. Passing a null bridger
 * makes the SQL reach the Sqlite provider directly, as the exception test shows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using ZENSANIA.Data.Access;
using ZENSANIA.Data.Linq;
using ZENSANIA.Distributed;
using ZENSANIA.Services;
using Xunit;

namespace ZENSANIA.Tests
{
    public class DataAccessTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; the server
        /// itself is created only once through TestServer's Lazy.
        /// </summary>
        public DataAccessTests()
        {
            TestServer.Start();
        }

        /// <summary>
        /// Drops and recreates the table so every test starts from exactly two rows; INTEGER
        /// PRIMARY KEY numbers them in insert order, so ada gets id 1 and bob id 2, which later
        /// asserts rely on.
        /// </summary>
        private static DataAccessor Fill(IServiceBridger bridger, string table)
        {
            var accessor = new DataAccessor { ServiceBridger = bridger };
            accessor.Execute("DROP TABLE IF EXISTS " + table);
            accessor.Execute("CREATE TABLE " + table + " (id INTEGER PRIMARY KEY, name TEXT)");
            foreach (var name in new[] { "ada", "bob" })
                accessor.Execute("INSERT INTO " + table + " (name) VALUES (@name)", new ParameterCollection { { "@name", name } });
            return accessor;
        }

        [Fact]
        public void DataAccessorRunsSqlOnTheServer()
        {
            var accessor = Fill(new SocketBridger { Url = TestServer.SocketUrl }, "people");

            // COUNT(*) comes back as a long, so the expected value must be 2L; a boxed int 2 would
            // not be equal.
            Assert.Equal(2L, accessor.QueryScalar("SELECT COUNT(*) FROM people"));
            // Id 2 is bob because of the insert order in Fill; the value is bound through the
            // parameter rather than spliced into the SQL.
            Assert.Equal("bob", accessor.QueryScalar("SELECT name FROM people WHERE id = @id", new ParameterCollection { { "@id", 2 } }));
            Assert.Equal(2, accessor.QueryDataTable("SELECT * FROM people").Rows.Count);
            Assert.Equal("ada", accessor.QueryDataSet("SELECT name FROM people ORDER BY id").Tables[0].Rows[0][0]);
        }

        [Fact]
        public void EachResultTypeHoldsWhatTheQueryReturned()
        {
            var accessor = Fill(null, "results");

            // QueryDictionary maps the first row's column names to its values, with the id as a
            // long.
            Assert.Equal(new Dictionary<string, object> { { "id", 1L }, { "name", "ada" } }, accessor.QueryDictionary("SELECT id, name FROM results ORDER BY id"));
            // When no row matches, the result is null rather than an empty dictionary.
            Assert.Null(accessor.QueryDictionary("SELECT id FROM results WHERE id = 3"));
            Assert.Equal(new object[] { "ada", "bob" }, accessor.QueryList("SELECT name FROM results ORDER BY id"));

            var matrix = accessor.QueryMatrix("SELECT id, name FROM results ORDER BY id");
            Assert.Equal(new[] { "id", "name" }, matrix.Columns);
            // Rows[1] is the second row of the ORDER BY id result, so it holds id 2 and bob.
            Assert.Equal(new object[] { 2L, "bob" }, matrix.Rows[1]);

            var schema = accessor.QuerySchema("SELECT id, name FROM results");
            Assert.Equal(new[] { "id", "name" }, schema.Columns);
            // The schema reports the INTEGER column as long and the TEXT column as string.
            Assert.Equal(new[] { typeof(long), typeof(string) }, schema.Types);

            using (var reader = accessor.QueryDataReader("SELECT name FROM results ORDER BY id"))
            {
                Assert.True(reader.Read());
                Assert.Equal("ada", reader.GetString(0));
            }
        }

        [Fact]
        public void AnSqlErrorReachesTheCallerAsTheProvidersOwnException()
        {
            var accessor = new DataAccessor { ServiceBridger = null };

            // ThrowsAny also accepts subclasses, and the provider's type is then checked by its
            // full name.
            var error = Assert.ThrowsAny<Exception>(() => accessor.Execute("SELECT * FROM no_such_table"));
            Assert.Equal("Mono.Data.Sqlite.SqliteException", error.GetType().FullName);
        }

        /// <summary>
        /// Answers every call with one text, as a server that names a query language type would.
        /// </summary>
        private class NamingBridger : IServiceBridger
        {
            /// <summary>
            /// Returned as the result of every call, whatever method or arguments are passed.
            /// </summary>
            public string Name;

            public object InvokeMethod(Type serviceType, MethodBase method, object[] args)
            {
                return Name;
            }
        }

        [Fact]
        public void LanguageIsTheServersTypeOnceResolvedElseANewTSqlLanguage()
        {
            var resolved = new DataAccessor { ServiceBridger = null };
            Assert.IsType<TSqlLanguage>(resolved.Language);
            // With no bridger, the same instance comes back on each read, so the resolved language
            // is cached.
            Assert.Same(resolved.Language, resolved.Language);

            var unknown = new DataAccessor { ServiceBridger = new NamingBridger { Name = "[No.Such.Language,ZENSANIA]" } };
            Assert.IsType<TSqlLanguage>(unknown.Language);
            // A name that resolves to no type yields a fresh TSqlLanguage on each read, so nothing
            // is cached.
            Assert.NotSame(unknown.Language, unknown.Language);
        }

        [Fact]
        public void TransactionsAndReaderDelegatesAreRefused()
        {
            var accessor = new DataAccessor { ServiceBridger = null };
            string transactions = "Transactions do not cross to the remote data accessor.";
            string readers = "A data reader handler cannot run through the remote data accessor.";

            // Assert.Throws needs the exact type: both TransactionExecute overloads throw
            // InvalidOperationException, while CreateTransaction and both DelegateQuery forms
            // throw plain Exception.
            Assert.Equal(transactions, Assert.Throws<InvalidOperationException>(() => accessor.TransactionExecute((Action<IDataAccessor>)(a => { }))).Message);
            Assert.Equal(transactions, Assert.Throws<InvalidOperationException>(() => accessor.TransactionExecute((TransactionHandler)(a => { }))).Message);
            Assert.Equal(transactions, Assert.Throws<Exception>(() => accessor.CreateTransaction()).Message);
            Assert.Equal(readers, Assert.Throws<Exception>(() => accessor.DelegateQuery((DataReaderHandler)(r => { }), "SELECT 1")).Message);
            Assert.Equal(readers, Assert.Throws<Exception>(() => accessor.DelegateQuery((Action<IDataReader>)(r => { }), "SELECT 1", CommandType.Text, null)).Message);
        }
    }
}
