/*
 * Subclasses supply a layout id and may set ShowHamburgerMenu before calling OnCreateView. The
 * base then inflates the layout with bindings and, inside MainActivity, adopts the layout's
 * toolbar as the action bar and links it to the drawer when asked.
 */
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using GardaRen.Droid.Activities;

namespace GardaRen.Droid.Fragments
{
    // Fragmento das telas do MainActivity: infla o layout FragmentId com binding, toolbar e botão do menu lateral
    public abstract class BaseFragment<TViewModel> : MvxFragment<TViewModel> where TViewModel : class, IMvxViewModel
    {
        private ActionBarDrawerToggle _drawerToggle;

        /// <summary>
        /// Read only during OnCreateView.
        /// </summary>
        protected bool ShowHamburgerMenu { get; set; }

        protected abstract int FragmentId { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflated without a parent; the fragment framework attaches the returned view to the
            // container.
            var view = this.BindingInflate(FragmentId, null);

            var toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar);

            // With no toolbar in the layout, or a host other than MainActivity, the action bar is
            // left as it is.
            if (toolbar != null && Activity is MainActivity mainActivity)
            {
                mainActivity.SetSupportActionBar(toolbar);
                mainActivity.SupportActionBar.SetDisplayHomeAsUpEnabled(ShowHamburgerMenu);

                if (ShowHamburgerMenu)
                {
                    _drawerToggle = new ActionBarDrawerToggle(Activity, mainActivity.DrawerLayout, toolbar, Resource.String.drawer_open, Resource.String.drawer_close);
                    mainActivity.DrawerLayout.AddDrawerListener(_drawerToggle);
                    // SyncState sets the toggle icon to match the drawer's current open or closed
                    // state.
                    _drawerToggle.SyncState();
                }
            }

            return view;
        }
    }
}
