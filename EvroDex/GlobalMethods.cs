/*
 * Keeps the process-wide family ID and server address. It posts form data to the server and reads
 * a JSON reply, and it persists the family ID in a local settings file. The pages set
 * Globals.familyID, call SaveSettings after a login and call LoadSettings at startup to restore
 * it.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using PCLStorage;
using System.Net.Http;
using Newtonsoft.Json;
using Acr.UserDialogs;


namespace EvroDex
{
    internal static class Globals
    {

        public static string familyID;

        /// <summary>
        /// The EVRODEX_SITE environment variable overrides the server address; otherwise the fixed
        /// fallback is used.
        /// </summary>
        public static string siteAddress = Environment.GetEnvironmentVariable("EVRODEX_SITE") ?? "https://congregation.example";

    }


    public class GlobalMethods
    {
        public async Task<Dictionary<string, string>> callAjax(string mthd, Dictionary<string, string> values)
        {
            UserDialogs.Instance.ShowLoading("Please wait...");

            // The finally block hides the loading dialog whether the request returns or throws.
            try
            {
                HttpClient httpClient = new HttpClient();

                FormUrlEncodedContent baseContent = new FormUrlEncodedContent(values);

                string baseUrl = Globals.siteAddress + "/partners/welcome";

                var response = await httpClient.PostAsync(baseUrl + "/" + mthd, baseContent);
                var responseStr = await response.Content.ReadAsStringAsync();

                Dictionary<string, string> result = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseStr);

                return result;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        public async Task SaveSettings()
        {
            IFolder folder = await FileSystem.Current.LocalStorage.CreateFolderAsync("Settings", CreationCollisionOption.OpenIfExists);
            IFile memberFile = await folder.CreateFileAsync("settings.txt", CreationCollisionOption.OpenIfExists);

            string settingsLine = Globals.familyID;

            await memberFile.WriteAllTextAsync(settingsLine);

        }

        public async Task LoadSettings()
        {

            IFolder folder = await FileSystem.Current.LocalStorage.CreateFolderAsync("Settings", CreationCollisionOption.OpenIfExists);
            // On first run this creates an empty file, so familyID becomes empty and the main page
            // stays on the login form.
            IFile memberFile = await folder.CreateFileAsync("settings.txt", CreationCollisionOption.OpenIfExists);

            string line = await memberFile.ReadAllTextAsync();

            Globals.familyID = line;
        }

    }
}
