// Example: reads a portal enrolment list (ListaMatriculas XML) named on the command line, prints
// each enrolment, then looks its pupils up with StudentFinder in the database of ALVABEX_DB.
using System.Xml.Serialization;
using AlvaBex.CentralMatriculas;

ListaMatriculas lista;
using (var ficheiro = File.OpenRead(args[0]))
    lista = (ListaMatriculas)new XmlSerializer(typeof(ListaMatriculas)).Deserialize(ficheiro);

Console.WriteLine($"{lista.TotalMatriculas} enrolments");
foreach (var matricula in lista.Matricula)
{
    var escolas = matricula.Escola.Select(e => $"{e.Preferencia}. {e.CodEscola} {e.NomeEscola}");
    Console.WriteLine($"{matricula.IdMatricula}: {matricula.Aluno.NomeProprio} {matricula.Aluno.Apelido}, tax number {matricula.Aluno.NumNif},"
        + $" document {matricula.Aluno.NumDoc}; schools: {string.Join("; ", escolas)}");
}

var alunos = lista.Matricula.Select(m => new StudentFinder.NIFeBi { NIF = m.Aluno.NumNif, BI = m.Aluno.NumDoc }).ToList();
foreach (var aluno in StudentFinder.TryToLoadIdsAlunos(alunos))
    Console.WriteLine($"Pupil {aluno.IdAluno}, process {aluno.Processo} (found by tax number {aluno.NIF} / document {aluno.BI})");
