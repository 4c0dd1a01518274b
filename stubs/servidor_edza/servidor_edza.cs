// Stand-in for the city's NFS-e web service, which cannot be had here: a small SOAP server on
// HttpListener (127.0.0.1, port given as the argument) answering the five operations of
// proxy_edza.Nfse with the nfse_edza classes. It checks signatures, takes batches, issues invoices
// and cancels them, keeping everything in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace servidor_edza
{
    public class ServidorEdza
    {
        private const string NAMESPACE = "http://www.abrasf.org.br/ABRASF/arquivos/nfse.xsd";
        private readonly HttpListener ouvinte = new HttpListener();
        private readonly Dictionary<string, object> lotes = new Dictionary<string, object>();
        private readonly List<nfse_edza.tcInfNfse> notas = new List<nfse_edza.tcInfNfse>();
        private readonly HashSet<nfse_edza.tcInfNfse> canceladas = new HashSet<nfse_edza.tcInfNfse>();
        private int ultimoProtocolo;
        public int Requisicoes;

        public static void Main(string[] args)
        {
            new ServidorEdza(int.Parse(args[0])).Inicia();
            Console.WriteLine("servidor_edza em http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public ServidorEdza(int porta)
        {
            ouvinte.Prefixes.Add("http://127.0.0.1:" + porta + "/");
        }

        public void Inicia()
        {
            ouvinte.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            ouvinte.Close();
        }

        private void Atende()
        {
            while (true)
            {
                HttpListenerContext contexto;
                try
                {
                    contexto = ouvinte.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Requisicoes++;
                XmlDocument envelope = new XmlDocument();
                envelope.Load(contexto.Request.InputStream);
                string acao = contexto.Request.Headers["SOAPAction"].Trim('"');
                string saida = Processa(acao.Substring(acao.LastIndexOf('/') + 1), envelope.GetElementsByTagName("nfseDadosMsg")[0].InnerText);
                byte[] corpo = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><output xmlns=\"http://nfse.abrasf.org.br\"><outputXML>"
                    + SecurityElement.Escape(saida) + "</outputXML></output></soap:Body></soap:Envelope>");
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
                contexto.Response.Close();
            }
        }

        private string Processa(string acao, string dados)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.LoadXml(dados);
            nfse_edza.ListaMensagemRetorno erro = null;
            foreach (XmlElement assinatura in doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl))
            {
                SignedXml verificador = new SignedXml(doc);
                verificador.LoadXml(assinatura);
                if (!verificador.CheckSignature())
                    erro = Mensagem("E4", "Assinatura digital invalida.");
            }
            if (erro == null && doc.GetElementsByTagName("InscricaoMunicipal", NAMESPACE)[0].InnerText == "")
                erro = Mensagem("E46", "Inscricao municipal do prestador nao informada.");

            object resposta;
            switch (acao)
            {
                case "RecepcionarLoteRps":
                    nfse_edza.EnviarLoteRpsResposta respostaLote = new nfse_edza.EnviarLoteRpsResposta();
                    if (erro != null)
                    {
                        respostaLote.Items = new object[] { erro };
                        respostaLote.ItemsElementName = new nfse_edza.ItemsChoiceType3[] { nfse_edza.ItemsChoiceType3.ListaMensagemRetorno };
                    }
                    else
                    {
                        nfse_edza.tcLoteRps lote = Le<nfse_edza.EnviarLoteRpsEnvio>(doc).LoteRps;
                        string protocolo = (++ultimoProtocolo).ToString();
                        lotes[protocolo] = ProcessaLote(lote);
                        respostaLote.Items = new object[] { lote.NumeroLote, DateTime.Now, protocolo };
                        respostaLote.ItemsElementName = new nfse_edza.ItemsChoiceType3[] { nfse_edza.ItemsChoiceType3.NumeroLote, nfse_edza.ItemsChoiceType3.DataRecebimento, nfse_edza.ItemsChoiceType3.Protocolo };
                    }
                    resposta = respostaLote;
                    break;
                case "ConsultarLoteRps":
                    string consultado = Le<nfse_edza.ConsultarLoteRpsEnvio>(doc).Protocolo;
                    resposta = new nfse_edza.ConsultarLoteRpsResposta();
                    ((nfse_edza.ConsultarLoteRpsResposta)resposta).Item = erro ?? (lotes.ContainsKey(consultado) ? lotes[consultado] : Mensagem("E86", "Protocolo " + consultado + " nao encontrado."));
                    break;
                case "ConsultarNfsePorRps":
                    nfse_edza.ConsultarNfseRpsEnvio porRps = Le<nfse_edza.ConsultarNfseRpsEnvio>(doc);
                    nfse_edza.tcInfNfse notaRps = notas.Find(n => n.PrestadorServico.IdentificacaoPrestador.Cnpj == porRps.Prestador.Cnpj && MesmoRps(n.IdentificacaoRps, porRps.IdentificacaoRps));
                    resposta = new nfse_edza.ConsultarNfseRpsResposta();
                    ((nfse_edza.ConsultarNfseRpsResposta)resposta).Item = erro ?? (notaRps != null ? (object)Composta(notaRps) : Mensagem("E92", "RPS nao encontrado."));
                    break;
                case "ConsultarNfse":
                    nfse_edza.ConsultarNfseEnvio porNumero = Le<nfse_edza.ConsultarNfseEnvio>(doc);
                    nfse_edza.tcInfNfse notaNumero = Procura(porNumero.Prestador.Cnpj, porNumero.NumeroNfse);
                    resposta = new nfse_edza.ConsultarNfseResposta();
                    if (erro == null && notaNumero == null)
                        erro = Mensagem("E78", "NFS-e " + porNumero.NumeroNfse + " nao encontrada.");
                    if (erro == null)
                    {
                        nfse_edza.ConsultarNfseRespostaListaNfse lista = new nfse_edza.ConsultarNfseRespostaListaNfse();
                        lista.CompNfse = new nfse_edza.tcCompNfse[] { Composta(notaNumero) };
                        ((nfse_edza.ConsultarNfseResposta)resposta).Item = lista;
                    }
                    else
                        ((nfse_edza.ConsultarNfseResposta)resposta).Item = erro;
                    break;
                default:
                    nfse_edza.tcPedidoCancelamento pedido = Le<nfse_edza.CancelarNfseEnvio>(doc).Pedido;
                    nfse_edza.tcIdentificacaoNfse identificacao = pedido.InfPedidoCancelamento.IdentificacaoNfse;
                    nfse_edza.tcInfNfse notaCancelada = Procura(identificacao.Cnpj, identificacao.Numero);
                    resposta = new nfse_edza.CancelarNfseResposta();
                    if (erro == null && notaCancelada == null)
                        erro = Mensagem("E78", "NFS-e " + identificacao.Numero + " nao encontrada.");
                    else if (erro == null && !canceladas.Add(notaCancelada))
                        erro = Mensagem("E79", "NFS-e " + identificacao.Numero + " ja cancelada.");
                    if (erro == null)
                    {
                        nfse_edza.tcCancelamentoNfse cancelamento = new nfse_edza.tcCancelamentoNfse();
                        cancelamento.Confirmacao = new nfse_edza.tcConfirmacaoCancelamento();
                        cancelamento.Confirmacao.Pedido = pedido;
                        cancelamento.Confirmacao.DataHoraCancelamento = DateTime.Now;
                        ((nfse_edza.CancelarNfseResposta)resposta).Item = cancelamento;
                    }
                    else
                        ((nfse_edza.CancelarNfseResposta)resposta).Item = erro;
                    break;
            }
            StringWriter texto = new StringWriter();
            XmlWriterSettings configuracao = new XmlWriterSettings();
            configuracao.OmitXmlDeclaration = true;
            using (XmlWriter escritor = XmlWriter.Create(texto, configuracao))
                new XmlSerializer(resposta.GetType()).Serialize(escritor, resposta);
            return texto.ToString();
        }

        /// <summary>
        /// Issues one invoice per RPS, or answers the whole batch with messages when an RPS was
        /// already used by the same provider.
        /// </summary>
        private object ProcessaLote(nfse_edza.tcLoteRps lote)
        {
            List<nfse_edza.tcMensagemRetorno> repetidos = new List<nfse_edza.tcMensagemRetorno>();
            for (int i = 0; i < lote.ListaRps.Length; i++)
            {
                nfse_edza.tcIdentificacaoRps rps = lote.ListaRps[i].InfRps.IdentificacaoRps;
                if (notas.Exists(n => n.PrestadorServico.IdentificacaoPrestador.Cnpj == lote.Cnpj && MesmoRps(n.IdentificacaoRps, rps))
                    || Array.FindIndex(lote.ListaRps, r => MesmoRps(r.InfRps.IdentificacaoRps, rps)) < i)
                    repetidos.AddRange(Mensagem("E10", "RPS " + rps.Numero + " serie " + rps.Serie + " tipo " + rps.Tipo + " ja informado.").MensagemRetorno);
            }
            if (repetidos.Count > 0)
            {
                nfse_edza.ListaMensagemRetorno erros = new nfse_edza.ListaMensagemRetorno();
                erros.MensagemRetorno = repetidos.ToArray();
                return erros;
            }
            nfse_edza.ConsultarLoteRpsRespostaListaNfse lista = new nfse_edza.ConsultarLoteRpsRespostaListaNfse();
            lista.CompNfse = new nfse_edza.tcCompNfse[lote.ListaRps.Length];
            for (int i = 0; i < lote.ListaRps.Length; i++)
            {
                nfse_edza.tcInfRps rps = lote.ListaRps[i].InfRps;
                nfse_edza.tcInfNfse nota = new nfse_edza.tcInfNfse();
                nota.Numero = DateTime.Now.Year + (notas.Count + 1).ToString("D11");
                nota.id = "NFSe" + nota.Numero;
                nota.CodigoVerificacao = Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper();
                nota.DataEmissao = DateTime.Now;
                nota.IdentificacaoRps = rps.IdentificacaoRps;
                nota.DataEmissaoRps = rps.DataEmissao;
                nota.NaturezaOperacao = rps.NaturezaOperacao;
                nota.OptanteSimplesNacional = rps.OptanteSimplesNacional;
                nota.IncentivadorCultural = rps.IncentivadorCultural;
                nota.Competencia = rps.DataEmissao;
                nota.Servico = rps.Servico;
                nota.PrestadorServico = new nfse_edza.tcDadosPrestador();
                nota.PrestadorServico.IdentificacaoPrestador = rps.Prestador;
                nota.TomadorServico = rps.Tomador;
                notas.Add(nota);
                lista.CompNfse[i] = Composta(nota);
            }
            return lista;
        }

        private nfse_edza.tcInfNfse Procura(string cnpj, string numero)
        {
            // The city's numbers are the year followed by an 11-digit sequence; a query may give
            // either the whole number or the sequence alone.
            return notas.Find(n => n.PrestadorServico.IdentificacaoPrestador.Cnpj == cnpj && long.Parse(n.Numero) % 100000000000L == long.Parse(numero) % 100000000000L);
        }

        private static bool MesmoRps(nfse_edza.tcIdentificacaoRps a, nfse_edza.tcIdentificacaoRps b)
        {
            return a.Numero == b.Numero && a.Serie == b.Serie && a.Tipo == b.Tipo;
        }

        private static nfse_edza.tcCompNfse Composta(nfse_edza.tcInfNfse nota)
        {
            nfse_edza.tcCompNfse composta = new nfse_edza.tcCompNfse();
            composta.Nfse = new nfse_edza.tcNfse();
            composta.Nfse.InfNfse = nota;
            return composta;
        }

        private static nfse_edza.ListaMensagemRetorno Mensagem(string codigo, string mensagem)
        {
            nfse_edza.ListaMensagemRetorno lista = new nfse_edza.ListaMensagemRetorno();
            lista.MensagemRetorno = new nfse_edza.tcMensagemRetorno[] { new nfse_edza.tcMensagemRetorno() };
            lista.MensagemRetorno[0].Codigo = codigo;
            lista.MensagemRetorno[0].Mensagem = mensagem;
            return lista;
        }

        private static T Le<T>(XmlDocument doc)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new XmlNodeReader(doc));
        }
    }
}
