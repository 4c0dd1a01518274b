/*
 * Maps each request and reply document of the service onto classes of public fields that
 * XmlSerializer writes and reads. A request is built as an object graph under its root class, and
 * a reply is read back into its root class. Every root class carries the same ABRASF namespace in
 * its XmlRoot. A reply that may carry either a result or a ListaMensagemRetorno keeps it in an
 * object field whose runtime type chooses the element, so readers test that type. Optional
 * value-type fields travel with a bool ...Specified partner, which decides whether the element is
 * written and, after reading, tells whether it was present.
 */
using System;
using System.Xml.Serialization;

// The city's layout (ABRASF 1.0 style), XmlSerializer classes in the xsd.exe manner: the request
// documents validated by nfse_edza.xsd and the replies read by plugin_edza.
namespace nfse_edza
{
    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsEnvio
    {
        public tcLoteRps LoteRps;
    }

    public partial class tcLoteRps
    {
        public string NumeroLote;
        public string Cnpj;
        public string InscricaoMunicipal;
        /// <summary>
        /// A plain int, written as set. Nothing here ties it to ListaRps.Length, so whoever fills
        /// the batch keeps both in step.
        /// </summary>
        public int QuantidadeRps;
        /// <summary>
        /// Written as a ListaRps wrapper with one Rps child per array entry; a null array leaves
        /// the wrapper out.
        /// </summary>
        [XmlArrayItem("Rps", IsNullable = false)]
        public tcRps[] ListaRps;
        /// <summary>
        /// Serialized as the attribute id of LoteRps, not as a child element; null leaves the
        /// attribute out.
        /// </summary>
        [XmlAttribute]
        public string id;
    }

    public partial class tcRps
    {
        public tcInfRps InfRps;
    }

