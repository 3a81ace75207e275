// Stand-in for Android.App and Android.Print (Xamarin.Android): plain, no XML is read. Activities run the lifecycle the
// presenter calls; Application holds the app's data folder, system services and what was asked of the device
// (intents, toasts, permissions, print jobs), announced as they happen (Registrado). AndroidHost starts it all:
// NovaLinhaPrincipal() (the main looper), then, on it, Iniciar(folder, view assemblies) and AbrirLauncher().
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Activity : Context
    {
        private ViewGroup _conteudo;

        public string Title { get; set; }
        public Window Window { get; } = new Window();
        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public View CurrentFocus => Application.Atual.Foco;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater();

        // The options menu, made once the screen is shown; Menu.Itens holds the items the code looked up.
        public Menu Menu { get; internal set; }

        // The root of the screen (SetContentView); fragments are placed in its containers.
        public ViewGroup Conteudo => _conteudo ?? (ViewGroup)SetContentViewERetorna(new ViewGroup(this));

        public T FindViewById<T>(int id) where T : View => Conteudo.FindViewById<T>(id);
        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null, false));
        public void SetContentView(View view) => SetContentViewERetorna(view);
        public void RunOnUiThread(Action action) => action();

        private View SetContentViewERetorna(View view)
        {
            _conteudo = view as ViewGroup ?? new ViewGroup(this);
            _conteudo.Anexada = true;
            if (_conteudo != view)
            {
                _conteudo.AddView(view);
            }
            return _conteudo;
        }

        public void Finish()
        {
            IsFinishing = true;
            AndroidHost.Presenter.Fechar(this);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        // The user's hand: picks an item of the options menu.
        public virtual bool SelecionarMenu(int itemId) => OnOptionsItemSelected(Menu.FindItem(itemId));

        // Lifecycle, called by the presenter. An activity covered (or finished) while in OnCreate is not resumed then.
        internal bool Retomada { get; private set; }
        internal bool Coberta { get; set; }

        private IMvxViewModel Vm => (this as Android.Support.V4.App.IVistaMvx)?.ViewModel;

        internal virtual void Criar(Bundle bundle)
        {
            OnCreate(bundle);
            Vm?.ViewCreated();
            if (!IsFinishing && !Coberta)
            {
                Retomar();
                Conteudo.Dispor();
            }
        }

        internal virtual void Retomar()
        {
            Coberta = false;
            if (!Retomada)
            {
                Retomada = true;
                Vm?.ViewAppearing();
                OnStart();
                OnResume();
                MontaMenu();
                Vm?.ViewAppeared();
            }
        }

        internal virtual void Pausar()
        {
            if (Retomada)
            {
                Retomada = false;
                Vm?.ViewDisappearing();
                OnPause();
                OnStop();
                Vm?.ViewDisappeared();
            }
        }

        internal virtual void Destruir()
        {
            Pausar();
            Conteudo.Remover();
            OnDestroy();
            Vm?.ViewDestroy(true);
        }

        internal virtual void MontaMenu() => OnCreateOptionsMenu(Menu = new Menu());
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private IDialogInterfaceOnKeyListener _onKey;

        internal Action AoCancelar { get; set; }
        public Window Window { get; } = new Window();
        public bool Cancelable { get; private set; } = true;

        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetOnKeyListener(IDialogInterfaceOnKeyListener onKeyListener) => _onKey = onKeyListener;

        // The user's hand: the back key. The key listener sees it first; otherwise a cancelable dialog is cancelled.
        public bool Voltar()
        {
            if (_onKey != null && (_onKey.OnKey(this, Keycode.Back, new KeyEvent(KeyEventActions.Down)) | _onKey.OnKey(this, Keycode.Back, new KeyEvent(KeyEventActions.Up))))
            {
                return true;
            }
            if (Cancelable)
            {
                AoCancelar?.Invoke();
            }
            return Cancelable;
        }
    }

    // The running app: data folder, system services, and the record of what was asked of the device.
    public class Application : Context
    {
        private readonly Dictionary<string, Java.Lang.Object> _servicos = new Dictionary<string, Java.Lang.Object>
        {
            [InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
            [ClipboardService] = new ClipboardManager(),
            [PrintService] = new Android.Print.PrintManager(),
            [NotificationService] = new NotificationManager()
        };

        public Application(string pastaDados) => PastaDados = System.IO.Directory.CreateDirectory(pastaDados).FullName;

        public static Application Atual { get; internal set; }
        public static new Context Context => Atual;

        public string PastaDados { get; }
        public override Resources Resources { get; } = new Resources();
        public List<Intent> Intents { get; } = new List<Intent>();
        public List<string> Toasts { get; } = new List<string>();
        public List<string> PermissoesPedidas { get; } = new List<string>();
        public HashSet<string> PermissoesNegadas { get; } = new HashSet<string>();
        public bool Encerrada { get; internal set; }
        internal View Foco { get; set; }

        public override Java.Lang.Object GetSystemService(string name) => _servicos.GetValueOrDefault(name);

        // What was asked of the device, as it happens: kind, title, text.
        public static event Action<string, string, string> Registrado;

        internal static void Registrar(string tipo, string titulo, string texto) => Registrado?.Invoke(tipo, titulo, texto);

        internal void Iniciar(Intent intent)
        {
            Intents.Add(intent);
            Registrar("intent", intent.Action ?? intent.ActivityType?.Name, $"{intent.Data} {intent.Type}".Trim());
            if (intent.ActivityType != null)
            {
                AndroidHost.Presenter.AbrirActivity(intent.ActivityType, null, intent);
            }
        }
    }

    // Plays Android's part: the app's data folder, the presenter, the launcher activity and the back key.
    public static class AndroidHost
    {
        public static List<Assembly> Assemblies { get; } = new List<Assembly>();
        public static MvxAndroidViewPresenter Presenter { get; private set; }

        // Android's main looper, on which the app runs: NovaLinhaPrincipal ends the previous one and starts another.
        public static SynchronizationContext LinhaPrincipal => Looper.Atual;

        public static SynchronizationContext NovaLinhaPrincipal()
        {
            if (Looper.Atual != null)
            {
                Looper.Atual.Encerrado = true;
            }
            return Looper.Atual = new Looper();
        }

        // Registers the presenter in the Mvx container. Environment.GetFolderPath(Personal / LocalApplicationData)
        // answers the data folder too, as on Android (HOME and the XDG folders point at it, for this process).
        public static Application Iniciar(string pastaDados, params Assembly[] assembliesDasViews)
        {
            Application.Atual = new Application(pastaDados);
            Android.Gms.Vision.CameraSource.Desligar();
            foreach (var variavel in new[] { "HOME", "XDG_DOCUMENTS_DIR", "XDG_DATA_HOME" })
            {
                System.Environment.SetEnvironmentVariable(variavel, Application.Atual.PastaDados);
            }
            Assemblies.Clear();
            Assemblies.AddRange(assembliesDasViews);
            Presenter = new MvxAndroidViewPresenter(assembliesDasViews);
            Mvx.RegisterSingleton<IMvxViewPresenter>(Presenter);
            return Application.Atual;
        }

        // Starts the activity marked [Activity(MainLauncher = true)] and runs its lifecycle.
        public static Activity AbrirLauncher()
        {
            var tipo = Assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("Nenhuma activity com MainLauncher = true.");
            return Presenter.AbrirActivity(tipo, null, null);
        }

        // The user's hand: the back key on the screen on top.
        public static void Voltar() => Presenter.Voltar();

        internal static void Encerrar()
        {
            while (Presenter.Pilha.LastOrDefault(t => t.View is Activity)?.View is Activity activity)
            {
                Presenter.Fechar(activity, false);
            }
            Application.Atual.Encerrada = true;
        }
    }

    // The main looper, as Android's: continuations run one at a time on one thread; those of an ended app run no more,
    // and an unhandled exception is written out instead of bringing the process down.
    internal sealed class Looper : SynchronizationContext
    {
        public static Looper Atual;

        private readonly BlockingCollection<(SendOrPostCallback, object)> _fila = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _thread;
        private volatile bool _encerrado;

        public Looper()
        {
            _thread = new Thread(Laco) { IsBackground = true, Name = "principal" };
            _thread.Start();
        }

        public bool Encerrado
        {
            set
            {
                _encerrado = value;
                _fila.CompleteAdding();
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!_encerrado)
            {
                try
                {
                    _fila.Add((d, state));
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == _thread)
            {
                d(state);
                return;
            }
            using (var feito = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        feito.Set();
                    }
                }, null);
                feito.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        private void Laco()
        {
            SetSynchronizationContext(this);
            foreach (var (d, state) in _fila.GetConsumingEnumerable())
            {
                if (_encerrado)
                {
                    return;
                }
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("exceção não tratada no app: " + e);
                }
            }
        }
    }

    // Shown notifications, by id (Mostradas); cancelling removes one. As on Android 8+, one without a small icon is
    // refused, and one posted to a channel never created is not shown.
    public class NotificationManager : Java.Lang.Object
    {
        private readonly HashSet<string> _canais = new HashSet<string>();

        public Dictionary<int, Notification> Mostradas { get; } = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel) => _canais.Add(channel.Id);

        public void Notify(int id, Notification notification)
        {
            if (notification.Icone == 0)
            {
                throw new ArgumentException("Invalid notification (no valid small icon)");
            }
            if (notification.Canal == null || !_canais.Contains(notification.Canal))
            {
                return;
            }
            Mostradas[id] = notification;
            Application.Registrar("notificação", notification.Titulo, notification.Texto);
        }

        public void Cancel(int id) => Mostradas.Remove(id);
    }

    public class Notification : Java.Lang.Object
    {
        public string Titulo { get; private set; }
        public string Texto { get; private set; }
        public long[] Vibracao { get; private set; }
        public int Icone { get; private set; }
        public string Canal { get; private set; }

        public class Builder
        {
            private readonly Notification _notificacao = new Notification();

            public Builder(Context context) { }

            public Builder(Context context, string channelId)
            {
                _notificacao.Canal = channelId;
            }

            public Builder SetContentTitle(string title) => Muda(() => _notificacao.Titulo = title);
            public Builder SetContentText(string text) => Muda(() => _notificacao.Texto = text);
            public Builder SetVibrate(long[] pattern) => Muda(() => _notificacao.Vibracao = pattern);
            public Builder SetSmallIcon(int icon) => Muda(() => _notificacao.Icone = icon);
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Notification Build() => _notificacao;

            private Builder Muda(Action mudanca)
            {
                mudanca();
                return this;
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
    }
}

namespace Android.Print
{
    public class PrintAttributes : Java.Lang.Object { }

    public abstract class PrintDocumentAdapter : Java.Lang.Object { }

    // The printer: records each job (name, adapter) it was given.
    public class PrintManager : Java.Lang.Object
    {
        public List<(string Nome, PrintDocumentAdapter Adapter)> Impressoes { get; } = new List<(string, PrintDocumentAdapter)>();

        public void Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            Impressoes.Add((printJobName, documentAdapter));
            Android.App.Application.Registrar("impressão", printJobName, null);
        }
    }
}
