// Stand-in for the Acr.UserDialogs package, written from this app's calls.
// Nothing is drawn: each dialog is written to the console. A confirm takes the next answer the
// run queued (UserDialogs.QueueConfirmAnswer), else false, the Cancel choice, so a headless run
// never goes ahead with a delete, a discard or a log-out nobody asked for.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        void Toast(ToastConfig config);
    }

    public static class UserDialogs
    {
        static readonly ConcurrentQueue<bool> confirmAnswers = new ConcurrentQueue<bool>();

        public static IUserDialogs Instance { get; } = new ConsoleUserDialogs();

        /// <summary>The last alert's message, for a run to read back what was shown.</summary>
        public static string LastAlert { get; private set; }

        /// <summary>Queues the answer of a coming confirm: true for OK, false for Cancel.</summary>
        public static void QueueConfirmAnswer(bool ok) => confirmAnswers.Enqueue(ok);

        /// <summary>Drops answers queued and not yet taken.</summary>
        public static void ClearQueuedAnswers() { while (confirmAnswers.TryDequeue(out _)) { } }

        sealed class ConsoleUserDialogs : IUserDialogs
        {
            public Task AlertAsync(string message, string title = null, string okText = null)
            {
                Console.WriteLine($"[UserDialogs] Alert '{title}': {message} [{okText ?? "OK"}]");
                LastAlert = message;
                return Task.CompletedTask;
            }

            public Task<bool> ConfirmAsync(ConfirmConfig config)
            {
                bool queued = confirmAnswers.TryDequeue(out var answer);
                Console.WriteLine($"[UserDialogs] Confirm '{config?.Title}': {config?.Message} [{config?.OkText}/{config?.CancelText}] -> "
                                  + (answer ? config?.OkText ?? "OK" : config?.CancelText ?? "Cancel") + (queued ? "" : " (default)"));
                return Task.FromResult(answer);
            }

            public void Toast(ToastConfig config) =>
                Console.WriteLine($"[UserDialogs] Toast ({config?.Position}, {config?.DurationMs} ms): {config?.Message}");
        }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public enum ToastPosition { Top, Bottom }

    public class ToastConfig
    {
        public ToastConfig(string message) { Message = message; }

        public string Message { get; }
        public int DurationMs { get; private set; }
        public Color BackgroundColor { get; private set; }
        public Color MessageTextColor { get; private set; }
        public ToastPosition Position { get; private set; } = ToastPosition.Bottom;

        public ToastConfig SetDuration(int ms) { DurationMs = ms; return this; }
        public ToastConfig SetBackgroundColor(Color color) { BackgroundColor = color; return this; }
        public ToastConfig SetMessageTextColor(Color color) { MessageTextColor = color; return this; }
        public ToastConfig SetPosition(ToastPosition position) { Position = position; return this; }
    }
}
