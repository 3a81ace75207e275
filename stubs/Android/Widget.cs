// Stand-in for Android.Widget (Xamarin.Android): plain, no XML is read. Views keep their text and adapters;
// Digitar / SelecionarItem / Rolar play the user's hand and raise the events Android raises.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";
        private readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }
        public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public bool SelectAllOnFocus { get; private set; }
        public int SelectionStart { get; protected set; }
        public int SelectionEnd { get; protected set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        // Setting the text raises the change events (watchers and TextChanged), as on Android.
        public string Text
        {
            get => _text;
            set
            {
                var antes = _text;
                _text = value ?? "";
                SelectionStart = SelectionEnd = _text.Length;
                var watchers = _watchers.ToList();
                watchers.ForEach(w => w.BeforeTextChanged(new Java.Lang.String(antes), 0, antes.Length, _text.Length));
                watchers.ForEach(w => w.OnTextChanged(new Java.Lang.String(_text), 0, antes.Length, _text.Length));
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
                watchers.ForEach(w => w.AfterTextChanged(new Editavel(_text)));
            }
        }

        public void AddTextChangedListener(ITextWatcher watcher) => _watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => _watchers.Remove(watcher);
        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;

        // The user's hand: focuses the field and types the text over what it held.
        public void Digitar(string texto)
        {
            RequestFocus();
            Text = texto;
        }

        /// <summary>
        /// The Editable given to AfterTextChanged here is a read-only copy, so a watcher cannot
        /// change the field by editing it, unlike Android, where it is the view's own text buffer.
        /// </summary>
        private sealed class Editavel : Java.Lang.Object, IEditable
        {
            private readonly string _texto;

            public Editavel(string texto) => _texto = texto;

            public int Length() => _texto.Length;
            public IEnumerator<char> GetEnumerator() => _texto.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => _texto.GetEnumerator();
            public override string ToString() => _texto;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        /// <summary>
        /// Only the start moves to 0 and the end stays where it was, so after SetSelection(2) the
        /// selection runs from 0 to 2, unlike Android, which selects the whole text.
        /// </summary>
        public void SelectAll() => SelectionStart = 0;
        /// <summary>
        /// An index past the end of the text is stored as it is here, while Android throws an
        /// IndexOutOfBoundsException.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = SelectionEnd = index;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public int ImagemId { get; private set; }
        public Drawable Imagem { get; private set; }

        /// <summary>
        /// The two setters fill separate properties and neither clears the other, unlike Android,
        /// where each one replaces the single drawable the view shows.
        /// </summary>
        public void SetImageResource(int resId) => ImagemId = resId;
        public void SetImageDrawable(Drawable drawable) => Imagem = drawable;
    }

    public interface ISpinnerAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
    }

    public interface IListAdapter : ISpinnerAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly IList _itens;

        public ArrayAdapter(Context context, int textViewResourceId, IList objects) => _itens = objects;

        public int DropDownResource { get; private set; }
        public override int Count => _itens.Count;

        public override Java.Lang.Object GetItem(int position) => _itens[position] as Java.Lang.Object ?? new Java.Lang.String(_itens[position]?.ToString());
        public void SetDropDownViewResource(int resource) => DropDownResource = resource;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public int SelectedItemPosition { get; private set; } = -1;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) => Position = position;

            public int Position { get; }
        }

        protected abstract ISpinnerAdapter Itens { get; }

        public Java.Lang.Object GetItemAtPosition(int position) => Itens?.GetItem(position);

        // The user's hand: picks the item at that position.
        public void SelecionarItem(int position)
        {
            // Raises ItemSelected on every call, even for the position already selected, and
            // checks no range, while Android reports a selection only when it changes.
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }
    }

    public abstract class AbsSpinner : AdapterView
    {
        protected AbsSpinner(Context context) : base(context) { }

        public ISpinnerAdapter Adapter { get; set; }
        protected override ISpinnerAdapter Itens => Adapter;

        // As on Android, the first layout with items selects the first one.
        internal override void Dispor()
        {
            if (SelectedItemPosition < 0 && Adapter?.Count > 0)
            {
                SelecionarItem(0);
            }
        }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }

        public string Prompt { get; set; }
    }

    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public abstract class AbsListView : AdapterView
    {
        private IOnScrollListener _scroll;

        protected AbsListView(Context context) : base(context) { }

        public interface IOnScrollListener
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, [Android.Runtime.GeneratedEnum] ScrollState scrollState);
        }

        public void SetOnScrollListener(IOnScrollListener listener) => _scroll = listener;

        protected virtual int Total => Itens?.Count ?? 0;

        // The user's hand: scrolls so that `visiveis` items from `primeiro` on are on screen.
        public void Rolar(int primeiro, int visiveis)
        {
            _scroll?.OnScrollStateChanged(this, ScrollState.TouchScroll);
            _scroll?.OnScroll(this, primeiro, visiveis, Total);
            _scroll?.OnScrollStateChanged(this, ScrollState.Idle);
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        public IListAdapter Adapter { get; set; }
        protected override ISpinnerAdapter Itens => Adapter;
    }

    public enum ToastLength { Short = 0, Long = 1 }

    // Recorded on the application (Application.Toasts) and announced when shown.
    public class Toast : Java.Lang.Object
    {
        private string _texto;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { _texto = text };

        public void Show()
        {
            Application.Atual.Toasts.Add(_texto);
            Application.Registrar("toast", null, _texto);
        }
    }
}
