using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using exemplo;
using servidor_edza;
using Xunit;

namespace tests
{
    /// <summary>
    /// Each test gets its own city stand-in on a free port, and reaches the plug-in the way the
    /// host does (exemplo, through IPluginSolucao), with the request samples of exemplo/.
    /// </summary>
    public class PluginEdzaTestes : IDisposable
    {
        private readonly ServidorEdza servidor;
        private readonly string url;

        public PluginEdzaTestes()
        {
            TcpListener livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            servidor = new ServidorEdza(porta);
            servidor.Inicia();
            url = "http://127.0.0.1:" + porta + "/";
        }

        public void Dispose()
        {
            servidor.Para();
        }

        private static string Amostra(string operacao)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exemplo", operacao + ".xml");
        }

        private string Executa(string operacao, bool assinado)
        {
            return Programa.Executa(assinado
                ? new[] { operacao, Amostra(operacao), url, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "teste.pfx"), "teste" }
                : new[] { operacao, Amostra(operacao), url });
        }

        [Fact]
        public void EnviarLoteRps_assinado_recebe_protocolo()
        {
            string resposta = Executa("EnviarLoteRps", true);
            Assert.Contains("<NumeroLote>1</NumeroLote>", resposta);
            Assert.Contains("<Protocolo>1</Protocolo>", resposta);
        }

        [Fact]
        public void EnviarLoteRpsSincrono_devolve_as_duas_notas_do_lote()
        {
            string resposta = Executa("EnviarLoteRpsSincrono", true);
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            Assert.Equal(2, Regex.Matches(resposta, "<CompNfse>").Count);
        }

        [Fact]
        public void ConsultarLoteRps_devolve_as_notas_do_protocolo()
        {
            Executa("EnviarLoteRps", false);
            string resposta = Executa("ConsultarLoteRps", false);
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            Assert.Contains("<Numero>1</Numero>", resposta);
            Assert.Contains("<Numero>2</Numero>", resposta);
        }

        [Fact]
        public void ConsultarNfseRps_devolve_a_nota_do_rps_com_valor_liquido()
        {
            Executa("EnviarLoteRps", false);
            string resposta = Executa("ConsultarNfseRps", false);
            Assert.Contains("<InfNfse Id=\"NFSe" + DateTime.Now.Year + "00000000001\">", resposta);
            // 1000.00 less PIS 6.50 and COFINS 30.00.
            Assert.Contains("<ValorLiquidoNfse>963.50</ValorLiquidoNfse>", resposta);
        }

        [Fact]
        public void ConsultarNfse_devolve_a_nota_pelo_numero()
        {
            Executa("EnviarLoteRps", false);
            string resposta = Executa("ConsultarNfse", false);
            Assert.Contains("<Numero>2</Numero>", resposta);
            Assert.Contains("<Discriminacao>Manutencao de sistemas</Discriminacao>", resposta);
        }

        [Fact]
        public void CancelarNfse_assinado_confirma_o_cancelamento()
        {
            Executa("EnviarLoteRps", false);
            string resposta = Executa("CancelarNfse", true);
            Assert.Contains("<RetCancelamento>", resposta);
            Assert.Contains("versao=\"2.00\"", resposta);
        }

        [Fact]
        public void RetornaURLs_informa_producao_e_homologacao_e_valida_certificados()
        {
            string[] urls = Programa.Executa(new[] { "urls" }).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(2, urls.Length);
            Assert.All(urls, u => Assert.StartsWith("http://", u));
            Assert.NotNull(ServicePointManager.ServerCertificateValidationCallback);
        }
    }
}
