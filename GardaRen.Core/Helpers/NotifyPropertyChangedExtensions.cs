/*
 * Extension for MvvmCross view-model properties: it assigns the backing field and raises
 * PropertyChanged with the calling property's name only when default equality finds the value
 * changed. An equal value returns at once without a notice.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MvvmCross.ViewModels;

namespace GardaRen.Core.Helpers
{
    public static class NotifyPropertyChangedExtensions
    {
        public static TRet RaiseAndSetIfChanged<TObj, TRet>(this TObj source, ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = null)
            where TObj : MvxNotifyPropertyChanged
        {
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
            {
                return newValue;
            }
            backingField = newValue;
            source.RaisePropertyChanged(propertyName);
            return newValue;
        }
    }
}
