// Stand-in for MvvmCross 6.2 Android parts (MvvmCross.Platforms.Android.*, MvvmCross.Droid.Support.V4/.V7.AppCompat/
// .V7.RecyclerView), Xamarin.Essentials and Plugin.Permissions: plain, no XML is read, so no binding expression runs;
// views carry their view model and binding context, lists hold the ItemsSource given to them (an empty one until given), pagers and tabs make
// their fragments with the view models they were given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using AView = global::Android.Views.View;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = global::Android.Resource.Id.Content,
            bool addToBackStack = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; set; }
        public int FragmentContentId { get; set; }
        public bool AddToBackStack { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxDialogFragmentPresentationAttribute : MvxFragmentPresentationAttribute
    {
        public bool Cancelable { get; set; } = true;
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext { }

    /// <summary>
    /// Setting DataContext here only stores it, raising no event and updating no bindings, unlike
    /// MvvmCross, whose binding context notifies its listeners and rebinds.
    /// </summary>
    public class MvxAndroidBindingContext : IMvxAndroidBindingContext
    {
        public object DataContext { get; set; }
    }

    public static class MvxBindingContextOwnerExtensions
    {
        // Inflates the layout (an empty root: no XML) for the owner; the caller places it.
        public static AView BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup) =>
            new LayoutInflater((owner as Fragment)?.Activity ?? owner as Context).Inflate(resourceId, viewGroup, false);
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxListView : global::Android.Widget.ListView
    {
        public MvxListView(Context context) : base(context) { }

        public IEnumerable ItemsSource { get; set; }
        public ICommand ItemClick { get; set; }

        protected override int Total => ItemsSource?.Cast<object>().Count() ?? 0;

        // The user's hand: taps the item at that position.
        public void ClicarItem(int position) => ItemClick?.Execute(ItemsSource.Cast<object>().ElementAt(position));
    }
}

namespace MvvmCross.Platforms.Android.Binding
{
    internal class Placeholder { }
}

namespace MvvmCross.Platforms.Android.Views
{
    internal class Placeholder { }
}

namespace MvvmCross.Droid.Support.V4
{
    public class MvxFragment : Fragment, IMvxBindingContextOwner, IVistaMvx
    {
        public IMvxBindingContext BindingContext { get; set; } = new MvxAndroidBindingContext();

        public virtual IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set
            {
                BindingContext.DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet() { }
    }

    public abstract class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxViewPagerFragmentInfo
    {
        public MvxViewPagerFragmentInfo(string title, Type fragmentType, IMvxViewModel viewModel, object parameterValuesObject = null)
        {
            Title = title;
            FragmentType = fragmentType;
            ViewModel = viewModel;
        }

        public string Title { get; }
        public Type FragmentType { get; }
        public IMvxViewModel ViewModel { get; }

        internal Fragment Cria()
        {
            var fragmento = (Fragment)Activator.CreateInstance(FragmentType);
            ((IVistaMvx)fragmento).ViewModel = ViewModel;
            return fragmento;
        }
    }

    // Makes each page's fragment once, with the view model its info names.
    public class MvxCachingFragmentStatePagerAdapter : global::Android.Support.V4.View.PagerAdapter
    {
        private readonly Dictionary<int, Fragment> _paginas = new Dictionary<int, Fragment>();

        public MvxCachingFragmentStatePagerAdapter(Context context, FragmentManager fragmentManager, List<MvxViewPagerFragmentInfo> fragmentsInfo)
        {
            Gerente = fragmentManager;
            FragmentsInfo = fragmentsInfo;
        }

        public List<MvxViewPagerFragmentInfo> FragmentsInfo { get; }
        public override int Count => FragmentsInfo.Count;

        internal override FragmentManager Gerente { get; }
        internal override Fragment Pagina(int position) => _paginas.TryGetValue(position, out var f) ? f : _paginas[position] = FragmentsInfo[position].Cria();
        internal override string Titulo(int position) => FragmentsInfo[position].Title;
    }

    // Tabs: each AddTab names a fragment and its view model; the selected one sits in the tab content container.
    public abstract class MvxTabsFragmentActivity : FragmentActivity, IVistaMvx
    {
        private readonly int _layoutId;
        private readonly int _tabContentId;
        private Fragment _atual;

        protected MvxTabsFragmentActivity(int layoutId, int tabContentId)
        {
            _layoutId = layoutId;
            _tabContentId = tabContentId;
        }

        public IMvxViewModel ViewModel { get; set; }
        public List<MvxViewPagerFragmentInfo> Abas { get; } = new List<MvxViewPagerFragmentInfo>();

        protected abstract void AddTabs(Bundle args);

        protected void AddTab<TFragment>(string tagAndSpecName, string tabName, Bundle args, IMvxViewModel viewModel) =>
            Abas.Add(new MvxViewPagerFragmentInfo(tabName, typeof(TFragment), viewModel));

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(_layoutId);
            AddTabs(bundle);
            SelecionarAba(0);
        }

        // The user's hand: taps a tab.
        public void SelecionarAba(int indice)
        {
            _atual?.Destruir();
            _atual = Abas[indice].Cria();
            _atual.Criar(SupportFragmentManager, FindViewById<ViewGroup>(_tabContentId));
        }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public abstract class MvxAppCompatDialogFragment : DialogFragment, IMvxBindingContextOwner, IVistaMvx
    {
        public IMvxBindingContext BindingContext { get; set; } = new MvxAndroidBindingContext();

        public virtual IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set
            {
                BindingContext.DataContext = value;
                OnViewModelSet();
            }
        }

        public virtual void OnViewModelSet() { }
    }

    public abstract class MvxAppCompatDialogFragment<TViewModel> : MvxAppCompatDialogFragment where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity, IMvxBindingContextOwner, IVistaMvx
    {
        public IMvxBindingContext BindingContext { get; set; } = new MvxAndroidBindingContext();

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set
            {
                BindingContext.DataContext = value;
                OnViewModelSet();
            }
        }

        protected virtual void OnViewModelSet() { }
    }

    // The splash-screen activity: shows its layout; the app's own OnCreate runs its setup and start.
    public class MvxSplashScreenAppCompatActivity : MvxAppCompatActivity
    {
        private readonly int _resourceId;

        public MvxSplashScreenAppCompatActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(global::Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(_resourceId);
        }
    }

    public class MvxAppCompatActivity<TViewModel> : MvxAppCompatActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }

    public class MvxActionBarDrawerToggle : global::Android.Support.V7.App.ActionBarDrawerToggle
    {
        public MvxActionBarDrawerToggle(global::Android.App.Activity activity, global::Android.Support.V4.Widget.DrawerLayout drawerLayout,
            global::Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
            : base(activity, drawerLayout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes) { }
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int ItemTemplateId { get; set; }
        int GetItemViewType(object forItemObject);
        int GetItemLayoutId(int fromViewType);
    }
}

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    using RecyclerView = global::Android.Support.V7.Widget.RecyclerView;

    public interface IMvxRecyclerAdapter
    {
        IEnumerable ItemsSource { get; set; }
        IMvxTemplateSelector ItemTemplateSelector { get; set; }
        ICommand ItemClick { get; set; }
        object GetItem(int position);
    }

    public class MvxRecyclerAdapter : RecyclerView.Adapter, IMvxRecyclerAdapter
    {
        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext) => BindingContext = bindingContext;

        protected IMvxAndroidBindingContext BindingContext { get; }
        public virtual IEnumerable ItemsSource { get; set; } = new object[0];
        public IMvxTemplateSelector ItemTemplateSelector { get; set; }
        public ICommand ItemClick { get; set; }
        public override int ItemCount => ItemsSource?.Cast<object>().Count() ?? 0;

        public virtual object GetItem(int position) => ItemsSource?.Cast<object>().ElementAtOrDefault(position);
        public virtual int GetItemViewType(int position) => ItemTemplateSelector?.GetItemViewType(GetItem(position)) ?? 0;
    }

    public class MvxRecyclerView : RecyclerView
    {
        public MvxRecyclerView(Context context) : base(context) => Adapter = new MvxRecyclerAdapter(null);

        public new IMvxRecyclerAdapter Adapter { get; set; }
        public override RecyclerView.Adapter GetAdapter() => Adapter as RecyclerView.Adapter;

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public IMvxTemplateSelector ItemTemplateSelector
        {
            get => Adapter.ItemTemplateSelector;
            set => Adapter.ItemTemplateSelector = value;
        }

        public ICommand ItemClick
        {
            get => Adapter.ItemClick;
            set => Adapter.ItemClick = value;
        }

        // The user's hand: taps the item at that position.
        public void ClicarItem(int position) => ItemClick?.Execute(Adapter.GetItem(position));
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static global::Android.App.Activity CurrentActivity { get; private set; }

        /// <summary>
        /// Here CurrentActivity stays the activity last passed in, while Xamarin.Essentials
        /// registers lifecycle callbacks on Init so CurrentActivity follows whichever activity is
        /// current.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle) => CurrentActivity = activity;
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>
        /// The body is empty here, while Plugin.Permissions completes its pending permission
        /// requests with these grant results.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults) { }
    }
}
