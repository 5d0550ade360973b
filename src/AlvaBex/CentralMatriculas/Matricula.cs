/*
 * Describes one enrolment record as plain properties that XmlSerializer maps to and from XML.
 * Matricula is the root and nests classes for the student, the guardian, Pai, Mae, the school
 * choices, medical details and additional details. None of these classes has logic, so element
 * names come from property names or from attributes. Optional value-type elements are paired with
 * an ignored XxxSpecified flag: the element is written only while the flag is true, and the flag
 * is set on reading when the element was present. CandidaturaMatricula extends the base
 * Candidatura with two text fields.
 */
using System.Xml.Serialization;

namespace AlvaBex.CentralMatriculas
{
    /// <summary>
    /// The only type inside the namespace block; the XML classes after its closing brace are in the
    /// global namespace. Both added fields are strings, so no date format is checked for the expiry
    /// date.
    /// </summary>
    public class CandidaturaMatricula : AlvaBex.CentralCandidaturas.Candidatura { 
        public string NomeCurso { get; set; }
        public string DataValidadeDocIdentAluno { get; set; }
    }
}

    /// <summary>
    /// As a root this element has no XML namespace. When it sits inside ListaMatriculas, the
    /// element attribute there sets its name and namespace instead.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Matricula
    {
        /// <summary>
        /// A value type with no Specified flag is always written, as 0 when never set; reading an
        /// absent element leaves it at 0.
        /// </summary>
        public int IdMatricula { get; set; }

        public string Tipo { get; set; }

        /// <summary>
        /// A reference member left null, like this one, is not written at all.
        /// </summary>
        public MatriculaAluno Aluno { get; set; }

        public MatriculaEncarregadoEducacao EncarregadoEducacao { get; set; }

        public MatriculaPai Pai { get; set; }

        public MatriculaMae Mae { get; set; }

        /// <summary>
        /// Each entry becomes its own Escola element directly under Matricula, with no wrapping
        /// element. A null or empty array writes none, and on reading every Escola element is
        /// collected in document order.
        /// </summary>
        [XmlElementAttribute("Escola")]
        public MatriculaEscola[] Escola { get; set; }

        public MatriculaInformacaoMedica InformacaoMedica { get; set; }

        public MatriculaInformacaoAdicional InformacaoAdicional { get; set; }

        public string Estado { get; set; }

        /// <summary>
        /// Byte, so the XML text must be a whole number from 0 to 255, or deserializing fails.
        /// </summary>
        public byte MotivoPai { get; set; }

        /// <summary>
        /// XmlSerializer writes MotivoPai only while this is true. Leaving it false drops the
        /// element even when MotivoPai is non-zero, so set both together.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool MotivoPaiSpecified { get; set; }

        public byte MotivoMae { get; set; }

        [XmlIgnoreAttribute()]
        public bool MotivoMaeSpecified { get; set; }

        public string EstaDelegadaNaUO { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class MatriculaAluno
    {
        public string NomeProprio { get; set; }

        public string Apelido { get; set; }

        public string Sexo { get; set; }

        public string DataNascimento { get; set; }

        public int NaturalidadePais { get; set; }

        public int Nacionalidade { get; set; }

        public string LocalPostal { get; set; }

        public string Cp3 { get; set; }

        public string Cp4 { get; set; }

        public string CodigoDiCoFreResidencia { get; set; }

        public string Morada { get; set; }

        public string NumPorta { get; set; }

        public string AndarLado { get; set; }

        public int TipoDoc { get; set; }

        public string NumDoc { get; set; }

        public string DataValidadeDoc { get; set; }

        public string NumSns { get; set; }

        /// <summary>
        /// Unsigned, so negative text fails to read.
        /// </summary>
        public ulong NumNiss { get; set; }

        public int NumNif { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Parsed as an integer, so leading zeros in the XML are not kept when written back, and a
        /// value that is not a plain integer fails to read.
        /// </summary>
        public int TelfFixo { get; set; }

        [XmlIgnoreAttribute()]
        public bool TelfFixoSpecified { get; set; }

        public int TelfMovel { get; set; }

        [XmlIgnoreAttribute()]
        public bool TelfMovelSpecified { get; set; }

        /// <summary>
        /// Unlike the phone fields above, this one has no Specified flag, so it is always written,
        /// as 0 when unset.
        /// </summary>
        public int ContactoEmergencia { get; set; }

        public int AnosFrequentadosPreEscolar { get; set; }

        [XmlIgnoreAttribute()]
        public bool AnosFrequentadosPreEscolarSpecified { get; set; }

        public string EstabelecimentoPreEscolar { get; set; }

        public int CodigoGEPE { get; set; }

        [XmlIgnoreAttribute()]
        public bool CodigoGEPESpecified { get; set; }

        public int CodigoDGRHE { get; set; }

        [XmlIgnoreAttribute()]
        public bool CodigoDGRHESpecified { get; set; } }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class MatriculaEncarregadoEducacao
    {
        public int Parentesco { get; set; }

        public string NomeProprio { get; set; }

        public string Apelido { get; set; }

        public string Sexo { get; set; }

        public string DataNascimento { get; set; }

        public int NaturalidadePais { get; set; }

        public int Nacionalidade { get; set; }

        public string LocalPostalResidencia { get; set; }

        public string Cp3Residencia { get; set; }

        public string Cp4Residencia { get; set; }

        public string CodigoDiCoFreResidencia { get; set; }

        public string MoradaResidencia { get; set; }

        public string NumPortaResidencia { get; set; }

        public string AndarLadoResidencia { get; set; }

        public int TipoDoc { get; set; }

        public string NumDoc { get; set; }

        /// <summary>
        /// Short, so values outside -32768 to 32767 fail to read.
        /// </summary>
        public short Profissao { get; set; }

        public byte SituacaoEmprego { get; set; }

        public byte FormacaoAcademica { get; set; }

        public string CodigoDiCoFreTrabalho { get; set; }

        /// <summary>
        /// This flag sits on a string member: the element is written only while the flag is true,
        /// even if the string is set.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool CodigoDiCoFreTrabalhoSpecified { get; set; }

        public string MoradaTrabalho { get; set; }

        public string NumPortaTrabalho { get; set; }

        public string AndarLadoTrabalho { get; set; }

        public string Cp4Trabalho { get; set; }

        [XmlIgnoreAttribute()]
        public bool Cp4TrabalhoSpecified { get; set; }

        public string Cp3Trabalho { get; set; }

        [XmlIgnoreAttribute()]
        public bool Cp3TrabalhoSpecified { get; set; }

        public string LocalPostalTrabalho { get; set; }

        public string Email { get; set; }

        public int TelfFixo { get; set; }

        [XmlIgnoreAttribute()]
        public bool TelfFixoSpecified { get; set; }

        public int TelfMovel { get; set; }

        [XmlIgnoreAttribute()]
        public bool TelfMovelSpecified { get; set; }

        public int TelfTrab { get; set; }

        [XmlIgnoreAttribute()]
        public bool TelfTrabSpecified { get; set; } }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class MatriculaPai
    {

        public string NomeProprio { get; set; }

        public string Apelido { get; set; }

        /// <summary>
        /// Holds every field after the two names as a flat list. Entry i is written as the element
        /// named by ItemsElementName[i], and its runtime type must match the type listed for that
        /// name: short for Profissao, int for the phones, byte for the code fields, string
        /// otherwise. Several names share string, so the parallel array is what tells them apart,
        /// and both arrays need the same length and order. Example: Items {"a", (short)5} with
        /// names {Email, Profissao} writes Email then Profissao.
        /// </summary>
        [XmlElementAttribute("Email", typeof(string))]
        [XmlElementAttribute("Profissao", typeof(short))]
        [XmlElementAttribute("NumPorta", typeof(string))]
        [XmlElementAttribute("NumDoc", typeof(string))]
        [XmlElementAttribute("NaturalidadePais", typeof(byte))]
        [XmlChoiceIdentifierAttribute("ItemsElementName")]
        [XmlElementAttribute("Cp3", typeof(string))]
        [XmlElementAttribute("Cp4", typeof(string))]
        [XmlElementAttribute("DataNascimento", typeof(string))]
        [XmlElementAttribute("FormacaoAcademica", typeof(byte))]
        [XmlElementAttribute("LocalPostal", typeof(string))]
        [XmlElementAttribute("Morada", typeof(string))]
        [XmlElementAttribute("Nacionalidade", typeof(byte))]
        [XmlElementAttribute("CodigoDiCoFreResidencia", typeof(string))]
        [XmlElementAttribute("AndarLado", typeof(string))]
        [XmlElementAttribute("SituacaoEmprego", typeof(byte))]
        [XmlElementAttribute("TelfFixo", typeof(int))]
        [XmlElementAttribute("TelfMovel", typeof(int))]
        [XmlElementAttribute("TelfTrab", typeof(int))]
        [XmlElementAttribute("TipoDoc", typeof(byte))]
        public object[] Items { get; set; }

        /// <summary>
        /// This array is not an element of its own; it is filled and read only through the choice
        /// identifier on Items, with one enum value per entry.
        /// </summary>
        [XmlElementAttribute("ItemsElementName"), XmlIgnore()]
        public ItemsChoiceType[] ItemsElementName { get; set; }

    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class MatriculaMae
    {

        public string NomeProprio { get; set; }

        public string Apelido { get; set; }

        public string DataNascimento { get; set; }

        /// <summary>
        /// Byte here where the student and guardian use int, so values above 255 fail to read into
        /// this type.
        /// </summary>
        public byte NaturalidadePais { get; set; }

        public byte Nacionalidade { get; set; }

        public string LocalPostal { get; set; }

        public string Cp3 { get; set; }

        /// <summary>
        /// Same pairing as on the other string members: Cp3 is written only while this is true.
        /// </summary>
        [XmlIgnoreAttribute()]
        public bool Cp3Specified { get; set; }

        public string Cp4 { get; set; }

        [XmlIgnoreAttribute()]
        public bool Cp4Specified { get; set; }

        public string CodigoDiCoFreResidencia { get; set; }

        [XmlIgnoreAttribute()]
        public bool CodigoDiCoFreResidenciaSpecified { get; set; }

        public string Morada { get; set; }

        public string NumPorta { get; set; }

        public string AndarLado { get; set; }

        public byte TipoDoc { get; set; }

        [XmlIgnoreAttribute()]
        public bool TipoDocSpecified { get; set; }

        public string NumDoc { get; set; }

        public short Profissao { get; set; }

        [XmlIgnoreAttribute()]
        public bool ProfissaoSpecified { get; set; }

        public byte SituacaoEmprego { get; set; }

        [XmlIgnoreAttribute()]
        public bool SituacaoEmpregoSpecified { get; set; }

        public byte FormacaoAcademica { get; set; }

        [XmlIgnoreAttribute()]
        public bool FormacaoAcademicaSpecified { get; set; }

        public string Email { get; set; }

        public int TelfFixo { get; set; }

        [XmlIgnoreAttribute()]
        public bool TelfFixoSpecified { get; set; }

        public int TelfMovel { get; set; }

        [XmlIgnoreAttribute()]
        public bool TelfMovelSpecified { get; set; }

        public int TelfTrab { get; set; }

        [XmlIgnoreAttribute()]
        public bool TelfTrabSpecified { get; set; } }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class MatriculaEscola
    {
        /// <summary>
        /// No type here has Specified flags, so every value-type member is always written, with 0
        /// or false as the default.
        /// </summary>
        public int Preferencia { get; set; }

        public bool Colocado { get; set; }

        public string NomeEscola { get; set; }

        public int CodEscola { get; set; }

        public bool TemIrmaosAFrequentar { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class MatriculaInformacaoMedica
    {
        public string CentroSaude { get; set; }

        /// <summary>
        /// Read as a number from 0 to 255, not as true/false text, so the value "true" fails to
        /// read.
        /// </summary>
        public byte TemVacinasEmDia { get; set; }

        public int ContactoCasoDeEmergencia { get; set; }
    }

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class MatriculaInformacaoAdicional
    {
        public string LinguaEstrangeira { get; set; }

        /// <summary>
        /// Like the other byte flags in this type, it accepts only whole numbers from 0 to 255.
        /// </summary>
        public byte NecessEducativasEspeciais { get; set; }

        public byte NecessApoioSocialEscolar { get; set; }

        public byte RecebeAbonoFamilia { get; set; }

        public byte FrequentaReligiaoEMoral { get; set; }

        public string MudancaModalidade { get; set; }

        public string MudancaCurso { get; set; }

        public string DisciplinasGerais { get; set; }

        public string Disciplinas { get; set; }

        public string EscalaoAbonoFamilia { get; set; }
    }

    /// <summary>
    /// Names the element of each entry of MatriculaPai.Items: one member per element name there.
    /// </summary>
    [XmlTypeAttribute(IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        /// <summary>
        /// Each member name must equal an element name on MatriculaPai.Items exactly, because the
        /// serializer matches them by name; renaming one breaks reading and writing of that
        /// element.
        /// </summary>
        Email,
        Profissao,
        NumPorta,
        NumDoc,
        NaturalidadePais,
        Cp3,
        Cp4,
        DataNascimento,
        FormacaoAcademica,
        LocalPostal,
        Morada,
        Nacionalidade,
        CodigoDiCoFreResidencia,
        AndarLado,
        SituacaoEmprego,
        TelfFixo,
        TelfMovel,
        TelfTrab,
        TipoDoc
    }
