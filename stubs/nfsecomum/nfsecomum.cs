// Stand-in for the host program's common library (nfsecomum): the plug-in interface the host loads,
// its log, XML signing, schema validation and common replies. Only what plugin_edza uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void RetornaURLs(ref string producao, ref string homologacao);
        void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        public static void WriteLine(string texto)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + texto);
        }
    }

    public static class AssinadorXml
    {
        /// <summary>
        /// Signs every element named tag (enveloped XML-DSig, reference to its atributoId) and
        /// appends the Signature after it, in tagPai or, when null, in the element's parent.
        /// </summary>
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string tagPai, ref XmlDocument doc)
        {
            List<XmlElement> elementos = new List<XmlElement>();
            foreach (XmlElement elemento in doc.GetElementsByTagName(tag))
                elementos.Add(elemento);
            foreach (XmlElement elemento in elementos)
            {
                SignedXml assinatura = new SignedXml(doc);
                assinatura.SigningKey = certificado.GetRSAPrivateKey();
                Reference referencia = new Reference("#" + elemento.GetAttribute(atributoId));
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                assinatura.KeyInfo = new KeyInfo();
                assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.ComputeSignature();
                XmlNode no = doc.ImportNode(assinatura.GetXml(), true);
                if (tagPai == null)
                    elemento.ParentNode.InsertAfter(no, elemento);
                else
                    doc.GetElementsByTagName(tagPai)[0].AppendChild(no);
            }
        }
    }

    public static class ValidadorXml
    {
        /// <summary>
        /// Validates doc against the schema (relative paths from the program's folder) and throws
        /// one exception listing every error.
        /// </summary>
        public static void ValidaXML(string ns, string xsd, XmlDocument doc)
        {
            XmlSchemaSet esquemas = new XmlSchemaSet();
            esquemas.Add(ns, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xsd));
            doc.Schemas = esquemas;
            StringBuilder erros = new StringBuilder();
            doc.Validate((sender, e) => erros.AppendLine(e.Severity + ": " + e.Message));
            if (erros.Length > 0)
                throw new XmlSchemaValidationException("XML invalido para " + xsd + ":\r\n" + erros);
        }
    }

    public static class Rotinas
    {
        public static string LoteNaoProcessado()
        {
            nfsetipos.ConsultarLoteRpsResposta resposta = new nfsetipos.ConsultarLoteRpsResposta();
            resposta.Situacao = 2;
            MemoryStream stm = new MemoryStream();
            new XmlSerializer(typeof(nfsetipos.ConsultarLoteRpsResposta)).Serialize(stm, resposta);
            return Encoding.UTF8.GetString(stm.ToArray());
        }
    }
}
