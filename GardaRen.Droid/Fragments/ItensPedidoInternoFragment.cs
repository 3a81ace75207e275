/*
 * Shows the items page of an internal order inside the content_frame of the MainViewModel host,
 * and binds it to ItensPedidoInternoViewModel. PedidoInternoPagerFragment uses it as the "Itens"
 * tab.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using GardaRen.Core.ViewModels;

namespace GardaRen.Droid.Fragments
{
    /// <summary>
    /// The false argument keeps this fragment off the back stack when it is placed in
    /// content_frame.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("gardaren.droid.fragments.ItensPedidoInternoFragment")]
    public class ItensPedidoInternoFragment : BaseFragment<ItensPedidoInternoViewModel>
    {
        #region Propriedadess
        protected override int FragmentId
        {
            // Layout resource id that BaseFragment receives through the FragmentId override.
            get { return Resource.Layout.fragment_itens_pedidointerno; }
        }
        #endregion

        #region Ciclo de Vida
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {            
            ShowHamburgerMenu = true;

            return base.OnCreateView(inflater, container, savedInstanceState);
        }
        #endregion
    }
}
