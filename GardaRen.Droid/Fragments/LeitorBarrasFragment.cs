/*
 * Runs a cancelable dialog that shows a camera preview and reads barcodes for the view model.
 * OnCreateView inflates the bound layout and builds a detector and a camera source. It registers
 * this object as both the surface callback and the detector's processor. When the surface exists
 * and camera permission is granted, the camera starts. Each frame with a detection passes the
 * first barcode's raw text to CarregaProduto. The view model gets two callbacks: one to focus the
 * quantity field and one to dismiss the dialog.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Vision;
using Android.Gms.Vision.Barcodes;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.WeakSubscription;
using GardaRen.Core.Models;
using GardaRen.Core.ViewModels;
using GardaRen.Droid.Controls;
using GardaRen.Droid.Helpers;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.LeitorBarrasFragment")]
    public class LeitorBarrasFragment : MvxAppCompatDialogFragment<LeitorBarrasViewModel>,
        ISurfaceHolderCallback,
        Detector.IProcessor
    {
        SurfaceView _surfaceView;

        BarcodeDetector _barcodeDetector;
        CameraSource _cameraSource;

        /// <summary>
        /// This request code links the permission request to the check in
        /// OnRequestPermissionsResult; results with other codes are ignored.
        /// </summary>
        const int RequestCameraPermisionID = 1001;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == RequestCameraPermisionID)
            {
                // Only the first result is checked, because exactly one permission, the camera, is
                // requested.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    if (ContextCompat.CheckSelfPermission(Activity.ApplicationContext, Android.Manifest.Permission.Camera) != Permission.Granted)
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, RequestCameraPermisionID);
                        return;
                    }
                    // If Start throws InvalidOperationException, the error is ignored and the
                    // preview stays empty.
                    try
                    {
                        _cameraSource.Start(_surfaceView.Holder);
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }
            }
        }

        private View _view { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // BindingInflate is used instead of the base view so that the layout's bindings attach
            // to this dialog's view model.
            _view = this.BindingInflate(Resource.Layout.FragLeitorBarras, null);

            _surfaceView = _view.FindViewById<SurfaceView>(Resource.Id.surface_view);

            // The detector accepts twelve formats, from 1D codes such as EAN-13, Code 128 and UPC
            // to 2D codes such as QR, Data Matrix and PDF417.
            _barcodeDetector = new BarcodeDetector.Builder(Activity).SetBarcodeFormats(
                BarcodeFormat.Code128 | BarcodeFormat.Code39 | BarcodeFormat.Code93 | BarcodeFormat.Codabar |
                BarcodeFormat.DataMatrix | BarcodeFormat.Ean13 | BarcodeFormat.Ean8 | BarcodeFormat.Itf |
                BarcodeFormat.QrCode | BarcodeFormat.UpcA | BarcodeFormat.UpcE | BarcodeFormat.Pdf417).Build();

            // The camera feeds its frames to _barcodeDetector; it asks for a 640x480 preview with
            // autofocus.
            _cameraSource = new CameraSource.Builder(Activity, _barcodeDetector).SetAutoFocusEnabled(true).SetRequestedPreviewSize(640, 480).Build();

            // The camera is not started here; SurfaceCreated starts it once the surface holder is
            // ready.
            _surfaceView.Holder.AddCallback(this);

            // This makes ReceiveDetections the sink for every detection result.
            _barcodeDetector.SetProcessor(this);

            ViewModel.AplicaFocoQuantidade = AplicaFocoQuantidade;
            ViewModel.FecharDialog = Dismiss;

            return _view;
        }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height)
        {
        }

        /// <summary>
        /// If permission is missing, a request is made and the camera start is left to
        /// OnRequestPermissionsResult.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            if (ContextCompat.CheckSelfPermission(Activity.ApplicationContext, Android.Manifest.Permission.Camera) != Permission.Granted)
            {
                RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, RequestCameraPermisionID);
                return;
            }
            try
            {
                _cameraSource.Start(_surfaceView.Holder);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            // Stopping when the surface goes away releases the camera until the surface is created
            // again.
            _cameraSource.Stop();
        }

        public void ReceiveDetections(Detector.Detections detections)
        {
            SparseArray detectedItems = detections.DetectedItems;
            // Frames with no barcode are skipped. When a frame has several, only the one at index
            // 0 is used.
            if (detectedItems.Size() != 0)
            {
                string valorLido = ((Barcode)detectedItems.ValueAt(0)).RawValue;
                // Wait blocks the detector's calling thread until CarregaProduto finishes, so the
                // next detection is not processed before the product load ends.
                Task.Run(async () =>
                {
                    await ViewModel.CarregaProduto(valorLido);
                }).Wait();
            }
        }

        public void Release()
        {
        }

        /// <summary>
        /// The view model calls this through AplicaFocoQuantidade after a product is read, so the
        /// user can type a quantity.
        /// </summary>
        public void AplicaFocoQuantidade()
        {
            base.OnResume();

            if (_view != null)
            {
                var editTextQuantidade = _view.FindViewById<EditTextCustomKeyboard>(Resource.Id.editTextQuantidade);

                if (editTextQuantidade != null)
                {
                    // The field is reset to "1" before it takes focus, and select-all lets the
                    // next keystroke replace that default.
                    editTextQuantidade.Text = "1";

                    // Focus and the soft keyboard are UI operations, so they are posted to the UI
                    // thread, because the call may come from the detector's background flow.
                    Activity.RunOnUiThread(() =>
                    {
                        editTextQuantidade.RequestFocus();
                        editTextQuantidade.RequestFocus();

                        InputMethodManager input = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                        input.ShowSoftInput(editTextQuantidade, ShowFlags.Implicit);
                        editTextQuantidade.SetSelectAllOnFocus(true);
                        editTextQuantidade.SelectAll();
                    });
                }
            }
        }
    }
}
