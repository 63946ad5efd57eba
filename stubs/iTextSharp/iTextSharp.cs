// Stand-in for iTextSharp 5 (not served here; iTextSharp.LGPLv2.Core lacks HTMLWorker and draws
// SkiaSharp bitmaps). It holds only the members the program calls: Barcode39 draws a real Code 39
// bar code into a System.Drawing image; Document, StyleSheet, HTMLWorker and BaseFont carry no
// PDF logic, since the program only opens and closes them.
using System;
using System.Drawing;
using System.Text;

namespace iTextSharp.text
{
    public interface IDocListener
    {
        void Open();

        void Close();
    }

    public class Document : IDocListener
    {
        public bool IsOpen { get; private set; }

        public void Open() { IsOpen = true; }

        public void Close() { IsOpen = false; }
    }
}

namespace iTextSharp.text.html.simpleparser
{
    public class StyleSheet { }

    public class HTMLWorker
    {
        public HTMLWorker(IDocListener document) { Document = document; }

        public IDocListener Document { get; private set; }
    }
}

namespace iTextSharp.text.pdf
{
    public class BaseFont
    {
        public const string HELVETICA = "Helvetica";
        public const bool NOT_EMBEDDED = false;

        public string Name { get; private set; }

        public static BaseFont CreateFont(string name, string encoding, bool embedded)
        {
            return new BaseFont { Name = name };
        }
    }

    /// <summary>Code 39: each character is five bars and four spaces, three of the nine wide.</summary>
    public class Barcode39
    {
        private const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";

        // One pattern a character of Chars, element by element from the first bar: 1 is wide.
        private static readonly string[] Patterns =
        {
            "000110100", "100100001", "001100001", "101100000", "000110001", "100110000", "001110000", "000100101",
            "100100100", "001100100", "100001001", "001001001", "101001000", "000011001", "100011000", "001011000",
            "000001101", "100001100", "001001100", "000011100", "100000011", "001000011", "101000010", "000010011",
            "100010010", "001010010", "000000111", "100000110", "001000110", "000010110", "110000001", "011000001",
            "111000000", "010010001", "110010000", "011010000", "010000101", "110000100", "011000100", "010101000",
            "010100010", "010001010", "000101010", "010010100"
        };

        public Barcode39()
        {
            X = 0.8f;
            N = 2;
            BarHeight = 24;
            StartStopText = true;
        }

        public string Code { get; set; }
        public float X { get; set; }
        public float N { get; set; }
        public float InkSpreading { get; set; }
        public BaseFont Font { get; set; }
        public float Size { get; set; }
        public float Baseline { get; set; }
        public float BarHeight { get; set; }
        public bool GenerateChecksum { get; set; }
        public bool ChecksumText { get; set; }
        public bool StartStopText { get; set; }
        public bool Extended { get; set; }

        /// <summary>Mod 43 check character of the text.</summary>
        public static char GetChecksum(string text)
        {
            int sum = 0;
            foreach (var c in text)
                sum += IndexOf(c);
            return Chars[sum % 43];
        }

        private static int IndexOf(char c)
        {
            int index = Chars.IndexOf(c);
            if (index < 0 || c == '*')
                throw new ArgumentException("The character '" + c + "' is illegal in code 39.");
            return index;
        }

        /// <summary>Bar and space widths in modules, start and stop characters included.</summary>
        public int[] GetBarsCode39(string text)
        {
            string full = text + (GenerateChecksum ? GetChecksum(text).ToString() : "");
            var widths = new StringBuilder();
            int wide = Math.Max(2, (int)Math.Round(N));
            foreach (var c in "*" + full + "*")
            {
                var pattern = c == '*' ? Patterns[Chars.Length - 1] : Patterns[IndexOf(c)];
                foreach (var element in pattern)
                    widths.Append(element == '1' ? (char)('0' + wide) : '1');
                widths.Append('1'); // narrow gap between characters
            }
            widths.Length--;
            var result = new int[widths.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = widths[i] - '0';
            return result;
        }

        /// <summary>Draws the bars, one pixel a narrow module, with a quiet zone of ten modules on each side.</summary>
        public Image CreateDrawingImage(Color foreground, Color background)
        {
            int[] bars = GetBarsCode39(Code);
            const int quiet = 10;
            int width = quiet * 2;
            foreach (var w in bars)
                width += w;
            int height = Math.Max(1, (int)BarHeight);
            var image = new Bitmap(width, height);
            using (var g = Graphics.FromImage(image))
            using (var brush = new SolidBrush(foreground))
            {
                g.Clear(background);
                int x = quiet;
                for (int i = 0; i < bars.Length; i++)
                {
                    if (i % 2 == 0)
                        g.FillRectangle(brush, x, 0, bars[i], height);
                    x += bars[i];
                }
            }
            return image;
        }
    }
}
