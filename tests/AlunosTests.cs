/*
 * Checks the pupil, school and enrolment lookups of MunicipioSISOService and the batch lookup of
 * StudentFinder. Each test first inserts rows with Exec into the tables that BaseDados empties,
 * keeps the keys Exec hands back, and asserts that the lookups return those same keys. When
 * nothing matches, the lookups are expected to give 0, an empty string or an empty list. The
 * school-origin test runs its cases through RetornaProveniencia, which queries the tables itself,
 * and through RetornaProvenienciaV2, which is handed both school lists loaded in advance.
 */
using System.Collections.Generic;
using System.Linq;
using AlvaBex.CentralCandidaturas;
using AlvaBex.CentralMatriculas;
using LorroTix.DALMISI;
using Xunit;

namespace AlvaBex.Tests
{
    public class AlunosTests : BaseDados
    {
        /// <summary>
        /// Inserts an IdentAluno row and returns its auto-increment key, which the tests expect the
        /// lookups to give back as the pupil's key.
        /// </summary>
        private static int Aluno(int processo, int nif, string documento) =>
            Exec("INSERT INTO IdentAluno (NumeroProcesso, NFiscal, OutroDocIdent) VALUES (@p0, @p1, @p2)", processo, nif, documento);

        [Fact]
        public void Pupil_key_by_document_prefix_exact_document_or_tax_number()
        {
            // Three pupils, each reachable by only one route: a document with a shared prefix, an
            // exact document, or a tax number (the first two have tax number 0).
            int porPrefixo = Aluno(501, 0, "123456789ZZ0");
            int porDocumento = Aluno(502, 0, "X9876543");
            int porNif = Aluno(503, 333333333, "P3");

            // 123456781AB2 and 123456789ZZ0 share only their first eight characters, so this match
            // can come only from a prefix of at most eight characters; the empty tax number
            // matches nothing.
            Assert.Equal(porPrefixo, MunicipioSISOService.TryToLoadAluno("", "123456781AB2"));
            // 333333333 is also porNif's tax number, yet porDocumento is expected, so an exact
            // document match is taken ahead of the tax number.
            Assert.Equal(porDocumento, MunicipioSISOService.TryToLoadAluno("333333333", "X9876543"));
            // With no document match, the tax number decides.
            Assert.Equal(porNif, MunicipioSISOService.TryToLoadAluno("333333333", "nada"));
            // A blank tax number and an unknown one both give 0.
            Assert.Equal(0, MunicipioSISOService.TryToLoadAluno(" ", "nada"));
            Assert.Equal(0, MunicipioSISOService.TryToLoadAluno("999", "nada"));

            // RetornaNrProcesso maps a pupil key back to its NumeroProcesso; a key with no row
            // gives 0.
            Assert.Equal(501, MunicipioSISOService.RetornaNrProcesso(porPrefixo));
            Assert.Equal(0, MunicipioSISOService.RetornaNrProcesso(porNif + 100));
        }

        [Fact]
        public void Origin_public_or_private_inside_or_outside_the_municipality()
        {
            // School 1001 is in grouping 500 and parish 110603, and school 2002 is in grouping 600
            // and parish 130101; of these and the two private codes, only 110603 and 110699 begin
            // with the municipality code 1106 passed below.
            Exec("INSERT INTO Escolas_Misi (Cod_Escola, Agrup_Id, Freguesia) VALUES (1001, 500, @p0), (2002, 600, @p1)", "110603", "130101");
            Exec("INSERT INTO EscolasPrivado_Misi (Codigo) VALUES (@p0), (@p1)", "110699", "130199");

            // The second argument is matched against a grouping Agrup_Id (500, 600) or a private
            // Codigo, and the expected answers split on whether the parish or private code begins
            // with 1106.
            Assert.Equal("Escola pública do concelho", MunicipioSISOService.RetornaProveniencia(1106, 500));
            Assert.Equal("Escola pública fora do concelho", MunicipioSISOService.RetornaProveniencia(1106, 600));
            Assert.Equal("Escola privada do concelho", MunicipioSISOService.RetornaProveniencia(1106, 110699));
            Assert.Equal("Escola privada fora do concelho", MunicipioSISOService.RetornaProveniencia(1106, 130199));
            // 2002 is a school code, not a grouping or a private code, so this version finds no
            // origin.
            Assert.Equal("Sem proveniência", MunicipioSISOService.RetornaProveniencia(1106, 2002));

            // Both tables are loaded with no column list, which selects every column, so
            // RetornaProvenienciaV2 is given every row of both tables.
            var publicas = LorroTix.DALMISI.DB.Select().From(Escolas_Misi.Schema).ExecuteAsCollection<Escolas_MisiCollection>().ToList();
            var privadas = LorroTix.DALMISI.DB.Select().From(EscolasPrivado_Misi.Schema).ExecuteAsCollection<EscolasPrivado_MisiCollection>().ToList();
            Assert.Equal("Escola pública do concelho", MunicipioSISOService.RetornaProvenienciaV2(publicas, privadas, 1106, 500));
            // Unlike RetornaProveniencia, the list-based version also accepts the school code 2002
            // and places it outside the municipality by its parish 130101.
            Assert.Equal("Escola pública fora do concelho", MunicipioSISOService.RetornaProvenienciaV2(publicas, privadas, 1106, 2002));
            Assert.Equal("Escola privada do concelho", MunicipioSISOService.RetornaProvenienciaV2(publicas, privadas, 1106, 110699));
            Assert.Equal("Escola privada fora do concelho", MunicipioSISOService.RetornaProvenienciaV2(publicas, privadas, 1106, 130199));
            // A code found in neither list gives no origin.
            Assert.Equal("Sem proveniência", MunicipioSISOService.RetornaProvenienciaV2(publicas, privadas, 1106, 1));
        }

