using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing.Printing;

namespace OBLEVO.Data.Business.Specs.CodigoDeBarras
{
    /// <summary>
    /// Objeto que representa um código de barras.
    /// </summary>
    public abstract class CodigoBarra
    {
        /// <summary>
        /// Tipos de códigos de barras.
        /// </summary>
        public enum Tipo
        {
            /// <summary>
            /// Barcode128.
            /// </summary>
            Barcode128
        }

        /// <summary>
        /// Tipo de código de barra.
        /// </summary>
        protected abstract Tipo TipoCodigoBarra { get; }

        /// <summary>
        /// Desenha a imagem do código de barra.
        /// </summary>
        /// <param name="corDaFonte">Cor da letra do código de barra.</param>
        /// <param name="corDeFundo">Cor de fundo do código de barra.</param>
        /// <param name="texto">Texto a ser codificado.</param>
        public abstract Image DesenharImagem(Color corDaFonte, Color corDeFundo, String texto);


        /// <summary>
        /// Cria um código de barras de acordo com o <paramref name="tipoCodigoBarra"/>.
        /// </summary>
        /// <param name="tipoCodigoBarra">Tipo de código de barra a ser expresso.</param>
        /// <returns>Instância de código de barra respectivo ao tipo informado.</returns>
        public static CodigoBarra Criar(Tipo tipoCodigoBarra)
        {

            CodigoBarra resultado = Recupera(tipoCodigoBarra);
            return resultado;
        }

        /// <summary>
        /// Retorna a instância de um código de barras de acordo com o <paramref name="tipoCodigoBarra"/> informado.
        /// </summary>
        /// <param name="tipoCodigoBarra">Tipo de código de barras a ser retornado.</param>
        /// <returns>Instância de código de barra respectivo ao tipo informado.</returns>
        private static CodigoBarra Recupera(Tipo tipoCodigoBarra)
        {
            List<CodigoBarra> lista = ObtemListaSuportada();

            return lista.Where(cdb => cdb.TipoCodigoBarra == tipoCodigoBarra).FirstOrDefault();
        }

        /// <summary>
        /// Cria uma lista com todos os suportes de códigos de barras disponíveis.
        /// </summary>
        /// <returns>Lista de códigos de barras.</returns>
        private static List<CodigoBarra> ObtemListaSuportada()
        {
            return new List<CodigoBarra>()
            {
                new CodigoBarraCode128(),
            };
        }

        /// <summary>
        /// Recupera a representação em texto no formanto base 64 da imagem do barcode.
        /// </summary>
        /// <param name="corDaFonte">Cor da letra do código de barra.</param>
        /// <param name="corDeFundo">Cor de fundo do código de barra.</param>
        /// <param name="texto">Texto codificado do código de barra.</param>
        /// <returns>String da imagem em base 64.</returns>
        public String Base64String(Color corDaFonte, Color corDeFundo, String texto)
        {
            Image imagem = new Bitmap(1, 1);

            if (!String.IsNullOrEmpty(texto))
            {
                imagem.Dispose();
                imagem = DesenharImagem(corDaFonte, corDeFundo, texto);
            }

            byte[] byteImagem = getBytes(imagem, ImageFormat.Png);

            String resultado = Convert.ToBase64String(byteImagem);

            return resultado;
        }

        private byte[] getBytes(Image imagem, ImageFormat imageFormat)
        {
            MemoryStream memoryStream = new MemoryStream();
            imagem.Save(memoryStream, imageFormat);
            imagem.Dispose();
            memoryStream.Seek(0, SeekOrigin.Begin);

            byte[] result = memoryStream.ToArray();

            memoryStream.Close();
            memoryStream.Dispose();

            return result;
        }
    }
}
