/*
 * Declares user-facing messages: alerts with optional button texts and callbacks, integer-keyed
 * notifications that can later be cancelled, an image alert, an email prompt, and long or short
 * toasts.
 */
using System;

namespace GardaRen.Core.Services
{
    public interface IDialogService
    {
        void Alert(string message, string title, string okbtnText = null, string cancelBtnText = null, Action<object> eventoOk = null, Action<object> eventoCancel = null, string neutralBtnText = null, bool isLogin = false, bool isSettings = false);
        /// <summary>
        /// The notificationId given here is the value CancelNotification takes, so callers must
        /// keep it to remove the notification later.
        /// </summary>
        bool Notification(string message, string title, int notificationId, long[] padraoVibracao = null);
        void CancelNotification(int notificationId);
        void AlertImagem(string urlImagem);
        void AlertEmail(string destinatario, Action<string, string, string> okAction);
        void LongToastAlert(string message);
        void ShortToastAlert(string message);
    }
}
