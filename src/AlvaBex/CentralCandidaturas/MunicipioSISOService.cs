/*
 * Manages Candidatura documents and resolves student, enrolment and school data for them from
 * relational tables. The document methods each open their own session through DB.GetSession and
 * release it in a using block or a finally clause. Query results are copied into lists before the
 * session closes. Duplicate detection, grouping and the course-line checks run in memory over
 * those lists. Save is the single write path: it stamps CreatedOn and UpdatedOn before inserting
 * or updating, and LimparAgrupamentosDasCandidaturasImportadas and RecuperaCandidaturasNoLimbo
 * both call it. The internal helpers query the IdentAluno, Matricula and school tables directly
 * and return 0, an empty string or a fixed label when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LorroTix.DALENSINOBASICO;
using SisoDb;
using MilaLia.Core.Extensions;
using MilaLia.Core.Extensions.Collections;
using LorroTix.DALIDENT;
using SubSonic;
using LorroTix.DALMISI;


namespace AlvaBex.CentralCandidaturas
{
    /// <summary>
    /// The class declares no fields, so every call reads the stores afresh. Every member except
    /// PreRenovacao is static, so callers never need an instance.
    /// </summary>
    public class MunicipioSISOService
    {
        /// <summary>
        /// Returns an IdentAluno key found by bi, or by nif when bi yields no loaded record. The
        /// result is 0 only when neither path sets a key. bi must not be null, because its letters
        /// and length are read unconditionally.
        /// </summary>
        internal static int TryToLoadAluno(string nif, string bi)
        {
            int pkAluno = 0;

            // Counts letters anywhere in bi, not only at the end. For example, "12345678X0Y1" has
            // two letters, X and Y.
            int count = bi.Count(c => Char.IsLetter(c));

            // Only the 12-character form with exactly two letters is searched by prefix. Any other
            // bi goes straight to the exact lookup below.
            if (bi.Length == 12 && count == 2)
            {
                // bi is shortened here whether or not the prefix query then matches, so the exact
                // OutroDocIdent lookup below also receives the 8-character value. For example,
                // "12345678X0Y1" becomes "12345678".
                bi = bi.Substring(0, 8);

                // Searches with LIKE on the first 8 characters followed by a wildcard. Several
                // students can match; only the first returned row is used.
                var query_BI = LorroTix.DALIDENT.DB.Select()
                    .From(IdentAluno.Schema)
                    .Where(IdentAluno.Columns.OutroDocIdent).Like(bi + "%");

                var dt_BI = query_BI.ExecuteDataSet().Tables[0];

                if (dt_BI.Rows.Count > 0) //existe 
                    pkAluno = (int)dt_BI.Rows[0][IdentAluno.Columns.Pk_IdentAluno];

            }

            // aluno stays null when the prefix query above already set pkAluno, because the exact
            // lookup is then skipped.
            IdentAluno aluno = null;

            // Loads the record whose OutroDocIdent equals bi exactly. IsNew on the result is the
            // signal that nothing was loaded.
            if (pkAluno == 0)
                aluno = new IdentAluno(IdentAluno.Columns.OutroDocIdent, bi);

            // The nif lookup is reached when no record object exists or the loaded one is new.
            // This includes the case where only the prefix query succeeded. A blank or whitespace
            // nif skips it.
            if (aluno == null || aluno.IsNew)

                if (!string.IsNullOrWhiteSpace(nif))
                    aluno = new IdentAluno(IdentAluno.Columns.NFiscal, nif);

            // The key comes from whichever IdentAluno object was created last. A nif lookup made
            // after a prefix match therefore supplies the returned value in place of the earlier
            // one.
            if (aluno != null)
                pkAluno = aluno.Pk_IdentAluno;

            return pkAluno;
        }

        /// <summary>
        /// Returns the NumeroProcesso stored for the given IdentAluno key, or 0 when no row has
        /// that key.
        /// </summary>
        internal static int RetornaNrProcesso(int pkAluno)
        {
            int nrProcesso = 0;

            var query = LorroTix.DALIDENT.DB.Select()
                        .From(IdentAluno.Schema)
                        .Where(IdentAluno.Columns.Pk_IdentAluno).IsEqualTo(pkAluno);

            var dt = query.ExecuteDataSet().Tables[0];

            // The row count is at most one here, since the query filters on the primary key
            // column.
            if (dt.Rows.Count > 0) //é um aluno na base de dados
                nrProcesso = (int)dt.Rows[0][IdentAluno.Columns.NumeroProcesso];

            return nrProcesso;


        }


        /// <summary>
        /// Resets CodAgrupamentoAtual to 0 on portal-imported candidaturas created at or before a
        /// fixed cutoff. Each changed record is written through Save, which opens its own session
        /// and refreshes UpdatedOn. The method returns true on every path that does not throw.
        /// </summary>
        public static bool LimparAgrupamentosDasCandidaturasImportadas()
        {
            using (var session = DB.GetSession())
            {
                // Fixed cutoff moment. Imported records created after it keep their current
                // agrupamento.
                DateTime strategyImport = new DateTime(2016, 6, 24, 15, 0, 0);

                // The database filter keeps only imported records that still have a non-zero
                // agrupamento. The date test runs afterwards in memory.
                var registos = session.Query<Candidatura>().Where(c => c.ImportadaDoPortal && c.CodAgrupamentoAtual != 0).ToList();

                foreach (Candidatura candidatura in registos)
                {
                    // The comparison is inclusive, so a record created exactly at the cutoff is
                    // also reset.
                    if (candidatura.CreatedOn <= strategyImport)
                    {
                        candidatura.CodAgrupamentoAtual = 0;
                        Save(candidatura);
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Builds a new list on each call that pairs each CodAno value with its label. The codes
        /// jump from 2 to 5, and CursosPorAno maps these same codes to courses.
        /// </summary>
        public static List<Tuple<int, string>> AnosCurriculares()
        {
            return new List<Tuple<int, string>> 
            { 
                Tuple.Create<int,string>(1,"Ensino Pré-Escolar, inscrição"),
                Tuple.Create<int,string>(2,"Ensino Pré-Escolar, renovação"),
                Tuple.Create<int,string>(5, "1.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(6, "2.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(7, "3.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(8, "4.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(9, "5.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(10, "6.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(11, "7.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(12, "8.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(13, "9.º Ano, Ensino Básico"),
                Tuple.Create<int,string>(14, "10.º Ano, Ensino Secundário"),
                Tuple.Create<int,string>(15, "11.º Ano, Ensino Secundário"),
                Tuple.Create<int,string>(16, "12.º Ano, Ensino Secundário")
            };
        }

        /// <summary>
        /// Maps a CodAno value to a list holding at most one course pair. For example, 7 ("3.º Ano,
        /// Ensino Básico") falls in the 5 to 8 branch and returns only the pair with 521. The
        /// secondary codes 14 to 16, like any code not listed, get an empty list.
        /// </summary>
        internal static List<Tuple<int, string>> CursosPorAno(int anoCurricular)
        {
            List<Tuple<int, string>> lCursos = new List<Tuple<int, string>>();
            lCursos.Add(Tuple.Create<int, string>(480, "Ensino Pré-Escolar"));
            lCursos.Add(Tuple.Create<int, string>(521, "1.º Ciclo do Ensino Básico"));
            lCursos.Add(Tuple.Create<int, string>(276, "2.º Ciclo do Ensino Básico"));
            lCursos.Add(Tuple.Create<int, string>(277, "3.º Ciclo do Ensino Básico"));


            //cursos que usam o agrupamento
            if (anoCurricular.IsIn(1, 2)) // pré
                return lCursos.Where(t => t.Item1 == 480).ToList();

            if (anoCurricular.IsIn(5, 6, 7, 8)) // 1º ciclo
                return lCursos.Where(t => t.Item1 == 521).ToList();

            if (anoCurricular.IsIn(9, 10)) // 2º ciclo
                return lCursos.Where(t => t.Item1 == 276).ToList();

            if (anoCurricular.IsIn(11, 12, 13)) // 3º ciclo
                return lCursos.Where(t => t.Item1 == 277).ToList();


            // Reached for every code outside 1, 2 and 5 to 13. Callers receive an empty list,
            // never null.
            return new List<Tuple<int, string>>();
        }

        /// <summary>
        /// Classifies a school code as public or private, and as inside or outside the
        /// municipality, using lists the caller has already loaded. Public schools are tried by
        /// Agrup_Id, then by Cod_Escola, and private schools by Codigo last. Each test compares a
        /// four-character prefix with codigoMunicipio written in decimal.
        /// </summary>
        internal static string RetornaProvenienciaV2(List<Escolas_Misi> lEscolaMisiPublica, List<EscolasPrivado_Misi> lEscolaMisiPrivada, int codigoMunicipio, int codigoAgrupamentoMisi)
        {
            // First pass: treats the code as an agrupamento identifier of a public school.
            List<Escolas_Misi> lEscolaPublica = lEscolaMisiPublica.FindAll(x => x.Agrup_Id == codigoAgrupamentoMisi);

            if (lEscolaPublica.Count > 0) //é uma escola pública. resta ver se é do concelho ou não
            {
                Escolas_Misi escola = lEscolaPublica[0];//só pode retornar 1
                // Freguesia must hold at least four characters or Substring throws. For example,
                // municipality 1106 and Freguesia "110608" give the prefix "1106", so the school
                // counts as inside the municipality.
                string freguesia = escola.Freguesia.Substring(0, 4);

                // The else-if test is the exact negation of this one, so once a school is found
                // this block always returns.
                if (freguesia == codigoMunicipio.ToString())
                    return "Escola pública do concelho";
                else if (freguesia != codigoMunicipio.ToString())
                    return "Escola pública fora do concelho";
            }


            // Second pass over the same public list: treats the code as a single school's
            // Cod_Escola. This covers a school code that matched no agrupamento in the first pass.
            List<Escolas_Misi> lAgrupamentoMISI = lEscolaMisiPublica.FindAll(x => x.Cod_Escola == codigoAgrupamentoMisi);
            if (lAgrupamentoMISI.Count > 0) //é uma escola pública. resta ver se é do concelho ou não
            {
                Escolas_Misi escola = lAgrupamentoMISI[0];//só pode retornar 1
                string freguesiaAgrup = escola.Freguesia.Substring(0, 4);

                if (freguesiaAgrup == codigoMunicipio.ToString())
                    return "Escola pública do concelho";
                else if (freguesiaAgrup != codigoMunicipio.ToString())
                    return "Escola pública fora do concelho";
            }


            // Private schools are matched by string, ignoring case, against the decimal form of
            // the code. Codigo must not be null.
            var lEscolaPrivada = lEscolaMisiPrivada.FindAll(x => x.Codigo.ToLower() == codigoAgrupamentoMisi.ToString().ToLower());

            if (lEscolaPrivada.Count > 0) //é uma escola privada. resta ver se é do concelho ou não
            {
                EscolasPrivado_Misi escola = lEscolaPrivada[0];//só pode retornar 1
                // For private schools the municipality prefix is read from the first four
                // characters of Codigo, because no Freguesia value is used for them.
                string freguesiaPrivada = escola.Codigo.Substring(0, 4);


                if (freguesiaPrivada == codigoMunicipio.ToString())
                    return "Escola privada do concelho";
                else if (freguesiaPrivada != codigoMunicipio.ToString())
                    return "Escola privada fora do concelho";
            }

            // Returned when none of the three passes finds a school.
            return "Sem proveniência";
        }

        /// <summary>
        /// Loads public schools whose Agrup_Id equals the code and private schools whose Codigo
        /// equals it, then classifies them the same way as RetornaProvenienciaV2. Unlike that
        /// method, it never tries Cod_Escola. Both queries always run, and a public match takes
        /// precedence over a private one.
        /// </summary>
        internal static string RetornaProveniencia(int codigoMunicipio, int codigoAgrupamentoMisi)
        {
            List<Escolas_Misi> lEscolaMisiPublica = LorroTix.DALMISI.DB.Select()
                                         .From(Escolas_Misi.Schema)
                                         .Where(Escolas_Misi.Columns.Agrup_Id).IsEqualTo(codigoAgrupamentoMisi)
                                         .ExecuteAsCollection<Escolas_MisiCollection>().ToList();

            List<EscolasPrivado_Misi> lEscolaMisiPrivada = LorroTix.DALMISI.DB.Select()
                                         .From(EscolasPrivado_Misi.Schema)
                                         .Where(EscolasPrivado_Misi.Columns.Codigo).IsEqualTo(codigoAgrupamentoMisi)
                                         .ExecuteAsCollection<EscolasPrivado_MisiCollection>().ToList();

            // The else-if branch below is only reached when no public school matched, so a code
            // found in both tables is classified as public.
            if (lEscolaMisiPublica.Count > 0) //é uma escola pública. resta ver se é do concelho ou não
            {
                Escolas_Misi escola = lEscolaMisiPublica[0];//só pode retornar 1
                string freguesia = escola.Freguesia.Substring(0, 4);
                //esta na freguesia do municipio?
                if (freguesia == codigoMunicipio.ToString())
                    return "Escola pública do concelho";
                else if (freguesia != codigoMunicipio.ToString())
                    return "Escola pública fora do concelho";
            }
            else if (lEscolaMisiPrivada.Count > 0) //é uma escola privada. resta ver se é do concelho ou não
            {
                EscolasPrivado_Misi escola = lEscolaMisiPrivada[0];//só pode retornar 1
                string freguesia = escola.Codigo.Substring(0, 4);

                //esta na freguesia do municipio?
                if (freguesia == codigoMunicipio.ToString())
                    return "Escola privada do concelho";
                else if (freguesia != codigoMunicipio.ToString())
                    return "Escola privada fora do concelho";
            }

            return "Sem proveniência";
        }

        /// <summary>
        /// Bloqueia a edição de candidaturas relativamente a renovações
        /// </summary>
        /// <param name="pkAluno"></param>
        /// <param name="anoLetivo"></param>
        /// <returns>Se true bloqueia a edição, caso contrário não bloqueia</returns>
        private bool PreRenovacao(int pkAluno, int anoLetivo)
        {
            // Only the number of rows matters; the selected Fk_Escola value is never read. Rows
            // are enrolments of this student in classes of the given year whose situation is not 2
            // or 3.
            var query = LorroTix.DALENSINOBASICO.DB.Select(Turma.Columns.Fk_Escola)
                .From(Matricula.Schema)
                .InnerJoin(Turma.Pk_TurmaColumn, Matricula.Fk_TurmaColumn)
                .Where(Turma.Columns.AnoLectivo).IsEqualTo(anoLetivo)
                .And(Matricula.Columns.Fk_Aluno).IsEqualTo(pkAluno)
                .And(Matricula.Columns.Fk_SituacaoDaMatricula).NotIn(2, 3);

            DataTable dt = query.ExecuteDataSet().Tables[0];

            // Any such enrolment is enough to return true.
            if (dt.Rows.Count > 0)
            {
                return true;
            }


            return false;
        }



        /// <summary>
        /// Writes one candidatura, choosing insert or update from isNew, and returns the same
        /// instance with its timestamps changed. Both stamps use local time from DateTime.Now.
        /// </summary>
        public static Candidatura Save(Candidatura candidaturas)
        {
            using (var session = DB.GetSession())
            {
                if (candidaturas.isNew())
                {
                    // A new record gets identical creation and update stamps at insert.
                    candidaturas.CreatedOn = DateTime.Now;
                    candidaturas.UpdatedOn = DateTime.Now;
                    session.Insert<Candidatura>(candidaturas);
                }
                else
                {
                    // Fills in CreatedOn for an existing record that never received one, so the
                    // update path does not store DateTime.MinValue. Any other creation stamp is
                    // left as it is.
                    if (candidaturas.CreatedOn == DateTime.MinValue)
                    {
                        candidaturas.CreatedOn = DateTime.Now;
                    }

                    candidaturas.UpdatedOn = DateTime.Now;
                    session.Update<Candidatura>(candidaturas);
                }
            }

            return candidaturas;
        }

        /// <summary>
        /// Deletes by Id alone; none of the object's other fields are read.
        /// </summary>
        public static void Delete(Candidatura candidatura)
        {
            using (var session = DB.GetSession())
            {
                session.DeleteById<Candidatura>(candidatura.Id);
            }
        }

        /// <summary>
        /// Returns every candidatura for one school year and CodAno, or an empty list when none
        /// match.
        /// </summary>
        public static List<Candidatura> GetRegistos(int anoletivo, int codAno)
        {
            var session = DB.GetSession();

            try
            {
                // ToList runs the query while the session is still open. Returning the query
                // without materialising it would leave it to execute after the finally block has
                // disposed the session.
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoletivo
                                  && c.CodAno == codAno)
                              .ToList();


            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns every candidatura of the given school year, across all CodAno values.
        /// </summary>
        public static List<Candidatura> GetRegistos(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns each PKAluno that has two or more candidaturas in the year, one entry per key.
        /// PKAluno values of 0 or below are excluded, so records without a resolved student never
        /// appear. For example, keys 42, 42 and 7 give [42].
        /// </summary>
        public static List<int> GetAlunosComCandidaturasEmDuplicado(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                var lCandidaturas = session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo && c.PKAluno > 0)
                              .ToList();


                var lkup = lCandidaturas.ToLookup(x => x.PKAluno, x => x);

                // Grouping happens in memory after the load, so every candidatura of the year is
                // read first.
                return lkup.Where(c => c.Count() > 1).Select(c => c.Key).ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns each numeroDeIdentificacao that appears on more than one candidatura of the
        /// year. Values "" and "0" are filtered out in the query, so placeholder identifiers are
        /// not reported.
        /// </summary>
        public static List<string> GetAlunosComCandidaturasEmDuplicadoNIF(int anoLetivo)
        {
            var session = DB.GetSession();

            List<string> lNIFDuplicados;

            try
            {
                var lCandidaturas = session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && (c.numeroDeIdentificacao != "" && c.numeroDeIdentificacao != "0"))
                              .ToList();

                var lkup = lCandidaturas.ToLookup(x => x.numeroDeIdentificacao, x => x);

                lNIFDuplicados = lkup.Where(c => c.Count() > 1).Select(c => c.Key).ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }

            return lNIFDuplicados;
        }

        /// <summary>
        /// Returns candidaturas that share an identifier and a student name and have two or more
        /// records with the same CodAno. When a name group qualifies, all of its records are added,
        /// including those in other CodAno values.
        /// </summary>
        public static List<Candidatura> GetCandidaturasEmDuplicadoPorAno(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                var lCandidaturas = session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && (c.numeroDeIdentificacao != "" && c.numeroDeIdentificacao != "0"))
                              .ToList();


                var lkup = lCandidaturas.ToLookup(x => x.numeroDeIdentificacao, x => x);

                var lsDuplicados = lkup.Where(c => c.Count() > 1).Select(c => c.Key).ToList();

                lsDuplicados.Remove("");
                lsDuplicados.Remove("0");

                List<Candidatura> lCandidaturasDuplicados = new List<Candidatura>();

                foreach (string nifDuplicado in lsDuplicados)
                {
                    // The lookup keeps every candidatura for this identifier, across all names and
                    // CodAno values.
                    var candidaturasComNIFRepetido = lkup[nifDuplicado];

                    var lAnosRepetidos = candidaturasComNIFRepetido.Select(x => x.CodAno).Distinct().ToList();

                    // Grouping uses the default string comparer, so names differing only in case
                    // or spacing form separate groups.
                    var agrupadasPorNome = lkup[nifDuplicado].GroupBy(n => n.NomeAluno);

                    foreach (var ano in lAnosRepetidos)
                    {
                        foreach (IGrouping<string, Candidatura> agupaNome in agrupadasPorNome)
                        {
                            // For example, if identifier X has Ana twice in CodAno 5 and once in
                            // 7, and Rui once in 5, then all three Ana records are added and Rui
                            // is not.
                            if (agupaNome.Where(x => x.CodAno == ano).ToList().Count > 1)
                            {
                                // A name group can qualify in several CodAno iterations. Except
                                // drops records already in the result list, using Candidatura's
                                // equality, so each record is added once.
                                lCandidaturasDuplicados.AddRange(agupaNome.Except(lCandidaturasDuplicados).ToList());
                            }
                        }
                    }


                }

                return lCandidaturasDuplicados;
            }
            finally
            {
                if (session != null) session.Dispose();
            }

        }

        /// <summary>
        /// Same rule as the one-argument overload, limited to one CodAno value.
        /// </summary>
        public static List<Candidatura> GetCandidaturasEmDuplicadoPorAno(int anoLetivo, int anoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                var lCandidaturas = session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.CodAno == anoCurricular
                                  && (c.numeroDeIdentificacao != "" && c.numeroDeIdentificacao != "0"))
                              .ToList();


                var lkup = lCandidaturas.ToLookup(x => x.numeroDeIdentificacao, x => x);

                // Each identifier here occurs at least twice within the single CodAno value.
                var lsDuplicados = lkup.Where(c => c.Count() > 1).Select(c => c.Key).ToList();


                List<Candidatura> lCandidaturasDuplicados = new List<Candidatura>();

                foreach (string nifDuplicado in lsDuplicados)
                {
                    var candidaturasComNIFRepetido = lkup[nifDuplicado];

                    // Because the query fixes CodAno, this list holds one value, so the outer loop
                    // runs once per identifier. AddRange below therefore adds each qualifying name
                    // group only once, without needing Except.
                    var lAnosRepetidos = candidaturasComNIFRepetido.Select(x => x.CodAno).Distinct().ToList();

                    var agrupadasPorNome = lkup[nifDuplicado].GroupBy(n => n.NomeAluno);

                    foreach (var ano in lAnosRepetidos)
                    {
                        foreach (IGrouping<string, Candidatura> agupaNome in agrupadasPorNome)
                        {
                            if (agupaNome.Where(x => x.CodAno == ano).ToList().Count > 1)
                            {
                                lCandidaturasDuplicados.AddRange(agupaNome.ToList());
                            }
                        }
                    }


                }

                return lCandidaturasDuplicados;
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns candidaturas where the same identifier and student name appear in two or more
        /// different CodAno values. All of that name group's records are returned.
        /// </summary>
        public static List<Candidatura> GetCandidaturasEmDuplicadoDiferentesAnos(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                var lCandidaturas = session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && (c.numeroDeIdentificacao != "" && c.numeroDeIdentificacao != "0"))
                              .ToList();


                var lkup = lCandidaturas.ToLookup(x => x.numeroDeIdentificacao, x => x);

                var lsDuplicados = lkup.Where(c => c.Count() > 1).Select(c => c.Key).ToList();


                List<Candidatura> lCandidaturasDuplicados = new List<Candidatura>();

                foreach (string nifDuplicado in lsDuplicados)
                {
                    var agrupadasPorNome = lkup[nifDuplicado].GroupBy(n => n.NomeAluno);
                    foreach (var agrupado in agrupadasPorNome)
                    {
                        // For example, Ana in CodAno 5 and 6 qualifies, while Ana twice in CodAno
                        // 5 alone does not.
                        if (agrupado.Select(x => x.CodAno).Distinct().ToList().Count > 1)
                        {
                            lCandidaturasDuplicados.AddRange(agrupado);
                        }
                    }




                }

                return lCandidaturasDuplicados;
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns every candidatura whose identifier is repeated within the year, in the order of
        /// the identifiers found. It opens one session for the duplicate search and one more for
        /// each repeated identifier.
        /// </summary>
        public static List<Candidatura> GetCandidaturasEmDuplicadoPorNIF(int anoLetivo)
        {
            List<Candidatura> lCandidaturas = new List<Candidatura>();
            List<string> lsDuplicados = GetAlunosComCandidaturasEmDuplicadoNIF(anoLetivo);


            lsDuplicados.ForEach(x =>
            {
                lCandidaturas.AddRange(GetCandidaturasPorNif(x, anoLetivo));
            });

            return lCandidaturas;
        }

        /// <summary>
        /// Returns a student's candidaturas for one year; a PKAluno of 0 returns all unresolved
        /// records of that year.
        /// </summary>
        public static List<Candidatura> GetRegistosAlunos(int anoLetivo, int pkAluno)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.PKAluno == pkAluno)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Counts by loading all matching documents into memory and counting the list.
        /// </summary>
        public static int GetTotalCandidaturas(int anoLetivo, int ano)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                     .Where(c => c.AnoLetivo == anoLetivo
                         && c.CodAno == ano)
                     .ToList().Count;
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns null when no candidatura has that Id.
        /// </summary>
        public static Candidatura GetCandidaturaPorID(int ID)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>().Where(c => c.Id == ID).FirstOrDefault();


            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns the year's candidaturas whose PKAluno is still 0, meaning no student key has
        /// been stored on them.
        /// </summary>
        public static List<Candidatura> GetCandidaturaSemPK(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>().Where(c => c.AnoLetivo == anoLetivo && c.PKAluno == 0).ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Exact match on numeroDeIdentificacao within one year; it is also the per-identifier step
        /// of GetCandidaturasEmDuplicadoPorNIF.
        /// </summary>
        public static List<Candidatura> GetCandidaturasPorNif(string nif, int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.numeroDeIdentificacao == nif)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public static List<Candidatura> GetCandidaturaPorProcesso(int processo, int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.Processo == processo)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public static List<Candidatura> GetCandidaturasPorCodigoInterno(string codigoInterno, int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.CodigoInterno == codigoInterno)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public static List<Candidatura> GetCandidaturasPorCodigoInterno(string codigoInterno, int anoLetivo, int anoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.CodigoInterno == codigoInterno
                                  && c.CodAno == anoCurricular)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns the first match, or null when none exist. If several records share the
        /// identifier, year and CodAno, which one is returned is not defined here; the list
        /// overload below returns all of them.
        /// </summary>
        public static Candidatura GetCandidaturaPorNif(string nif, int anoLetivo, int AnoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.numeroDeIdentificacao == nif
                                  && c.CodAno == AnoCurricular)
                              .FirstOrDefault();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public static List<Candidatura> GetCandidaturasPorNif(string nif, int anoLetivo, int AnoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.numeroDeIdentificacao == nif
                                  && c.CodAno == AnoCurricular)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Single-record variant: it returns null when no record matches, and an unspecified one of
        /// several matches.
        /// </summary>
        public static Candidatura GetCandidaturaPorProcesso(int processo, int anoLetivo, int anoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.Processo == processo
                                  && c.CodAno == anoCurricular)
                              .FirstOrDefault();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public static List<Candidatura> GetCandidaturasPorProcesso(int processo, int anoLetivo, int anoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.Processo == processo
                                  && c.CodAno == anoCurricular)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Single-record variant by student key: it returns null when none match, and an
        /// unspecified one of several matches.
        /// </summary>
        public static Candidatura GetCandidaturaPorPKAluno(int pkAluno, int anoLetivo, int AnoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.PKAluno == pkAluno
                                  && c.CodAno == AnoCurricular)
                              .FirstOrDefault();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }



        public static List<Candidatura> GetCandidaturasPorPKAluno(int pkAluno, int anoLetivo, int AnoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo
                                  && c.PKAluno == pkAluno
                                  && c.CodAno == AnoCurricular)
                              .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Finds candidaturas with a residence postal code but an empty influence-area code. They
        /// are returned with duplicate Ids removed and keyed by CodAno. Indexing the lookup with a
        /// CodAno that has no records yields an empty sequence, not an exception.
        /// </summary>
        public static ILookup<int, Candidatura> GetRegistosSemAreaInfluencia(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                var lCandidatura = session.Query<Candidatura>()
                   .Where(c => c.AnoLetivo == anoLetivo
                       && c.CodigoPostalResidenciaEncEduc != "" && c.CodInfluenciaMoradaResidenciaEncEduc == "")
                   .ToList();

                // Keeps one candidatura per Id before grouping, so no record appears twice under
                // its CodAno key.
                var lCandidaturaSemRepetidos = lCandidatura.DistinctBy(c => c.Id);

                return lCandidaturaSemRepetidos.ToLookup(c => c.CodAno);

            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public static List<Candidatura> GetRegistosSemAreaInfluenciaPorAno(int anoLetivo, int anoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                   .Where(c => c.AnoLetivo == anoLetivo
                      && c.CodigoPostalResidenciaEncEduc != ""
                      && c.CodInfluenciaMoradaResidenciaEncEduc == ""
                      && c.CodAno == anoCurricular)
                   .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns records whose identifier is "" or "0", keyed by CodAno.
        /// </summary>
        public static ILookup<int, Candidatura> GetRegistosSemNIF(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                   .Where(c => c.AnoLetivo == anoLetivo
                      && (c.numeroDeIdentificacao == ""
                      || c.numeroDeIdentificacao == "0"))
                   .ToList().ToLookup(c => c.CodAno);
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        public static List<Candidatura> GetRegistosSemNIFPorAno(int anoLetivo, int anoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                   .Where(c => c.AnoLetivo == anoLetivo
                      && (c.numeroDeIdentificacao == ""
                      || c.numeroDeIdentificacao == "0")
                      && c.CodAno == anoCurricular)
                  .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }

        }

        /// <summary>
        /// Narrows the no-identifier set to records whose CodigoInterno is also empty.
        /// </summary>
        public static List<Candidatura> GetRegistosSemNIFECodigoInternoPorAno(int anoLetivo, int anoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                   .Where(c => c.AnoLetivo == anoLetivo
                      && c.CodAno == anoCurricular
                      && (c.numeroDeIdentificacao == ""
                      || c.numeroDeIdentificacao == "0")
                      && c.CodigoInterno == "")
                  .ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }

        }

        /// <summary>
        /// Returns candidaturas with at least one line that has a positive Ano, CodigoCurso 0, and
        /// a school among the active ones, keyed by CodAno. The line test runs in memory after all
        /// of the year's documents are loaded.
        /// </summary>
        public static ILookup<int, Candidatura> GetRegistosSemCurso(int anoLetivo)
        {
            // Active school codes are read once, before the session opens, and compared as strings
            // against each line's CodigoEscola.
            List<string> lCodEscolasAgrupamento = EscolasAgrupamento().Select(e => e.CodigoEscolaMISI).ToList();

            var session = DB.GetSession();

            try
            {
                var lCandidatura = session.Query<Candidatura>()
                   .Where(c => c.AnoLetivo == anoLetivo)
                   .ToList().Where(c => c.Linhas.Any(l => l.Ano > 0 && l.CodigoCurso == 0 && lCodEscolasAgrupamento.Contains(l.CodigoEscola.ToString()))).ToList();

                return lCandidatura.ToLookup(c => c.CodAno);
            }
            finally
            {
                if (session != null) session.Dispose();
            }

        }

        /// <summary>
        /// Per-CodAno version of the same check. It differs in two ways: "0" and "" are dropped
        /// from the school codes, and the line's Ano is not required to be positive.
        /// </summary>
        public static List<Candidatura> GetRegistosSemCursoPorAno(int anoLetivo, int anoCurricular)
        {
            List<string> lCodEscolasAgrupamento = EscolasAgrupamento().Select(e => e.CodigoEscolaMISI).ToList();
            lCodEscolasAgrupamento.Remove("0");
            lCodEscolasAgrupamento.Remove("");

            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                   .Where(c => c.AnoLetivo == anoLetivo
                      && c.CodAno == anoCurricular)
                   .ToList().Where(c => c.Linhas.Any(l => l.CodigoCurso == 0 &&
                        lCodEscolasAgrupamento.Contains(l.CodigoEscola.ToString()))).ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }

        }

        /// <summary>
        /// Loads only the agrupamento schools flagged Activa, as a fresh list on each call.
        /// </summary>
        public static List<LorroTix.DALIDENT.EscolasAgrupamento> EscolasAgrupamento()
        {
            return LorroTix.DALIDENT.DB.Select()
                .From(LorroTix.DALIDENT.EscolasAgrupamento.Schema)
                .Where(LorroTix.DALIDENT.EscolasAgrupamento.Columns.Activa).IsEqualTo(true)
                .ExecuteAsCollection<LorroTix.DALIDENT.EscolasAgrupamentoCollection>().ToList();
        }

        /// <summary>
        /// Returns the year's records that already have a student key but have both CodEscolaAtual
        /// and CodAgrupamentoAtual at 0.
        /// </summary>
        public static List<Candidatura> GetCandidaturaSemAgrupamentoEscolaComPKAluno(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>().Where(c =>
                    c.AnoLetivo == anoLetivo
                    && c.PKAluno > 0
                    && c.CodEscolaAtual == 0
                    && c.CodAgrupamentoAtual == 0
                    ).ToList();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Returns null when no record with that portal enrolment id exists for the year and
        /// CodAno.
        /// </summary>
        public static Candidatura GetCandidaturaPorIdMatriculaDOPortal(int _idMatriculaPortal, int anoLetivo, int AnoCurricular)
        {
            var session = DB.GetSession();

            try
            {
                return session.Query<Candidatura>()
                              .Where(c => c.AnoLetivo == anoLetivo &&
                                          c.idMatriculaDoPortal == _idMatriculaPortal &&
                                          c.CodAno == AnoCurricular)
                              .FirstOrDefault();
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }

        /// <summary>
        /// Saves again every candidatura that does not belong to anoLetivo. Each call to Save
        /// refreshes UpdatedOn and uses its own session while this one stays open.
        /// </summary>
        public static void RecuperaCandidaturasNoLimbo(int anoLetivo)
        {
            var session = DB.GetSession();

            try
            {
                // Loads candidaturas of every school year. The loop below removes those of
                // anoLetivo, leaving the rest to be saved.
                List<Candidatura> lCandidaturasNoLimbo = session.Query<Candidatura>().ToList();
                var candidaturasDoAno = session.Query<Candidatura>()
                    .Where(c => c.AnoLetivo == anoLetivo).ToList();

                foreach (Candidatura item in candidaturasDoAno)
                {
                    // Each record from the year query must also be present in the full list loaded
                    // earlier, or First throws.
                    var existe = lCandidaturasNoLimbo.First(x => x.Id == item.Id);
                    if (existe != null)
                        lCandidaturasNoLimbo.RemoveAll(c => c.Id == existe.Id);
                }

                lCandidaturasNoLimbo.ForEach(x =>
                {
                    Save(x);
                });
            }
            finally
            {
                if (session != null) session.Dispose();
            }
        }


        /// <summary>
        /// Finds the enrolment of a student in one class and returns its key, or 0 when there is
        /// none. outString is set to "0" when an enrolment is found and stays "" otherwise. Only
        /// the turma and student keys filter the rows.
        /// </summary>
        internal static int RetornaIDMatricula(int pkIdentAluno, int turma, int anoLetivo, out string outString)
        {
            int idMatricula = 0;
            outString = "";

            var query = new Select("*")
                            .From(Matricula.Schema)
                            .Where(Matricula.Columns.Fk_Turma).IsEqualTo(turma)
                            .And(Matricula.Columns.Fk_Aluno).IsEqualTo(pkIdentAluno);

            var dt = query.ExecuteDataSet().Tables[0];

            if (dt.Rows.Count > 0) //pre renovacao
            {
                outString = "0";
                // The first matching row supplies the key; the cast requires an integer value.
                idMatricula = (int)dt.Rows[0][Matricula.Columns.Pk_Matricula];
            }

            return idMatricula;
        }

        /// <summary>
        /// Returns the text of one column of an enrolment row, or "" when the row does not exist.
        /// coluna must name an existing column, or the DataRow indexer throws.
        /// </summary>
        internal static string RetornaValorJaExistenteNaMatricula(int idMatricula, string coluna)
        {
            string valor = "";

            var query = new Select("*")
            .From(Matricula.Schema)
            .Where(Matricula.Columns.Pk_Matricula).IsEqualTo(idMatricula);

            var dt = query.ExecuteDataSet().Tables[0];

            if (dt.Rows.Count > 0)
                if (dt.Rows[0][coluna] != null)
                    valor = dt.Rows[0][coluna].ToString();

            return valor;
        }




    }
}
