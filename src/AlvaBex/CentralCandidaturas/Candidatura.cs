using System;
using System.Collections.Generic;

namespace AlvaBex.CentralCandidaturas
{
    /// <summary>
    /// An application as kept in the document store; Id is the store's key, 0 until it is stored.
    /// </summary>
    public class Candidatura
    {
        public int Id { get; set; }

        public int AnoLetivo { get; set; }

        public int CodAno { get; set; }

        public int PKAluno { get; set; }

        public int Processo { get; set; }

        public string numeroDeIdentificacao { get; set; }

        public string NomeAluno { get; set; }

        public string CodigoInterno { get; set; }

        public int CodEscolaAtual { get; set; }

        public int CodAgrupamentoAtual { get; set; }

        public string CodigoPostalResidenciaEncEduc { get; set; }

        public string CodInfluenciaMoradaResidenciaEncEduc { get; set; }

        public bool ImportadaDoPortal { get; set; }

        public int idMatriculaDoPortal { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime UpdatedOn { get; set; }

        public List<CandidaturaLinha> Linhas { get; set; } = new List<CandidaturaLinha>();

        public bool isNew()
        {
            return Id == 0;
        }
    }

    /// <summary>
    /// One preference line of an application: the year, the course and the school asked for.
    /// </summary>
    public class CandidaturaLinha
    {
        public int Ano { get; set; }

        public int CodigoCurso { get; set; }

        public int CodigoEscola { get; set; }
    }
}