    public partial class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        /// <summary>
        /// Written in xs:dateTime form: a Local value carries its UTC offset, a Utc value ends in
        /// Z, and an Unspecified value has neither.
        /// </summary>
        public DateTime DataEmissao;
        /// <summary>
        /// NaturezaOperacao and the other sbyte codes without a Specified partner are always
        /// written, as plain numbers such as 1; an unset one goes out as 0.
        /// </summary>
        public sbyte NaturezaOperacao;
        public sbyte RegimeEspecialTributacao;
        /// <summary>
        /// RegimeEspecialTributacao is written only when this is true; with false the element is
        /// left out whatever its value. On reading, the serializer sets this to true when the
        /// element appears.
        /// </summary>
        [XmlIgnore]
        public bool RegimeEspecialTributacaoSpecified;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivadorCultural;
        public sbyte Status;
        /// <summary>
        /// Null leaves the element out, as with the other reference-type fields of these classes.
        /// </summary>
        public tcIdentificacaoRps RpsSubstituido;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public tcIdentificacaoIntermediarioServico IntermediarioServico;
        [XmlAttribute]
        public string id;
    }

    public partial class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        public sbyte Tipo;
    }

    public partial class tcDadosServico
    {
        public tcValores Valores;
        public string ItemListaServico;
        public int CodigoCnae;
        [XmlIgnore]
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        /// <summary>
        /// No Specified partner, so it is always written; left unset it goes out as 0.
        /// </summary>
        public int CodigoMunicipio;
    }

    public partial class tcValores
    {
        /// <summary>
        /// Always written. Decimals are written in invariant form, so 1500.5 goes out as 1500.5
        /// with a point whatever the machine's culture.
        /// </summary>
        public decimal ValorServicos;
        /// <summary>
        /// For this and each decimal below with a ...Specified partner, the amount is written only
        /// when the partner is true. For example, ValorPis = 12.50 with ValorPisSpecified false
        /// sends no ValorPis element.
        /// </summary>
        public decimal ValorDeducoes;
        [XmlIgnore]
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        [XmlIgnore]
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        [XmlIgnore]
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        [XmlIgnore]
        public bool ValorInssSpecified;
        public decimal ValorIr;
        [XmlIgnore]
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        [XmlIgnore]
        public bool ValorCsllSpecified;
        public sbyte IssRetido;
        public decimal ValorIss;
        [XmlIgnore]
        public bool ValorIssSpecified;
        public decimal ValorIssRetido;
        [XmlIgnore]
        public bool ValorIssRetidoSpecified;
        public decimal OutrasRetencoes;
        [XmlIgnore]
        public bool OutrasRetencoesSpecified;
        public decimal BaseCalculo;
        [XmlIgnore]
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        [XmlIgnore]
        public bool AliquotaSpecified;
        /// <summary>
        /// Nothing here computes this from the other amounts; it is sent as set.
        /// </summary>
        public decimal ValorLiquidoNfse;
        [XmlIgnore]
        public bool ValorLiquidoNfseSpecified;
        public decimal DescontoIncondicionado;
        [XmlIgnore]
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        [XmlIgnore]
        public bool DescontoCondicionadoSpecified;
    }

    public partial class tcIdentificacaoPrestador
    {
        public string Cnpj;
        public string InscricaoMunicipal;
    }

    public partial class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public partial class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public partial class tcCpfCnpj
    {
        /// <summary>
        /// One string written under the element that ItemElementName names: with Cpf the value goes
        /// out as a Cpf element, with Cnpj as a Cnpj element. Cnpj is the enum's first member, so
        /// an unset ItemElementName writes Cnpj.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    /// <summary>
    /// Used only as the choice identifier for tcCpfCnpj.Item, so its member names must match the
    /// element names exactly; IncludeInSchema keeps it out of generated schemas.
    /// </summary>
    [XmlType(IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf,
    }

    public partial class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        [XmlIgnore]
        public bool CodigoMunicipioSpecified;
        public string Uf;
        /// <summary>
        /// Held as an int, so a value starting with 0 is written without that digit (01310100 goes
        /// out as 1310100). It is written only when CepSpecified is true.
        /// </summary>
        public int Cep;
        [XmlIgnore]
        public bool CepSpecified;
    }

    public partial class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public partial class tcIdentificacaoIntermediarioServico
    {
        public string RazaoSocial;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class EnviarLoteRpsResposta
    {
        /// <summary>
        /// Items and ItemsElementName run in parallel: Items[i] holds the value and
        /// ItemsElementName[i] its element name. The identifier is needed because NumeroLote and
        /// Protocolo are both strings. For example, NumeroLote 12 followed by Protocolo A1 reads as
        /// Items {"12", "A1"} and ItemsElementName {NumeroLote, Protocolo}.
        /// </summary>
        [XmlElement("DataRecebimento", typeof(DateTime))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("NumeroLote", typeof(string))]
        [XmlElement("Protocolo", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items;
        /// <summary>
        /// XmlIgnore wins over XmlElement here, so the array is never written as an element of its
        /// own; the serializer fills it while reading Items.
        /// </summary>
        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName;
    }

    [XmlType(IncludeInSchema = false)]
    public enum ItemsChoiceType3
    {
        DataRecebimento,
        ListaMensagemRetorno,
        NumeroLote,
        Protocolo,
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class ListaMensagemRetorno
    {
        /// <summary>
        /// Repeated MensagemRetorno children with no wrapper of their own, one array entry each.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    public partial class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class ConsultarLoteRpsResposta
    {
        /// <summary>
        /// Holds a ListaMensagemRetorno or a ConsultarLoteRpsRespostaListaNfse. The two types
        /// differ, so the runtime type alone picks the element, and a reader tells the outcome by
        /// testing the type of Item.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaNfse", typeof(ConsultarLoteRpsRespostaListaNfse))]
        public object Item;
    }

    public partial class ConsultarLoteRpsRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    public partial class tcCompNfse
    {
        public tcNfse Nfse;
    }

    public partial class tcNfse
    {
        public tcInfNfse InfNfse;
    }

    public partial class tcInfNfse
    {
        public string Numero;
        public string CodigoVerificacao;
        /// <summary>
        /// DataEmissao, DataEmissaoRps and Competencia are full DateTime values; an element missing
        /// from the reply leaves DateTime.MinValue.
        /// </summary>
        public DateTime DataEmissao;
        public tcIdentificacaoRps IdentificacaoRps;
        public DateTime DataEmissaoRps;
        public sbyte NaturezaOperacao;
        public sbyte OptanteSimplesNacional;
        public sbyte IncentivadorCultural;
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcDadosPrestador PrestadorServico;
        public tcDadosTomador TomadorServico;
        public tcIdentificacaoIntermediarioServico IntermediarioServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        [XmlAttribute]
        public string id;
    }

    public partial class tcDadosPrestador
    {
        public tcIdentificacaoPrestador IdentificacaoPrestador;
        public tcEndereco Endereco;
    }

    public partial class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseRpsResposta
    {
        /// <summary>
        /// Unlike the other queries, a found note comes as one tcCompNfse directly, with no list
        /// wrapper.
        /// </summary>
        [XmlElement("CompNfse", typeof(tcCompNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string NumeroNfse;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class ConsultarNfseResposta
    {
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("ListaNfse", typeof(ConsultarNfseRespostaListaNfse))]
        public object Item;
    }

    public partial class ConsultarNfseRespostaListaNfse
    {
        [XmlElement("CompNfse")]
        public tcCompNfse[] CompNfse;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public partial class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    public partial class tcInfPedidoCancelamento
    {
        public tcIdentificacaoNfse IdentificacaoNfse;
        public string CodigoCancelamento;
        [XmlAttribute]
        public string id;
    }

    public partial class tcIdentificacaoNfse
    {
        public string Numero;
        public string Cnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd", IsNullable = false)]
    public partial class CancelarNfseResposta
    {
        /// <summary>
        /// Holds either a tcCancelamentoNfse or a ListaMensagemRetorno, told apart by the runtime
        /// type of Item.
        /// </summary>
        [XmlElement("Cancelamento", typeof(tcCancelamentoNfse))]
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        public object Item;
    }

    public partial class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
    }

    public partial class tcConfirmacaoCancelamento
    {
        public tcPedidoCancelamento Pedido;
        public DateTime DataHoraCancelamento;
    }
}
