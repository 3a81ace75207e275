// Stand-in for Android.Widget (Xamarin.Android): plain, no XML is read. Views keep their text, checks and adapters;
// Digitar / SelecionarItem play the user's hand and raise the events Android raises.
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

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public string Hint { get; set; }
        public bool SelectAllOnFocus { get; private set; }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        // Setting the text raises the change events, as on Android.
        public string Text
        {
            get => _text;
            set
            {
                var antes = _text;
                var novo = value ?? "";
                var texto = new Java.Lang.String(novo);
                _watchers.ToList().ForEach(w => w.BeforeTextChanged(new Java.Lang.String(antes), 0, antes.Length, novo.Length));
                _text = novo;
                SelectionStart = SelectionEnd = novo.Length;
                _watchers.ToList().ForEach(w => w.OnTextChanged(texto, 0, antes.Length, novo.Length));
                TextChanged?.Invoke(this, new TextChangedEventArgs(novo));
                var editavel = new Editavel(_text);
                _watchers.ToList().ForEach(w => w.AfterTextChanged(editavel));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editavel));
            }
        }

        public void AddTextChangedListener(ITextWatcher watcher) => _watchers.Add(watcher);

        public void RemoveTextChangedListener(ITextWatcher watcher) => _watchers.Remove(watcher);

        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;

        public void SetText(string text) => Text = text;

        internal void Seleciona(int inicio, int fim)
        {
            SelectionStart = inicio;
            SelectionEnd = fim;
        }

        // The user's hand: focuses the field and types the text over what it held.
        public void Digitar(string texto)
        {
            RequestFocus();
            Text = texto;
        }

        private sealed class Editavel : Java.Lang.Object, IEditable
        {
            private readonly string _texto;

            public Editavel(string texto)
            {
                _texto = texto;
            }

            public int Length() => _texto.Length;

            public IEnumerator<char> GetEnumerator() => _texto.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => _texto.GetEnumerator();

            public override string ToString() => _texto;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, Android.Util.IAttributeSet attrs) : base(context)
        {
        }

        public void SelectAll() => Seleciona(0, Text.Length);

        public void SetSelection(int index) => Seleciona(index, index);
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CheckBox : Button
    {
        private bool _checked;

        public CheckBox(Context context) : base(context)
        {
        }

        public event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, new CompoundButton.CheckedChangeEventArgs(value));
                }
            }
        }
    }

    public static class CompoundButton
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public int ImagemId { get; private set; }
        public Drawable Imagem { get; private set; }

        public void SetImageResource(int resId)
        {
            ImagemId = resId;
            Imagem = null;
        }

        public void SetImageDrawable(Drawable drawable) => Imagem = drawable;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public interface ISpinnerAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
    }

    public interface IListAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, ISpinnerAdapter, IListAdapter
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly IList _itens;

        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            _itens = objects;
        }

        public int DropDownResource { get; private set; }

        public override int Count => _itens.Count;

        public override Java.Lang.Object GetItem(int position) => _itens[position] as Java.Lang.Object ?? new Java.Lang.String(_itens[position]?.ToString());

        public void SetDropDownViewResource(int resource) => DropDownResource = resource;
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public int SelectedItemPosition { get; private set; } = -1;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        protected abstract ISpinnerAdapter Itens { get; }

        public Java.Lang.Object GetItemAtPosition(int position) => Itens?.GetItem(position);

        // The user's hand: picks the item at that position.
        public void SelecionarItem(int position)
        {
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        public void ClicarItem(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));

        // As on Android, the first layout with items selects the first one.
        internal override void Dispor()
        {
            base.Dispor();
            if (SelectedItemPosition < 0 && Itens?.Count > 0 && this is AbsSpinner)
            {
                SelecionarItem(0);
            }
        }
    }

    public abstract class AbsSpinner : AdapterView
    {
        protected AbsSpinner(Context context) : base(context)
        {
        }

        public ISpinnerAdapter Adapter { get; set; }

        protected override ISpinnerAdapter Itens => Adapter;
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
        }

        public string Prompt { get; set; }
    }

    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2
    }

    public abstract class AbsListView : AdapterView
    {
        protected AbsListView(Context context) : base(context)
        {
        }

        public IOnScrollListener ScrollListener { get; private set; }

        public interface IOnScrollListener
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, [Android.Runtime.GeneratedEnum] ScrollState scrollState);
        }

        public void SetOnScrollListener(IOnScrollListener listener) => ScrollListener = listener;

        // The user's hand: scrolls so that the items from `primeiro` on are visible.
        public void Rolar(int primeiro, int visiveis)
        {
            ScrollListener?.OnScrollStateChanged(this, ScrollState.TouchScroll);
            ScrollListener?.OnScroll(this, primeiro, visiveis, Total);
            ScrollListener?.OnScrollStateChanged(this, ScrollState.Idle);
        }

        protected virtual int Total => Itens?.Count ?? 0;
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public IListAdapter Adapter { get; set; }

        protected override ISpinnerAdapter Itens => Adapter as ISpinnerAdapter;
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    // A toast: recorded on the application when shown.
    public class Toast : Java.Lang.Object
    {
        private readonly string _texto;

        private Toast(string texto)
        {
            _texto = texto;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Application.Atual.Toasts.Add(_texto);
    }
}
