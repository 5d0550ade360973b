using System;
using MySqlConnector;
using Xunit;

// The tests share one database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlvaBex.Tests
{
    /// <summary>Empties the database of ALVABEX_DB before each test.</summary>
    public abstract class BaseDados
    {
        protected BaseDados()
        {
            Exec("DROP TABLE IF EXISTS Candidatura; DELETE FROM IdentAluno; DELETE FROM EscolasAgrupamento; DELETE FROM Escolas_Misi;"
                + " DELETE FROM EscolasPrivado_Misi; DELETE FROM Turma; DELETE FROM Matricula");
        }

        /// <summary>Runs the SQL with the values as @p0, @p1...; returns the new row's key.</summary>
        protected static int Exec(string sql, params object[] values)
        {
            using (var connection = new MySqlConnection(Environment.GetEnvironmentVariable("ALVABEX_DB")))
            using (var command = new MySqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
                return (int)command.LastInsertedId;
            }
        }
    }
}
