// Stand-in for Android.Views and Android.Views.InputMethods (Xamarin.Android): plain, no XML is read. Inflating gives
// an empty root view; FindViewById<T>(id) returns the child with that id, made on first use. Views keep the state set
// on them and raise their events when told the user acted (Clicar, Tocar, PerderFoco ...).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SoftInput { StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5 }

    public enum MotionEventActions { Down = 0, Up = 1 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum Keycode { Back = 4, Enter = 66 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) => Action = action;

        public MotionEventActions Action { get; }
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action) => Action = action;

        public KeyEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context ?? Application.Atual;

        /// <summary>
        /// The attribute set is ignored here. Android's View reads the view's XML attributes from
        /// it.
        /// </summary>
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public bool Enabled { get; set; } = true;
        public ViewStates Visibility { get; set; }
        public object Tag { get; set; }
        public bool IsFocused => Application.Atual.Foco == this;
        /// <summary>
        /// Here every view has a token, attached or not. Android returns null for a view that is
        /// not attached to a window.
        /// </summary>
        public Java.Lang.Object WindowToken { get; } = new Java.Lang.Object();

        // Shown when it and its parents are visible, up to a root that is on a shown screen.
        public virtual bool IsShown => Visibility == ViewStates.Visible && (Parent?.IsShown ?? Anexada);
        internal bool Anexada { get; set; }

        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<TouchEventArgs> Touch;

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

            public bool HasFocus { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e) => Event = e;

            public MotionEvent Event { get; }
            public bool Handled { get; set; } = true;
        }

        /// <summary>
        /// Android returns null when no view below this one has that id. This stub makes one and
        /// adds it to this group, or to the parent. A found view of another type is replaced by a
        /// new one of the asked type.
        /// </summary>
        public T FindViewById<T>(int id) where T : View
        {
            var achada = Procura(id);
            if (achada is T pronta)
            {
                return pronta;
            }
            var nova = typeof(T).GetConstructor(new[] { typeof(Context) }) != null ? (T)Activator.CreateInstance(typeof(T), Context)
                : typeof(T).GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }) != null ? (T)Activator.CreateInstance(typeof(T), Context, null)
                : Activator.CreateInstance<T>();
            nova.Id = id;
            if (achada != null)
            {
                achada.Parent.Troca(achada, nova);
            }
            else
            {
                (this as ViewGroup ?? Parent)?.AddView(nova);
            }
            return nova;
        }

        internal virtual View Procura(int id) => Id == id ? this : null;

        public bool PerformClick()
        {
            // Here a disabled view refuses the click. Android's PerformClick calls the click
            // listener whatever the enabled state.
            if (!Enabled || Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        // The user's hand: a tap (touch down and up, then the click).
        public void Clicar()
        {
            Tocar(MotionEventActions.Down);
            Tocar(MotionEventActions.Up);
            PerformClick();
        }

        public void Tocar(MotionEventActions acao) => Touch?.Invoke(this, new TouchEventArgs(new MotionEvent(acao)));

        /// <summary>
        /// Here the view always takes focus and the call returns true. Android returns false and
        /// leaves focus where it was for a view that is not focusable or not visible.
        /// </summary>
        public bool RequestFocus()
        {
            var anterior = Application.Atual.Foco;
            if (anterior != this)
            {
                Application.Atual.Foco = this;
                anterior?.FocusChange?.Invoke(anterior, new FocusChangeEventArgs(false));
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            return true;
        }

        // The user's hand: leaves the view (focus goes nowhere).
        public void PerderFoco()
        {
            if (IsFocused)
            {
                Application.Atual.Foco = null;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        // Layout pass, run after a screen is shown: views that act once laid out do it here.
        internal virtual void Dispor() { }

        // The view leaves the screen.
        internal virtual void Remover()
        {
            if (IsFocused)
            {
                Application.Atual.Foco = null;
            }
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _filhos = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        // The resource id the view was inflated from (0 when made in code).
        public int LayoutId { get; internal set; }
        public int ChildCount => _filhos.Count;

        public View GetChildAt(int index) => _filhos.ElementAtOrDefault(index);

        public void AddView(View child)
        {
            // Here a child that already has a parent is moved. Android's AddView throws
            // IllegalStateException until the child is removed from its parent.
            child.Parent?.RemoveView(child);
            child.Parent = this;
            _filhos.Add(child);
        }

        public void RemoveView(View child)
        {
            if (_filhos.Remove(child))
            {
                child.Parent = null;
                child.Remover();
            }
        }

        internal void Troca(View antiga, View nova)
        {
            _filhos[_filhos.IndexOf(antiga)] = nova;
            antiga.Parent = null;
            nova.Parent = this;
        }

        internal override View Procura(int id) => base.Procura(id) ?? _filhos.Select(f => f.Procura(id)).FirstOrDefault(v => v != null);
        internal override void Dispor() => _filhos.ToList().ForEach(f => f.Dispor());

        internal override void Remover()
        {
            base.Remover();
            _filhos.ToList().ForEach(f => f.Remover());
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context) => Context = context;

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        // No XML: the layout is an empty root, whose children are made when looked up.
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = new ViewGroup(Context) { LayoutId = resource };
            if (attachToRoot && root != null)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Drawable icon);
    }

    // A menu: its items are made when looked up (no menu XML is read); Recursos holds the menus inflated into it.
    public class Menu : Java.Lang.Object, IMenu
    {
        public List<int> Recursos { get; } = new List<int>();
        public List<MenuItem> Itens { get; } = new List<MenuItem>();

        public IMenuItem FindItem(int id)
        {
            // Android's FindItem returns null for an id with no item. Here an item is added
            // instead.
            var item = Itens.FirstOrDefault(i => i.ItemId == id);
            if (item == null)
            {
                Itens.Add(item = new MenuItem(id));
            }
            return item;
        }
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id) => ItemId = id;

        public int ItemId { get; }
        public bool IsVisible { get; private set; } = true;
        public int IconeId { get; private set; }
        public Drawable Icone { get; private set; }

        public IMenuItem SetVisible(bool visible) => Muda(() => IsVisible = visible);
        public IMenuItem SetIcon(int iconRes) => Muda(() => IconeId = iconRes);
        public IMenuItem SetIcon(Drawable icon) => Muda(() => Icone = icon);

        private IMenuItem Muda(Action mudanca)
        {
            mudanca();
            return this;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        public void Inflate(int menuRes, IMenu menu) => (menu as Menu)?.Recursos.Add(menuRes);
    }

    public class Window : Java.Lang.Object
    {
        public int Largura { get; private set; }
        public int Altura { get; private set; }
        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public void SetLayout(int width, int height)
        {
            Largura = width;
            Altura = height;
        }
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, [Android.Runtime.GeneratedEnum] Android.Graphics.Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    // The surface is created on the first layout pass and destroyed when the view leaves the screen.
    public class SurfaceView : View, ISurfaceHolder
    {
        private readonly List<ISurfaceHolderCallback> _callbacks = new List<ISurfaceHolderCallback>();
        private bool _criada;

        public SurfaceView(Context context) : base(context) { }

        public ISurfaceHolder Holder => this;

        public void AddCallback(ISurfaceHolderCallback callback) => _callbacks.Add(callback);

        internal override void Dispor()
        {
            if (!_criada)
            {
                _criada = true;
                _callbacks.ToList().ForEach(c => c.SurfaceCreated(this));
            }
        }

        internal override void Remover()
        {
            base.Remover();
            if (_criada)
            {
                _criada = false;
                _callbacks.ToList().ForEach(c => c.SurfaceDestroyed(this));
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    // The soft keyboard: records what it was asked and whether it is up.
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public List<string> Pedidos { get; } = new List<string>();
        public bool TecladoVisivel { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags) => Pede("ShowSoftInput " + view.Id, true);
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => Pede("ToggleSoftInput", !TecladoVisivel);
        public bool HideSoftInputFromWindow(Java.Lang.Object windowToken, HideSoftInputFlags flags) => Pede("HideSoftInputFromWindow", false);

        private bool Pede(string pedido, bool visivel)
        {
            Pedidos.Add(pedido);
            TecladoVisivel = visivel;
            return true;
        }
    }
}
