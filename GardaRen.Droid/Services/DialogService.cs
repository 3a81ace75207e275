/*
 * Shows the app's alerts, prompts, toasts and notifications on Android for IDialogService. Dialogs
 * go through the Acr.UserDialogs instance taken in the constructor. Alert chooses a plain alert, a
 * three-button action sheet or a confirm depending on which button texts are given, then runs the
 * matching callback once the user answers. Notifications go to the channel the constructor creates
 * on Android 8.0 and later, through the system NotificationManager, and the caller's id is what
 * later cancels them.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using GardaRen.Core.Services;

namespace GardaRen.Droid.Services
{
    public class DialogService : IDialogService
    {
        private readonly IUserDialogs _userDialogs;

        public DialogService()
        {
            _userDialogs = UserDialogs.Instance;
            // Channels exist only from API 26 (O). Creating a channel whose id already exists does
            // not add a second one.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Gerenciador.CreateNotificationChannel(new NotificationChannel(CanalNotificacao, "Sincronização", NotificationImportance.Default));
            }
        }

        /// <summary>
        /// Being async void, the method returns to the caller at the first await, so the caller
        /// learns the answer only through eventoOk or eventoCancel.
        /// </summary>
        public async void Alert(string message, string title, string okbtnText = null, string cancelBtnText = null, Action<object> eventoOk = null, Action<object> eventoCancel = null, string neutralBtnText = null, bool isLogin = false, bool isSettings = false)
        {
            // With no cancel text, a single button is shown and eventoOk runs after it is
            // dismissed.
            if (cancelBtnText == null)
            {
                await _userDialogs.AlertAsync(message, title, okbtnText ?? "Ok");
                eventoOk?.Invoke(null);
                return;
            }
            // The action sheet returns the pressed button's text, so the callback is picked by
            // comparing texts. With "Sim", "Não" and "Depois", pressing "Depois" matches neither
            // and nothing runs. If the ok and cancel texts are equal, the ok callback wins.
            if (neutralBtnText != null)
            {
                // Três botões: o neutro não tem ação.
                var botao = await _userDialogs.ActionSheetAsync(title, cancelBtnText, null, null, okbtnText ?? "Ok", neutralBtnText);
                (botao == (okbtnText ?? "Ok") ? eventoOk : botao == cancelBtnText ? eventoCancel : null)?.Invoke(null);
                return;
            }
            // With two buttons, ConfirmAsync gives true for OK and false for cancel, which selects
            // the callback.
            bool ok = await _userDialogs.ConfirmAsync(new ConfirmConfig { Title = title, Message = message, OkText = okbtnText ?? "Ok", CancelText = cancelBtnText });
            (ok ? eventoOk : eventoCancel)?.Invoke(null);
        }

        /// <summary>
        /// Returns true in every case. From API 26 the builder takes CanalNotificacao, and Android
        /// 8+ does not show a notification posted to a channel that was never created.
        /// </summary>
        public bool Notification(string message, string title, int notificationId, long[] padraoVibracao = null)
        {
            var construtor = Build.VERSION.SdkInt >= BuildVersionCodes.O
                ? new Notification.Builder(Application.Context, CanalNotificacao) : new Notification.Builder(Application.Context);
            var notificacao = construtor.SetSmallIcon(Resource.Mipmap.logo_notifica).SetContentTitle(title).SetContentText(message)
                .SetVibrate(padraoVibracao).SetAutoCancel(true).Build();
            // Notifying again with an id already shown replaces that notification.
            Gerenciador.Notify(notificationId, notificacao);
            return true;
        }

        public void CancelNotification(int notificationId)
        {
            Gerenciador.Cancel(notificationId);
        }

        private const string CanalNotificacao = "sincronizacao";

        /// <summary>
        /// The manager is looked up from the application context on each use rather than kept.
        /// </summary>
        private static NotificationManager Gerenciador => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        /// <summary>
        /// Shows the given text as the alert's message under the title "Imagem".
        /// </summary>
        public void AlertImagem(string urlImagem)
        {
            _userDialogs.Alert(urlImagem, "Imagem", "Ok");
        }

        /// <summary>
        /// Three prompts run in turn: recipient (prefilled with destinatario), subject and message.
        /// Cancelling any of them ends the method without a call, so okAction gets all three texts
        /// only when each prompt was confirmed.
        /// </summary>
        public async void AlertEmail(string destinatario, Action<string, string, string> okAction)
        {
            var para = await _userDialogs.PromptAsync(new PromptConfig { Title = "Enviar e-mail", Message = "Destinatário", Text = destinatario, OkText = "Enviar" });
            if (!para.Ok)
            {
                return;
            }
            var assunto = await _userDialogs.PromptAsync(new PromptConfig { Title = "Enviar e-mail", Message = "Assunto", OkText = "Enviar" });
            if (!assunto.Ok)
            {
                return;
            }
            var corpo = await _userDialogs.PromptAsync(new PromptConfig { Title = "Enviar e-mail", Message = "Mensagem", OkText = "Enviar" });
            if (corpo.Ok)
            {
                okAction?.Invoke(para.Text, assunto.Text, corpo.Text);
            }
        }

        /// <summary>
        /// Toasts use the application context, so no activity is needed.
        /// </summary>
        public void LongToastAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortToastAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}