        [Fact]
        public void Enrolment_of_a_pupil_in_a_class_and_its_stored_values()
        {
            // A class of school 1 in year 2026; Exec returns its key, used below as Fk_Turma.
            int turma = Exec("INSERT INTO Turma (Fk_Escola, AnoLectivo) VALUES (1, 2026)");
            // Pupil 10 is enrolled in that class with situation 4.
            int matricula = Exec("INSERT INTO Matricula (Fk_Aluno, Fk_Turma, Fk_SituacaoDaMatricula) VALUES (10, @p0, 4)", turma);

            // For a found enrolment the key is returned and the out value is "0"; for pupil 11,
            // who has no enrolment, the key is 0 and the out value is empty.
            Assert.Equal(matricula, MunicipioSISOService.RetornaIDMatricula(10, turma, 2026, out string encontrada));
            Assert.Equal("0", encontrada);
            Assert.Equal(0, MunicipioSISOService.RetornaIDMatricula(11, turma, 2026, out string ausente));
            Assert.Equal("", ausente);

            // Reads the named column of the enrolment with that key as text; a key with no row
            // gives an empty string.
            Assert.Equal("4", MunicipioSISOService.RetornaValorJaExistenteNaMatricula(matricula, "Fk_SituacaoDaMatricula"));
            Assert.Equal("", MunicipioSISOService.RetornaValorJaExistenteNaMatricula(matricula + 1, "Fk_SituacaoDaMatricula"));
        }

        [Fact]
        public void Many_pupils_by_tax_number_document_and_document_prefix()
        {
            // Pupils found by tax number, by exact document and by document prefix, plus a fourth
            // with tax number 0 and an empty document that the lookup is never expected to return.
            int porNif = Aluno(1, 111111111, "A1111111");
            int porDocumento = Aluno(2, 0, "B2222222");
            int porPrefixo = Aluno(3, 0, "33333333XY9");
            Aluno(4, 0, "");

            // The inputs are a known tax number with a blank document, an exact document, a
            // document sharing only its first eight characters, and the same tax number again with
            // a null document.
            var encontrados = StudentFinder.TryToLoadIdsAlunos(new List<StudentFinder.NIFeBi>
            {
                new StudentFinder.NIFeBi { NIF = 111111111, BI = "   " },
                new StudentFinder.NIFeBi { NIF = 0, BI = "B2222222" },
                new StudentFinder.NIFeBi { NIF = 0, BI = "33333333ZZ1" },
                new StudentFinder.NIFeBi { NIF = 111111111, BI = null }
            });

            // Results are compared in order: the blank document comes back empty, the prefix match
            // reports its eight characters 33333333, porDocumento appears twice, porNif appears
            // once although its tax number is given twice, and pupil 4 never appears.
            Assert.Equal(new[] { $"{porNif} 1 111111111 ", $"{porDocumento} 2 0 B2222222", $"{porDocumento} 2 0 B2222222", $"{porPrefixo} 3 0 33333333" },
                encontrados.Select(e => $"{e.IdAluno} {e.Processo} {e.NIF} {e.BI}"));
            // An unknown tax number and document give an empty result, not null.
            Assert.Empty(StudentFinder.TryToLoadIdsAlunos(new List<StudentFinder.NIFeBi> { new StudentFinder.NIFeBi { NIF = 999, BI = "nada" } }));
        }
    }
}
