// Stand-in for Google Play Services Vision (Android.Gms.Vision, .Barcodes): plain, no XML is read and no camera.
// The codes in front of the camera are given beforehand (CameraSource.Mostrar before it starts) or while it runs;
// a started camera hands each one to the detector's processor, on the detector's own thread (not the main one).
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
            public SparseArray DetectedItems { get; } = new SparseArray();
        }

        public void SetProcessor(IProcessor processor) => _processor = processor;

        internal abstract Java.Lang.Object Detecta(string conteudo);

        internal void Entrega(string conteudo)
        {
            var deteccoes = new Detections();
            deteccoes.DetectedItems.Put(0, Detecta(conteudo));
            _processor?.ReceiveDetections(deteccoes);
        }
    }

    public class CameraSource : Java.Lang.Object
    {
        private static readonly Queue<string> _naFrente = new Queue<string>();
        private static CameraSource _ligada;
        private Detector _detector;

        private static void Entregar(Detector detector, string codigo) => System.Threading.Tasks.Task.Run(() => detector.Entrega(codigo));

        public CameraSource Start(ISurfaceHolder surfaceHolder)
        {
            if (_ligada == this)
            {
                throw new InvalidOperationException("Câmera já iniciada.");
            }
            _ligada = this;
            while (_ligada == this && _naFrente.Count > 0)
            {
                Entregar(_detector, _naFrente.Dequeue());
            }
            return this;
        }

        public void Stop() => _ligada = _ligada == this ? null : _ligada;

        // A new app process starts with no camera running.
        internal static void Desligar() => _ligada = null;

        // The user's hand: holds a code in front of the camera (read now if it runs, else when it starts).
        public static void Mostrar(string codigo)
        {
            if (_ligada == null)
            {
                _naFrente.Enqueue(codigo);
            }
            else
            {
                Entregar(_ligada._detector, codigo);
            }
        }

        public class Builder
        {
            private readonly Detector _detector;

            public Builder(Context context, Detector detector) => _detector = detector;

            public Builder SetAutoFocusEnabled(bool autoFocusEnabled) => this;
            public Builder SetRequestedPreviewSize(int width, int height) => this;
            public CameraSource Build() => new CameraSource { _detector = _detector };
        }
    }
}

namespace Android.Gms.Vision.Barcodes
{
    [Flags]
    public enum BarcodeFormat
    {
        Code128 = 1, Code39 = 2, Code93 = 4, Codabar = 8, DataMatrix = 16, Ean13 = 32, Ean8 = 64, Itf = 128, QrCode = 256,
        UpcA = 512, UpcE = 1024, Pdf417 = 2048
    }

    public class Barcode : Java.Lang.Object
    {
        public Barcode(string rawValue) => RawValue = rawValue;

        public string RawValue { get; }
    }

    public class BarcodeDetector : Detector
    {
        internal override Java.Lang.Object Detecta(string conteudo) => new Barcode(conteudo);

        public class Builder
        {
            public Builder(Context context) { }

            public Builder SetBarcodeFormats(BarcodeFormat format) => this;
            public BarcodeDetector Build() => new BarcodeDetector();
        }
    }
}
