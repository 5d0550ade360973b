/*
 * Checks that XmlSerializer turns a sample enrolment list into ListaMatriculas objects, then
 * asserts counts, ids, nested student and parent fields, school choices and which optional values
 * were flagged as present.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace AlvaBex.Tests
{
    public class ListaMatriculasTests
    {
        /// <summary>
        /// One full enrolment sits beside one holding only its id, so the list mixes a rich entry
        /// with a sparse one.
        /// </summary>
        private const string Xml = @"<m:ListaMatriculas xmlns:m=""http://gepe.min.edu.pt/mnet/schemas/matricula/v1"">
  <TotalMatriculas>2</TotalMatriculas>
  <Matricula>
    <IdMatricula>7</IdMatricula>
    <Aluno><NomeProprio>Ana</NomeProprio><NumNif>211111111</NumNif><TelfFixo>212345678</TelfFixo></Aluno>
    <Pai><NomeProprio>Rui</NomeProprio><Email>rui@example.pt</Email><Profissao>12</Profissao><NaturalidadePais>3</NaturalidadePais><TelfMovel>912345678</TelfMovel></Pai>
    <Escola><Preferencia>1</Preferencia><CodEscola>100</CodEscola></Escola>
    <Escola><Preferencia>2</Preferencia><CodEscola>200</CodEscola></Escola>
    <MotivoPai>2</MotivoPai>
  </Matricula>
  <Matricula><IdMatricula>8</IdMatricula></Matricula>
</m:ListaMatriculas>";

        [Fact]
        public void Reads_the_portal_enrolment_list()
        {
            var lista = (ListaMatriculas)new XmlSerializer(typeof(ListaMatriculas)).Deserialize(new StringReader(Xml));

            Assert.Equal(2, lista.TotalMatriculas);
            Assert.Equal(new[] { 7, 8 }, lista.Matricula.Select(m => m.IdMatricula));
            var matricula = lista.Matricula[0];
            Assert.Equal("Ana", matricula.Aluno.NomeProprio);
            Assert.True(matricula.Aluno.TelfFixoSpecified);
            Assert.Equal(212345678, matricula.Aluno.TelfFixo);
            // Pai's elements come back as one object array in document order, each value typed per
            // element (string, short, byte, int), while ItemsElementName holds the matching
            // element name at the same index.
            Assert.Equal(new object[] { "rui@example.pt", (short)12, (byte)3, 912345678 }, matricula.Pai.Items);
            Assert.Equal(new[] { ItemsChoiceType.Email, ItemsChoiceType.Profissao, ItemsChoiceType.NaturalidadePais, ItemsChoiceType.TelfMovel },
                matricula.Pai.ItemsElementName);
            Assert.Equal(new[] { 100, 200 }, matricula.Escola.Select(e => e.CodEscola));
            Assert.True(matricula.MotivoPaiSpecified);
            Assert.Equal(2, matricula.MotivoPai);
            // MotivoMae does not appear in the XML, so its Specified flag stays false.
            Assert.False(matricula.MotivoMaeSpecified);
        }
    }
}
