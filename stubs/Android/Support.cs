// Stand-in for the Android Support Library (Android.Support.V4.App/.Content/.View/.Widget, Android.Support.V7.App/.Widget,
// Android.Support.Design.Widget): plain, no XML is read. Fragments run the lifecycle in Android's order when the
// presenter (or a pager or tab host) places them; pagers make their pages on the layout pass and on SetCurrentItem.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using MvvmCross.ViewModels;
using AView = global::Android.Views.View;
using ADrawable = global::Android.Graphics.Drawables.Drawable;

namespace Android.Support.V4.App
{
    // The views that carry a view model (MvvmCross ones); the lifecycle tells the view model what the screen does.
    internal interface IVistaMvx
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public class FragmentActivity : global::Android.App.Activity
    {
        public FragmentActivity() => SupportFragmentManager = new FragmentManager(this, null);

        public FragmentManager SupportFragmentManager { get; }

        // Back pops a back-stack fragment, or finishes.
        public override void OnBackPressed()
        {
            if (!AndroidHost.Presenter.VoltarFragment(this))
            {
                Finish();
            }
        }

        internal override void Retomar()
        {
            base.Retomar();
            SupportFragmentManager.Visiveis().ForEach(f => f.Retomar());
        }

        internal override void Pausar()
        {
            SupportFragmentManager.Visiveis().ForEach(f => f.Pausar());
            base.Pausar();
        }

        internal override void Destruir()
        {
            SupportFragmentManager.Fragments.ToList().ForEach(f => f.Destruir());
            base.Destruir();
        }

        // The options menu holds the activity's items and those of the fragments on screen that have one.
        internal override void MontaMenu()
        {
            base.MontaMenu();
            SupportFragmentManager.ComMenu().ForEach(f => f.OnCreateOptionsMenu(Menu, MenuInflater));
        }

        public override bool SelecionarMenu(int itemId) =>
            base.SelecionarMenu(itemId) || SupportFragmentManager.ComMenu().Any(f => f.OnOptionsItemSelected(Menu.FindItem(itemId)));
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity activity, Fragment dono)
        {
            Activity = activity;
            Dono = dono;
        }

        internal FragmentActivity Activity { get; }
        internal Fragment Dono { get; }
        public List<Fragment> Fragments { get; } = new List<Fragment>();

        internal List<Fragment> Visiveis() => Fragments.Where(f => f.View != null || f is DialogFragment).ToList();

