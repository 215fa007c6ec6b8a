/*
 * Builds the login screen in code and sends the user to the tabbed page in one of three ways: a
 * stored family ID, a passcode the server accepts, or guest mode with family ID "0". Each button's
 * Clicked lambda starts an async handler. loginPressedAsync stores and saves the returned ID
 * before navigating, while sendPressed only asks the server to email the passcode. The constructor
 * calls loadSettings to skip the login when a saved ID exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using PCLStorage;

namespace EvroDex
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// These are fields so the button handlers can read the typed passcode and email after the
        /// constructor returns.
        /// </summary>
        Entry passcode;
        Entry email;
        GlobalMethods globalMethods;

        public MainPage()
        {
            InitializeComponent();
            globalMethods = new GlobalMethods();
            // Configure the layout
            Image appIcon = new Image() { Source = "logo.jpg" };
            Label textLabel = new Label() { Text = "Welcome to the GARDAVO Member's App!\n\nTo use this app, you will need to enter your family's passcode below." };
            textLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            textLabel.Padding = 10;

            passcode = new Entry() { Placeholder = "Family Passcode" };
            passcode.HorizontalOptions = LayoutOptions.CenterAndExpand;

            Button loginOrAddButton = new Button() { Text = "Go!" };
            loginOrAddButton.HorizontalOptions = LayoutOptions.CenterAndExpand;

            Label forgotLabel = new Label() { Text = "I Forgot My Family's Passcode" };
            forgotLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            forgotLabel.Padding = 10;

            email = new Entry() { Placeholder = "Your Email" };
            email.HorizontalOptions = LayoutOptions.CenterAndExpand;
            email.Keyboard = Keyboard.Email;
            email.WidthRequest = 320;

            Button sendPasscodeButton = new Button() { Text = "Send Passcode" };
            sendPasscodeButton.HorizontalOptions = LayoutOptions.CenterAndExpand;

            Button guestButton = new Button() { Text = "Continue As Guest" };
            guestButton.HorizontalOptions = LayoutOptions.CenterAndExpand;

            // The children stack top to bottom in the order they are added.
            StackLayout loginPage = new StackLayout();
            loginPage.Children.Add(appIcon);
            loginPage.Children.Add(textLabel);
            loginPage.Children.Add(passcode);
            loginPage.Children.Add(loginOrAddButton);
            loginPage.Children.Add(forgotLabel);
            loginPage.Children.Add(email);
            loginPage.Children.Add(sendPasscodeButton);
            loginPage.Children.Add(guestButton);

            Content = loginPage;

            // Setup button handlers

            loginOrAddButton.Clicked += (sender, args) => { loginPressedAsync(); };

            guestButton.Clicked += (sender, args) => { guestPressed(); };

            sendPasscodeButton.Clicked += (sender, args) => { sendPressed(); };

            // Starts restoring the saved family ID. The constructor does not wait for it, so the
            // login form shows first, and the tabs page is pushed over it if an ID is found.
            loadSettings();
        }

        public async Task loadSettings()
        {
            await globalMethods.LoadSettings();

            if (!string.IsNullOrEmpty(Globals.familyID))
            {
                await loadTabs();
            }
        }

        /// <summary>
        /// Pushes a new tabs page, which reads Globals.familyID in its constructor, so the ID must
        /// be set before this call.
        /// </summary>
        public async Task loadTabs()
        {
            await Navigation.PushAsync(new TabsPage());
        }

        public async Task guestPressed()
        {
            // The value "0" marks a guest; the tabs page checks for it to hide the directory and
            // to skip check-ins.
            Globals.familyID = "0";
            await loadTabs();
        }

        public async Task loginPressedAsync()
        {

            if (String.IsNullOrEmpty(passcode.Text))
            {
                await DisplayAlert("Something Went Wrong!", "Enter your passcode.", "Ok");
            }
            else
            {
                Dictionary<string, string> data = new Dictionary<string, string> { { "password", passcode.Text } };

                Dictionary<string, string> result = await globalMethods.callAjax("mobileLogin", data);

                // A reply with an id key means the passcode matched. The ID is saved before
                // navigating so the next launch skips this form.
                if (result.ContainsKey("id"))
                {
                    Globals.familyID = result["id"];
                    await globalMethods.SaveSettings();
                    await loadTabs();
                }
                else
                {
                    await DisplayAlert("Something Went Wrong!", "We couldn't find the passcode you entered.", "Ok");
                }

            }

            


        }

        public async Task sendPressed()
        {
            
            if (String.IsNullOrEmpty(email.Text))
            {
        
                await DisplayAlert("Something Went Wrong!", "Enter your email address.", "Ok");
            }
            else
            {
                Dictionary<string, string> data = new Dictionary<string, string> { { "email", email.Text } };

                Dictionary<string, string> result = await globalMethods.callAjax("sendPasscode", data);

                // Only the presence of a success key counts; its value is never read.
                if (result.ContainsKey("success"))
                {
                    await DisplayAlert("Success!", "Your family passcode has been emailed to you.", "Ok");
                }
                else
                {
                    await DisplayAlert("Something Went Wrong!", "We couldn't find the email address you entered.", "Ok");
                }

            }
        }

    }
}
