/*
 * Fills the web-view tabs with server pages for the current family and polls the device location
 * to check the family in near a set spot. The constructor picks URLs from Globals.familyID, and a
 * guest ("0") gets a registration page and no directory. OnAppearing and a 10-second timer both
 * call GetCurrentLocation. The atChurch flag and count persist between calls, so a check-in is
 * sent once per arrival.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;
using System.Collections.Generic;

namespace EvroDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabsPage : TabbedPage
    {
        public TabsPage()
        {
            string dccAddress = Globals.siteAddress + "/dcc/checkin/index/" + Globals.familyID;

            if(Globals.familyID == "0")
            {
                dccAddress = Globals.siteAddress + "/dcc/#register";
            }

            InitializeComponent();

            this.dccView.Source = dccAddress;

            if (Globals.familyID == "0")
            {
                this.directoryView.IsVisible = false;
                DisplayAlert("Directory Unavailable", "The Directory tab is not available. It is only viewable by GARDAVO members.", "Ok");
            }
            else
            {
                this.directoryView.Source = Globals.siteAddress + "/partners/directory/index/mobile/" + Globals.familyID;
            }

            this.sermonView.Source = Globals.siteAddress + "/partners/outlines/index/mobile";
            this.announcementsView.Source = Globals.siteAddress + "/partners/announcements";

            // The timer fires every 10 seconds until the page has no parent, which happens once it
            // is removed from navigation.
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                // Return false to stop the timer once the page has been left, true to continue it
                if (Parent == null)
                {
                    return false;
                }
                GetCurrentLocation();
                return true;
            });
        }

        CancellationTokenSource cts;
        /// <summary>
        /// atChurch records whether the last reading was inside the area, so only a change from
        /// outside to inside triggers a check-in; count numbers the readings shown in
        /// locationLabel.
        /// </summary>
        bool atChurch;
        int count;

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await GetCurrentLocation();

        }

        GlobalMethods globalMethods = new GlobalMethods();

        async Task GetCurrentLocation()
        {
            try
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));

                cts = new CancellationTokenSource();
                var location = await Geolocation.GetLocationAsync(request, cts.Token);

                if (location != null)
                {
                    // The invariant culture keeps the decimal separator a dot, so the text match
                    // below works in any locale.
                    string lat = location.Latitude.ToString(CultureInfo.InvariantCulture);
                    string lng = location.Longitude.ToString(CultureInfo.InvariantCulture);

                    count = count + 1;

                    locationLabel.Text = lat + " " + lng + " " + count.ToString();

                    // This compares text, not distance. For example, latitude 39.34127 formats as
                    // "39.34127", which contains "39.341". Guests never match.
                    if (lat.Contains("39.341") && lng.Contains("-84.215") && Globals.familyID != "0")
                    {

                        statusLabel.Text = "At church ";
                        if (atChurch == false)
                        {
                            // The flag is set before the request so a timer tick during the
                            // pending call does not send a second check-in.
                            atChurch = true;


                            Dictionary<string, string> data = new Dictionary<string, string> { { "id", Globals.familyID } };

                            Dictionary<string, string> result = await globalMethods.callAjax("checkin", data);

                            // Without an added key the flag stays true, so no new check-in is sent
                            // until the device leaves and returns.
                            if (result.ContainsKey("added"))
                            {
                                statusLabel.Text = statusLabel.Text + " Checked in";
                                await DisplayAlert("Success!", "You have been checked in!", "Ok");
                            }
                        }
                    }
                    else
                    {
                        statusLabel.Text = "Not at church";
                        atChurch = false;
                    }
                 }

            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (FeatureNotEnabledException)
            {
            }
            catch (PermissionException)
            {
            }
            catch (Exception)
            {
                // The check-in failed: try it again at the next reading
                atChurch = false;
            }
        }
        
    }
   
}