        internal List<Fragment> ComMenu() => Visiveis().SelectMany(f => (f.HasOptionsMenu ? new[] { f } : new Fragment[0]).Concat(f.ChildFragmentManager.ComMenu())).ToList();
    }

    public class Fragment : Java.Lang.Object
    {
        private FragmentManager _filhos;
        private bool _retomado;

        public FragmentActivity Activity { get; private set; }
        public Context Context => Activity;
        public Resources Resources => Application.Atual.Resources;
        public bool HasOptionsMenu { get; set; }
        public FragmentManager FragmentManager { get; private set; }
        public FragmentManager ChildFragmentManager => _filhos ??= new FragmentManager(Activity, this);
        public AView View { get; private set; }
        public Bundle Arguments { get; set; }
        public bool IsAdded => FragmentManager != null;
        private IMvxViewModel Vm => (this as IVistaMvx)?.ViewModel;

        public static Fragment Instantiate(Context context, string fname, Bundle args = null)
        {
            var tipo = AndroidHost.Assemblies.Select(a => a.GetType(fname)).FirstOrDefault(t => t != null) ?? Type.GetType(fname, true);
            var fragmento = (Fragment)Activator.CreateInstance(tipo);
            fragmento.Arguments = args;
            return fragmento;
        }

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(AView view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [global::Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        // As ActivityCompat.RequestPermissions, but the result comes back to this fragment.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Application.Atual.PermissoesPedidas.AddRange(permissions);
            // Permissions are answered at once from PermissoesNegadas, with no prompt; Android
            // asks the user and delivers the result later.
            OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Content.ContextCompat.CheckSelfPermission(Activity, p)).ToArray());
        }

        // Android's order: attach, create, then the view (placed in the container), activity created, start, resume.
        internal void Criar(FragmentManager manager, ViewGroup container)
        {
            FragmentManager = manager;
            Activity = manager.Activity;
            manager.Fragments.Add(this);
            OnAttach(Activity);
            OnCreate(null);
            Vm?.ViewCreated();
            Exibir(container);
        }

        // The view part, also run when a back-stack fragment comes back.
        internal void Exibir(ViewGroup container)
        {
            View = CriarView(container);
            if (View != null)
            {
                container?.AddView(View);
                OnViewCreated(View, null);
            }
            OnActivityCreated(null);
            Retomar();
            View?.Dispor();
            Activity.MontaMenu();
        }

        internal virtual AView CriarView(ViewGroup container) => OnCreateView(new LayoutInflater(Activity), container, null);

        internal void Retomar()
        {
            if (!_retomado)
            {
                _retomado = true;
                Vm?.ViewAppearing();
                OnStart();
                OnResume();
                Vm?.ViewAppeared();
                ChildFragmentManager.Visiveis().ForEach(f => f.Retomar());
            }
        }

        internal void Pausar()
        {
            if (_retomado)
            {
                _retomado = false;
                ChildFragmentManager.Visiveis().ForEach(f => f.Pausar());
                Vm?.ViewDisappearing();
                OnPause();
                OnStop();
                Vm?.ViewDisappeared();
            }
        }

        // Replaced with AddToBackStack: the view (and the child fragments) go, the fragment stays.
        internal void Ocultar()
        {
            ChildFragmentManager.Fragments.ToList().ForEach(f => f.Destruir());
            Pausar();
            OnDestroyView();
            View?.Parent?.RemoveView(View);
            View = null;
        }

        internal virtual void Destruir()
        {
            if (FragmentManager != null)
            {
                var view = View;
                Ocultar();
                view?.Remover();
                OnDestroy();
                Vm?.ViewDestroy(true);
                FragmentManager.Fragments.Remove(this);
                FragmentManager = null;
                Activity.MontaMenu();
            }
        }
    }

    public class DialogFragment : Fragment, IDialogInterface
    {
        public global::Android.App.Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;

        public virtual global::Android.App.Dialog OnCreateDialog(Bundle savedInstanceState) => new global::Android.App.Dialog();
        public virtual void OnCancel(IDialogInterface dialog) { }
        public virtual void OnDismiss(IDialogInterface dialog) { }

        /// <summary>
        /// The tag is ignored and the fragment is created synchronously; on Android, show commits a
        /// transaction that runs later.
        /// </summary>
        public void Show(FragmentManager manager, string tag) => Criar(manager, null);

        // Dismissing closes the view model's screen too, as MvvmCross does.
        public void Dismiss()
        {
            if (!AndroidHost.Presenter.Close((this as IVistaMvx)?.ViewModel).Result)
            {
                Destruir();
            }
        }

        internal override AView CriarView(ViewGroup container)
        {
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            Dialog.AoCancelar = () =>
            {
                OnCancel(Dialog);
                Dismiss();
            };
            var view = base.CriarView(container);
            if (view != null)
            {
                view.Anexada = true;
            }
            return view;
        }

        internal override void Destruir()
        {
            base.Destruir();
            OnDismiss(Dialog);
        }
    }

    public class ActivityCompat
    {
        // Asks the user (the answers come from Application.PermissoesNegadas) and hands the result to the activity.
        public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode)
        {
            Application.Atual.PermissoesPedidas.AddRange(permissions);
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Content.ContextCompat.CheckSelfPermission(activity, p)).ToArray());
        }
    }

    public abstract class FragmentPagerAdapter : global::Android.Support.V4.View.PagerAdapter
    {
        private readonly Dictionary<int, Fragment> _paginas = new Dictionary<int, Fragment>();

        protected FragmentPagerAdapter(FragmentManager fm) => Gerente = fm;

        public abstract Fragment GetItem(int position);
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        internal override FragmentManager Gerente { get; }
        internal override Fragment Pagina(int position) => _paginas.TryGetValue(position, out var f) ? f : _paginas[position] = GetItem(position);
        internal override string Titulo(int position) => GetPageTitleFormatted(position)?.ToString();
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat
    {
        /// <summary>
        /// Any id gives a drawable carrying only that id, unlike Android, which loads the resource.
        /// </summary>
        public static ADrawable GetDrawable(Context context, int id) => new ADrawable { ResourceId = id };

        public static Permission CheckSelfPermission(Context context, string permission) =>
            Application.Atual.PermissoesNegadas.Contains(permission) ? Permission.Denied : Permission.Granted;
    }
}

