using iTextSharp.text.pdf;
using System;
using System.Drawing;

namespace OBLEVO.Data.Business.Specs.CodigoDeBarras
{
    /// <summary>
    /// Representa um código de barra em formato 128.
    /// </summary>
    public class CodigoBarraCode128 : CodigoBarra
    {
        /// <summary>
        /// Tipo de código de barra.
        /// </summary>
        protected override Tipo TipoCodigoBarra
        {
            get { return Tipo.Barcode128; }
        }

        /// <summary>
        /// Desenha a imagem do código de barra.
        /// </summary>
        /// <param name="corDaFonte">Cor da letra do código de barra.</param>
        /// <param name="corDeFundo">Cor de fundo do código de barra.</param>
        /// <param name="texto">Texto a ser codificado.</param>
        public override Image DesenharImagem(Color corDaFonte, Color corDeFundo, String texto)
        {
            Barcode128 barcode = new Barcode128();
            barcode.Code = texto;
            barcode.X = 0.8f;
            barcode.InkSpreading = 0.0f;
            barcode.N = 3.0f;
            barcode.Font = BaseFont.CreateFont(BaseFont.HELVETICA, "winansi", BaseFont.NOT_EMBEDDED);
            barcode.Size =10;
            barcode.Baseline = 10;
            barcode.BarHeight = 28;
            barcode.GenerateChecksum = false;
            barcode.ChecksumText = false;
            barcode.StartStopText = true;
            barcode.Extended = false;
            Image barcodeImage = barcode.CreateDrawingImage(corDaFonte, corDeFundo);
            return barcodeImage;
        }
    }
}
