// Stand-in for iTextSharp 5 (not served here; iTextSharp.LGPLv2.Core lacks HTMLWorker and draws
// SkiaSharp bitmaps). It holds only the members the program calls: Barcode128 draws a real Code 128
// bar code into a System.Drawing image; Document, StyleSheet, HTMLWorker and BaseFont carry no
// PDF logic, since the program only opens and closes them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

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

    /// <summary>Code 128 in code set B (ASCII 32 to 127): each symbol is three bars and three spaces over eleven modules.</summary>
    public class Barcode128
    {
        // Bar and space widths in modules of each symbol value: 0 to 102 data, 103 to 105 start A, B and C, 106 stop.
        private static readonly string[] Patterns = (
            "212222 222122 222221 121223 121322 131222 122213 122312 132212 221213 221312 231212 112232 122132 122231 113222 " +
            "123122 123221 223211 221132 221231 213212 223112 312131 311222 321122 321221 312212 322112 322211 212123 212321 " +
            "232121 111323 131123 131321 112313 132113 132311 211313 231113 231311 112133 112331 132131 113123 113321 133121 " +
            "313121 211331 231131 213113 213311 213131 311123 311321 331121 312113 312311 332111 314111 221411 431111 111224 " +
            "111422 121124 121421 141122 141221 112214 112412 122114 122411 142112 142211 241211 221114 413111 241112 134111 " +
            "111242 121142 121241 114212 124112 124211 411212 421112 421211 212141 214121 412121 111143 111341 131141 114113 " +
            "114311 411113 411311 113141 114131 311141 411131 211412 211214 211232 2331112").Split(' ');

        private const int StartB = 104, Stop = 106;

        public Barcode128()
        {
            X = 0.8f;
            BarHeight = 24;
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

        /// <summary>Bar and space widths in modules: start B, the characters, the mod 103 check symbol and stop.</summary>
        private int[] GetBars(string text)
        {
            var values = new List<int> { StartB };
            foreach (var c in text)
            {
                if (c < 32 || c > 127)
                    throw new ArgumentException("The character '" + c + "' is illegal in code 128 set B.");
                values.Add(c - 32);
            }
            int check = values[0];
            for (int i = 1; i < values.Count; i++)
                check += i * values[i];
            values.Add(check % 103);
            values.Add(Stop);
            return string.Concat(values.Select(v => Patterns[v])).Select(w => w - '0').ToArray();
        }

        /// <summary>Draws the bars, one pixel a narrow module, with a quiet zone of ten modules on each side.</summary>
        public Image CreateDrawingImage(Color foreground, Color background)
        {
            int[] bars = GetBars(Code);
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