namespace Android.Support.V4.View
{
    using Android.Support.V4.App;

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        // The page's fragment (made once per position), its title, and the manager the pages belong to.
        internal abstract Fragment Pagina(int position);
        internal abstract string Titulo(int position);
        internal abstract FragmentManager Gerente { get; }
    }

    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
        private PagerAdapter _adapter;
        private bool _disposta;

        public ViewPager(Context context) : base(context) { }

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        public int CurrentItem { get; private set; }
        internal event Action<int> PaginaMudou;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                CurrentItem = 0;
                Popular();
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter != null && item >= 0 && item < _adapter.Count)
            {
                var mudou = item != CurrentItem;
                CurrentItem = item;
                Popular();
                if (mudou)
                {
                    _listeners.ToList().ForEach(l => l.OnPageSelected(item));
                    PaginaMudou?.Invoke(item);
                    _listeners.ToList().ForEach(l => l.OnPageScrollStateChanged(ScrollStateIdle));
                }
            }
        }

        // The user's hand: swipes to the page.
        public void Deslizar(int item)
        {
            _listeners.ToList().ForEach(l => l.OnPageScrollStateChanged(ScrollStateDragging));
            SetCurrentItem(item, true);
        }

        internal string Titulo(int position) => _adapter?.Titulo(position);

        internal override void Dispor()
        {
            _disposta = true;
            Popular();
            base.Dispor();
        }

        // As on Android, once laid out the current page and its neighbours exist.
        private void Popular()
        {
            for (var i = Math.Max(0, CurrentItem - 1); _disposta && _adapter != null && i <= Math.Min(_adapter.Count - 1, CurrentItem + 1); i++)
            {
                var pagina = _adapter.Pagina(i);
                if (!pagina.IsAdded)
                {
                    pagina.Criar(_adapter.Gerente, this);
                }
            }
        }
    }

    public static class GravityCompat
    {
        public const int Start = 0x800003;
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }

        public bool Aberta { get; private set; }

        public interface IDrawerListener { }

        /// <summary>
        /// The listener is dropped, so drawer listeners never get open or close callbacks, unlike
        /// Android.
        /// </summary>
        public void AddDrawerListener(IDrawerListener listener) { }
        public void OpenDrawer(int gravity) => Aberta = true;
        public void CloseDrawer(int gravity) => Aberta = false;
        public void CloseDrawers() => Aberta = false;
        public bool IsDrawerOpen(int gravity) => Aberta;
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public bool MostraVoltar { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => MostraVoltar = showHomeAsUp;
        public void SetHomeButtonEnabled(bool enabled) { }
    }

    public class AppCompatActivity : global::Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar is ignored, so a title set on SupportActionBar never reaches Toolbar.Title
        /// here; on Android the action bar drives that toolbar.
        /// </summary>
        public void SetSupportActionBar(global::Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, global::Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(global::Android.App.Activity activity, global::Android.Support.V4.Widget.DrawerLayout drawerLayout,
            global::Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }

        public bool DrawerIndicatorEnabled { get; set; } = true;

        /// <summary>
        /// SyncState does nothing here, unlike Android, where it updates the drawer indicator.
        /// </summary>
        public void SyncState() { }
    }
}

