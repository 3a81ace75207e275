/*
 * Shows a full-screen POS payment dialog for PagamentoPosViewModel, with a looping 30-frame device
 * animation and a cancel button. Although the dialog is presented as cancelable, it is made
 * non-cancelable once the activity is created. The Back key is routed through DialogOnKeyListener,
 * so both Back and the button run the view model's CancelCommand.
 */
using System;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using MvvmCross.Droid.Support.V7.AppCompat;
using GardaRen.Core.ViewModels.PagamentoPos;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Support.V4.Content;

namespace GardaRen.Droid.Fragments
{
    [MvxDialogFragmentPresentation(Cancelable = true)]
    [Register("gardaren.droid.fragments.PagamentoPosFragment")]
    public class PagamentoPosFragment : MvxAppCompatDialogFragment<PagamentoPosViewModel>
    {
        /// <summary>
        /// Routes the dialog's key events back to the owning fragment so that Back can run its
        /// CancelCommand.
        /// </summary>
        private class DialogOnKeyListener : Java.Lang.Object, IDialogInterfaceOnKeyListener
        {
            private readonly PagamentoPosFragment _fragment;
            public DialogOnKeyListener(PagamentoPosFragment fragment)
            {
                _fragment = fragment;
            }
            public bool OnKey(IDialogInterface dialog, [Android.Runtime.GeneratedEnum] Keycode keyCode, KeyEvent e)
            {
                // Only the key-up of Back is handled, so one press runs CancelCommand once. The
                // command is started without awaiting because OnKey must return synchronously, and
                // returning true consumes the event.
                if (keyCode == Keycode.Back && e.Action == KeyEventActions.Up)
                {
                    _fragment.ViewModel.CancelCommand.ExecuteAsync();

                    return true;
                }
                return false;
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog.Window.SetLayout(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels);
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Overrides the Cancelable attribute at runtime, so Back and touches outside the
            // dialog no longer dismiss it by themselves.
            Dialog.SetCancelable(false);
            Dialog.SetOnKeyListener(new DialogOnKeyListener(this));
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.PagamentoPosView, container, false);
            var image = view.FindViewById<ImageView>(Resource.Id.imageDevice);
            image.SetImageResource(Resource.Drawable.frame_00);

            var frames = new int[30];
            // Looks up frame_00 through frame_29 by name among the app package's drawables. D2
            // pads the index, so i = 7 gives "frame_07".
            for (int i = 0; i < 30; i++)
            {
                var name = $"frame_{i:D2}";
                var id = Resources.GetIdentifier(name, "drawable", Activity.PackageName);
                frames[i] = id;
            }

            var animation = new AnimationDrawable();
            foreach (var frame in frames)
            {
                var drw = ContextCompat.GetDrawable(Context, frame);
                // Each frame is shown for 100 ms, so one pass of 30 frames takes 3 seconds;
                // AnimationDrawable repeats by default.
                animation.AddFrame(drw, 100);
            }
            image.SetImageDrawable(animation);
            animation.Start();

            view.FindViewById<Button>(Resource.Id.btn_cancelar).Click += async (sender, e) =>
            {
                await ViewModel.CancelCommand.ExecuteAsync();
            };

            return view;
        }
    }
}
