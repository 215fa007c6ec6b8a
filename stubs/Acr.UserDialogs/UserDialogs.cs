// Stand-in for the Acr.UserDialogs package, which NuGet does not serve here: the loading dialog that EvroDex
// shows while the site answers, as a line on the console.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title);

        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        public void ShowLoading(string title)
        {
            Console.WriteLine("[loading] " + title);
        }

        public void HideLoading()
        {
            Console.WriteLine("[loading done]");
        }
    }
}
