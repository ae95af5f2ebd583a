using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using DaltaDor.Core.Models;
using DaltaDor.Core.ViewModels;
using DaltaDor.Host;
using Xamarin.Forms;

namespace DaltaDor.Tests
{
    /// <summary>
    /// The app started on the phone stand-in as the program starts it, with its properties in a
    /// file of its own; taps go through the stand-in's screen.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private readonly string _propertiesPath = Path.Combine(Path.GetTempPath(), $"daltador-test-{Guid.NewGuid():N}.json");
        private readonly StringWriter _out = new StringWriter();

        public AppSession(string propertiesJson = "{\"Lang\":\"en-US\",\"Score\":0}")
        {
            File.WriteAllText(_propertiesPath, propertiesJson);
            Phone.Out = _out;
            App = Phone.Start(_propertiesPath);
        }

        public App App { get; private set; }

        public Page Page => Screen.CurrentPage(App);

        public GuessStepViewModel Step => Phone.MainThread.Run(() => Page.BindingContext as GuessStepViewModel);

        /// <summary>What the stand-in printed outside the pages: store, ads, errors.</summary>
        public string Output => _out.ToString();

        public string Show() => Screen.Show(App);

        public AppSession Tap(params string[] lines)
        {
            foreach (var line in lines)
                Screen.Tap(App, line);
            return this;
        }

        /// <summary>The value the properties file holds for the key, as the app saved it.</summary>
        public string Saved(string key) =>
            System.Text.Json.JsonDocument.Parse(File.ReadAllText(_propertiesPath)).RootElement
                  .TryGetProperty(key, out var value) ? value.ToString() : null;

        /// <summary>An x:Name field of the current page.</summary>
        public T Named<T>(string name) where T : class =>
            Page.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(Page) as T;

        public void Restart()
        {
            Phone.MainThread.Run(() => App.SendSleep());
            App = Phone.Start(_propertiesPath);
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMilliseconds = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMilliseconds)
                    throw new TimeoutException("The condition did not come true");
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            Phone.MainThread.Run(() => App.SendSleep());
            BillingService.Paid = false;
            DependencyService.Get<AppSettings>().IsLite = true;
            Phone.Out = Console.Out;
            File.Delete(_propertiesPath);
        }
    }
}
