using System;
using SisoDb;

namespace AlvaBex.CentralCandidaturas
{
    /// <summary>
    /// Holds the SisoDbCandidaturas document store; its connection string is the setting ALVABEX_DB.
    /// </summary>
    public static class DB
    {
        private static readonly SisoDatabase SisoDbCandidaturas = new SisoDatabase(Environment.GetEnvironmentVariable("ALVABEX_DB"));

        public static Session GetSession()
        {
            return SisoDbCandidaturas.BeginSession();
        }
    }
}
