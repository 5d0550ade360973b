using System; using System.Collections.Generic; using System.Linq; using System.Text; using SubSonic; using LorroTix.DALIDENT; using MilaLia.Core; using MilaLia.Core.Extensions.Data; using MilaLia.Core.Shared;
using System.Data;
namespace AlvaBex.CentralMatriculas { public class StudentFinder { public class NIFeBi { public int NIF { get; set; } public string BI { get; set; } public int IdAluno { get; set; } public int Processo { get; set; } public string BI8Digitos() { if (BI?.Length > 8) { return BI.Substring(0, 8); } else { return BI; } } } public static List<NIFeBi> TryToLoadIdsAlunos(List<NIFeBi> listaNIFeBi) { var encontrados = new List<NIFeBi>();
//Try to find by NIF
var nifs = listaNIFeBi.Select(x => x.NIF).ToList(); nifs.RemoveAll(x => x == 0); if (!nifs.Any()) nifs.Add(-1); var dtNif = DB.Select(IdentAluno.Columns.Pk_IdentAluno, IdentAluno.Columns.NumeroProcesso, IdentAluno.Columns.NFiscal) .From(IdentAluno.Schema).Where(IdentAluno.Columns.NFiscal).In(nifs).ExecuteDataSet().Tables[0];

// Missing, blank or whitespace documents are removed so they do not match blank rows; if nothing is
// left, a placeholder keeps the IN list non-empty, because an empty IN list would produce invalid SQL.
var bis = listaNIFeBi.Select(x => x.BI).ToList(); bis.RemoveAll(x => string.IsNullOrWhiteSpace(x)); if (!bis.Any()) bis.Add("SOPARANAOREBENTAR");
// This matches the whole document exactly, so a record stored with extra characters is missed here
// and can only be found by the eight-character search below.
var dtBi = DB.Select(IdentAluno.Columns.Pk_IdentAluno, IdentAluno.Columns.NumeroProcesso, IdentAluno.Columns.OutroDocIdent) .From(IdentAluno.Schema).Where(IdentAluno.Columns.OutroDocIdent).In(bis).ExecuteDataSet().Tables[0];


//Agora por bi8
var bi8s = listaNIFeBi.Select(x => x.BI8Digitos()).ToList(); bi8s.RemoveAll(x => string.IsNullOrWhiteSpace(x)); if (!bi8s.Any()) bi8s.Add("SOPARANAOREBENTAR");
// The third column is returned as LEFT(..., 8) under the alias OutroDocIdent, so BI on these
// results holds the eight-character prefix, not the full stored document.
BdItem baseDados = BdItem.SisoDbCandidaturas; var query = DB.Select(IdentAluno.Columns.Pk_IdentAluno, IdentAluno.Columns.NumeroProcesso, "LEFT(" + IdentAluno.Columns.OutroDocIdent + ", 8) OutroDocIdent").From(IdentAluno.Schema).BuildSqlStatement();
// Each prefix becomes an OR'd LIKE 'prefix%' clause, with single quotes doubled before being put
// into the SQL text. For example, prefixes "12345678" and "87654321" give two LIKE clauses. This
// query runs through SQL.Q against SisoDbCandidaturas rather than through DB.Select.
var dtBi8 = SQL.Q(baseDados, query + " Where " + string.Join(" or ", bi8s.Select(x => IdentAluno.Columns.OutroDocIdent + " like '" + x.Replace("'", "''") + "%'")));



//NIF foram os mais fácies... Podemos considerar como finalizados
foreach (DataRow dr in dtNif.Rows) { encontrados.Add(new NIFeBi { NIF = dr.Try(IdentAluno.Columns.NFiscal, 0), IdAluno = dr.Try(IdentAluno.Columns.Pk_IdentAluno, 0), Processo = dr.Try(IdentAluno.Columns.NumeroProcesso, 0) }); }
#region "outrodocident"
// Rows found by the full document get BI set but NIF left at 0, so callers must match them on BI.
foreach (DataRow dr in dtBi.Rows) { encontrados.Add(new NIFeBi { BI = dr.Try(IdentAluno.Columns.OutroDocIdent), IdAluno = dr.Try(IdentAluno.Columns.Pk_IdentAluno, 0), Processo = dr.Try(IdentAluno.Columns.NumeroProcesso, 0) }); }
//Encontrados pelos primeiros 8 digitos
foreach (DataRow dr in dtBi8.Rows) { encontrados.Add(new NIFeBi { BI = dr.Try("OutroDocIdent"), IdAluno = dr.Try(IdentAluno.Columns.Pk_IdentAluno, 0), Processo = dr.Try(IdentAluno.Columns.NumeroProcesso, 0) }); }
#endregion
// The list is not deduplicated. A student found by NIF, by full document and by prefix appears up
// to three times, and a single prefix may match several students.
return encontrados; } } }
