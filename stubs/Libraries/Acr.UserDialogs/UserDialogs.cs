// Stand-in for Acr.UserDialogs: the device's dialogs, i.e. the user's hand. Answers come from a queue that a run or a
// test fills beforehand (Responder...); with nothing queued a confirm answers OK and a prompt answers OK with its
// default value; an action sheet answers the button whose text was queued (else OK: the first one, cancel: the cancel
// one). Every message shown is recorded in Mostrados and announced (Mostrou) as it appears.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum InputType
    {
        Default,
        Number
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancelar";
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Text { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancelar";
        public InputType InputType { get; set; }
        public int? MaxLength { get; set; }
    }

    public class DatePromptConfig
    {
        public string Title { get; set; }
        public string CancelText { get; set; } = "Cancelar";
        public DateTime? SelectedDate { get; set; }
        public bool IsCancellable { get; set; } = true;
    }

    public class TimePromptConfig
    {
        public string Title { get; set; }
        public string CancelText { get; set; } = "Cancelar";
        public TimeSpan? SelectedTime { get; set; }
        public bool IsCancellable { get; set; } = true;
    }

    public record PromptResult(bool Ok, string Text);

    public record DatePromptResult(bool Ok, DateTime SelectedDate);

    public record TimePromptResult(bool Ok, TimeSpan SelectedTime);

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null,
            string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);
        Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
        IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
    }

    // One answer of the user: Ok (false = cancel) and, for prompts, the value typed or picked (null = keep the default).
    public class Resposta
    {
        public bool Ok { get; set; } = true;
        public string Texto { get; set; }
        public DateTime? Data { get; set; }
        public TimeSpan? Hora { get; set; }
    }

    // What the screen showed: Tipo is Alerta, Confirmacao, Prompt, Data, Hora, Opcoes, Carregando or Progresso.
    public record Mostrado(string Tipo, string Titulo, string Mensagem);

    public static class UserDialogs
    {
        private static readonly object _trava = new object();
        private static readonly Queue<Resposta> _respostas = new Queue<Resposta>();
        private static readonly List<Mostrado> _mostrados = new List<Mostrado>();

        public static IUserDialogs Instance { get; set; } = new UserDialogsImplementation();

        public static event Action<Mostrado> Mostrou;

        // The loading/progress dialog on screen now (Android shows one at a time), or null.
        public static IProgressDialog Aberto { get; internal set; }

        public static void Responder(bool ok) => Enfileirar(new Resposta { Ok = ok });

        public static void ResponderTexto(string texto) => Enfileirar(new Resposta { Texto = texto });

        public static void ResponderData(DateTime data) => Enfileirar(new Resposta { Data = data });

        public static void ResponderHora(TimeSpan hora) => Enfileirar(new Resposta { Hora = hora });

        public static void Enfileirar(Resposta resposta)
        {
            lock (_trava)
            {
                _respostas.Enqueue(resposta);
            }
        }

        public static int RespostasPendentes
        {
            get
            {
                lock (_trava)
                {
                    return _respostas.Count;
                }
            }
        }

        public static List<Mostrado> Mostrados
        {
            get
            {
                lock (_trava)
                {
                    return new List<Mostrado>(_mostrados);
                }
            }
        }

        public static void Limpar()
        {
            lock (_trava)
            {
                _respostas.Clear();
                _mostrados.Clear();
                Aberto = null;
            }
        }

        internal static void Registrar(string tipo, string titulo, string mensagem)
        {
            var mostrado = new Mostrado(tipo, titulo, mensagem);
            lock (_trava)
            {
                _mostrados.Add(mostrado);
            }
            Mostrou?.Invoke(mostrado);
        }

        internal static Resposta ProximaResposta()
        {
            lock (_trava)
            {
                return _respostas.Count > 0 ? _respostas.Dequeue() : new Resposta();
            }
        }
    }

    public class UserDialogsImplementation : IUserDialogs
    {
        /// <summary>
        /// Nothing is drawn or waited for here. The handle returned does nothing on Dispose,
        /// whereas the library's handle dismisses the alert.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            UserDialogs.Registrar("Alerta", title, message);
            return new ProgressDialog(null, false);
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        /// <summary>
        /// No dialog appears and nothing waits for a tap. The answer is the next queued Resposta,
        /// or OK when none is queued, and the cancel token is ignored. In the library the task
        /// stays pending until the user answers or the token cancels it.
        /// </summary>
        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            UserDialogs.Registrar("Confirmacao", config.Title, config.Message);
            return Task.FromResult(UserDialogs.ProximaResposta().Ok);
        }

        public Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            UserDialogs.Registrar("Prompt", config.Title, config.Message);
            var resposta = UserDialogs.ProximaResposta();
            var texto = resposta.Texto ?? config.Text ?? string.Empty;
            if (config.MaxLength.HasValue && texto.Length > config.MaxLength.Value)
            {
                texto = texto.Substring(0, config.MaxLength.Value);
            }
            return Task.FromResult(new PromptResult(resposta.Ok, texto));
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null,
            string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            // okText, cancelText and placeholder are dropped here, while the library copies them
            // into the config it shows.
            return PromptAsync(new PromptConfig { Message = message, Title = title, InputType = inputType }, cancelToken);
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            UserDialogs.Registrar("Data", config.Title, config.SelectedDate?.ToString("dd/MM/yyyy"));
            var resposta = UserDialogs.ProximaResposta();
            return Task.FromResult(new DatePromptResult(resposta.Ok, resposta.Data ?? config.SelectedDate ?? DateTime.Today));
        }

        public Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null)
        {
            UserDialogs.Registrar("Hora", config.Title, config.SelectedTime?.ToString(@"hh\:mm"));
            var resposta = UserDialogs.ProximaResposta();
            var agora = DateTime.Now.TimeOfDay;
            var hora = resposta.Hora ?? config.SelectedTime ?? new TimeSpan(agora.Hours, agora.Minutes, 0);
            return Task.FromResult(new TimePromptResult(resposta.Ok, hora));
        }

        /// <summary>
        /// The library returns the text of the button the user taps. Here the answer comes from the
        /// queue, and an OK answer without queued text gives the first of buttons.
        /// </summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var todos = new List<string>(buttons) { cancel, destructive }.FindAll(b => b != null);
            UserDialogs.Registrar("Opcoes", title, string.Join(" / ", todos));
            var resposta = UserDialogs.ProximaResposta();
            return Task.FromResult(todos.Contains(resposta.Texto) ? resposta.Texto : resposta.Ok ? buttons[0] : cancel);
        }

        /// <summary>
        /// onCancel and cancelText are ignored, here and in Progress, so no cancel button appears
        /// and onCancel never runs. The library offers a cancel button that calls onCancel when one
        /// is given.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            return Criar("Carregando", title, show);
        }

        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            return Criar("Progresso", title, show);
        }

        private static IProgressDialog Criar(string tipo, string title, bool show)
        {
            var dialogo = new ProgressDialog(tipo, true) { Title = title };
            if (show)
            {
                dialogo.Show();
            }
            return dialogo;
        }
    }

    internal class ProgressDialog : IProgressDialog
    {
        private readonly string _tipo;
        private readonly bool _progresso;
        private string _title;

        public ProgressDialog(string tipo, bool progresso)
        {
            _tipo = tipo;
            _progresso = progresso;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                if (_progresso && value != null)
                {
                    UserDialogs.Registrar(_tipo, value, null);
                }
            }
        }

        /// <summary>
        /// PercentComplete is only stored and is neither recorded nor drawn.
        /// </summary>
        public int PercentComplete { get; set; }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            if (!_progresso)
            {
                return;
            }
            var anterior = UserDialogs.Aberto as ProgressDialog;
            if (anterior != null && anterior != this)
            {
                anterior.IsShowing = false;
            }
            IsShowing = true;
            UserDialogs.Aberto = this;
        }

        // Android shows one loading HUD: hiding any dialog takes down the one on screen.
        public void Hide()
        {
            var aberto = UserDialogs.Aberto as ProgressDialog;
            if (aberto != null)
            {
                aberto.IsShowing = false;
            }
            IsShowing = false;
            UserDialogs.Aberto = null;
        }

        public void Dispose()
        {
            if (IsShowing)
            {
                Hide();
            }
        }
    }
}
