/*
 * Shows the RefNfeViewModel screen in the main content frame and attaches a Mask watcher to the
 * txtAnoMes field after the base class builds the view.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Register("gardaren.droid.fragments.RefNfeFragment")]
    public class RefNfeFragment : BaseFragment<RefNfeViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            ShowHamburgerMenu = true;
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            var editText = view.FindViewById<Android.Widget.EditText>(Resource.Id.txtAnoMes);

            // Registered as a text-changed listener with the pattern "##/##", so Mask sees every
            // edit of the field.
            editText.AddTextChangedListener(new Mask(editText, "##/##"));

            return view;
        }

        protected override int FragmentId => Resource.Layout.RefNfeView;
    }
}
