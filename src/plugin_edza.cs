/*
 * Translates between a common NFS-e layout (nfsetipos) and one city's layout (nfse_edza) to send
 * RPS lots, poll lots, query invoices and cancel them. Each public entry point builds the city
 * request through a Converte…Envio helper and runs it through XmlSerializer. It signs the send and
 * cancel payloads when a certificate is given, and posts the result through the proxy with a fixed
 * header. The reply is deserialized and mapped back by a Converte…Resposta helper; ConverteNfse
 * and ConverteListaMensagemRetorno are shared by the reply mappings that carry invoices or
 * messages. The municipal registration in every request comes from Credenciais.Usuario, not from
 * the request body. The synchronous send chains a send with repeated lot queries and depends on
 * the Situacao codes that ConverteConsultarLoteRpsResposta assigns.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Services.Protocols;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;

using nfsecomum;

namespace plugins
{
    /// <summary>
    /// Plugin for one city's service. Every public Beltaro method follows the same pipeline:
    /// convert the common request to the city layout, serialize it, sign it where needed, validate
    /// it against nfse_edza.xsd, call the proxy, then deserialize the reply and convert it back to
    /// the common layout as the XML string returned through resposta.
    /// </summary>
    public class plugin_edza : IPluginSolucao
    {
        /// <summary>
        /// Appended to the first log line of each Beltaro method, so a log shows which build
        /// handled a request.
        /// </summary>
        private const string VERSAO = "v1.0.2  04/06/2014";
        /// <summary>
        /// Passed as the namespace argument of every ValidadorXml.ValidaXML call, alongside
        /// nfse_edza.xsd. No request is built with it directly.
        /// </summary>
        private const string NAMESPACE = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd";
        /// <summary>
        /// Sent unchanged as nfseCabecMsg beside every payload. The payload itself travels
        /// separately in nfseDadosMsg.
        /// </summary>
        private const string CABECALHO = "<cabecalho versao=\"1.0\"><versaoDados>1</versaoDados></cabecalho>";
        /// <summary>
        /// Logged whenever Credenciais.Usuario is null or empty. The request is not stopped: it
        /// still goes out with an empty InscricaoMunicipal.
        /// </summary>
        private const string MSG_ERRO_IM = " ***  ERRO: a IM do prestador deve ser informada na tag <Credenciais><Usuario>, no formato exigido pela prefeitura, ex: Zeros a esquerda + IM + 011: Formando no total 13 posições";

        private string protocolo;

        public plugin_edza()
        {
            // ServicePointManager is static, so this assignment replaces the server-certificate
            // callback for every HTTPS connection in the process, not only this plugin's. It is
            // assigned again each time a plugin instance is constructed.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidaCertificado;
        }

        /// <summary>
        /// Fills both ref parameters with fixed endpoints. The Beltaro methods do not read these
        /// values themselves; they use whatever url they are given.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "http://nfse-producao.example:9090/webservicenfse/nfse/services?wsdl";
            homologacao = "http://203.0.113.27:9090/webservicenfse/nfse/services";
        }

        /// <summary>
        /// Accepts the server certificate only when the platform reported no policy error at all. A
        /// name mismatch, an unavailable certificate or an untrusted chain each make the callback
        /// return false, and the handshake fails. The log line reads certificate before the check
        /// is made.
        /// </summary>
        private static bool ValidaCertificado(
            object sender, X509Certificate certificate, X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Sends one lot and returns the common EnviarLoteRpsResposta as XML through resposta.
        /// envio.Credenciais, envio.ComplementoLote.DadosPrestador.Endereco and the lot must all be
        /// filled, because the conversion reads the registration and the provider's municipality
        /// from them. An exception from conversion, signing, validation, the call or
        /// deserialization propagates and leaves resposta as the caller passed it.
        /// </summary>
        public void BeltaroEnviarLoteRps(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
	    Log.WriteLine("plugin_edza BeltaroEnviarLoteRps " + VERSAO);

            nfse_edza.EnviarLoteRpsEnvio envioOrig = ConverteEnviarLoteRpsEnvio(envio.EnviarLoteRpsEnvio, envio);

            // 512000 is only the starting capacity. The stream grows as needed, and Length counts
            // just the bytes written, which is what sizes buffer below.
            Stream stm = new MemoryStream(512000);
            XmlSerializer xs = new XmlSerializer(typeof(nfse_edza.EnviarLoteRpsEnvio));
            xs.Serialize(stm, envioOrig);
            stm.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[stm.Length];
            stm.Read(buffer, 0, (int) stm.Length);

            string xmlStr = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xmlStr);

            // The serialized text is loaded into an XmlDocument because both AssinaXML and
            // ValidaXML work on the DOM rather than on the string.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStr);

            if (certificado != null)
            {
                Log.WriteLine("certificado versao: " + certificado.Version);
                Log.WriteLine("certificado expira: " + certificado.GetExpirationDateString());
                // InfRps is signed before LoteRps. The RPS elements sit inside the lot
                // (LoteRps.ListaRps[i].InfRps), so reversing the order would change the lot's
                // content after its signature had been made.
                AssinadorXml.AssinaXML(certificado, "InfRps", "id", null, ref doc);
                AssinadorXml.AssinaXML(certificado, "LoteRps", "id", null, ref doc);
            }
            // xmlStr is re-read from the DOM in both branches. Without a certificate the payload
            // is therefore the reprinted DOM, not the raw serializer text.
            xmlStr = doc.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xmlStr);

            // Validation runs after signing, so the schema check sees exactly the DOM whose text
            // was just taken for sending.
            ValidadorXml.ValidaXML(NAMESPACE, @"nfse_edza.xsd", doc);

            proxy_edza.Nfse nfse = new proxy_edza.Nfse();
            nfse.Url = url;
            // StartsWith with a plain string is case-sensitive, so a URL written with an
            // upper-case scheme gets no client certificate.
            if (url.StartsWith("https"))
            {
                nfse.ClientCertificates.Add(certificado);
            }
            proxy_edza.input inputElement = new proxy_edza.input();
            inputElement.nfseCabecMsg = CABECALHO;
            inputElement.nfseDadosMsg = xmlStr;
            // outputXML carries the city's reply document as a string. Everything after this point
            // works from that string.
            proxy_edza.output outputElement = nfse.RecepcionarLoteRps(inputElement);
            string xmlResp = outputElement.outputXML;
            Log.WriteLine("RESPOSTA\r\n" + xmlResp);

            stm = new MemoryStream(512000);
            // The reply string is encoded back to UTF-8 bytes so XmlSerializer can read it from a
            // stream. The rewind is needed, or Deserialize would start reading at the end of what
            // was just written.
            buffer = Encoding.UTF8.GetBytes(xmlResp);
            stm.Write(buffer, 0, buffer.Length);
            stm.Seek(0, SeekOrigin.Begin);
            XmlSerializer xsResposta = new XmlSerializer(typeof(nfse_edza.EnviarLoteRpsResposta));
            nfse_edza.EnviarLoteRpsResposta respostaOrig = (nfse_edza.EnviarLoteRpsResposta) xsResposta.Deserialize(stm);

            nfsetipos.EnviarLoteRpsResposta respostaDest;

            // The city's choice items are mapped position by position, so the common reply keeps
            // the city's element order.
            respostaDest = ConverteEnviarLoteRpsResposta(respostaOrig);

            stm = new MemoryStream(512000);
            xs = new XmlSerializer(typeof(nfsetipos.EnviarLoteRpsResposta));
            xs.Serialize(stm, respostaDest);
            stm.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stm.Length];
            stm.Read(buffer, 0, (int) stm.Length);
            // This is the only assignment to resposta, so a failure anywhere above leaves the
            // caller's value untouched.
            resposta = Encoding.UTF8.GetString(buffer);
        }

        /// <summary>
        /// Sends the lot, then, when the reply carries a protocol, polls the lot query up to
        /// tentativas times with intervalo seconds between polls. Polling stops on Situacao 3 or 4.
        /// If the last reply still shows 1 or 2, or tentativas is zero or less so that no poll
        /// runs, resposta is replaced by Rotinas.LoteNaoProcessado(). Example: tentativas 3 and
        /// intervalo 5, with a lot that keeps answering E179, make three queries and three sleeps
        /// (15 seconds), then return the not-processed reply.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(nfsetipos.BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_edza BeltaroEnviarLoteRpsSincrono " + VERSAO);
            BeltaroEnviarLoteRps(envio, url, certificado, ref resposta);
            // Without a Protocolo, no query is made. Replace then renames every occurrence of
            // EnviarLoteRpsResposta, opening and closing tags alike, so the caller receives the
            // send reply under the query's root name.
            if (resposta.Contains("<Protocolo>"))
            {
                // 11 is the length of "<Protocolo>", so ini points at the first character of the
                // protocol text. Only the first Protocolo element in the converted reply is read.
                int ini = resposta.IndexOf("<Protocolo>") + 11;
                int fim = resposta.IndexOf("</Protocolo>");
                string protocolo = resposta.Substring(ini, fim - ini);
                // A common lot query is assembled from the send request, so the ordinary
                // BeltaroConsultarLoteRps can be reused for polling without a separate code path.
                nfsetipos.BeltaroConsultarLoteRpsEnvio env = new nfsetipos.BeltaroConsultarLoteRpsEnvio();
                env.Credenciais = envio.Credenciais;
                env.ConsultarLoteRpsEnvio = new nfsetipos.ConsultarLoteRpsEnvio();
                env.ConsultarLoteRpsEnvio.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                env.ConsultarLoteRpsEnvio.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // The provider document is taken from the lot header, keeping both its value and
                // its CPF/CNPJ kind.
                env.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item;
                env.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName = envio.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.ItemElementName;
                if( envio.Credenciais.Usuario != null && envio.Credenciais.Usuario != "" )
                {
                  env.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal = envio.Credenciais.Usuario;
                }
                else
                {
                  Log.WriteLine(MSG_ERRO_IM);
                  env.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal = "";
                }
                env.ConsultarLoteRpsEnvio.Protocolo = protocolo;
                // Starting at 1 means that, when no poll runs at all, the test after the loop
                // treats the lot as not processed.
                string situacao = "1";
                for (int i = 0; i < tentativas; i++)
                {
                    // Each poll overwrites resposta, so after the loop it holds the converted
                    // reply of the last query.
                    BeltaroConsultarLoteRps(env, url, certificado, ref resposta);
                    // 10 is the length of "<Situacao>". The value is the text between the first
                    // opening tag and the first closing tag, so "<Situacao>4</Situacao>" yields
                    // "4". ConverteConsultarLoteRpsResposta writes 2 for a first message code of
                    // E179, 3 for other messages and 4 when invoices came back.
                    ini = resposta.IndexOf("<Situacao>") + 10;
                    fim = resposta.IndexOf("</Situacao>");
                    situacao = resposta.Substring(ini, fim - ini);
                    Log.WriteLine("Situacao: " + situacao);
                    // 3 and 4 end the polling. A 2 means the city still answered E179, so the loop
                    // goes on.
                    if (situacao.Equals("3") || situacao.Equals("4"))
                        break;
                    // The sleep also follows the last non-final poll, so a lot that never settles
                    // costs tentativas × intervalo seconds of waiting in total.
                    Thread.Sleep(intervalo * 1000);
                }

                // A lot still at 1 or 2 is reported with the shared not-processed reply instead of
                // the last query result.
                if (situacao.Equals("1") || situacao.Equals("2"))
                    resposta = Rotinas.LoteNaoProcessado();
            }
            else
                resposta = resposta.Replace("EnviarLoteRpsResposta", "ConsultarLoteRpsResposta");
        }

        /// <summary>
        /// Queries a lot by protocol. Unlike sending and cancelling, this request is never signed;
        /// certificado serves only as the client certificate for an https URL. The Situacao written
        /// into resposta here is what drives the polling loop in BeltaroEnviarLoteRpsSincrono.
        /// </summary>
        public void BeltaroConsultarLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
	    Log.WriteLine("plugin_edza BeltaroConsultarLoteRps " + VERSAO);

            nfse_edza.ConsultarLoteRpsEnvio envioOrig = ConverteConsultarLoteRpsEnvio(envio);

            Stream stm = new MemoryStream(512000);
            XmlSerializer xs = new XmlSerializer(typeof(nfse_edza.ConsultarLoteRpsEnvio));
            xs.Serialize(stm, envioOrig);
            stm.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[stm.Length];
            stm.Read(buffer, 0, (int)stm.Length);

            string xmlStr = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xmlStr);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStr);

            ValidadorXml.ValidaXML(NAMESPACE, @"nfse_edza.xsd", doc);
            proxy_edza.Nfse nfse = new proxy_edza.Nfse();
            nfse.Url = url;
            if (url.StartsWith("https"))
            {
                nfse.ClientCertificates.Add(certificado);
            }
            proxy_edza.input inputElement = new proxy_edza.input();
            inputElement.nfseCabecMsg = CABECALHO;
            inputElement.nfseDadosMsg = xmlStr;
            proxy_edza.output outputElement = nfse.ConsultarLoteRps(inputElement);
            string xmlResp = outputElement.outputXML;
            Log.WriteLine("RESPOSTA\r\n" + xmlResp);

            stm = new MemoryStream(512000);
            buffer = Encoding.UTF8.GetBytes(xmlResp);
            stm.Write(buffer, 0, buffer.Length);
            stm.Seek(0, SeekOrigin.Begin);
            XmlSerializer xsResposta = new XmlSerializer(typeof(nfse_edza.ConsultarLoteRpsResposta));
            nfse_edza.ConsultarLoteRpsResposta respostaOrig = (nfse_edza.ConsultarLoteRpsResposta)xsResposta.Deserialize(stm);

            nfsetipos.ConsultarLoteRpsResposta respostaDest;

            respostaDest = ConverteConsultarLoteRpsResposta(respostaOrig);

            stm = new MemoryStream(512000);
            xs = new XmlSerializer(typeof(nfsetipos.ConsultarLoteRpsResposta));
            xs.Serialize(stm, respostaDest);
            stm.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stm.Length];
            stm.Read(buffer, 0, (int) stm.Length);
            resposta = Encoding.UTF8.GetString(buffer);
	}

        /// <summary>
        /// Looks up the invoice issued for one RPS. The RPS identity and provider document come
        /// from envio.ConsultarNfseRpsEnvio, and the registration comes from Credenciais.Usuario.
        /// Unlike the lot query, this method also logs the converted reply.
        /// </summary>
        public void BeltaroConsultarNfseRps(nfsetipos.BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
	    Log.WriteLine("plugin_edza BeltaroConsultarNfseRps " + VERSAO);

            nfse_edza.ConsultarNfseRpsEnvio envioOrig = ConverteConsultarNfseRpsEnvio(envio.ConsultarNfseRpsEnvio, envio);

            Stream stm = new MemoryStream(512000);
            XmlSerializer xs = new XmlSerializer(typeof(nfse_edza.ConsultarNfseRpsEnvio));
            xs.Serialize(stm, envioOrig);
            stm.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[stm.Length];
            stm.Read(buffer, 0, (int)stm.Length);

            string xmlStr = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xmlStr);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStr);

            ValidadorXml.ValidaXML(NAMESPACE, @"nfse_edza.xsd", doc);
            proxy_edza.Nfse nfse = new proxy_edza.Nfse();
            nfse.Url = url;
            if (url.StartsWith("https"))
            {
                nfse.ClientCertificates.Add(certificado);
            }
            proxy_edza.input inputElement = new proxy_edza.input();
            inputElement.nfseCabecMsg = CABECALHO;
            inputElement.nfseDadosMsg = xmlStr;
            proxy_edza.output outputElement = nfse.ConsultarNfsePorRps(inputElement);
            string xmlResp = outputElement.outputXML;
            Log.WriteLine("RESPOSTA\r\n" + xmlResp);

            stm = new MemoryStream(512000);
            buffer = Encoding.UTF8.GetBytes(xmlResp);
            stm.Write(buffer, 0, buffer.Length);
            stm.Seek(0, SeekOrigin.Begin);
            XmlSerializer xsResposta = new XmlSerializer(typeof(nfse_edza.ConsultarNfseRpsResposta));
            nfse_edza.ConsultarNfseRpsResposta respostaOrig = (nfse_edza.ConsultarNfseRpsResposta)xsResposta.Deserialize(stm);

            nfsetipos.ConsultarNfseRpsResposta respostaDest;

            // The city answers with either one CompNfse or a message list.
            // ConverteConsultarNfseRpsResposta maps whichever arrived and leaves Item empty for
            // anything else.
            respostaDest = ConverteConsultarNfseRpsResposta(respostaOrig);

            stm = new MemoryStream(512000);
            xs = new XmlSerializer(typeof(nfsetipos.ConsultarNfseRpsResposta));
            xs.Serialize(stm, respostaDest);
            stm.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stm.Length];

            // The count Read returns is not checked. The read relies on a MemoryStream returning
            // everything in one call.
            stm.Read(buffer, 0, (int)stm.Length);
            resposta = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }

        /// <summary>
        /// Queries invoices by number. The common request describes a range, but only its starting
        /// number reaches the city (see ConverteConsultarNfseEnvio). Only the first invoice in the
        /// city's list is mapped back.
        /// </summary>
        public void BeltaroConsultarNfse(nfsetipos.BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
	    Log.WriteLine("plugin_edza BeltaroConsultarNfse " + VERSAO);

            nfse_edza.ConsultarNfseEnvio envioOrig = ConverteConsultarNfseEnvio(envio.ConsultarNfseFaixaEnvio, envio);

            Stream stm = new MemoryStream(512000);
            XmlSerializer xs = new XmlSerializer(typeof(nfse_edza.ConsultarNfseEnvio));
            xs.Serialize(stm, envioOrig);
            stm.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[stm.Length];
            stm.Read(buffer, 0, (int)stm.Length);

            string xmlStr = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xmlStr);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStr);

            ValidadorXml.ValidaXML(NAMESPACE, @"nfse_edza.xsd", doc);
            proxy_edza.Nfse nfse = new proxy_edza.Nfse();
            nfse.Url = url;
            if (url.StartsWith("https"))
            {
                nfse.ClientCertificates.Add(certificado);
            }
            proxy_edza.input inputElement = new proxy_edza.input();
            inputElement.nfseCabecMsg = CABECALHO;
            inputElement.nfseDadosMsg = xmlStr;
            proxy_edza.output outputElement = nfse.ConsultarNfse(inputElement);
            string xmlResp = outputElement.outputXML;
            Log.WriteLine("RESPOSTA\r\n" + xmlResp);

            stm = new MemoryStream(512000);
            buffer = Encoding.UTF8.GetBytes(xmlResp);
            stm.Write(buffer, 0, buffer.Length);
            stm.Seek(0, SeekOrigin.Begin);
            XmlSerializer xsResposta = new XmlSerializer(typeof(nfse_edza.ConsultarNfseResposta));
            nfse_edza.ConsultarNfseResposta respostaOrig = (nfse_edza.ConsultarNfseResposta)xsResposta.Deserialize(stm);

            // The city reply type is ConsultarNfseResposta, while the common side uses the range
            // reply type ConsultarNfseFaixaResposta. Both types must be kept in step with the
            // serializers created below.
            nfsetipos.ConsultarNfseFaixaResposta respostaDest;

            respostaDest = ConverteConsultarNfseResposta(respostaOrig);

            stm = new MemoryStream(512000);
            xs = new XmlSerializer(typeof(nfsetipos.ConsultarNfseFaixaResposta));
            xs.Serialize(stm, respostaDest);
            stm.Seek(0, SeekOrigin.Begin);
            buffer = new byte[stm.Length];

            stm.Read(buffer, 0, (int)stm.Length);
            resposta = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("RESPOSTA convertida\r\n" + resposta);
        }

        /// <summary>
        /// Cancels one invoice. With a certificate, InfPedidoCancelamento is signed and the signed
        /// DOM is sent. Without one, the serializer's original text is sent unsigned. The reply is
        /// either serialized from the converted object or rebuilt by hand from the raw XML,
        /// depending on the test further down.
        /// </summary>
        public void BeltaroCancelarNfse(nfsetipos.BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta)
        {
	    Log.WriteLine("plugin_edza BeltaroCancelarNfse " + VERSAO);

            nfse_edza.CancelarNfseEnvio envioOrig = ConverteCancelarNfseEnvio(envio.CancelarNfseEnvio, envio);

            Stream stm = new MemoryStream(512000);
            XmlSerializer xs = new XmlSerializer(typeof(nfse_edza.CancelarNfseEnvio));
            xs.Serialize(stm, envioOrig);
            stm.Seek(0, SeekOrigin.Begin);
            byte[] buffer = new byte[stm.Length];
            stm.Read(buffer, 0, (int)stm.Length);

            string xmlStr = Encoding.UTF8.GetString(buffer);
            Log.WriteLine("ENVIO convertido\r\n" + xmlStr);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlStr);

            if (certificado != null)
            {
                AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "id", null, ref doc);
                // Only here is the signed DOM copied back to xmlStr. Without a certificate, xmlStr
                // keeps the serializer text even though the DOM is still what gets validated.
                xmlStr = doc.OuterXml;
            }
            Log.WriteLine("ENVIO assinado\r\n" + xmlStr);

            ValidadorXml.ValidaXML(NAMESPACE, @"nfse_edza.xsd", doc);

            proxy_edza.Nfse nfse = new proxy_edza.Nfse();
            nfse.Url = url;
            if (url.StartsWith("https"))
            {
                nfse.ClientCertificates.Add(certificado);
            }
            proxy_edza.input inputElement = new proxy_edza.input();
            inputElement.nfseCabecMsg = CABECALHO;
            inputElement.nfseDadosMsg = xmlStr;
            proxy_edza.output outputElement = nfse.CancelarNfse(inputElement);
            string xmlResp = outputElement.outputXML;
            Log.WriteLine("RESPOSTA\r\n" + xmlResp);

            bool erros = false;
            stm = new MemoryStream(512000);
            buffer = Encoding.UTF8.GetBytes(xmlResp);
            stm.Write(buffer, 0, buffer.Length);
            stm.Seek(0, SeekOrigin.Begin);
            XmlSerializer xsResposta = new XmlSerializer(typeof(nfse_edza.CancelarNfseResposta));
            nfse_edza.CancelarNfseResposta respostaOrig = (nfse_edza.CancelarNfseResposta)xsResposta.Deserialize(stm);

            // erros becomes true when the city answers with a message list instead of a
            // cancellation record. A message list without a cancellation date is a refusal, and
            // its messages are handed on.
            nfsetipos.CancelarNfseResposta respostaDest = ConverteCancelarNfseResposta(respostaOrig, xmlResp, ref erros);

            // A cancellation record (erros false) and a message list whose raw text lacks
            // DataHoraCancelamento are both serialized from respostaDest. Contains is a plain
            // substring test over the whole raw reply, so the tag name appearing anywhere in it
            // sends a message list down the hand-built branch.
            if (!erros || !xmlResp.Contains("DataHoraCancelamento"))
            {
                stm = new MemoryStream(512000);
                xs = new XmlSerializer(typeof(nfsetipos.CancelarNfseResposta));
                xs.Serialize(stm, respostaDest);
                stm.Seek(0, SeekOrigin.Begin);
                buffer = new byte[stm.Length];

                stm.Read(buffer, 0, (int)stm.Length);
                resposta = Encoding.UTF8.GetString(buffer);
                Log.WriteLine("ENVIO convertido\r\n" + xmlResp);
            }
            else
            {
              // With a cancellation date, the reply is built by hand from the first occurrence of
              // each tag in the city's raw reply. Every one of Numero, Cnpj, InscricaoMunicipal,
              // CodigoMunicipio and DataHoraCancelamento must be present, or indexing [0] throws.
              XmlDocument xmldoc = new XmlDocument();
              // GetElementsByTagName compares against each element's qualified name in document
              // order. A tag written with a namespace prefix would therefore not match, and the
              // first match is used even if the same name occurs in more than one place.
              xmldoc.LoadXml(xmlResp);
              XmlNodeList xnlNumero = xmldoc.GetElementsByTagName("Numero");
              XmlNodeList xnlCnpj = xmldoc.GetElementsByTagName("Cnpj");
              XmlNodeList xnlIM = xmldoc.GetElementsByTagName("InscricaoMunicipal");
              XmlNodeList xnlMunicipio = xmldoc.GetElementsByTagName("CodigoMunicipio");
              XmlNodeList xnlDataCan = xmldoc.GetElementsByTagName("DataHoraCancelamento");

              // The rebuilt reply always uses the common namespace, version 2.00 and empty Id
              // attributes. Its DataHora takes the city's DataHoraCancelamento text unchanged, and
              // the identifying fields come from the first match of each tag.
              resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao Id=\"\"><Pedido><InfPedidoCancelamento Id=\"\"><IdentificacaoNfse><Numero>" + xnlNumero[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + xnlCnpj[0].InnerText + "</Cnpj></CpfCnpj><InscricaoMunicipal>" + xnlIM[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>" + xnlMunicipio[0].InnerText + "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>2</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" + xnlDataCan[0].InnerText + "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";

              Log.WriteLine("ENVIO convertido\r\n" + xmlResp);
            }

        }

	/// <summary>
	/// Normalises an invoice number for the city. A trimmed value longer than 11 characters loses
	/// its first four characters and is reparsed to drop leading zeros. Example: "201400000123" (12
	/// characters) gives Substring(4) = "00000123", which parses to 123 and returns "123". Shorter
	/// values are parsed as they are.
	/// </summary>
	public string retornaNumeroNfse(string numeroNfse)
	{
	  int valor=0;

	  if( numeroNfse != null && numeroNfse.Trim().Length > 11 )
	      numeroNfse = long.Parse(numeroNfse.Substring(4)).ToString();
	  // Null or empty input skips parsing and returns "0". A value that is not all digits, or is
	  // too large for int at this step, makes Parse throw.
	  if( numeroNfse != null && numeroNfse != "")
	      valor = int.Parse(numeroNfse);
	  return valor.ToString();
	}

        private string ConsultarSituacaoLoteRps(nfsetipos.BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado)
        {
            return "";
        }

        /// <summary>
        /// Builds the city lot from the common one. The lot and each RPS provider take Cnpj from
        /// CpfCnpj.Item whatever its kind, and both take the registration from Credenciais.Usuario.
        /// For each RPS the method derives NaturezaOperacao, BaseCalculo and ValorLiquidoNfse. It
        /// reads the provider's municipality from envio.ComplementoLote.DadosPrestador.Endereco,
        /// which must therefore be present.
        /// </summary>
        private nfse_edza.EnviarLoteRpsEnvio ConverteEnviarLoteRpsEnvio(nfsetipos.EnviarLoteRpsEnvio orig, nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            nfse_edza.EnviarLoteRpsEnvio dest = new nfse_edza.EnviarLoteRpsEnvio();
            dest.LoteRps = new nfse_edza.tcLoteRps();
            dest.LoteRps.id = orig.LoteRps.Id;
            dest.LoteRps.NumeroLote = orig.LoteRps.NumeroLote;
            dest.LoteRps.Cnpj = orig.LoteRps.CpfCnpj.Item;

            if (envio.Credenciais.Usuario != null && envio.Credenciais.Usuario != "")
            {
              dest.LoteRps.InscricaoMunicipal = envio.Credenciais.Usuario;
            }
            else
            {
              Log.WriteLine(MSG_ERRO_IM);
              dest.LoteRps.InscricaoMunicipal = "";
            }

            dest.LoteRps.QuantidadeRps = orig.LoteRps.QuantidadeRps;
            // The array length and the loop bound both come from QuantidadeRps.
            // orig.LoteRps.ListaRps must hold at least that many entries: with a larger list the
            // extra RPS are dropped, and with a smaller one the indexing throws.
            dest.LoteRps.ListaRps = new nfse_edza.tcRps[dest.LoteRps.QuantidadeRps];
            for (int i = 0; i < dest.LoteRps.QuantidadeRps; i++)
            {
                dest.LoteRps.ListaRps[i] = new nfse_edza.tcRps();
                dest.LoteRps.ListaRps[i].InfRps = new nfse_edza.tcInfRps();
                nfse_edza.tcInfRps rpsDest = dest.LoteRps.ListaRps[i].InfRps;
                nfsetipos.tcInfRps rpsOrig = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Rps;
                nfsetipos.tcInfDeclaracaoPrestacaoServico rpsOrigPrest = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico;
                rpsDest.Servico = new nfse_edza.tcDadosServico();
                nfse_edza.tcDadosServico rpsDestServ = rpsDest.Servico;
                nfsetipos.tcDadosServico rpsOrigServ = rpsOrigPrest.Servico;
                rpsDest.id = rpsOrig.Id;
                rpsDest.IdentificacaoRps = new nfse_edza.tcIdentificacaoRps();
                rpsDest.IdentificacaoRps.Numero = rpsOrig.IdentificacaoRps.Numero;
                rpsDest.IdentificacaoRps.Serie = rpsOrig.IdentificacaoRps.Serie;
                rpsDest.IdentificacaoRps.Tipo = rpsOrig.IdentificacaoRps.Tipo;
                rpsDest.DataEmissao = rpsOrig.DataEmissao;

                // An ExigibilidadeISS outside 1 to 7 matches no case and leaves NaturezaOperacao
                // as the new object holds it, unless the municipality test below sets 2.
                switch (rpsOrigServ.ExigibilidadeISS)
                {
                    case 1:
                    case 4:
                        rpsDest.NaturezaOperacao = 1;
                        break;
                    case 2:
                    case 3:
                        rpsDest.NaturezaOperacao = 3;
                        break;
                    case 5:
                        rpsDest.NaturezaOperacao = 4;
                        break;
                    case 6:
                        rpsDest.NaturezaOperacao = 5;
                        break;
                    case 7:
                        rpsDest.NaturezaOperacao = 6;
                        break;
                }

//                    ExigibilidadeISS  NaturezaOperacao 
//                    1                 1
//                    2                 3
//                    3                 3
//                    4                 1
//                    5                 4
//                    6                 5
//                    7                 6

 
                int municipioServico = orig.LoteRps.ListaRps[i].InfDeclaracaoPrestacaoServico.Servico.CodigoMunicipio;
                // A service rendered outside the provider's municipality overrides the mapping
                // above. Example: ExigibilidadeISS 3 first gives NaturezaOperacao 3, but if the
                // service CodigoMunicipio differs from the provider address code, the value
                // becomes 2.
                int municipioPrestador = envio.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio;

                if (municipioServico != municipioPrestador)
                {
                    rpsDest.NaturezaOperacao = 2;
                }


                // The regime, Simples Nacional and incentive flags are copied straight across; the
                // common IncentivoFiscal feeds the city's IncentivadorCultural.
                rpsDest.RegimeEspecialTributacaoSpecified = rpsOrigPrest.RegimeEspecialTributacaoSpecified;
                rpsDest.RegimeEspecialTributacao = rpsOrigPrest.RegimeEspecialTributacao;
                rpsDest.OptanteSimplesNacional = rpsOrigPrest.OptanteSimplesNacional;
                rpsDest.IncentivadorCultural = rpsOrigPrest.IncentivoFiscal;
                rpsDest.Status = rpsOrig.Status;
                if (rpsOrig.RpsSubstituido != null)
                {
                    rpsDest.RpsSubstituido = new nfse_edza.tcIdentificacaoRps();
                    rpsDest.RpsSubstituido.Numero = rpsOrig.RpsSubstituido.Numero;
                    rpsDest.RpsSubstituido.Serie = rpsOrig.RpsSubstituido.Serie;
                    rpsDest.RpsSubstituido.Tipo = rpsOrig.RpsSubstituido.Tipo;
                }
                rpsDestServ.Valores = new nfse_edza.tcValores();
                nfse_edza.tcValores valoresDest = rpsDestServ.Valores;
                nfsetipos.tcValoresDeclaracaoServico valoresOrigServ = rpsOrigServ.Valores;

                valoresDest.ValorServicos = valoresOrigServ.ValorServicos;
                valoresDest.ValorDeducoes = valoresOrigServ.ValorDeducoes;
                valoresDest.ValorDeducoesSpecified = valoresOrigServ.ValorDeducoesSpecified;
                valoresDest.ValorPis = valoresOrigServ.ValorPis;
                valoresDest.ValorPisSpecified = valoresOrigServ.ValorPisSpecified;
                valoresDest.ValorCofins = valoresOrigServ.ValorCofins;
                valoresDest.ValorCofinsSpecified = valoresOrigServ.ValorCofinsSpecified;
                valoresDest.ValorInss = valoresOrigServ.ValorInss;
                valoresDest.ValorInssSpecified = valoresOrigServ.ValorInssSpecified;
                valoresDest.ValorIr = valoresOrigServ.ValorIr;
                valoresDest.ValorIrSpecified = valoresOrigServ.ValorIrSpecified;
                valoresDest.ValorCsll = valoresOrigServ.ValorCsll;
                valoresDest.ValorCsllSpecified = valoresOrigServ.ValorCsllSpecified;
                // ValorIss is copied here and then assigned again by the retention test below, so
                // that test decides its final value.
                rpsDestServ.Valores.IssRetido = rpsOrigServ.IssRetido;
                valoresDest.ValorIss = valoresOrigServ.ValorIss;
                valoresDest.ValorIssSpecified = valoresOrigServ.ValorIssSpecified;
                valoresDest.OutrasRetencoes = valoresOrigServ.OutrasRetencoes;
                valoresDest.OutrasRetencoesSpecified = valoresOrigServ.OutrasRetencoesSpecified;

                // BaseCalculo is always sent. It is ValorServicos minus deductions and minus the
                // unconditional discount, each only when specified. Example: 1000 in services, 100
                // in deductions and a 50 discount give 850; with neither flag set it stays 1000.
                valoresDest.BaseCalculoSpecified = true;
                valoresDest.BaseCalculo = valoresOrigServ.ValorServicos;
                if (valoresOrigServ.ValorDeducoesSpecified)
                {
                    valoresDest.BaseCalculo -= valoresOrigServ.ValorDeducoes;
                }
                if (valoresOrigServ.DescontoIncondicionadoSpecified)
                {
                    valoresDest.BaseCalculo -= valoresOrigServ.DescontoIncondicionado;
                }

                // The common rate is divided by 100 before sending, so 2.5 becomes 0.025.
                // AliquotaSpecified follows the common flag.
                valoresDest.Aliquota = valoresOrigServ.Aliquota / 100;
                valoresDest.AliquotaSpecified = valoresOrigServ.AliquotaSpecified;
                // When IssRetido is 1, the ISS amount moves into ValorIssRetido and ValorIss is
                // zeroed. In every other case nothing is marked as retained and ValorIss keeps the
                // common value.
                if (rpsOrigServ.IssRetido == 1)
                {
                    valoresDest.ValorIssRetidoSpecified = true;
                    valoresDest.ValorIssRetido = valoresDest.ValorIss;
                    valoresDest.ValorIss = 0;
                }
                else
                {
                    valoresDest.ValorIssRetidoSpecified = false;
                    valoresDest.ValorIssRetido = 0;
                    valoresDest.ValorIss = valoresOrigServ.ValorIss;
                }

                // The net value is always sent. It is ValorServicos minus the retained ISS and
                // each specified retention and discount. Example: 1000 in services, retained ISS
                // 50 and PIS 6.5 specified, with nothing else specified, give 943.5. When ISS is
                // not retained, ValorIssRetido is 0 and that subtraction changes nothing.
                valoresDest.ValorLiquidoNfseSpecified = true;
                valoresDest.ValorLiquidoNfse = valoresOrigServ.ValorServicos - valoresDest.ValorIssRetido;
                if (valoresOrigServ.ValorPisSpecified)
                {
                    valoresDest.ValorLiquidoNfse -= valoresOrigServ.ValorPis;
                }
                if (valoresOrigServ.ValorCofinsSpecified)
                {
                    valoresDest.ValorLiquidoNfse -= valoresOrigServ.ValorCofins;
                }
                if (valoresOrigServ.ValorInssSpecified)
                {
                    valoresDest.ValorLiquidoNfse -= valoresOrigServ.ValorInss;
                }
                if (valoresOrigServ.ValorIrSpecified)
                {
                    valoresDest.ValorLiquidoNfse -= valoresOrigServ.ValorIr;
                }
                if (valoresOrigServ.ValorCsllSpecified)
                {
                    valoresDest.ValorLiquidoNfse -= valoresOrigServ.ValorCsll;
                }
                if (valoresOrigServ.OutrasRetencoesSpecified)
                {
                    valoresDest.ValorLiquidoNfse -= valoresOrigServ.OutrasRetencoes;
                }
                if (valoresOrigServ.DescontoIncondicionadoSpecified)
                {
                    valoresDest.ValorLiquidoNfse -= valoresOrigServ.DescontoIncondicionado;
                }
                if (valoresOrigServ.DescontoCondicionadoSpecified)
                {
                    valoresDest.ValorLiquidoNfse -= valoresOrigServ.DescontoCondicionado;
                }
                // Copying the discounts after the sums is harmless, because the calculations above
                // read valoresOrigServ; ValorIssRetido is the only value they take from
                // valoresDest.
                valoresDest.DescontoCondicionado = valoresOrigServ.DescontoCondicionado;
                valoresDest.DescontoCondicionadoSpecified = valoresOrigServ.DescontoCondicionadoSpecified;
                valoresDest.DescontoIncondicionado = valoresOrigServ.DescontoIncondicionado;
                valoresDest.DescontoIncondicionadoSpecified = valoresOrigServ.DescontoIncondicionadoSpecified;

                rpsDestServ.ItemListaServico = rpsOrigServ.ItemListaServico;
                rpsDestServ.CodigoCnaeSpecified = rpsOrigServ.CodigoCnaeSpecified;
                rpsDestServ.CodigoCnae = rpsOrigServ.CodigoCnae;
                rpsDestServ.CodigoTributacaoMunicipio = rpsOrigServ.CodigoTributacaoMunicipio;
                rpsDestServ.Discriminacao = rpsOrigServ.Discriminacao;
                rpsDestServ.CodigoMunicipio = rpsOrigServ.CodigoMunicipio;

                rpsDest.Prestador = new nfse_edza.tcIdentificacaoPrestador();
                rpsDest.Prestador.Cnpj = rpsOrigPrest.Prestador.CpfCnpj.Item;
                // Every RPS repeats the lot's registration, including the empty string when
                // Usuario was missing.
                rpsDest.Prestador.InscricaoMunicipal = dest.LoteRps.InscricaoMunicipal;

                rpsDest.Tomador = new nfse_edza.tcDadosTomador();
                nfse_edza.tcDadosTomador tomadorDest = rpsDest.Tomador;
                nfsetipos.tcDadosTomador tomadorOrig = rpsOrigPrest.Tomador;
                // tomadorOrig itself must be non-null. IdentificacaoTomador, its CpfCnpj, Endereco
                // and Contato are each optional and are mapped only when present.
                if (tomadorOrig.IdentificacaoTomador != null)
                {
                    tomadorDest.IdentificacaoTomador = new nfse_edza.tcIdentificacaoTomador();
                    if (tomadorOrig.IdentificacaoTomador.CpfCnpj != null)
                    {
                        tomadorDest.IdentificacaoTomador.CpfCnpj = new nfse_edza.tcCpfCnpj();
                        // Only CPF maps to Cpf; every other kind is sent as Cnpj.
                        tomadorDest.IdentificacaoTomador.CpfCnpj.ItemElementName = (tomadorOrig.IdentificacaoTomador.CpfCnpj.ItemElementName == nfsetipos.ItemChoiceType.CPF) ?
                            nfse_edza.ItemChoiceType.Cpf : nfse_edza.ItemChoiceType.Cnpj;
                        tomadorDest.IdentificacaoTomador.CpfCnpj.Item = tomadorOrig.IdentificacaoTomador.CpfCnpj.Item;
                    }
                    tomadorDest.IdentificacaoTomador.InscricaoMunicipal = tomadorOrig.IdentificacaoTomador.InscricaoMunicipal;
                }
                tomadorDest.RazaoSocial = tomadorOrig.RazaoSocial;
                if (tomadorOrig.Endereco != null)
                {
                    tomadorDest.Endereco = new nfse_edza.tcEndereco();
                    tomadorDest.Endereco.Endereco = tomadorOrig.Endereco.Endereco;
                    tomadorDest.Endereco.Numero = tomadorOrig.Endereco.Numero;
                    tomadorDest.Endereco.Complemento = tomadorOrig.Endereco.Complemento;
                    tomadorDest.Endereco.Bairro = tomadorOrig.Endereco.Bairro;
                    tomadorDest.Endereco.CodigoMunicipioSpecified = tomadorOrig.Endereco.CodigoMunicipioSpecified;
                    tomadorDest.Endereco.CodigoMunicipio = tomadorOrig.Endereco.CodigoMunicipio;
                    tomadorDest.Endereco.Uf = tomadorOrig.Endereco.Uf;
                    tomadorDest.Endereco.CepSpecified = true;
                    // The common Cep is text, but the city field is numeric and always marked as
                    // specified. int.Parse needs digits only, so a value such as one containing a
                    // hyphen throws FormatException and stops the whole lot conversion.
                    tomadorDest.Endereco.Cep = int.Parse(tomadorOrig.Endereco.Cep);
                }
                if (tomadorOrig.Contato != null)
                {
                    tomadorDest.Contato = new nfse_edza.tcContato();
                    tomadorDest.Contato.Telefone = tomadorOrig.Contato.Telefone;
                    tomadorDest.Contato.Email = tomadorOrig.Contato.Email;
                }
                // No intermediary is ever sent to the city, whatever the common RPS holds.
                rpsDest.IntermediarioServico = null;
            }

            return dest;
        }

        /// <summary>
        /// Maps the city's send reply item by item into arrays of the same length. Only NumeroLote,
        /// DataRecebimento, Protocolo and ListaMensagemRetorno are handled. Any other element name
        /// leaves a null item at that index, with the element-name entry at its enum default.
        /// orig.Items must be non-null.
        /// </summary>
        private nfsetipos.EnviarLoteRpsResposta ConverteEnviarLoteRpsResposta(nfse_edza.EnviarLoteRpsResposta orig)
        {
            nfsetipos.EnviarLoteRpsResposta dest = new nfsetipos.EnviarLoteRpsResposta();
            dest.Items = new object[orig.Items.Length];
            dest.ItemsElementName = new nfsetipos.ItemsChoiceType3[orig.Items.Length];
            for (int i = 0; i < orig.Items.Length; i++)
            {
                if (orig.ItemsElementName[i] == nfse_edza.ItemsChoiceType3.NumeroLote)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.NumeroLote;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_edza.ItemsChoiceType3.DataRecebimento)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.DataRecebimento;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_edza.ItemsChoiceType3.Protocolo)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.Protocolo;
                    dest.Items[i] = orig.Items[i];
                }
                else if (orig.ItemsElementName[i] == nfse_edza.ItemsChoiceType3.ListaMensagemRetorno)
                {
                    dest.ItemsElementName[i] = nfsetipos.ItemsChoiceType3.ListaMensagemRetorno;
                    dest.Items[i] = new nfsetipos.ListaMensagemRetorno();
                    // The message list is the only item that needs a deep copy into the common
                    // type; the other three are assigned as the same object.
                    ConverteListaMensagemRetorno((nfse_edza.ListaMensagemRetorno)orig.Items[i], (nfsetipos.ListaMensagemRetorno)dest.Items[i]);
                }
            }
            return dest;
        }

        /// <summary>
        /// Sends only the provider Cnpj, the protocol and the registration. The registration always
        /// comes from Credenciais.Usuario; the InscricaoMunicipal inside
        /// envio.ConsultarLoteRpsEnvio.Prestador is not read.
        /// </summary>
        public nfse_edza.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(nfsetipos.BeltaroConsultarLoteRpsEnvio envio)
        {
            nfse_edza.ConsultarLoteRpsEnvio dest = new nfse_edza.ConsultarLoteRpsEnvio();
            dest.Prestador = new nfse_edza.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            
            if( envio.Credenciais.Usuario != null && envio.Credenciais.Usuario != "" )
            {
              dest.Prestador.InscricaoMunicipal = envio.Credenciais.Usuario;
            }
            else
            {
              Log.WriteLine(MSG_ERRO_IM);
              dest.Prestador.InscricaoMunicipal = "";
            }
            
            dest.Protocolo = envio.ConsultarLoteRpsEnvio.Protocolo;

            return dest;
        }

        /// <summary>
        /// Derives the common Situacao from the kind of reply rather than copying it from the city:
        /// 2 or 3 for a message list, 4 for an invoice list. orig.Item must be non-null. The checks
        /// compare exact types, so an item of any other type leaves Item null and Situacao at its
        /// initial value.
        /// </summary>
        public nfsetipos.ConsultarLoteRpsResposta ConverteConsultarLoteRpsResposta(nfse_edza.ConsultarLoteRpsResposta orig)
        {
            nfsetipos.ConsultarLoteRpsResposta dest = new nfsetipos.ConsultarLoteRpsResposta();
            if (orig.Item.GetType() == typeof(nfse_edza.ListaMensagemRetorno))
            {
                nfse_edza.ListaMensagemRetorno lista = (nfse_edza.ListaMensagemRetorno)orig.Item;
                // Only the first message is inspected, so the list must hold at least one. A first
                // code of E179 gives Situacao 2, which BeltaroEnviarLoteRpsSincrono keeps polling
                // on. Any other first code gives 3, which ends the polling.
                if (lista.MensagemRetorno[0].Codigo == "E179")
                    dest.Situacao = 2;
                else
                   dest.Situacao = 3;
                
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno(lista, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_edza.ConsultarLoteRpsRespostaListaNfse))
            {
                dest.Situacao = 4;
                dest.Item = new nfsetipos.ConsultarLoteRpsRespostaListaNfse();
                // Every CompNfse of the city's list is converted, one invoice per RPS.
                nfse_edza.ConsultarLoteRpsRespostaListaNfse listaIn = (nfse_edza.ConsultarLoteRpsRespostaListaNfse)orig.Item;
                nfsetipos.tcCompNfse[] listaOut = new nfsetipos.tcCompNfse[listaIn.CompNfse.Length];
                for (int i = 0; i < listaOut.Length; i++)
                {
                    listaOut[i] = new nfsetipos.tcCompNfse();
                    listaOut[i].Nfse = new nfsetipos.tcNfse();
                    // Each converted invoice is tagged with version 2.00 of the common layout,
                    // whatever the city sent.
                    listaOut[i].Nfse.versao = "2.00";
                    listaOut[i].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                    nfse_edza.tcInfNfse infNfseOrig = listaIn.CompNfse[i].Nfse.InfNfse;
                    nfsetipos.tcInfNfse infNfseDest = listaOut[i].Nfse.InfNfse;
                    ConverteNfse(infNfseOrig, infNfseDest);
                }

                ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)dest.Item).CompNfse = listaOut;
            }
            return dest;
        }

        /// <summary>
        /// Apart from the registration taken from Credenciais.Usuario, only the provider Cnpj and
        /// the RPS number, series and type are sent.
        /// </summary>
        public nfse_edza.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(nfsetipos.ConsultarNfseRpsEnvio orig, nfsetipos.BeltaroConsultarNfseRpsEnvio envio)
        {
            nfse_edza.ConsultarNfseRpsEnvio dest = new nfse_edza.ConsultarNfseRpsEnvio();
            dest.Prestador = new nfse_edza.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.Prestador.CpfCnpj.Item;
                        
            if( envio.Credenciais.Usuario != null && envio.Credenciais.Usuario != "" )
            {
              dest.Prestador.InscricaoMunicipal = envio.Credenciais.Usuario;
            }
            else
            {
              Log.WriteLine(MSG_ERRO_IM);
              dest.Prestador.InscricaoMunicipal = "";
            }
            
            dest.IdentificacaoRps = new nfse_edza.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = orig.IdentificacaoRps.Numero;
            dest.IdentificacaoRps.Serie = orig.IdentificacaoRps.Serie;
            dest.IdentificacaoRps.Tipo = orig.IdentificacaoRps.Tipo;
            return dest;
        }

        /// <summary>
        /// Converts a message list or a single CompNfse. The exact type checks mean any other item
        /// leaves Item null. orig.Item must be non-null, or GetType throws.
        /// </summary>
        public nfsetipos.ConsultarNfseRpsResposta ConverteConsultarNfseRpsResposta(nfse_edza.ConsultarNfseRpsResposta orig)
        {
            nfsetipos.ConsultarNfseRpsResposta dest = new nfsetipos.ConsultarNfseRpsResposta();

            if (orig.Item.GetType() == typeof(nfse_edza.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_edza.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_edza.tcCompNfse))
            {
                nfsetipos.tcCompNfse compNfse = new nfsetipos.tcCompNfse();
                compNfse.Nfse = new nfsetipos.tcNfse();
                compNfse.Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_edza.tcInfNfse infNfseOrig = ((nfse_edza.tcCompNfse)orig.Item).Nfse.InfNfse;
                nfsetipos.tcInfNfse infNfseDest = compNfse.Nfse.InfNfse;
                ConverteNfse(infNfseOrig, infNfseDest);

                dest.Item = compNfse;
            }
            return dest;
        }

        /// <summary>
        /// Turns a range query into a single-number query. The city request carries only the
        /// provider, the registration and NumeroNfse.
        /// </summary>
        public nfse_edza.ConsultarNfseEnvio ConverteConsultarNfseEnvio(nfsetipos.ConsultarNfseFaixaEnvio orig, nfsetipos.BeltaroConsultarNfseEnvio envio)
        {
            nfse_edza.ConsultarNfseEnvio dest = new nfse_edza.ConsultarNfseEnvio();
            dest.Prestador = new nfse_edza.tcIdentificacaoPrestador();
            dest.Prestador.Cnpj = orig.Prestador.CpfCnpj.Item;
            
            if( envio.Credenciais.Usuario != null && envio.Credenciais.Usuario != "" )
            {
              dest.Prestador.InscricaoMunicipal = envio.Credenciais.Usuario;
            }
            else
            {
              Log.WriteLine(MSG_ERRO_IM);
              dest.Prestador.InscricaoMunicipal = "";
            }

	// Only NumeroNfseInicial is used. Passing it through retornaNumeroNfse turns "201400000123"
	// into "123" and a null start into "0".
	dest.NumeroNfse = retornaNumeroNfse(orig.Faixa.NumeroNfseInicial);

            return dest;
        }

        /// <summary>
        /// listaIn.CompNfse must hold at least one entry when an invoice list arrives. Only index 0
        /// is converted, so the common reply always carries exactly one invoice in that case.
        /// </summary>
        public nfsetipos.ConsultarNfseFaixaResposta ConverteConsultarNfseResposta(nfse_edza.ConsultarNfseResposta orig)
        {
            nfsetipos.ConsultarNfseFaixaResposta dest = new nfsetipos.ConsultarNfseFaixaResposta();
            if (orig.Item.GetType() == typeof(nfse_edza.ListaMensagemRetorno))
            {
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_edza.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_edza.ConsultarNfseRespostaListaNfse))
            {
                dest.Item = new nfsetipos.ConsultarNfseFaixaRespostaListaNfse();
                nfsetipos.tcCompNfse[] listaOut = new nfsetipos.tcCompNfse[1];
                listaOut[0] = new nfsetipos.tcCompNfse();
                nfse_edza.ConsultarNfseRespostaListaNfse listaIn = (nfse_edza.ConsultarNfseRespostaListaNfse)orig.Item;

                listaOut[0].Nfse = new nfsetipos.tcNfse();
                listaOut[0].Nfse.versao = "2.00";
                listaOut[0].Nfse.InfNfse = new nfsetipos.tcInfNfse();
                nfse_edza.tcInfNfse infNfseOrig = listaIn.CompNfse[0].Nfse.InfNfse;
                nfsetipos.tcInfNfse infNfseDest = listaOut[0].Nfse.InfNfse;
                ConverteNfse(infNfseOrig, infNfseDest);

                ((nfsetipos.ConsultarNfseFaixaRespostaListaNfse)dest.Item).CompNfse = listaOut;
            }
            return dest;
        }

        /// <summary>
        /// Builds the city cancel request. Its id is the one the signer looks for on
        /// InfPedidoCancelamento in BeltaroCancelarNfse, and the registration comes from
        /// Credenciais.Usuario.
        /// </summary>
        public nfse_edza.CancelarNfseEnvio ConverteCancelarNfseEnvio(nfsetipos.CancelarNfseEnvio orig, nfsetipos.BeltaroCancelarNfseEnvio envio)
        {
            nfse_edza.CancelarNfseEnvio dest = new nfse_edza.CancelarNfseEnvio();
            dest.Pedido = new nfse_edza.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_edza.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.id = orig.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_edza.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Cnpj = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            
            if( envio.Credenciais.Usuario != null && envio.Credenciais.Usuario != "" )
            {
              dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = envio.Credenciais.Usuario;
            }
            else
            {
              Log.WriteLine(MSG_ERRO_IM);
              dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = "";
            }

            Log.WriteLine("Numero da nota = " + orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero );
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            // The city field takes text, so the common numeric cancellation code is converted with
            // ToString.
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.Pedido.InfPedidoCancelamento.CodigoCancelamento.ToString();
            return dest;
        }

        /// <summary>
        /// erros is set in both branches. For any other item type it keeps the caller's value,
        /// which is false in BeltaroCancelarNfse.
        /// </summary>
        public nfsetipos.CancelarNfseResposta ConverteCancelarNfseResposta(nfse_edza.CancelarNfseResposta orig, string xmlresp, ref bool erros)
        {
            nfsetipos.CancelarNfseResposta dest = new nfsetipos.CancelarNfseResposta();
            if (orig.Item.GetType() == typeof(nfse_edza.ListaMensagemRetorno))
            {
                erros = true;
                dest.Item = new nfsetipos.ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_edza.ListaMensagemRetorno)orig.Item, (nfsetipos.ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_edza.tcCancelamentoNfse))
            {
                Log.WriteLine("Nota Cancelada!");
                erros = false;
                // On success the common reply holds one tcCancelamentoNfse with only versao set.
                // None of the city's cancellation details are copied into it.
                nfsetipos.tcCancelamentoNfse[] cancelamentos = new nfsetipos.tcCancelamentoNfse[1];
                cancelamentos[0] = new nfsetipos.tcCancelamentoNfse();
                cancelamentos[0].versao = "2.00";
                dest.Item = cancelamentos;
            }
            return dest;
        }

        /// <summary>
        /// A null or empty city list returns at once and leaves dest.MensagemRetorno as the caller
        /// created it, so the caller gets a message list with no messages. Otherwise Codigo,
        /// Mensagem and Correcao are copied one to one, in order.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_edza.ListaMensagemRetorno orig, nfsetipos.ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;
            dest.MensagemRetorno = new nfsetipos.tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new nfsetipos.tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Fills a common tcInfNfse from the city's. nfseOrig.Numero and nfseOrig.Servico must be
        /// non-null, because both are used without checks further down. The provider address,
        /// issuing body, RPS identity, taker and intermediary are mapped only when present.
        /// </summary>
        private void ConverteNfse(nfse_edza.tcInfNfse nfseOrig, nfsetipos.tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.id;
            nfseDest.Numero = nfseOrig.Numero;

	    // A number longer than 10 characters loses its first four and is reparsed as int. Example:
	    // "201500000042" gives "00000042", which becomes "42". Non-digits, or a remainder beyond
	    // the int range, make Parse throw.
	    if (nfseDest.Numero.Length > 10 )
	    {
	      nfseDest.Numero = int.Parse(nfseDest.Numero.Substring(4)).ToString();
	    }
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;
            if (nfseOrig.Servico != null && nfseOrig.Servico.Valores != null)
            {
                // ValoresNfse carries only the net value; base, rate and ISS are marked
                // unspecified. Example: 1000 in services with PIS 6.5 and CSLL 10 specified gives
                // 983.5.
                nfseDest.ValoresNfse = new nfsetipos.tcValoresNfse();
                nfseDest.ValoresNfse.BaseCalculoSpecified = false;
                nfseDest.ValoresNfse.AliquotaSpecified = false;
                nfseDest.ValoresNfse.ValorIssSpecified = false;
                // Each retention is subtracted only when its Specified flag is set.
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.Servico.Valores.ValorServicos
                    - (nfseOrig.Servico.Valores.ValorPisSpecified ? nfseOrig.Servico.Valores.ValorPis : 0)
                    - (nfseOrig.Servico.Valores.ValorCofinsSpecified ? nfseOrig.Servico.Valores.ValorCofins : 0)
                    - (nfseOrig.Servico.Valores.ValorInssSpecified ? nfseOrig.Servico.Valores.ValorInss : 0)
                    - (nfseOrig.Servico.Valores.ValorIrSpecified ? nfseOrig.Servico.Valores.ValorIr : 0)
                    - (nfseOrig.Servico.Valores.ValorCsllSpecified ? nfseOrig.Servico.Valores.ValorCsll : 0);
            }
            nfseDest.ValorCreditoSpecified = false;
            if (nfseOrig.PrestadorServico != null && nfseOrig.PrestadorServico.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new nfsetipos.tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                nfseDest.EnderecoPrestadorServico.CodigoPaisSpecified = false;
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep.ToString();
            }
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new nfsetipos.tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }
            // The declaration and its Rps are always created, even when the city omits the RPS
            // identity, so callers can read
            // DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico.Rps without a null check.
            nfseDest.DeclaracaoPrestacaoServico = new nfsetipos.tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new nfsetipos.tcInfDeclaracaoPrestacaoServico();
            nfsetipos.tcInfDeclaracaoPrestacaoServico infDest = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            infDest.Rps = new nfsetipos.tcInfRps();
            if (nfseOrig.IdentificacaoRps != null)
            {
                infDest.Rps.IdentificacaoRps = new nfsetipos.tcIdentificacaoRps();
                infDest.Rps.IdentificacaoRps.Numero = nfseOrig.IdentificacaoRps.Numero;
                infDest.Rps.IdentificacaoRps.Serie = nfseOrig.IdentificacaoRps.Serie;
                infDest.Rps.IdentificacaoRps.Tipo = nfseOrig.IdentificacaoRps.Tipo;
            }
            infDest.Rps.DataEmissao = nfseOrig.DataEmissaoRps;
            // Status is always 1 and RpsSubstituido is always null here, regardless of the city
            // data.
            infDest.Rps.Status = 1;
            infDest.Rps.RpsSubstituido = null;
            infDest.Competencia = nfseOrig.Competencia;
            infDest.Servico = new nfsetipos.tcDadosServico();
            nfse_edza.tcDadosServico origServico = nfseOrig.Servico;
            nfsetipos.tcDadosServico destServico = infDest.Servico;
            // Only ValorServicos and IssRetido come across from the city amounts. Every other
            // amount is marked unspecified, so it is left out when the common reply is serialized.
            if (origServico.Valores != null)
            {
                infDest.Servico.Valores = new nfsetipos.tcValoresDeclaracaoServico();
                nfse_edza.tcValores origValores = origServico.Valores;
                nfsetipos.tcValoresDeclaracaoServico destValores = destServico.Valores;
                destValores.ValorServicos = origValores.ValorServicos;
                destValores.ValorDeducoesSpecified = false;
                destValores.ValorPisSpecified = false;
                destValores.ValorCofinsSpecified = false;
                destValores.ValorInssSpecified = false;
                destValores.ValorIrSpecified = false;
                destValores.ValorCsllSpecified = false;
                destValores.OutrasRetencoesSpecified = false;
                destValores.ValorIssSpecified = false;
                destValores.AliquotaSpecified = false;
                destValores.DescontoIncondicionadoSpecified = false;
                destValores.DescontoCondicionadoSpecified = false;
                destServico.IssRetido = origServico.Valores.IssRetido;
            }

            destServico.ResponsavelRetencaoSpecified = false;
            destServico.ItemListaServico = origServico.ItemListaServico;
            destServico.CodigoCnaeSpecified = origServico.CodigoCnaeSpecified;
            destServico.CodigoCnae = origServico.CodigoCnae;
            destServico.CodigoTributacaoMunicipio = origServico.CodigoTributacaoMunicipio;
            destServico.Discriminacao = origServico.Discriminacao;
            destServico.CodigoMunicipio = origServico.CodigoMunicipio;
            destServico.CodigoPais = "1058";
            //ExigibilidadeISS e  NaturezaOperacao devem ser totalmente compativeis
            // NaturezaOperacao 
            //        1. Tributação no município                           --> exigiv 1,4
            //        2. Tributação fora do município                      --> exigiv 1,4
            //        3. Isenção                                           --> exigiv 3
            //        4. Imune                                             --> exigiv 5
            //        5. Exigibilidade suspensa por decisão judicial       --> exigiv 6
            //        6. Exigibilidade suspensa por procedimera admistrativa --> exigiv 7 

            //ExigibilidadeISS
            switch (nfseOrig.NaturezaOperacao)
            {
                // NaturezaOperacao 1 and 2 both give 1. A lot sent with ExigibilidadeISS 4
                // therefore comes back as 1, and one sent with 2 (NaturezaOperacao 3) comes back
                // as 3. An unlisted NaturezaOperacao leaves ExigibilidadeISS unset.
                case 1:
                case 2:
                    destServico.ExigibilidadeISS = 1;
                    break;
                case 3:
                    destServico.ExigibilidadeISS = 3;
                    break;
                case 4:
                    destServico.ExigibilidadeISS = 5;
                    break;
                case 5:
                    destServico.ExigibilidadeISS = 6;
                    break;
                case 6:
                    destServico.ExigibilidadeISS = 7;
                    break;
            }
            destServico.MunicipioIncidenciaSpecified = false;
            destServico.NumeroProcesso = null;
            // The provider document is always labelled CNPJ. When PrestadorServico is present, its
            // IdentificacaoPrestador must be too.
            if (nfseOrig.PrestadorServico != null)
            {
                infDest.Prestador = new nfsetipos.tcIdentificacaoPrestador();
                infDest.Prestador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                infDest.Prestador.CpfCnpj.ItemElementName = nfsetipos.ItemChoiceType.CNPJ;
                infDest.Prestador.CpfCnpj.Item = nfseOrig.PrestadorServico.IdentificacaoPrestador.Cnpj;
                infDest.Prestador.InscricaoMunicipal = nfseOrig.PrestadorServico.IdentificacaoPrestador.InscricaoMunicipal;
            }
            if (nfseOrig.TomadorServico != null)
            {
                infDest.Tomador = new nfsetipos.tcDadosTomador();
                infDest.Tomador.IdentificacaoTomador = new nfsetipos.tcIdentificacaoTomador();
                infDest.Tomador.IdentificacaoTomador.CpfCnpj = new nfsetipos.tcCpfCnpj();
                // When TomadorServico is present, its IdentificacaoTomador and CpfCnpj must also
                // be present, because both are read without checks. Cpf maps to CPF and every
                // other kind to CNPJ.
                infDest.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (nfseOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_edza.ItemChoiceType.Cpf) ?
                    nfsetipos.ItemChoiceType.CPF : nfsetipos.ItemChoiceType.CNPJ;
                infDest.Tomador.IdentificacaoTomador.CpfCnpj.Item = nfseOrig.TomadorServico.IdentificacaoTomador.CpfCnpj.Item;
                infDest.Tomador.IdentificacaoTomador.InscricaoMunicipal = nfseOrig.TomadorServico.IdentificacaoTomador.InscricaoMunicipal;
                infDest.Tomador.RazaoSocial = nfseOrig.TomadorServico.RazaoSocial;
                if (nfseOrig.TomadorServico.Endereco != null)
                {
                    infDest.Tomador.Endereco = new nfsetipos.tcEndereco();
                    infDest.Tomador.Endereco.Endereco = nfseOrig.TomadorServico.Endereco.Endereco;
                    infDest.Tomador.Endereco.Numero = nfseOrig.TomadorServico.Endereco.Numero;
                    infDest.Tomador.Endereco.Complemento = nfseOrig.TomadorServico.Endereco.Complemento;
                    infDest.Tomador.Endereco.Bairro = nfseOrig.TomadorServico.Endereco.Bairro;
                    infDest.Tomador.Endereco.CodigoMunicipioSpecified = nfseOrig.TomadorServico.Endereco.CodigoMunicipioSpecified;
                    infDest.Tomador.Endereco.CodigoMunicipio = nfseOrig.TomadorServico.Endereco.CodigoMunicipio;
                    infDest.Tomador.Endereco.Uf = nfseOrig.TomadorServico.Endereco.Uf;
                    infDest.Tomador.Endereco.CodigoPaisSpecified = false;
                    infDest.Tomador.Endereco.Cep = nfseOrig.TomadorServico.Endereco.Cep.ToString();
                }
                if (nfseOrig.TomadorServico.Contato != null)
                {
                    infDest.Tomador.Contato = new nfsetipos.tcContato();
                    infDest.Tomador.Contato.Email = nfseOrig.TomadorServico.Contato.Email;
                    infDest.Tomador.Contato.Telefone = nfseOrig.TomadorServico.Contato.Telefone;
                }
            }
            // An intermediary is mapped only when it has a CpfCnpj. Its kind follows the same
            // Cpf-or-else-CNPJ rule as the taker.
            if (nfseOrig.IntermediarioServico != null && nfseOrig.IntermediarioServico.CpfCnpj != null)
            {
                infDest.Intermediario = new nfsetipos.tcDadosIntermediario();
                infDest.Intermediario.IdentificacaoIntermediario = new nfsetipos.tcIdentificacaoIntermediario();
                infDest.Intermediario.IdentificacaoIntermediario.CpfCnpj = new nfsetipos.tcCpfCnpj();
                infDest.Intermediario.IdentificacaoIntermediario.CpfCnpj.ItemElementName = (nfseOrig.IntermediarioServico.CpfCnpj.ItemElementName == nfse_edza.ItemChoiceType.Cpf) ?
                    nfsetipos.ItemChoiceType.CPF : nfsetipos.ItemChoiceType.CNPJ;
                infDest.Intermediario.IdentificacaoIntermediario.CpfCnpj.Item = nfseOrig.IntermediarioServico.CpfCnpj.Item;
                infDest.Intermediario.IdentificacaoIntermediario.InscricaoMunicipal = nfseOrig.IntermediarioServico.InscricaoMunicipal;
                infDest.Intermediario.RazaoSocial = nfseOrig.IntermediarioServico.RazaoSocial;
            }
            // Construction-site data is always cleared and the special regime is marked
            // unspecified. Only the Simples Nacional flag and IncentivadorCultural, which feeds
            // IncentivoFiscal, come from the city.
            infDest.ConstrucaoCivil = null;
            infDest.RegimeEspecialTributacaoSpecified = false;
            infDest.OptanteSimplesNacional = nfseOrig.OptanteSimplesNacional;
            infDest.IncentivoFiscal = nfseOrig.IncentivadorCultural;
        }
    }
}
