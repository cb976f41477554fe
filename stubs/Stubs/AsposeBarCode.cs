// Stand-in for Aspose.BarCode and Aspose.BarCodeRecognition (paid libraries that can't be had):
// QR codes are written and read by ZXing.Net.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace Aspose.BarCode
{
    public enum Symbology { QR }
    public enum QRErrorLevel { LevelL, LevelM, LevelQ, LevelH }
    public enum CodeLocation { Below, Above, None }

    public class BarCodeBuilder
    {
        public BarCodeBuilder()
        {
            SymbologyType = Symbology.QR;
            QRErrorLevel = QRErrorLevel.LevelL;
            AspectRatio = 1.0f;
        }

        public Symbology SymbologyType { get; set; }
        public QRErrorLevel QRErrorLevel { get; set; }
        public string CodeText { get; set; }
        /// <summary>A QR code shows no caption text whatever the location.</summary>
        public CodeLocation CodeLocation { get; set; }
        /// <summary>QR codes are square: the ratio is kept at 1.</summary>
        public float AspectRatio { get; set; }

        public Bitmap BarCodeImage
        {
            get
            {
                BarcodeWriter writer = new BarcodeWriter()
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new QrCodeEncodingOptions()
                    {
                        Width = 200,
                        Height = 200,
                        Margin = 1,
                        CharacterSet = "UTF-8",
                        ErrorCorrection = new[] { ErrorCorrectionLevel.L, ErrorCorrectionLevel.M, ErrorCorrectionLevel.Q, ErrorCorrectionLevel.H }[(int)QRErrorLevel]
                    }
                };
                return writer.Write(CodeText ?? "");
            }
        }

        public void Save(string filename, ImageFormat format)
        {
            using (Bitmap image = BarCodeImage) image.Save(filename, format);
        }
    }
}

namespace Aspose.BarCodeRecognition
{
    public enum BarCodeReadType { QR }

    public class BarCodeReader
    {
        private readonly Queue<Result> results = new Queue<Result>();
        private Result current;

        public BarCodeReader(Bitmap image, BarCodeReadType type)
        {
            BarcodeReader reader = new BarcodeReader() { AutoRotate = true, Options = { PossibleFormats = new[] { BarcodeFormat.QR_CODE }, TryHarder = true } };
            Result result = reader.Decode(image);
            if (result != null) results.Enqueue(result);
        }

        /// <summary>Moves to the next code found; false when there is none.</summary>
        public bool Read()
        {
            current = results.Count > 0 ? results.Dequeue() : null;
            return current != null;
        }

        /// <summary>The code's text in the system's default encoding.</summary>
        public byte[] GetCodeBytes()
        {
            return current == null ? new byte[0] : Encoding.Default.GetBytes(current.Text);
        }

        public void Close()
        {
            results.Clear();
            current = null;
        }
    }
}
