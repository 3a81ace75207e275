// Stand-in for Google Play Services Vision (Android.Gms.Vision, .Barcodes): plain, no camera. The codes "in front of
// the camera" are given beforehand (CameraSource.CodigosNaFrente) or shown later (CameraSource.Mostrar); a started
// camera hands each one to the detector's processor.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Gms.Vision
{
    public abstract class Detector : Java.Lang.Object
    {
        private IProcessor _processor;

        public interface IProcessor
        {
            void ReceiveDetections(Detections detections);
            void Release();
        }

        public class Detections : Java.Lang.Object
        {
            public Detections(SparseArray detectedItems)
            {
                DetectedItems = detectedItems;
            }

            public SparseArray DetectedItems { get; }
        }

        public void SetProcessor(IProcessor processor) => _processor = processor;

        internal abstract Java.Lang.Object Detecta(string conteudo);

        internal void Entrega(string conteudo)
        {
            var itens = new SparseArray();
            itens.Put(0, Detecta(conteudo));
            _processor?.ReceiveDetections(new Detections(itens));
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        private readonly Detector _detector;

        private CameraSource(Detector detector)
        {
            _detector = detector;
        }

        public static Queue<string> CodigosNaFrente { get; } = new Queue<string>();
        public static CameraSource Ligada { get; private set; }
        public bool Ativa { get; private set; }

        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            if (Ativa)
            {
                throw new InvalidOperationException("Câmera já iniciada.");
            }
            Ativa = true;
            Ligada = this;
            while (Ativa && CodigosNaFrente.Count > 0)
            {
                _detector.Entrega(CodigosNaFrente.Dequeue());
            }
            return this;
        }

        public void Stop()
        {
            Ativa = false;
            if (Ligada == this)
            {
                Ligada = null;
            }
        }

        // The user's hand: holds a code in front of the running camera.
        public static void Mostrar(string codigo)
        {
            if (Ligada == null)
            {
                CodigosNaFrente.Enqueue(codigo);
            }
            else
            {
                Ligada._detector.Entrega(codigo);
            }
        }

        public class Builder
        {
            private readonly Detector _detector;

            public Builder(Context context, Detector detector)
            {
                _detector = detector;
            }

            public Builder SetAutoFocusEnabled(bool autoFocusEnabled) => this;

            public Builder SetRequestedPreviewSize(int width, int height) => this;

            public CameraSource Build() => new CameraSource(_detector);
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    [Flags]
    public enum BarcodeFormat
    {
        Code128 = 1,
        Code39 = 2,
        Code93 = 4,
        Codabar = 8,
        DataMatrix = 16,
        Ean13 = 32,
        Ean8 = 64,
        Itf = 128,
        QrCode = 256,
        UpcA = 512,
        UpcE = 1024,
        Pdf417 = 2048
    }

    public class Barcode : Java.Lang.Object
    {
        public Barcode(string rawValue)
        {
            RawValue = rawValue;
        }

        public string RawValue { get; }
    }

    public class BarcodeDetector : Detector
    {
        internal override Java.Lang.Object Detecta(string conteudo) => new Barcode(conteudo);

        public class Builder
        {
            public Builder(Context context)
            {
            }

            public Builder SetBarcodeFormats(BarcodeFormat format) => this;

            public BarcodeDetector Build() => new BarcodeDetector();
        }
    }
}
