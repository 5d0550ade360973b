// Stand-in for SisoDb, the document store on SQL Server, which can't be had here: a database that
// opens sessions, and sessions that keep each document as JSON in a MariaDB table named after its
// type, created on first use. Queries load the documents and run their predicates in memory.
using System;
using System.Collections.Generic;
using MySqlConnector;
using Newtonsoft.Json;

namespace SisoDb
{
    public class SisoDatabase
    {
        private readonly string connectionString;

        public SisoDatabase(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public Session BeginSession() => new Session(connectionString);
    }

    /// <summary>Documents are keyed by their int property Id, given by Insert.</summary>
    public sealed class Session : IDisposable
    {
        private readonly MySqlConnection connection;
        private readonly HashSet<Type> tablesEnsured = new HashSet<Type>();

        internal Session(string connectionString)
        {
            connection = new MySqlConnection(connectionString);
            connection.Open();
        }

        /// <summary>Reads the documents while it is enumerated, so it must be read before Dispose.</summary>
        public IEnumerable<T> Query<T>()
        {
            using (var command = Command<T>("SELECT Id, Json FROM {0}"))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var document = JsonConvert.DeserializeObject<T>(reader.GetString(1));
                    SetId(document, reader.GetInt32(0));
                    yield return document;
                }
            }
        }

        public void Insert<T>(T document)
        {
            using (var command = Command<T>("INSERT INTO {0} (Json) VALUES (@json)", document))
            {
                command.ExecuteNonQuery();
                SetId(document, (int)command.LastInsertedId);
            }
        }

        public void Update<T>(T document)
        {
            using (var command = Command<T>("UPDATE {0} SET Json = @json WHERE Id = @id", document, typeof(T).GetProperty("Id").GetValue(document)))
                command.ExecuteNonQuery();
        }

        public void DeleteById<T>(object id)
        {
            using (var command = Command<T>("DELETE FROM {0} WHERE Id = @id", id: id))
                command.ExecuteNonQuery();
        }

        private MySqlCommand Command<T>(string sql, object document = null, object id = null)
        {
            string table = "`" + typeof(T).Name + "`";
            if (tablesEnsured.Add(typeof(T)))
                using (var create = new MySqlCommand("CREATE TABLE IF NOT EXISTS " + table + " (Id INT AUTO_INCREMENT PRIMARY KEY, Json LONGTEXT NOT NULL)", connection))
                    create.ExecuteNonQuery();

            var command = new MySqlCommand(string.Format(sql, table), connection);
            command.Parameters.AddWithValue("@json", JsonConvert.SerializeObject(document));
            command.Parameters.AddWithValue("@id", id);
            return command;
        }

        private static void SetId<T>(T document, int id) => typeof(T).GetProperty("Id").SetValue(document, id);

        public void Dispose() => connection.Dispose();
    }
}
