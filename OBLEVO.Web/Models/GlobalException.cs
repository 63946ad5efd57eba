/*
 * Writes an exception report, with the request details passed in, to one text file per day under a
 * fixed folder. It appends to that day's file if it already exists and creates it otherwise. Any
 * exception raised while building or writing the report is caught and discarded, so the caller is
 * never interrupted.
 */
using System;
using System.Linq;
using System.IO;

namespace OBLEVO.Web.Models
{
    public class GlobalException
    {
        public void RegistraLog(Exception ex, string url, string machineName, string usuario, string references, string ip)
        {
            try
            {
                if (ex != null)
                {
                    System.Text.StringBuilder texto = new System.Text.StringBuilder();
                    texto.Append("URL: " + url + Environment.NewLine);
                    texto.Append("Servidor: " + machineName + Environment.NewLine);
                    texto.Append("Usuário: " + usuario + Environment.NewLine);
                    texto.Append("Data/Hora: " + DateTime.Now.ToString() + Environment.NewLine);
                    texto.Append("Referência: " + references + Environment.NewLine);
                    texto.Append("IP: " + ip + Environment.NewLine);
                    texto.Append("Mensagem de Erro: " + ex.ToString() + Environment.NewLine);
                    // If TargetSite is null, this call throws, the catch below takes it, and
                    // nothing is written.
                    texto.Append("Método: " + ex.TargetSite.ToString() + Environment.NewLine);

                    StreamWriter sw = null;

                    string diretorio = @"C:\OBLEVO\LogApp\";
                    // The yyyyMMdd prefix makes all errors from the same calendar day share one
                    // file.
                    var fileErrorPath = diretorio + string.Format("{0}{1}", DateTime.Today.ToString("yyyyMMdd"), "_LogErros.txt");

                    if (!Directory.Exists(diretorio))
                        Directory.CreateDirectory(diretorio);

                    if (File.Exists(fileErrorPath))
                    {
                        // Passing true appends, so earlier entries from that day are kept.
                        sw = new StreamWriter(fileErrorPath, true);
                    }
                    else
                    {
                        sw = File.CreateText(fileErrorPath);
                    }
                    
                    // The separator line marks where each entry begins in the shared daily file.
                    sw.WriteLine("=========================================================");
                    sw.WriteLine(texto.ToString());
                    sw.WriteLine("");
                    sw.Close();
                }
            }
            catch {

            }
        }
    }
}
