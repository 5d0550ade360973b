/*
 * Wraps a batch of Matricula records under one root in a fixed namespace, while the count and
 * record elements have no namespace. TotalMatriculas is set independently of the array's length.
 */
using System.Xml.Serialization;
[XmlTypeAttribute(AnonymousType = true, Namespace = "http://gepe.min.edu.pt/mnet/schemas/matricula/v1")]
[XmlRootAttribute(Namespace = "http://gepe.min.edu.pt/mnet/schemas/matricula/v1", IsNullable = false)]
[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
public class ListaMatriculas {

    [XmlElementAttribute(Namespace = "")]
    public ushort TotalMatriculas { get; set; }

    [XmlElementAttribute("Matricula", Namespace = "")]
    public Matricula[] Matricula { get; set; } }
