/*
 * Common base for the app's view models. It closes the view on back, always allows leaving, and
 * provides a setter helper that raises PropertyChanged only when the value actually changes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace GardaRen.Core.ViewModels
{
    public abstract class BaseViewModel : MvxViewModel, IBaseViewModel
    {
        protected BaseViewModel(IMvxNavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public IMvxNavigationService NavigationService { get; }

        public virtual void VoltarPressionado()
        {
            NavigationService.Close(this);
        }

        public virtual Task<bool> PermiteSair()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// The caller's member name fills propertyName. The default equality comparer decides
        /// whether anything changed, so assigning "a" over "a" raises nothing. Either way the new
        /// value is returned.
        /// </summary>
        public TRet RaiseAndSetIfChanged<TRet>(ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
            {
                return newValue;
            }

            backingField = newValue;
            RaisePropertyChanged(propertyName);
            return newValue;
        }
    }

    public abstract class BaseViewModel<T> : BaseViewModel, IMvxViewModel<T>
    {
        protected BaseViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        /// <summary>
        /// Does nothing by default. Overrides in this document call it after their own loading.
        /// </summary>
        public virtual void Prepare(T parameter)
        {
        }
    }
}
