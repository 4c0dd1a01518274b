/*
 * Each call wraps its strings in an input object. SoapHttpClientProtocol.Invoke serializes that
 * object as the bare body element input in the nfse.abrasf.org.br namespace, posts it with the
 * operation's SOAPAction to the Url set on the instance, and reads back the body's output element.
 * The request and reply documents therefore travel as escaped text inside nfseDadosMsg and
 * outputXML, not as nested XML. A SOAP fault surfaces as a SoapException thrown from Invoke.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// SOAP client for the city's web service: five document/literal operations, each taking the fixed
// header and the request document as strings and answering the reply document as a string.
namespace proxy_edza
{
    [WebServiceBinding(Name = "NfseSoapBinding", Namespace = "http://nfse.abrasf.org.br")]
    public partial class Nfse : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://nfse.abrasf.org.br/RecepcionarLoteRps", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("output", Namespace = "http://nfse.abrasf.org.br")]
        public output RecepcionarLoteRps([XmlElement(Namespace = "http://nfse.abrasf.org.br")] input input)
        {
            // Invoke finds this method's attributes by the name passed, so the string must match
            // the C# method name; element 0 of the result array is the single return value.
            return (output)Invoke("RecepcionarLoteRps", new object[] { input })[0];
        }

        [SoapDocumentMethod("http://nfse.abrasf.org.br/ConsultarLoteRps", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("output", Namespace = "http://nfse.abrasf.org.br")]
        public output ConsultarLoteRps([XmlElement(Namespace = "http://nfse.abrasf.org.br")] input input)
        {
            return (output)Invoke("ConsultarLoteRps", new object[] { input })[0];
        }

        /// <summary>
        /// Both the method and its SOAPAction are named ConsultarNfsePorRps, not ConsultarNfseRps.
        /// </summary>
        [SoapDocumentMethod("http://nfse.abrasf.org.br/ConsultarNfsePorRps", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("output", Namespace = "http://nfse.abrasf.org.br")]
        public output ConsultarNfsePorRps([XmlElement(Namespace = "http://nfse.abrasf.org.br")] input input)
        {
            return (output)Invoke("ConsultarNfsePorRps", new object[] { input })[0];
        }

        [SoapDocumentMethod("http://nfse.abrasf.org.br/ConsultarNfse", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("output", Namespace = "http://nfse.abrasf.org.br")]
        public output ConsultarNfse([XmlElement(Namespace = "http://nfse.abrasf.org.br")] input input)
        {
            return (output)Invoke("ConsultarNfse", new object[] { input })[0];
        }

        [SoapDocumentMethod("http://nfse.abrasf.org.br/CancelarNfse", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("output", Namespace = "http://nfse.abrasf.org.br")]
        public output CancelarNfse([XmlElement(Namespace = "http://nfse.abrasf.org.br")] input input)
        {
            return (output)Invoke("CancelarNfse", new object[] { input })[0];
        }
    }

    [XmlType(AnonymousType = true, Namespace = "http://nfse.abrasf.org.br")]
    public partial class input
    {
        public string nfseCabecMsg;
        /// <summary>
        /// The request document as a string; the serializer escapes its markup, so a &lt; in the
        /// document is written as &amp;lt;.
        /// </summary>
        public string nfseDadosMsg;
    }

    [XmlType(AnonymousType = true, Namespace = "http://nfse.abrasf.org.br")]
    public partial class output
    {
        /// <summary>
        /// The reply document as text, already unescaped by the serializer when Invoke returns.
        /// </summary>
        public string outputXML;
    }
}
