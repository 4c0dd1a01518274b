/*
 * End-to-end tests start a fresh ServidorEdza for each test and drive the plug-in through
 * Programa.Executa with the sample requests. Conversion tests call the plug-in's converters
 * directly on objects built in memory, one of them by reflection on a nonpublic method. The stub
 * keeps lots, notes and cancellations only in memory and starts empty, so every query or cancel
 * test first sends EnviarLoteRps to the same server. Unsigned requests still pass, because the
 * stub checks a signature only where the XML carries a Signature element.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using exemplo;
using nfsecomum;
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

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server with no
        /// notes and a protocol counter at zero.
        /// </summary>
        public PluginEdzaTestes()
        {
            // Port 0 makes the system choose a free port; it is read back and released so that
            // ServidorEdza can bind the same port on 127.0.0.1.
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
            // Closing the listener makes GetContext throw in the stub's Atende loop, which ends
            // its background thread.
            servidor.Para();
        }

        private static string Amostra(string operacao)
        {
            // Samples are looked up in an exemplo folder under the test binaries' directory, named
            // after the operation, for example exemplo/CancelarNfse.xml.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exemplo", operacao + ".xml");
        }

        private string Executa(string operacao, bool assinado)
        {
            // The signed form adds two more arguments: the path of teste.pfx beside the binaries
            // and the string teste. The unsigned form passes only the operation, the sample and
            // the stub's URL.
            return Programa.Executa(assinado
                ? new[] { operacao, Amostra(operacao), url, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "teste.pfx"), "teste" }
                : new[] { operacao, Amostra(operacao), url });
        }

        [Fact]
        public void EnviarLoteRps_assinado_recebe_protocolo()
        {
            string resposta = Executa("EnviarLoteRps", true);
            Assert.Contains("<NumeroLote>1</NumeroLote>", resposta);
            // The stub's protocol counter starts at zero and is incremented before use, so the
            // first batch sent to a fresh server gets protocol 1.
            Assert.Contains("<Protocolo>1</Protocolo>", resposta);
        }

        [Fact]
        public void EnviarLoteRpsSincrono_devolve_as_duas_notas_do_lote()
        {
            string resposta = Executa("EnviarLoteRpsSincrono", true);
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            // The stub issues one note per RPS in the batch, so two CompNfse elements means both
            // RPS of the sample were issued.
            Assert.Equal(2, Regex.Matches(resposta, "<CompNfse>").Count);
        }

        [Fact]
        public void EnviarLoteRpsSincrono_sem_tentativas_devolve_lote_nao_processado()
        {
            IPluginSolucao plugin = new plugins.plugin_edza();
            string resposta = null;
            // This is called directly with zero where the synchronous test through Programa gets
            // notes back. The reply must report Situacao 2 and carry no note list.
            plugin.BeltaroEnviarLoteRpsSincrono(Programa.Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(Amostra("EnviarLoteRps")), url, null, 0, 0, ref resposta);
            Assert.Contains("<Situacao>2</Situacao>", resposta);
            Assert.DoesNotContain("<ListaNfse>", resposta);
        }

        [Fact]
        public void ConsultarLoteRps_devolve_as_notas_do_protocolo()
        {
            Executa("EnviarLoteRps", false);
            string resposta = Executa("ConsultarLoteRps", false);
            Assert.Contains("<Situacao>4</Situacao>", resposta);
            Assert.Contains("<Numero>1</Numero>", resposta);
            // The stub numbers notes as the year followed by an 11-digit sequence, such as
            // 202600000000001. Seeing 1 and 2 shows that the reply carries the shortened numbers.
            Assert.Contains("<Numero>2</Numero>", resposta);
        }

        [Fact]
        public void ConsultarNfseRps_devolve_a_nota_do_rps_com_valor_liquido()
        {
            Executa("EnviarLoteRps", false);
            string resposta = Executa("ConsultarNfseRps", false);
            // The Id keeps the stub's full number: "NFSe" plus the year plus 00000000001 for the
            // first note of a fresh server. It is not shortened like Numero.
            Assert.Contains("<InfNfse Id=\"NFSe" + DateTime.Now.Year + "00000000001\">", resposta);
            // 1000.00 less PIS 6.50 and COFINS 30.00.
            Assert.Contains("<ValorLiquidoNfse>963.50</ValorLiquidoNfse>", resposta);
        }

        [Fact]
        public void ConsultarNfse_devolve_a_nota_pelo_numero()
        {
            Executa("EnviarLoteRps", false);
            string resposta = Executa("ConsultarNfse", false);
            // The stub's Procura compares numbers modulo 10^11, so a query for 2 finds the note
            // numbered with the year followed by 00000000002.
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
            // The second cancel of the same note fails because the stub's canceladas set already
            // holds it, so Add returns false and the reply has code E79.
            resposta = Executa("CancelarNfse", true);
            Assert.Contains("<Codigo>E79</Codigo>", resposta);
        }

        [Fact]
        public void RetornaURLs_informa_producao_e_homologacao_e_valida_certificados()
        {
            string[] urls = Programa.Executa(new[] { "urls" }).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal(2, urls.Length);
            Assert.All(urls, u => Assert.StartsWith("http://", u));
            // The validation callback is a process-wide static. This only checks that some
            // callback is set after the urls command runs.
            Assert.NotNull(ServicePointManager.ServerCertificateValidationCallback);
        }

        private static nfse_edza.EnviarLoteRpsEnvio ConverteLote(nfsetipos.BeltaroEnviarLoteRpsEnvio envio)
        {
            // If the method is renamed or its parameters change, GetMethod returns null or Invoke
            // throws. The test then fails with an exception rather than an assertion message.
            MethodInfo converte = typeof(plugins.plugin_edza).GetMethod("ConverteEnviarLoteRpsEnvio", BindingFlags.NonPublic | BindingFlags.Instance);
            return (nfse_edza.EnviarLoteRpsEnvio)converte.Invoke(new plugins.plugin_edza(), new object[] { envio.EnviarLoteRpsEnvio, envio });
        }

        private static nfse_edza.tcCompNfse NotaDaPrefeitura(string numero)
        {
            // Only the number and a service value of 1000 are filled in. The other fields stay
            // null, so the converter under test must cope with a sparse note.
            nfse_edza.tcCompNfse nota = new nfse_edza.tcCompNfse();
            nota.Nfse = new nfse_edza.tcNfse();
            nota.Nfse.InfNfse = new nfse_edza.tcInfNfse();
            nota.Nfse.InfNfse.Numero = numero;
            nota.Nfse.InfNfse.Servico = new nfse_edza.tcDadosServico();
            nota.Nfse.InfNfse.Servico.Valores = new nfse_edza.tcValores();
            nota.Nfse.InfNfse.Servico.Valores.ValorServicos = 1000m;
            return nota;
        }

        private static nfsetipos.tcInfNfse NotaConvertida(nfse_edza.tcCompNfse nota)
        {
            nfse_edza.ConsultarNfseRpsResposta resposta = new nfse_edza.ConsultarNfseRpsResposta();
            resposta.Item = nota;
            // The note is wrapped in a ConsultarNfseRpsResposta because that is the public
            // converter being reused. Only the converted InfNfse is kept.
            return ((nfsetipos.tcCompNfse)new plugins.plugin_edza().ConverteConsultarNfseRpsResposta(resposta).Item).Nfse.InfNfse;
        }

        private static nfse_edza.ConsultarLoteRpsResposta LoteDaPrefeitura(object item)
        {
            nfse_edza.ConsultarLoteRpsResposta resposta = new nfse_edza.ConsultarLoteRpsResposta();
            resposta.Item = item;
            return resposta;
        }

        [Fact]
        public void ExigibilidadeISS_vira_NaturezaOperacao_e_2_fora_do_municipio()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Programa.Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(Amostra("EnviarLoteRps"));
            // The array is indexed by ExigibilidadeISS and index 0 is unused. For example, 3 gives
            // natureza[3] = 3 and 5 gives natureza[5] = 4.
            sbyte[] natureza = { 0, 1, 3, 3, 1, 4, 5, 6 };
            for (sbyte exigibilidade = 1; exigibilidade <= 7; exigibilidade++)
            {
                envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Servico.ExigibilidadeISS = exigibilidade;
                Assert.Equal(natureza[exigibilidade], ConverteLote(envio).LoteRps.ListaRps[0].InfRps.NaturezaOperacao);
            }
            // The second RPS, ExigibilidadeISS 3, is rendered outside the provider's municipality.
            Assert.Equal(2, ConverteLote(envio).LoteRps.ListaRps[1].InfRps.NaturezaOperacao);
        }

        [Fact]
        public void Valores_enviados_base_aliquota_iss_retido_e_liquido()
        {
            nfse_edza.tcRps[] lista = ConverteLote(Programa.Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(Amostra("EnviarLoteRps"))).LoteRps.ListaRps;
            nfse_edza.tcValores retido = lista[0].InfRps.Servico.Valores;
            Assert.Equal(850.00m, retido.BaseCalculo);
            Assert.Equal(0.05m, retido.Aliquota);
            Assert.True(retido.ValorIssRetidoSpecified);
            Assert.Equal(50.00m, retido.ValorIssRetido);
            // The first RPS has ISS withheld: ValorIssRetido is 50 and flagged as specified, and
            // ValorIss is 0.
            Assert.Equal(0m, retido.ValorIss);
            // 1000 less 50 withheld ISS, 6.50 PIS, 30 COFINS and the 50 unconditional discount.
            Assert.Equal(863.50m, retido.ValorLiquidoNfse);
            nfse_edza.tcValores normal = lista[1].InfRps.Servico.Valores;
            // The second RPS owes ISS normally: ValorIss is 25, the withheld flag is unset, and
            // nothing is deducted, so the net value equals the 500 base.
            Assert.False(normal.ValorIssRetidoSpecified);
            Assert.Equal(25.00m, normal.ValorIss);
            Assert.Equal(500.00m, normal.BaseCalculo);
            Assert.Equal(500.00m, normal.ValorLiquidoNfse);
        }

        [Fact]
        public void Nota_devolvida_desconta_so_as_retencoes_informadas()
        {
            nfse_edza.tcCompNfse nota = NotaDaPrefeitura("15");
            nfse_edza.tcValores valores = nota.Nfse.InfNfse.Servico.Valores;
            valores.ValorPis = 10m;
            valores.ValorPisSpecified = true;
            valores.ValorCofins = 20m;
            valores.ValorCofinsSpecified = true;
            valores.ValorInss = 30m;
            valores.ValorInssSpecified = true;
            valores.ValorIr = 40m;
            valores.ValorIrSpecified = true;
            // CSLL gets a value but ValorCsllSpecified stays false, so it is not deducted: 1000 −
            // 10 − 20 − 30 − 40 = 900.
            valores.ValorCsll = 50m;
            Assert.Equal(900m, NotaConvertida(nota).ValoresNfse.ValorLiquidoNfse);
        }

        [Fact]
        public void Numeros_de_nota_normalizados_na_consulta_e_na_resposta()
        {
            plugins.plugin_edza plugin = new plugins.plugin_edza();
            // A 15-digit number, year plus 11-digit sequence, is cut to its sequence without
            // leading zeros. 00045 becomes 45, and empty or null becomes 0.
            Assert.Equal("123", plugin.retornaNumeroNfse("201500000000123"));
            Assert.Equal("45", plugin.retornaNumeroNfse("00045"));
            Assert.Equal("0", plugin.retornaNumeroNfse(""));
            Assert.Equal("0", plugin.retornaNumeroNfse(null));
            Assert.Equal("123", NotaConvertida(NotaDaPrefeitura("202600000000123")).Numero);
            // A ten-digit number comes back from note conversion unchanged, leading zeros
            // included, unlike the 00045 case above.
            Assert.Equal("0000000123", NotaConvertida(NotaDaPrefeitura("0000000123")).Numero);
        }

        [Fact]
        public void Situacao_do_lote_E179_outras_mensagens_ou_todas_as_notas()
        {
            plugins.plugin_edza plugin = new plugins.plugin_edza();
            nfse_edza.ListaMensagemRetorno mensagens = new nfse_edza.ListaMensagemRetorno();
            mensagens.MensagemRetorno = new[] { new nfse_edza.tcMensagemRetorno() };
            mensagens.MensagemRetorno[0].Codigo = "E179";
            // E179 alone gives Situacao 2. Any other code gives 3, and the messages pass through.
            // A list of notes gives 4, with the numbers shortened.
            Assert.Equal(2, plugin.ConverteConsultarLoteRpsResposta(LoteDaPrefeitura(mensagens)).Situacao);
            mensagens.MensagemRetorno[0].Codigo = "E10";
            nfsetipos.ConsultarLoteRpsResposta erro = plugin.ConverteConsultarLoteRpsResposta(LoteDaPrefeitura(mensagens));
            Assert.Equal(3, erro.Situacao);
            Assert.Equal("E10", ((nfsetipos.ListaMensagemRetorno)erro.Item).MensagemRetorno[0].Codigo);

            nfse_edza.ConsultarLoteRpsRespostaListaNfse lista = new nfse_edza.ConsultarLoteRpsRespostaListaNfse();
            lista.CompNfse = new[] { NotaDaPrefeitura("202600000000001"), NotaDaPrefeitura("202600000000002") };
            nfsetipos.ConsultarLoteRpsResposta notas = plugin.ConverteConsultarLoteRpsResposta(LoteDaPrefeitura(lista));
            Assert.Equal(4, notas.Situacao);
            nfsetipos.tcCompNfse[] convertidas = ((nfsetipos.ConsultarLoteRpsRespostaListaNfse)notas.Item).CompNfse;
            Assert.Equal(new[] { "1", "2" }, Array.ConvertAll(convertidas, c => c.Nfse.InfNfse.Numero));
        }

        [Fact]
        public void Lote_fora_do_esquema_e_recusado_antes_do_envio()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Programa.Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(Amostra("EnviarLoteRps"));
            // Removing the second RPS's Discriminacao makes the batch invalid against the schema.
            // The plug-in must throw while validating.
            envio.EnviarLoteRpsEnvio.LoteRps.ListaRps[1].InfDeclaracaoPrestacaoServico.Servico.Discriminacao = null;
            IPluginSolucao plugin = new plugins.plugin_edza();
            string resposta = null;
            XmlSchemaValidationException erro = Assert.Throws<XmlSchemaValidationException>(() => plugin.BeltaroEnviarLoteRps(envio, url, null, ref resposta));
            Assert.Contains("Discriminacao", erro.Message);
            // The stub increments Requisicoes for every request it accepts. Zero on this test's
            // own server proves nothing was sent.
            Assert.Equal(0, servidor.Requisicoes);
        }

        [Fact]
        public void Usuario_vazio_chega_a_prefeitura_e_volta_como_mensagem()
        {
            nfsetipos.BeltaroEnviarLoteRpsEnvio envio = Programa.Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(Amostra("EnviarLoteRps"));
            envio.Credenciais.Usuario = "";
            IPluginSolucao plugin = new plugins.plugin_edza();
            string resposta = null;
            plugin.BeltaroEnviarLoteRpsSincrono(envio, url, null, 1, 0, ref resposta);
            // With no protocol, the batch's message list comes back as a lot query reply.
            Assert.Contains("<ConsultarLoteRpsResposta", resposta);
            // The stub answers E46 only when its first InscricaoMunicipal element is empty. It
            // then returns messages in place of a protocol.
            Assert.Contains("<Codigo>E46</Codigo>", resposta);
        }
    }
}
