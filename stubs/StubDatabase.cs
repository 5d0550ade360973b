// Stand-in support: the one MariaDB database that every named database of the code
// (SisoDbCandidaturas, DALIDENT, DALMISI, DALENSINOBASICO) stands for here. The
// connection string comes from the environment variable ALVABEX_DB.
using System;
using System.Data;
using MySqlConnector;

internal static class StubDatabase
{
    internal static MySqlConnection Open()
    {
        var connection = new MySqlConnection(Environment.GetEnvironmentVariable("ALVABEX_DB"));
        connection.Open();
        return connection;
    }

    internal static DataSet Fill(string sql, params object[] values)
    {
        using (var connection = Open())
        using (var command = new MySqlCommand(sql, connection))
        {
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);

            var dataSet = new DataSet();
            new MySqlDataAdapter(command).Fill(dataSet);
            return dataSet;
        }
    }
}
