// Stand-in for the phone's user: starts the app, prints each screen and reads one tap a line
// (an x:Name, a button's, menu item's or picker item's text, an image's file name, or a list's
// name and an item number) until the input ends.
using System;

namespace DaltaDor.Host
{
    public static class Program
    {
        public static int Main()
        {
            var app = Phone.Start(Phone.DefaultPropertiesPath());
            while (true)
            {
                Phone.Out.Write(Screen.Show(app));
                Phone.Out.WriteLine("----");
                var line = Console.ReadLine();
                if (line == null)
                    break;
                try
                {
                    Screen.Tap(app, line);
                }
                catch (InvalidOperationException)
                {
                    // The failure is printed already (Phone.Report); on a phone the app would close.
                }
            }
            // As a phone does when the app goes to the background: the properties are saved.
            Phone.MainThread.Run(() => app.SendSleep());
            return 0;
        }
    }
}
