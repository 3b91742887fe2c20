/*
 * Talks to the license portal REST API to read a license's delivery status, upload a license file,
 * save a license file into a folder, and mark a license as delivered. Each operation creates its
 * own HttpClient through AddDefaultRequestHeader, which also changes process-wide connection
 * settings, and disposes that client when the method returns. All URLs are built from Endpoints.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace WeldaDor.OnPremLicenseInterop.Handler.OnPremLicenseApiRequestHandler
{
    public static class OnPremLicenseApiRequestHandler
    {
        public static async Task<string> GetStatusRequest(string licenseNumber)
        {
            using var httpClient = new HttpClient().AddDefaultRequestHeader();

            var response = await httpClient.GetAsync(Endpoints.GetStatusUrl + licenseNumber);
            string apiResponse = await response.Content.ReadAsStringAsync();
            var data = JObject.Parse(apiResponse)["data"].ToString();
            // The data field is returned only when it parses as a date, such as a delivery
            // timestamp. Any other value, including an empty string, yields the fixed
            // not-delivered message.
            return DateTime.TryParse(data, out _) ? data : "License not yet delivered.";
        }

        public static Task<bool> UploadFile(string filePath, string licenseNumber, string licenseId, string debitorNumber)
        {
            using var httpClient = new HttpClient().AddDefaultRequestHeader();
            var multiForm = new MultipartFormDataContent();
            // The file stream stays open until the method returns, which happens after the
            // synchronous post completes, so the request body can still be read from it.
            using var fs = File.OpenRead(filePath);
            multiForm.Add(new StreamContent(fs), "file", Path.GetFileName(filePath));
            multiForm.Add(new StringContent(licenseNumber), "LicenseNumber");
            multiForm.Add(new StringContent(licenseId), "LicenseId");
            multiForm.Add(new StringContent(debitorNumber), "DebitorNumber");
            // The post is waited on synchronously and its result is wrapped in an already
            // completed task, so the caller's GetResult does not wait again.
            var response = httpClient.PostAsync(Endpoints.BaseUrl, multiForm).GetAwaiter().GetResult();
            return Task.FromResult(response.IsSuccessStatusCode);
        }

        public static async Task<string> DownloadLicFile(string licenseNumber, string savePath)
        {
            using var httpClient = new HttpClient().AddDefaultRequestHeader();
            string saveFilePath;
            var response = await httpClient.GetAsync(Endpoints.BaseUrl + licenseNumber);

            // Only a 400 response returns early. Other non-success codes fall through to JSON
            // parsing.
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                return string.Empty;
            }

            var apiResponse = JObject.Parse(await response.Content.ReadAsStringAsync());
            var downloadurl = apiResponse["data"]["downloadUrl"].ToString();
            var filename = apiResponse["data"]["filename"].ToString();

            if (string.IsNullOrEmpty(downloadurl) || string.IsNullOrEmpty(filename))
            {
                return string.Empty;
            }

            saveFilePath = Path.Combine(savePath, filename);
            try
            {
                using (var stream = await httpClient.GetStreamAsync(downloadurl))
                {
                    // FileMode.CreateNew throws if the target file already exists. That exception,
                    // like a failed download, is caught below and turned into an empty string.
                    using var fileStream = new FileStream(saveFilePath, FileMode.CreateNew);
                    await stream.CopyToAsync(fileStream);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return saveFilePath;
        }

        public static async Task<bool> Update(string licenseNumber)
        {
            using var httpClient = new HttpClient().AddDefaultRequestHeader();
            // The request body is the current UTC time serialized as a JSON string.
            var content = new StringContent(JsonConvert.SerializeObject(DateTime.UtcNow), Encoding.UTF8, "application/json");
            var result = await httpClient.PutAsync(Endpoints.BaseUrl + licenseNumber, content);

            return result.IsSuccessStatusCode;
        }

        private static HttpClient AddDefaultRequestHeader(this HttpClient httpClient)
        {
            // These ServicePointManager settings are static and affect every connection in the
            // process, not just this client.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            httpClient.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");

            return httpClient;
        }
    }

    public static class Endpoints
    {
        public static string BaseUrl = Environment.GetEnvironmentVariable("ONPREM_LICENSE_PORTAL_URL") ?? "https://lic-portal.example/api/licensemanager/";
        /// <summary>
        /// This value is computed once from BaseUrl when the type is initialized, so assigning
        /// BaseUrl later does not change it.
        /// </summary>
        public static string GetStatusUrl = BaseUrl + "status/";
    }
}
