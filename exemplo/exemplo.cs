// The host program's part, in short: creates plugin_edza through IPluginSolucao, reads a request in
// the common layout, calls the operation and prints the reply.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;

namespace exemplo
{
    public static class Programa
    {
        /// <summary>
        /// Returns 1 after the usage text for any argument count other than 1, 3 or 5; otherwise
        /// prints what Executa returns and returns 0, and any exception from Executa leaves Main
        /// uncaught.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 3 && args.Length != 5)
            {
                Console.Error.WriteLine("uso: exemplo urls | exemplo <operacao> <requisicao.xml> <url> [certificado.pfx senha]");
                return 1;
            }
            Console.WriteLine(Executa(args));
            return 0;
        }

        /// <summary>
        /// Builds a new plug-in on each call and returns its reply text. For "urls" that is the two
        /// URL strings; otherwise it is whatever the chosen operation wrote into resposta, which
        /// stays null if the plug-in leaves it untouched.
        /// </summary>
        public static string Executa(string[] args)
        {
            IPluginSolucao plugin = new plugins.plugin_edza();
            string resposta = null;
            if (args[0] == "urls")
            {
                string homologacao = null;
                plugin.RetornaURLs(ref resposta, ref homologacao);
                // Production URL on the first line, homologation URL on the second.
                return resposta + Environment.NewLine + homologacao;
            }
            // Only the five-argument form loads a certificate, from the PFX path in args[3] with
            // the password in args[4]; with three arguments the plug-in receives null.
            X509Certificate2 certificado = args.Length == 5 ? new X509Certificate2(args[3], args[4]) : null;
            switch (args[0])
            {
                case "EnviarLoteRps":
                    plugin.BeltaroEnviarLoteRps(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], certificado, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    // The fixed 5 and 1 fill the interface's tentativas and intervalo parameters.
                    plugin.BeltaroEnviarLoteRpsSincrono(Le<nfsetipos.BeltaroEnviarLoteRpsEnvio>(args[1]), args[2], certificado, 5, 1, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    plugin.BeltaroConsultarLoteRps(Le<nfsetipos.BeltaroConsultarLoteRpsEnvio>(args[1]), args[2], certificado, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    plugin.BeltaroConsultarNfseRps(Le<nfsetipos.BeltaroConsultarNfseRpsEnvio>(args[1]), args[2], certificado, ref resposta);
                    break;
                case "ConsultarNfse":
                    plugin.BeltaroConsultarNfse(Le<nfsetipos.BeltaroConsultarNfseEnvio>(args[1]), args[2], certificado, ref resposta);
                    break;
                case "CancelarNfse":
                    plugin.BeltaroCancelarNfse(Le<nfsetipos.BeltaroCancelarNfseEnvio>(args[1]), args[2], certificado, ref resposta);
                    break;
                default:
                    throw new ArgumentException("operacao desconhecida: " + args[0]);
            }
            return resposta;
        }

        /// <summary>
        /// Reads the whole file into a T with XmlSerializer. The file's root element must match T's
        /// XmlRoot name and namespace, or Deserialize throws InvalidOperationException. The using
        /// block closes the reader even when reading fails.
        /// </summary>
        public static T Le<T>(string arquivo)
        {
            using (StreamReader leitor = new StreamReader(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}