namespace Android.Support.V7.Widget
{
    using Android.Graphics;

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }
    }

    public class RecyclerView : ViewGroup
    {
        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();

        public RecyclerView(Context context) : base(context) { }

        public LayoutManager Layout { get; private set; }
        public List<ItemDecoration> Decoracoes { get; } = new List<ItemDecoration>();
        public int Posicao { get; private set; }

        public virtual Adapter GetAdapter() => null;
        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);
        public void AddItemDecoration(ItemDecoration decor) => Decoracoes.Add(decor);
        public virtual void ScrollToPosition(int position) => Posicao = position;

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            Layout = layout;
            layout.RecyclerView = this;
        }

        // The user's hand: scrolls the list by dy pixels (endless lists load more from here).
        public void Rolar(int dy)
        {
            var listeners = _scrollListeners.ToList();
            listeners.ForEach(l => l.OnScrollStateChanged(this, 1));
            listeners.ForEach(l => l.OnScrolled(this, 0, dy));
            listeners.ForEach(l => l.OnScrollStateChanged(this, 0));
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            public virtual int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;
            public virtual int ChildCount => ItemCount;
            public virtual void OnLayoutChildren(Recycler recycler, State state) { }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }

            /// <summary>
            /// This does nothing, so no rows are rebound, unlike Android, where the list is
            /// redrawn.
            /// </summary>
            public void NotifyDataSetChanged() { }
        }

        public class Recycler : Java.Lang.Object { }

        public class State : Java.Lang.Object { }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context, int orientation = Vertical, bool reverseLayout = false) => Orientation = orientation;

        public virtual int Orientation { get; set; }

        public int FindFirstVisibleItemPosition() => RecyclerView?.Posicao ?? 0;
        /// <summary>
        /// Every item counts as visible, so this is always the last item, unlike Android, which
        /// reports the last one on screen.
        /// </summary>
        public int FindLastVisibleItemPosition() => ItemCount - 1;
    }

    public abstract class SnapHelper : RecyclerView.OnScrollListener
    {
        public void AttachToRecyclerView(RecyclerView recyclerView) => recyclerView?.AddOnScrollListener(this);

        public virtual int FindTargetSnapPosition(RecyclerView.LayoutManager layoutManager, int velocityX, int velocityY) => -1;
        public virtual global::Android.Views.View FindSnapView(RecyclerView.LayoutManager layoutManager) => null;
    }

    public class LinearSnapHelper : SnapHelper { }
}

namespace Android.Support.Design.Widget
{
    using Android.Support.V4.View;

    public class TabLayout : ViewGroup
    {
        private ViewPager _pager;

        public TabLayout(Context context) : base(context) { }

        public int SelectedTabPosition { get; private set; }

        // The tab titles, from the pager's adapter.
        public List<string> Abas => Enumerable.Range(0, _pager?.Adapter?.Count ?? 0).Select(_pager.Titulo).ToList();

        public void SetupWithViewPager(ViewPager viewPager)
        {
            _pager = viewPager;
            SelectedTabPosition = viewPager?.CurrentItem ?? 0;
            if (viewPager != null)
            {
                viewPager.PaginaMudou += p => SelectedTabPosition = p;
            }
        }

        public void SetScrollPosition(int position, float positionOffset, bool updateSelectedText) => SelectedTabPosition = position;

        // The user's hand: taps a tab.
        public void SelecionarAba(int position) => _pager?.Deslizar(position);
    }

    public class FloatingActionButton : global::Android.Widget.ImageView
    {
        public FloatingActionButton(Context context) : base(context) { }

        public void Show() => Visibility = ViewStates.Visible;
        public void Hide() => Visibility = ViewStates.Gone;
    }

    public class NavigationView : ViewGroup
    {
        public NavigationView(Context context) : base(context) { }

        public IMenu Menu { get; } = new global::Android.Views.Menu();

        // Inside a drawer it is shown only while the drawer is open.
        public override bool IsShown => base.IsShown && !(Parent is global::Android.Support.V4.Widget.DrawerLayout gaveta && !gaveta.Aberta);

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem)
            {
                Handled = handled;
                MenuItem = menuItem;
            }

            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }

        // The user's hand: picks the menu item with that id (a hidden item can't be picked).
        public void SelecionarItem(int itemId)
        {
            var item = Menu.FindItem(itemId);
            if (!((global::Android.Views.MenuItem)item).IsVisible)
            {
                throw new InvalidOperationException("Item de menu oculto: " + itemId);
            }
            NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));
        }
    }
}
