/*
 * Checks how MunicipioSISOService stores and queries Candidatura documents. It covers the dates
 * kept by Save, Delete, and the lookups by year, year code and key. It also covers the duplicate
 * and data-quality lists, the clearing of groupings, the re-saving of other years, and the fixed
 * year and course lists. Each test saves through Guardar, which goes through Save, so the Id and
 * dates come back on the returned object. BaseDados drops the Candidatura table before each test,
 * so each test starts with no applications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AlvaBex.CentralCandidaturas;
using Xunit;

namespace AlvaBex.Tests
{
    public class CandidaturasTests : BaseDados
    {
        /// <summary>
        /// Builds an application with the given year, year code, tax number, name and pupil key,
        /// and empty text fields; preencher can set anything else before the save. The default tax
        /// number 123 keeps the application out of the missing-tax-number lists.
        /// </summary>
        private static Candidatura Guardar(int codAno, string nif = "123", string nome = "", int pkAluno = 0, int anoLetivo = 2026,
            Action<Candidatura> preencher = null)
        {
            var candidatura = new Candidatura
            {
                AnoLetivo = anoLetivo, CodAno = codAno, numeroDeIdentificacao = nif, NomeAluno = nome, PKAluno = pkAluno,
                CodigoInterno = "", CodigoPostalResidenciaEncEduc = "", CodInfluenciaMoradaResidenciaEncEduc = ""
            };
            preencher?.Invoke(candidatura);
            return MunicipioSISOService.Save(candidatura);
        }

        /// <summary>
        /// Ids are sorted, so comparisons ignore the order in which the service returns
        /// applications.
        /// </summary>
        private static int[] Ids(IEnumerable<Candidatura> candidaturas) => candidaturas.Select(c => c.Id).OrderBy(id => id).ToArray();

        private static int[] Ids(params Candidatura[] candidaturas) => Ids((IEnumerable<Candidatura>)candidaturas);

        [Fact]
        public void Save_sets_both_dates_on_insert_then_moves_only_UpdatedOn()
        {
            var antes = DateTime.Now;
            var nova = Guardar(5);
            Assert.True(nova.Id > 0);

            var guardada = MunicipioSISOService.GetCandidaturaPorID(nova.Id);
            Assert.True(guardada.CreatedOn >= antes);
            // On insert both dates are set from the same moment, within a second of each other.
            Assert.InRange((guardada.UpdatedOn - guardada.CreatedOn).TotalSeconds, 0, 1);

            // Lets the clock move, so the later UpdatedOn is measurably greater.
            Thread.Sleep(10);
            MunicipioSISOService.Save(guardada);
            var atualizada = MunicipioSISOService.GetCandidaturaPorID(nova.Id);
            // Saving an existing application keeps CreatedOn and moves only UpdatedOn.
            Assert.Equal(nova.CreatedOn, atualizada.CreatedOn);
            Assert.True(atualizada.UpdatedOn > nova.UpdatedOn);

            // A CreatedOn of DateTime.MinValue is replaced on save by a time later than the first
            // save's UpdatedOn.
            atualizada.CreatedOn = DateTime.MinValue;
            MunicipioSISOService.Save(atualizada);
            Assert.True(MunicipioSISOService.GetCandidaturaPorID(nova.Id).CreatedOn > nova.UpdatedOn);
            // All three saves updated the same document, so the year holds one application.
            Assert.Single(MunicipioSISOService.GetRegistos(2026));
        }

        [Fact]
        public void Delete_removes_the_application()
        {
            var fica = Guardar(5);
            // The second application is deleted right after being saved, and the first must then
            // be the only one left.
            MunicipioSISOService.Delete(Guardar(5));
            Assert.Equal(Ids(fica), Ids(MunicipioSISOService.GetRegistos(2026)));
        }

        [Fact]
        public void Lookups_filter_by_year_and_by_key()
        {
            // a and the third application share every key, but the third is in 2025, so no 2026
            // lookup may return it; b shares only tax number 111, with code 6 and no pupil key.
            var a = Guardar(5, "111", pkAluno: 10, preencher: c => { c.Processo = 7; c.CodigoInterno = "X1"; c.idMatriculaDoPortal = 99; });
            var b = Guardar(6, "111");
            Guardar(5, "111", pkAluno: 10, anoLetivo: 2025, preencher: c => { c.Processo = 7; c.CodigoInterno = "X1"; c.idMatriculaDoPortal = 99; });

            Assert.Equal(Ids(a, b), Ids(MunicipioSISOService.GetRegistos(2026)));
            Assert.Equal(Ids(a), Ids(MunicipioSISOService.GetRegistos(2026, 5)));
            Assert.Equal(Ids(a), Ids(MunicipioSISOService.GetRegistosAlunos(2026, 10)));
            Assert.Equal(1, MunicipioSISOService.GetTotalCandidaturas(2026, 5));
            // Only b has PKAluno 0, so it is the one without a pupil key.
            Assert.Equal(Ids(b), Ids(MunicipioSISOService.GetCandidaturaSemPK(2026)));
            Assert.Null(MunicipioSISOService.GetCandidaturaPorID(a.Id + 100));

            Assert.Equal(a.Id, MunicipioSISOService.GetCandidaturaPorNif("111", 2026, 5).Id);
            Assert.Equal(Ids(a), Ids(MunicipioSISOService.GetCandidaturasPorNif("111", 2026, 5)));
            // Without a year code, the tax-number lookup spans every code of the year.
            Assert.Equal(Ids(a, b), Ids(MunicipioSISOService.GetCandidaturasPorNif("111", 2026)));
            Assert.Equal(a.Id, MunicipioSISOService.GetCandidaturaPorProcesso(7, 2026, 5).Id);
            Assert.Equal(Ids(a), Ids(MunicipioSISOService.GetCandidaturasPorProcesso(7, 2026, 5)));
            // The two-argument GetCandidaturaPorProcesso returns a list, while the three-argument
            // form returns one application.
            Assert.Equal(Ids(a), Ids(MunicipioSISOService.GetCandidaturaPorProcesso(7, 2026)));
            Assert.Equal(Ids(a), Ids(MunicipioSISOService.GetCandidaturasPorCodigoInterno("X1", 2026)));
            Assert.Equal(Ids(a), Ids(MunicipioSISOService.GetCandidaturasPorCodigoInterno("X1", 2026, 5)));
            Assert.Equal(a.Id, MunicipioSISOService.GetCandidaturaPorPKAluno(10, 2026, 5).Id);
            Assert.Equal(Ids(a), Ids(MunicipioSISOService.GetCandidaturasPorPKAluno(10, 2026, 5)));
            Assert.Equal(a.Id, MunicipioSISOService.GetCandidaturaPorIdMatriculaDOPortal(99, 2026, 5).Id);
        }

        [Fact]
        public void Duplicates_group_by_pupil_name_and_ignore_missing_tax_numbers_and_keys()
        {
            // ana and rui share tax number 200 under different names, and Eva (tax 300, pupil 40)
            // has two code-5 applications and one code-6 application; below come four with an
            // empty or 0 tax number and no pupil key, then Eva again in 2025, which must not
            // count.
            var ana = Guardar(5, "200", "Ana");
            var rui = Guardar(5, "200", "Rui");
            var eva5 = Guardar(5, "300", "Eva", 40);
            var eva5Outra = Guardar(5, "300", "Eva", 40);
            var eva6 = Guardar(6, "300", "Eva", 40);
            foreach (string semNif in new[] { "", "", "0", "0" })
                Guardar(5, semNif, "Zé");
            Guardar(5, "300", "Eva", 40, 2025);

            // Only pupil 40 is reported; the four applications without a pupil key share key 0 but
            // are left out.
            Assert.Equal(new[] { 40 }, MunicipioSISOService.GetAlunosComCandidaturasEmDuplicado(2026));
            // The empty and 0 tax numbers, each repeated twice, are not reported.
            Assert.Equal(new[] { "200", "300" }, MunicipioSISOService.GetAlunosComCandidaturasEmDuplicadoNIF(2026).OrderBy(n => n));
            // Without a year code, every application of a repeated pupil is listed, codes 5 and 6
            // together.
            Assert.Equal(Ids(eva5, eva5Outra, eva6), Ids(MunicipioSISOService.GetCandidaturasEmDuplicadoPorAno(2026)));
            Assert.Equal(Ids(eva5, eva5Outra), Ids(MunicipioSISOService.GetCandidaturasEmDuplicadoPorAno(2026, 5)));
            Assert.Equal(Ids(eva5, eva5Outra, eva6), Ids(MunicipioSISOService.GetCandidaturasEmDuplicadoDiferentesAnos(2026)));
            // By tax number, ana and rui count as duplicates despite their different names, along
            // with all three Eva applications.
            Assert.Equal(Ids(ana, rui, eva5, eva5Outra, eva6), Ids(MunicipioSISOService.GetCandidaturasEmDuplicadoPorNIF(2026)));
        }

        [Fact]
        public void Data_quality_lists()
        {
            // This one has a postal code but no influence-area code; the next has both and is not
            // listed.
            var semArea = Guardar(5, preencher: c => c.CodigoPostalResidenciaEncEduc = "1100-001");
            Guardar(5, preencher: c => { c.CodigoPostalResidenciaEncEduc = "1100-001"; c.CodInfluenciaMoradaResidenciaEncEduc = "A"; });
            // An empty tax number and 0 (here with internal code C9) both count as having no tax
            // number.
            var semNif = Guardar(5, "");
            var nifZeroComCodigo = Guardar(5, "0", preencher: c => c.CodigoInterno = "C9");
            // Code 6 with a pupil key and grouping 0 counts as without grouping; the next one,
            // with grouping 3, does not.
            var semAgrupamento = Guardar(6, pkAluno: 5);
            Guardar(6, pkAluno: 5, preencher: c => c.CodAgrupamentoAtual = 3);

            // The per-year lists are indexed by year code; the code-6 applications, whose postal
            // code is empty, are not counted as lacking an influence area.
            Assert.Equal(Ids(semArea), Ids(MunicipioSISOService.GetRegistosSemAreaInfluencia(2026)[5]));
            Assert.Empty(MunicipioSISOService.GetRegistosSemAreaInfluencia(2026)[6]);
            Assert.Equal(Ids(semArea), Ids(MunicipioSISOService.GetRegistosSemAreaInfluenciaPorAno(2026, 5)));
            Assert.Equal(Ids(semNif, nifZeroComCodigo), Ids(MunicipioSISOService.GetRegistosSemNIF(2026)[5]));
            Assert.Equal(Ids(semNif, nifZeroComCodigo), Ids(MunicipioSISOService.GetRegistosSemNIFPorAno(2026, 5)));
            // Also requiring an empty internal code drops nifZeroComCodigo.
            Assert.Equal(Ids(semNif), Ids(MunicipioSISOService.GetRegistosSemNIFECodigoInternoPorAno(2026, 5)));
            Assert.Equal(Ids(semAgrupamento), Ids(MunicipioSISOService.GetCandidaturaSemAgrupamentoEscolaComPKAluno(2026)));
        }

        [Fact]
        public void Without_course_only_active_grouping_schools_count()
        {
            // School codes 100 and 0 are active and 200 is not; only the active ones are expected
            // back from EscolasAgrupamento.
            Exec("INSERT INTO EscolasAgrupamento (CodigoEscolaMISI, Activa) VALUES (@p0, @p1), (@p2, @p3), (@p4, @p5)",
                "100", true, "200", false, "0", true);
            Func<int, int, int, Candidatura> comLinha = (ano, curso, escola) =>
                Guardar(5, preencher: c => c.Linhas.Add(new CandidaturaLinha { Ano = ano, CodigoCurso = curso, CodigoEscola = escola }));
            // Every application has code 5 and one line: year 5 without a course at school 100,
            // year 0, school 0, the inactive school 200, and a line with course 521.
            var semCurso = comLinha(5, 0, 100);
            var anoZero = comLinha(0, 0, 100);
            var escolaZero = comLinha(5, 0, 0);
            comLinha(5, 0, 200);
            comLinha(5, 521, 100);

            Assert.Equal(new[] { "0", "100" }, MunicipioSISOService.EscolasAgrupamento().Select(e => e.CodigoEscolaMISI).OrderBy(c => c));
            // Keeps lines without a course at active schools, with school 0 matching the active
            // code 0, and drops year 0, the inactive school and the line with a course.
            Assert.Equal(Ids(semCurso, escolaZero), Ids(MunicipioSISOService.GetRegistosSemCurso(2026)[5]));
            // The single-code variant differs: it keeps the year-0 line and drops the one at
            // school 0.
            Assert.Equal(Ids(semCurso, anoZero), Ids(MunicipioSISOService.GetRegistosSemCursoPorAno(2026, 5)));
        }

        [Fact]
        public void Clearing_groupings_resets_only_portal_imports_up_to_the_cut_off()
        {
            // Only portal imports created at or before this moment lose their grouping.
            var corte = new DateTime(2016, 6, 24, 15, 0, 0);
            Func<bool, DateTime, Candidatura> guardar = (importada, criada) =>
            {
                var c = Guardar(5, preencher: x => { x.ImportadaDoPortal = importada; x.CodAgrupamentoAtual = 7; });
                // CreatedOn is set after the first save and saved again; Save keeps a CreatedOn
                // that is not DateTime.MinValue.
                c.CreatedOn = criada;
                return MunicipioSISOService.Save(c);
            };
            // This one was imported exactly at the cut-off, so it is cleared; the next is one
            // second later and the last is not imported, so both keep grouping 7.
            var limpa = guardar(true, corte);
            var depois = guardar(true, corte.AddSeconds(1));
            var naoImportada = guardar(false, corte);

            // The call returns true, and each cleared application is saved again with a later
            // UpdatedOn.
            Assert.True(MunicipioSISOService.LimparAgrupamentosDasCandidaturasImportadas());

            var limpaDepois = MunicipioSISOService.GetCandidaturaPorID(limpa.Id);
            Assert.Equal(0, limpaDepois.CodAgrupamentoAtual);
            Assert.True(limpaDepois.UpdatedOn > limpa.UpdatedOn);
            Assert.Equal(7, MunicipioSISOService.GetCandidaturaPorID(depois.Id).CodAgrupamentoAtual);
            Assert.Equal(7, MunicipioSISOService.GetCandidaturaPorID(naoImportada.Id).CodAgrupamentoAtual);
        }

        [Fact]
        public void Applications_of_other_years_are_saved_again()
        {
            var doAno = Guardar(5);
            var outroAno = Guardar(5, anoLetivo: 2025);
            // Lets the clock move, so a re-save shows in UpdatedOn.
            Thread.Sleep(10);

            // Re-saves the applications whose AnoLetivo differs from the one given: the 2025
            // application gets a new UpdatedOn and the 2026 one is left as it was.
            MunicipioSISOService.RecuperaCandidaturasNoLimbo(2026);

            Assert.Equal(doAno.UpdatedOn, MunicipioSISOService.GetCandidaturaPorID(doAno.Id).UpdatedOn);
            Assert.True(MunicipioSISOService.GetCandidaturaPorID(outroAno.Id).UpdatedOn > outroAno.UpdatedOn);
        }

        [Fact]
        public void Year_codes_and_the_course_of_each_year_group()
        {
            // AnosCurriculares lists 14 year codes as tuples, and code 3 is not among them.
            var anos = MunicipioSISOService.AnosCurriculares().Select(t => t.Item1).ToList();
            Assert.Equal(14, anos.Count);
            Assert.DoesNotContain(3, anos);

            // CursosPorAno gives exactly one course for each of these year codes, and none for 14
            // or for 3, the code absent from the year list.
            Assert.Equal(480, MunicipioSISOService.CursosPorAno(2).Single().Item1);
            Assert.Equal(521, MunicipioSISOService.CursosPorAno(8).Single().Item1);
            Assert.Equal(276, MunicipioSISOService.CursosPorAno(9).Single().Item1);
            Assert.Equal(277, MunicipioSISOService.CursosPorAno(13).Single().Item1);
            Assert.Empty(MunicipioSISOService.CursosPorAno(14));
            Assert.Empty(MunicipioSISOService.CursosPorAno(3));
        }
    }
}
