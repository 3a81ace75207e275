/*
 * Builds ViewPager pages from a fixed list of FragmentInfo entries: the count and titles come from
 * the list, and each page is created by reflection from FragmentType and given that entry's
 * ViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.App;
using MvvmCross.Droid.Support.V4;
using MvvmCross.ViewModels;

namespace GardaRen.Droid.Helpers
{
    // Abas de um ViewPager: cada aba é um fragmento já ligado ao seu view model
    public class MvxViewPagerFragmentAdapter : FragmentPagerAdapter
    {
        /// <summary>
        /// FragmentType needs a public parameterless constructor and an MvxFragment base, or
        /// GetItem throws.
        /// </summary>
        public class FragmentInfo
        {
            public string Title { get; set; }
            public Type FragmentType { get; set; }
            public IMvxViewModel ViewModel { get; set; }
        }

        private readonly List<FragmentInfo> _fragments;

        public MvxViewPagerFragmentAdapter(Context context, FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments) : base(fragmentManager)
        {
            // Copied with ToList, so later changes to the source sequence do not alter the pages.
            _fragments = fragments.ToList();
        }

        public override int Count => _fragments.Count;

        public override Fragment GetItem(int position)
        {
            var fragment = (MvxFragment)Activator.CreateInstance(_fragments[position].FragmentType);
            fragment.ViewModel = _fragments[position].ViewModel;
            return fragment;
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(_fragments[position].Title);
        }
    }
}
