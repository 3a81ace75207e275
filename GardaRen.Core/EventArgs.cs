/*
 * Inside GardaRen.Core, the EventArgs declared here is found before System.EventArgs despite the
 * using. The other two classes are small flag and title holders.
 */
using GardaRen.Core.Helpers;
using System;

namespace GardaRen.Core
{
    public class EventArgs
    {
        public bool Handled { get; set; } = false;
        public bool TouchDown { get; set; } = false;
        public bool TouchUp { get; set; } = false;
    }

    public class FocusChangeEventArgs
    {
        public bool HasFocus { get; set; } = false;
    }

    public class ListItem
    {
        public string Title { get; set; }
    }
}
