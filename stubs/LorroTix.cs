// Stand-in for the generated data layers LorroTix.DALIDENT, LorroTix.DALMISI and
// LorroTix.DALENSINOBASICO, which can't be had here: each a DB entry point and the tables this
// library names, with only the columns it names, on the tables that stubs/schema.sql creates.
using SubSonic;

namespace LorroTix.DALIDENT
{
    public static class DB
    {
        public static Select Select(params string[] columns) => new Select(columns);
    }

    public class IdentAluno : ActiveRecord
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("IdentAluno");

        public static class Columns
        {
            public const string Pk_IdentAluno = "Pk_IdentAluno";
            public const string NumeroProcesso = "NumeroProcesso";
            public const string NFiscal = "NFiscal";
            public const string OutroDocIdent = "OutroDocIdent";
        }

        public IdentAluno(string columnName, object columnValue) : base(Schema, columnName, columnValue) { }

        public int Pk_IdentAluno => GetColumnValue<int>(Columns.Pk_IdentAluno);
    }

    public class EscolasAgrupamento : ActiveRecord
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("EscolasAgrupamento");

        public static class Columns
        {
            public const string CodigoEscolaMISI = "CodigoEscolaMISI";
            public const string Activa = "Activa";
        }

        public string CodigoEscolaMISI => GetColumnValue<string>(Columns.CodigoEscolaMISI);
    }

    public class EscolasAgrupamentoCollection : RecordList<EscolasAgrupamento> { }
}

namespace LorroTix.DALMISI
{
    public static class DB
    {
        public static Select Select(params string[] columns) => new Select(columns);
    }

    public class Escolas_Misi : ActiveRecord
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("Escolas_Misi");

        public static class Columns
        {
            public const string Cod_Escola = "Cod_Escola";
            public const string Agrup_Id = "Agrup_Id";
            public const string Freguesia = "Freguesia";
        }

        public int Cod_Escola => GetColumnValue<int>(Columns.Cod_Escola);

        public int Agrup_Id => GetColumnValue<int>(Columns.Agrup_Id);

        public string Freguesia => GetColumnValue<string>(Columns.Freguesia);
    }

    public class Escolas_MisiCollection : RecordList<Escolas_Misi> { }

    public class EscolasPrivado_Misi : ActiveRecord
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("EscolasPrivado_Misi");

        public static class Columns
        {
            public const string Codigo = "Codigo";
        }

        public string Codigo => GetColumnValue<string>(Columns.Codigo);
    }

    public class EscolasPrivado_MisiCollection : RecordList<EscolasPrivado_Misi> { }
}

namespace LorroTix.DALENSINOBASICO
{
    public static class DB
    {
        public static Select Select(params string[] columns) => new Select(columns);
    }

    public static class Turma
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("Turma");

        public static readonly TableSchema.TableColumn Pk_TurmaColumn = new TableSchema.TableColumn(Schema, "Pk_Turma");

        public static class Columns
        {
            public const string Fk_Escola = "Fk_Escola";
            public const string AnoLectivo = "AnoLectivo";
        }
    }

    public static class Matricula
    {
        public static readonly TableSchema.Table Schema = new TableSchema.Table("Matricula");

        public static readonly TableSchema.TableColumn Fk_TurmaColumn = new TableSchema.TableColumn(Schema, Columns.Fk_Turma);

        public static class Columns
        {
            public const string Pk_Matricula = "Pk_Matricula";
            public const string Fk_Aluno = "Fk_Aluno";
            public const string Fk_Turma = "Fk_Turma";
            public const string Fk_SituacaoDaMatricula = "Fk_SituacaoDaMatricula";
        }
    }
}
