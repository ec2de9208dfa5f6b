/*
 * Sends the app's REST calls over HttpClient and turns each reply into a BaseResponse, a byte body
 * or a FileData list instead of letting exceptions reach the caller. Each public method builds a
 * fresh client, mostly through CreateHttpClient, which sets a JSON Accept header, gzip
 * Accept-Encoding and the raw Authorization token. After sending, most methods call HandleResponse
 * and then one of three parsers: ParseResponse for JSON bodies and server errors,
 * ParseDownloadResponse for raw bytes, or ParseAttachmentResponse for uploaded-file lists.
 * Failures are caught both in the parsers and in the public methods, logged through LoggerService
 * with the request JSON attached, and in some paths shown through DialogService. The only shared
 * state is the read-only serializer settings and the two services resolved in the constructor.
 */
using FSMobileApp.Models.Base;
using FSMobileApp.Models.Ticket;
using FSMobileApp.Services.Dialog;
using FSMobileApp.Services.Logger;
using FSMobileApp.Services.Navigation;
using FSMobileApp.ViewModels.Base;
using EvleLio.Utils;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FSMobileApp.Services.RequestProvider
{
    /// <summary>
    /// Request Provider
    /// </summary>
    public class RequestProvider : IRequestProvider
    {
        /// <summary>
        /// File name and MIME type given to the crash-report attachment that every request-carrying
        /// error handler builds from the UTF-8 bytes of the serialized request body.
        /// </summary>
        private const string ATTACHMENT_FILE_NAME = "payload.txt";
        private const string ATTACHMENT_FILE_TYPE = "text/plain";
        /// <summary>
        /// Deserializer settings built once per instance and used only to read response bodies;
        /// outgoing bodies go through JsonConvert.SerializeObject with default settings, so
        /// requests keep declared property names, write null members and emit enums as numbers.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings;
        /// <summary>
        /// Protected so derived providers can reuse the same alert dialogs that the request methods
        /// raise on failure.
        /// </summary>
        protected readonly IDialogService DialogService;
        protected readonly ILogger LoggerService;

        /// <summary>
        /// RequestProvider
        /// </summary>
        public RequestProvider()
        {
            // Both services come from ViewModelLocator when the provider is constructed, so the
            // locator must already be set up; every catch block later dereferences LoggerService
            // and many use DialogService.
            DialogService = ViewModelLocator.Resolve<IDialogService>();
            LoggerService = ViewModelLocator.Resolve<ILogger>();
            // Camel-case names match JSON keys such as "message" to C# properties such as Message,
            // incoming dates are converted to UTC, and members missing from the JSON keep their
            // defaults.
            _serializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
            };
            // Lets responses carry enum values as their names (for example "Active") rather than
            // only as integers.
            _serializerSettings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
        }

        /// <summary>
        /// Perform an HTTP GET request using GZip
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<BaseResponse> GetDownloadAsync<TResult>(string uri, string token = "")
        {
            // Stays null unless the request and parse complete, so callers must check for null; a
            // caught exception leaves it null.
            BaseResponse baseResponse = null;
            try
            {
                // A new client is created and disposed per call, so headers added to it never leak
                // into other requests.
                using (var httpClient = CreateHttpClient(token))
                {
                    HttpResponseMessage response = await httpClient.GetAsync(uri);
                    // Runs before parsing; for a non-success status it only reads the body, so the
                    // download parser still decides what to keep.
                    await HandleResponse(response);
                    // The true here is displayError for ParseDownloadResponse; the returned
                    // SessionExpired flag is always false in the download path and is ignored.
                    var (response1, SessionExpired) = await ParseDownloadResponse<TResult>(response, true);
                    baseResponse = response1;
                }
            }
            catch (TimeoutException ex)
            {
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetDownloadAsync" }, { "Exception Type", "TimeoutException" }, { "URI", uri } });

            }
            catch (TaskCanceledException ex)
            {
                // An elapsed HttpClient.Timeout surfaces as TaskCanceledException, so request
                // timeouts are logged by this handler rather than the TimeoutException one above.
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetDownloadAsync" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } });
            }
            catch (HttpRequestException httpEx)
            {
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> GetDownloadAsync" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } });
            }
            catch (JsonException ex)
            {
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetDownloadAsync" }, { "Exception Type", "JsonException" }, { "URI", uri } });
            }
            catch (WebException ex)
            {
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetDownloadAsync" }, { "Exception Type", "WebException" }, { "URI", uri } });
            }
            catch (Exception ex)
            {
                // Only this catch-all shows the generic alert; the typed handlers above log and
                // return null silently.
                LoggerService.Info("Exception Get Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetDownloadAsync" }, { "URI", uri } });
                await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            return baseResponse;
        }

        /// <summary>
        /// Perform an HTTP GET request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<BaseResponse> GetAsync<TResult>(string uri, string token = "")
        {
            // Same shape as GetDownloadAsync, but the body is read as JSON into TResult by
            // ParseResponse.
            BaseResponse baseResponse = null;
            try
            {
                using (var httpClient = CreateHttpClient(token))
                {
                    HttpResponseMessage response = await httpClient.GetAsync(uri);
                    // Called for every status; a failure while reading the error body shows an
                    // alert here and parsing still continues.
                    await HandleResponse(response);
                    // Called with ParseResponse defaults, so error messages are shown and a 403
                    // triggers the session-expired alert and the return to login.
                    var responseModel = await ParseResponse<TResult>(response);
                    baseResponse = responseModel.Item1;
                }
            }
            catch (TimeoutException ex)
            {
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetAsync" }, { "Exception Type", "TimeoutException" }, { "URI", uri } });

            }
            catch (TaskCanceledException ex)
            {
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetAsync" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } });
            }
            catch (HttpRequestException httpEx)
            {
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> GetAsync" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } });
            }
            catch (JsonException ex)
            {
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetAsync" }, { "Exception Type", "JsonException" }, { "URI", uri } });
            }
            catch (WebException ex)
            {
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetAsync" }, { "Exception Type", "WebException" }, { "URI", uri } });
            }
            catch (Exception ex)
            {
                LoggerService.Info("Exception Get Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> GetAsync" }, { "URI", uri } });
                // The alert appears only for exceptions not matched by a typed handler above, such
                // as a NullReferenceException.
                await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            // Null means a caught exception; a server error still returns a BaseResponse whose
            // Error and Status are filled.
            return baseResponse;
        }

        /// <summary>
        /// Perform an HTTP POST request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<BaseResponse> PostAsync<TResult>(
            string uri, TResult data, string token = "", string header = "", bool displayError = false)
        {
            // This overload sends data of type TResult and reads the reply as the same TResult.
            BaseResponse baseResponse = null;
            try
            {
                using (var httpClient = CreateHttpClient(token))
                {
                    // Raises the timeout from the 120 seconds set in CreateHttpClient to 360
                    // seconds for posts.
                    httpClient.Timeout = TimeSpan.FromSeconds(360);
                    // The header argument is a header name; AddHeaderParameter gives it a new GUID
                    // value for this request.
                    if (!string.IsNullOrEmpty(header))
                    {
                        AddHeaderParameter(httpClient, header);
                    }
                    // Kept as text for the error log attachment; it uses default settings, not
                    // _serializerSettings.
                    string jsonRequest = JsonConvert.SerializeObject(data);
                    var content = new StringContent(JsonConvert.SerializeObject(data));
                    // Replaces the text/plain type that StringContent sets by default, so the
                    // server sees application/json without a charset parameter.
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await httpClient.PostAsync(uri, content);
                    await HandleResponse(response);
                    // showSessionExpireAlert is true here, so a 403 reply shows the
                    // session-expired alert and restarts navigation whatever displayError is.
                    var (response1, SessionExpired) = await ParseResponse<TResult>(response, displayError, true, jsonRequest);
                    baseResponse = response1;
                }
            }
            catch (TimeoutException ex)
            {
                // The body is serialized again in each handler because the try block's jsonRequest
                // is out of scope here; if serialization itself threw, it throws again from this
                // catch.
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Timeout", "PostAsync", jsonRequest);
                LoggerService.Info("Timeout Exception: " + ex.Message);
                // The request JSON goes into the error report as an attachment, so large or
                // sensitive bodies end up in crash reports.
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult>" }, { "Exception Type", "TimeoutException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("TaskCanceledException", "PostAsync", jsonRequest);
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult>" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("HttpRequestException", "PostAsync", jsonRequest);
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult>" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Json reader", "PostAsync", jsonRequest);
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult>" }, { "Exception Type", "JsonException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Web", "PostAsync", jsonRequest);
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult>" }, { "Exception Type", "WebException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (Exception ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Exception", "PostAsync", jsonRequest);
                LoggerService.Info("Exception Post Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult>" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                // This overload shows the generic alert for unmatched exceptions even when
                // displayError is false.
                await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            return baseResponse;
        }



        /// <summary>
        /// Writes one info line combining its arguments; for example ("Timeout", "PostAsync",
        /// "{\"A\":1}") logs Timeout PostAsync Request: {"A":1}.
        /// </summary>
        public void ExceptionRequestLog(string ExceptionName, string MethodName, string jsonRequest)
        {
            LoggerService.Info($"{ExceptionName} {MethodName} Request: " + jsonRequest);
        }

        /// <summary>
        /// Perform an HTTP POST request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<BaseResponse> PostAsync<TResult, TPostData>(
            string uri, TPostData data, string token = "", string header = "", bool displayError = true)
        {
            // Unlike PostAsync<TResult>, the posted type and the reply type are separate,
            // displayError defaults to true and also gates the catch-all alert.
            BaseResponse baseResponse = null;
            try
            {
                using (var httpClient = CreateHttpClient(token))
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(360);
                    if (!string.IsNullOrEmpty(header))
                    {
                        AddHeaderParameter(httpClient, header);
                    }
                    string jsonRequest = JsonConvert.SerializeObject(data);
                    var content = new StringContent(JsonConvert.SerializeObject(data));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await httpClient.PostAsync(uri, content);
                    await HandleResponse(response);
                    // showSessionExpireAlert is false, so a 403 here takes the ordinary error
                    // path: its message is shown only when displayError is true and no relogin
                    // happens.
                    var (response1, SessionExpired) = await ParseResponse<TResult>(response, displayError, false, jsonRequest);
                    baseResponse = response1;
                }
            }
            catch (TimeoutException ex)
            {

                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Timeout", "PostAsync", jsonRequest);
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult, TPostData>" }, { "Exception Type", "TimeoutException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {

                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("TaskCanceledException", "PostAsync", jsonRequest);
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult, TPostData>" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {

                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("HttpRequestException", "PostAsync", jsonRequest);
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult, TPostData>" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Json reader", "PostAsync", jsonRequest);
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult, TPostData>" }, { "Exception Type", "JsonException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {

                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Web", "PostAsync", jsonRequest);
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult, TPostData>" }, { "Exception Type", "WebException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (Exception ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Exception", "PostAsync", jsonRequest);
                LoggerService.Info("Exception Post Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult, TPostData>" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                // With displayError false every failure is silent to the user; callers then see
                // only the null result.
                if (displayError)
                    await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            return baseResponse;
        }

        /// <summary>
        /// Perform an HTTP POST request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<Tuple<BaseResponse, bool>> PostSyncApiAsync<TResult, TPostData>(
            string uri, TPostData data, string token = "", string header = "", bool displayError = true)
        {
            // Reports transport failure separately from server errors: Item2 is true only when an
            // exception reached this method's catch.
            BaseResponse baseResponse = null;
            try
            {
                using (var httpClient = CreateHttpClient(token))
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(360);
                    if (!string.IsNullOrEmpty(header))
                    {
                        AddHeaderParameter(httpClient, header);
                    }
                    string jsonRequest = JsonConvert.SerializeObject(data);
                    var content = new StringContent(JsonConvert.SerializeObject(data));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await httpClient.PostAsync(uri, content);
                    await HandleResponse(response);
                    // The SessionExpired flag is dropped, and with showSessionExpireAlert false it
                    // stays false anyway.
                    var (response1, SessionExpired) = await ParseResponse<TResult>(response, displayError, false, jsonRequest);
                    baseResponse = response1;
                }
            }
            catch (Exception ex)
            {
                // One catch covers every exception type, and the type name stands in for the
                // separate labels used by the other methods.
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog($"{ex.GetType()}", "PostAsync", jsonRequest);
                LoggerService.Info($"{ex.GetType()} Post Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostAsync<TResult, TPostData>" }, { "Exception Type", $"{ex.GetType()}" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                if (displayError)
                    await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
                // Returns (null, true) so a caller can tell a failed send apart from a server
                // reply that parsed into an Error.
                return new Tuple<BaseResponse, bool>(null, true);
            }

            // Item2 is false even when the server returned an error status or ParseResponse
            // swallowed a parse exception; check Item1.Error and Item1.Body for those.
            return new Tuple<BaseResponse, bool>(baseResponse, false);
        }

        /// <summary>
        /// Perform an HTTP POST File request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<List<FileData>> PostMultiPartAsync<TPostData>(
            string uri, TPostData data, string token = "", string header = "", bool displayError = true)
        {
            // Uploads files as multipart form data and returns the FileData list the server sends
            // back, or null on failure.
            List<FileData> baseResponse = null;
            try
            {
                // Built directly rather than through CreateHttpClient, so no JSON Accept or gzip
                // Accept-Encoding header is sent.
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromSeconds(360);

                    if (!string.IsNullOrEmpty(token))
                    {
                        // The token is sent exactly as given; no scheme prefix is added.
                        httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
                    }
                    // The fixed string is used verbatim as the multipart boundary for every
                    // upload.
                    MultipartFormDataContent content = new MultipartFormDataContent("boundary=---------------------------14737809831466499882746641449");
                    // data must really be a List<FileData>; for any other type the cast yields
                    // null, the foreach throws NullReferenceException, and the catch-all logs it
                    // and returns null.
                    foreach (var i in (object)data as List<FileData>)
                    {
                        // Each file's bytes become one part with content type image/jpeg and form
                        // field "files", whatever the real file type is.
                        var fileContent = new ByteArrayContent(i.FileStream);
                        fileContent.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                        content.Add(fileContent, "files", i.FileName);

                    }


                    HttpResponseMessage response = await httpClient.PostAsync(uri, content);
                    await HandleResponse(response);
                    // The serialized file list, bytes included, is passed along only so error
                    // handlers can log and attach it.
                    var (jsonResponse, SessionExpired) = await ParseAttachmentResponse(response, displayError, false, JsonConvert.SerializeObject(data));
                    baseResponse = jsonResponse;
                }
            }
            catch (TimeoutException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Timeout", "PostMultiPartAsync", jsonRequest);
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostMultiPartAsync<TPostData>" }, { "Exception Type", "TimeoutException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("TaskCanceledException", "PostMultiPartAsync", jsonRequest);
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostMultiPartAsync<TPostData>" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("HttpRequestException", "PostMultiPartAsync", jsonRequest);
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> PostMultiPartAsync<TPostData>" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Json reader", "PostMultiPartAsync", jsonRequest);
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostMultiPartAsync<TPostData>" }, { "Exception Type", "JsonException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Web", "PostMultiPartAsync", jsonRequest);
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostMultiPartAsync<TPostData>" }, { "Exception Type", "WebException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (Exception ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Exception", "PostMultiPartAsync", jsonRequest);
                LoggerService.Info("Exception Post Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PostMultiPartAsync<TPostData>" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                if (displayError)
                    await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            // Null when an exception was caught or the parser found no usable list.
            return baseResponse;
        }

        /// <summary>
        /// Perform an HTTP PATCH request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<BaseResponse> PatchAsync<TResult, TPostData>(
            string uri, TPostData data, string token = "", string header = "", bool displayError = true)
        {
            // Sends a PATCH and accepts either an object with an "Attachments" field or an
            // ordinary JSON reply.
            BaseResponse baseResponse = null;
            try
            {
                // No timeout override here, so the 120-second value from CreateHttpClient applies.
                using (var httpClient = CreateHttpClient(token))
                {
                    if (!string.IsNullOrEmpty(header))
                    {
                        AddHeaderParameter(httpClient, header);
                    }
                    string jsonRequest = JsonConvert.SerializeObject(data);
                    var content = new StringContent(JsonConvert.SerializeObject(data));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                    // The method is named by string and sent through SendAsync because the client
                    // has no PATCH helper used here.
                    var request = new HttpMethod("PATCH");
                    using var RequestMessage = new HttpRequestMessage(request, uri)
                    {
                        Content = content,
                    };

                    // SendAsync reads the whole body into memory by default, which is what lets
                    // the body be read again below by ParseResponse.
                    using var response = await httpClient.SendAsync(RequestMessage);
                    {

                        try
                        {
                            // Throws when the body is not a JSON object (an array, plain text or
                            // empty), which sends control to the local catch and then the fallback
                            // parse.
                            var jObject = JObject.Parse(await response?.Content?.ReadAsStringAsync());
                            // Looks up the top-level "Attachments" token and turns it into JSON
                            // text; if the token is missing, the string is null and the ordinary
                            // parse runs.
                            var Attachments = jObject.SelectToken("Attachments")?.ToString();
                            if (!string.IsNullOrEmpty(Attachments))
                            {
                                // The attachments JSON alone is deserialized into TResult with the
                                // response settings; a mismatch throws into the local catch and
                                // the fallback parse.
                                GenericResponseBody<TResult> responseBody = new GenericResponseBody<TResult>
                                {
                                    Data = await Task.Run(() =>
                                        JsonConvert.DeserializeObject<TResult>(
                                            Attachments, _serializerSettings))
                                };

                                // Only Body is set on this path; Status and Error stay null, so
                                // callers cannot check status codes for attachment replies.
                                baseResponse = new BaseResponse
                                {
                                    Body = responseBody.Data
                                };

                            }
                            else
                            {
                                // Replies without attachments go through the usual path, with no
                                // session-expired handling because showSessionExpireAlert is
                                // false.
                                await HandleResponse(response);
                                var (response1, SessionExpired) = await ParseResponse<TResult>(response, displayError, false, jsonRequest);
                                baseResponse = response1;
                            }
                            // Returning here skips the fallback parse below for both successful
                            // branches.
                            return baseResponse;
                        }
                        catch (Exception e)
                        {
                            // The exception is only printed; nothing is tracked or shown before
                            // falling through.
                            Common.PrintMessage("Exception ParseResponse in PatchAsync ******* " + e.Message);
                        }
                        // Reached only after the local catch; the body is read and parsed a second
                        // time, so a non-object reply such as an array still reaches
                        // ParseResponse.
                        await HandleResponse(response);
                        var (response2, SessionExpired2) = await ParseResponse<TResult>(response, displayError, false, jsonRequest);
                        baseResponse = response2;
                    }
                }
            }
            catch (TimeoutException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                // The Patch path labels this log entry with a different method name than the
                // tracked error's Method property, so search both when tracing timeouts.
                ExceptionRequestLog("Timeout", "PostMultiPartAsync", jsonRequest);
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PatchAsync<TResult, TPostData>" }, { "Exception Type", "TimeoutException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("TaskCanceledException", "Patch Async", jsonRequest);
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PatchAsync<TResult, TPostData>" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("HttpRequestException", "Patch Async", jsonRequest);
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> PatchAsync<TResult, TPostData>" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Json reader", "Patch Async", jsonRequest);
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PatchAsync<TResult, TPostData>" }, { "Exception Type", "JsonException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Web", "Patch Async", jsonRequest);
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PatchAsync<TResult, TPostData>" }, { "Exception Type", "WebException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (Exception ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Exception", "Patch Async", jsonRequest);
                LoggerService.Info("Exception Patch Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PatchAsync<TResult, TPostData>" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                if (displayError)
                    await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            // Null only when an outer exception was caught; ParseResponse itself never returns a
            // null BaseResponse.
            return baseResponse;
        }
        /// <summary>
        /// Reads an uploaded-file reply into a FileData list; displayError and
        /// showSessionExpireAlert are accepted, but the alerts below are always shown.
        /// </summary>
        private async Task<Tuple<List<FileData>, bool>> ParseAttachmentResponse(
           HttpResponseMessage response, bool displayError = true, bool showSessionExpireAlert = true, string jsonRequest = null)
        {
            List<FileData> baseResponse = null;
            bool SessionExpired = false;
            try
            {
                string jsonResponse = await response?.Content?.ReadAsStringAsync();
                string serialized = jsonResponse;
                // The untyped parse checks that the body is JSON; malformed text throws a
                // Newtonsoft JsonException subtype and lands in the JsonException handler.
                JsonConvert.DeserializeObject(serialized);
                // A reply that is JSON but not an array also throws a JsonException subtype, so it
                // too is only logged, with no alert.
                var serverData = await Task.Run(() => JsonConvert.DeserializeObject<FileData[]>(serialized, _serializerSettings));

                // A body that deserializes to null, such as the literal null, skips this branch
                // and shows the generic alert.
                if (serverData != null)
                {
                    baseResponse = serverData.ToList();
                    // The list is built twice; the returned one carries SessionExpired, which is
                    // always false in this method.
                    return new Tuple<List<FileData>, bool>(serverData.ToList(), SessionExpired);
                }

                await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            catch (TimeoutException ex)
            {

                ExceptionRequestLog("Timeout", "ParseAttachmentResponse", jsonRequest);
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseAttachmentResponse" }, { "Exception Type", "TimeoutException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {
                ExceptionRequestLog("TaskCanceledException", "ParseAttachmentResponse", jsonRequest);
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseAttachmentResponse" }, { "Exception Type", "TaskCanceledException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {
                ExceptionRequestLog("HttpRequestException", "ParseAttachmentResponse", jsonRequest);
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseAttachmentResponse" }, { "Exception Type", "HttpRequestException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                // Both malformed JSON and a wrong shape end here, so the method returns (null,
                // false) without telling the user.
                ExceptionRequestLog("Json reader", "ParseAttachmentResponse", jsonRequest);
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseAttachmentResponse" }, { "Exception Type", "JsonException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {
                ExceptionRequestLog("Web", "ParseAttachmentResponse", jsonRequest);
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseAttachmentResponse" }, { "Exception Type", "WebException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch
            {
                // The bare catch handles exception types not matched above and tries to read the
                // body as an AttachmentError whose Message is shown to the user.
                try
                {
                    string jsonResponse = await response?.Content?.ReadAsStringAsync();
                    string serialized = jsonResponse;
                    // If this yields null, reading serverData.Message throws and the inner catch
                    // shows the generic alert instead.
                    var serverData = await Task.Run(() =>
                        JsonConvert.DeserializeObject<AttachmentError>(serialized, _serializerSettings));

                    ExceptionRequestLog("", "ParseAttachmentResponse", jsonRequest);
                    LoggerService.Info("Response" + serverData.Message);

                    await DialogService.ShowAlertAsync(serverData.Message, "", AppResources.OkButtonTitle);
                }
                catch (Exception ex)
                {
                    // The tracked error is tagged WebException even though any exception type can
                    // arrive here.
                    ExceptionRequestLog("Exception AttachmentParseResponse", "ParseAttachmentResponse", jsonRequest);
                    LoggerService.Info("Exception AttachmentParseResponse ******* " + ex.Message);
                    LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseAttachmentResponse" }, { "Exception Type", "WebException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                    await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
                }
            }
            // Reached after any handled exception or the null case; both leave the list null.
            return new Tuple<List<FileData>, bool>(baseResponse, SessionExpired);
        }

        /// <summary>
        /// Keeps the raw response bytes rather than parsing JSON, for file downloads.
        /// </summary>
        private async Task<Tuple<BaseResponse, bool>> ParseDownloadResponse<TResult>(
            HttpResponseMessage response, bool displayError = true, string jsonRequest = null)
        {
            // Encoding.UTF8.GetBytes throws on a null string, so defaulting to empty lets every
            // handler below build its attachment.
            jsonRequest = jsonRequest ?? string.Empty;
            BaseResponse baseResponse = new BaseResponse();
            bool SessionExpired = false;
            try
            {
                // Only exactly 200 fills the result; any other status, including other 2xx codes,
                // returns a BaseResponse whose Body and Status are both null.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The bytes are taken as they arrive; this parser does not decompress them.
                    byte[] dataStream = await response?.Content?.ReadAsByteArrayAsync();
                    baseResponse.Body = dataStream;
                    // Status.Code holds the enum name, so 200 becomes "OK".
                    baseResponse.Status = new Status { Code = response.StatusCode.ToString() };
                }
            }
            catch (TimeoutException ex)
            {
                ExceptionRequestLog("Timeout", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseDownloadResponse" }, { "Exception Type", "TimeoutException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {
                ExceptionRequestLog("TaskCanceledException", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseDownloadResponse" }, { "Exception Type", "TaskCanceledException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {
                ExceptionRequestLog("HttpRequestException", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseDownloadResponse" }, { "Exception Type", "HttpRequestException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                ExceptionRequestLog("Json reader", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseDownloadResponse" }, { "Exception Type", "JsonException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {
                ExceptionRequestLog("Web", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseDownloadResponse" }, { "Exception Type", "WebException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (Exception ex)
            {
                ExceptionRequestLog("Exception", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> Exception ******* " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseDownloadResponse" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                if (displayError)
                    await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            // The result object always exists, so callers must test Body or Status, not the
            // BaseResponse itself, to detect failure.
            return new Tuple<BaseResponse, bool>(baseResponse, SessionExpired);
        }

        /// <summary>
        /// Private Method to Parse HttpResponseMessage returned by request call
        /// </summary>
        /// <param name="response"></param>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        private async Task<Tuple<BaseResponse, bool>> ParseResponse<TResult>(
            HttpResponseMessage response, bool displayError = true, bool showSessionExpireAlert = true, string jsonRequest = null)
        {
            // Encoding.UTF8.GetBytes throws on null, so this keeps every handler's attachment call
            // valid when callers pass no request text.
            jsonRequest = jsonRequest ?? string.Empty;
            string serialized = null;
            // Created up front so the method never returns null; on a caught exception it comes
            // back with Body, Status and Error all null.
            BaseResponse baseResponse = new BaseResponse();
            bool SessionExpired = false;
            try
            {

                string jsonResponse;
                // On iOS the body is read directly as text; on other platforms it goes through
                // HttpResponseExtention.Decompress before use.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    jsonResponse = await response?.Content?.ReadAsStringAsync();
                }
                else
                {
                    jsonResponse = await HttpResponseExtention.Decompress(response);

                }
                serialized = jsonResponse;

                // Any 2xx status counts as success. Other statuses take the error branch, where
                // the body is read as an Error.
                if (response.IsSuccessStatusCode)
                {
                    // Deserialization runs on a worker thread through Task.Run; an empty body such
                    // as a 204 reply yields a null Body with Status still set.
                    var serverData = await Task.Run(() =>
                        JsonConvert.DeserializeObject<TResult>(serialized, _serializerSettings));
                    baseResponse.Body = serverData;
                    // The code is stored as the HttpStatusCode name, for example 201 becomes
                    // "Created"; a number with no enum name stays numeric text such as "299".
                    baseResponse.Status = new Status { Code = response.StatusCode.ToString() };
                }
                else
                {
                    // Error bodies are read with the same camel-case settings, so a JSON "message"
                    // key fills Error.Message.
                    var error = await Task.Run(() =>
                        JsonConvert.DeserializeObject<Error>(serialized, _serializerSettings));
                    baseResponse.Status = new Status
                        {
                            Code = response.StatusCode.ToString()
                        };

                    // If the error body is empty or the literal null, error is null and this line
                    // throws NullReferenceException, which the catch-all below logs and may show
                    // as the generic alert.
                    baseResponse.Error = new Error { Message = error.Message };

                    // A 403 is treated as an expired session only when the caller allows it;
                    // otherwise it falls through to the ordinary message branch.
                    if (response?.StatusCode == System.Net.HttpStatusCode.Forbidden && showSessionExpireAlert)
                    {
                        SessionExpired = true;
                        ExceptionRequestLog("", "ParseResponse", jsonRequest);
                        LoggerService.Info("Response:" + baseResponse.Error.Message);

                        await DialogService.ShowAlertAsync(AppResources.SessionExpired, "", AppResources.OkButtonTitle);
                        // Runs after the user dismisses the alert, so navigation resets only once
                        // the dialog closes.
                        await ReLoginNavigation(true);
                    }
                    else if (displayError && baseResponse != null && baseResponse.Error != null && !string.IsNullOrEmpty(baseResponse.Error.Message))
                    {
                        // Matching is case-insensitive; for example a message "Login failed for
                        // user" or "Bad credentials" shows the fixed Invalid Credentials alert
                        // instead of the server's text.
                        if (baseResponse.Error.Message.ToLower().Contains("login failed") || baseResponse.Error.Message.ToLower().Contains("credentials"))
                        {
                            LoggerService.Info("Response:" + baseResponse.Error.Message);
                            await DialogService.ShowAlertAsync("Invalid Credentials", "Login Failed", AppResources.OkButtonTitle);
                        }
                        else
                            await DialogService.ShowAlertAsync(baseResponse.Error.Message, "", AppResources.OkButtonTitle);
                    }
                }
            }
            catch (TimeoutException ex)
            {
                ExceptionRequestLog("Timeout", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseResponse" }, { "Exception Type", "TimeoutException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {
                ExceptionRequestLog("TaskCanceledException", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseResponse" }, { "Exception Type", "TaskCanceledException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {
                ExceptionRequestLog("HttpRequestException", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseResponse" }, { "Exception Type", "HttpRequestException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                ExceptionRequestLog("Json reader", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseResponse" }, { "Exception Type", "JsonException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {
                ExceptionRequestLog("Web", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseResponse" }, { "Exception Type", "WebException" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (Exception ex)
            {
                ExceptionRequestLog("Exception", "ParseResponse", jsonRequest);
                LoggerService.Info("ParseResponse >> Exception ******* " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> ParseResponse" } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                // displayError gates only user-facing alerts; logging and error tracking happen in
                // every handler.
                if (displayError)
                    await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            // The flag is true only on the 403 path with showSessionExpireAlert set.
            return new Tuple<BaseResponse, bool>(baseResponse, SessionExpired);
        }

        /// <summary>
        /// Resolves the navigation service at call time and reinitializes it; ParseResponse passes
        /// true after a session expiry.
        /// </summary>
        private async Task ReLoginNavigation(bool IsLogin)
        {
            var navigationService = ViewModelLocator.Resolve<INavigationService>();
            await navigationService.InitializeAsync(IsLogin);
        }

        /// <summary>
        /// Perform an HTTP PUT request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<Tuple<BaseResponse, bool>> PutAsync<TResult>(
            string uri, TResult data, string token = "", string header = "", bool displayError = true)
        {
            // Returns ParseResponse's tuple unchanged, so Item2 reports session expiry; the whole
            // tuple is null if an exception was caught.
            Tuple<BaseResponse, bool> baseResponse = null;
            try
            {
                using (var httpClient = CreateHttpClient(token))
                {
                    if (!string.IsNullOrEmpty(header))
                    {
                        AddHeaderParameter(httpClient, header);
                    }
                    string jsonRequest = JsonConvert.SerializeObject(data);
                    var content = new StringContent(JsonConvert.SerializeObject(data));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await httpClient.PutAsync(uri, content);
                    await HandleResponse(response);
                    // Uses CreateHttpClient's 120-second timeout and allows the session-expired
                    // path.
                    baseResponse = await ParseResponse<TResult>(response, displayError, true, jsonRequest);
                }
            }
            catch (TimeoutException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Timeout", "Put Async", jsonRequest);
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult>" }, { "Exception Type", "TimeoutException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("TaskCanceledException", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult>" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("HttpRequestException", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult>" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Json reader", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult>" }, { "Exception Type", "JsonException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Web", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult>" }, { "Exception Type", "WebException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (Exception ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Exception", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("Exception Put Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult>" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                if (displayError)
                    await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            // A null return means a caught exception, unlike PostSyncApiAsync, which returns a
            // tuple in that case too.
            return baseResponse;
        }

        /// <summary>
        /// Perform an HTTP PUT request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="data"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task<BaseResponse> PutAsync<TResult, TPutData>(string uri, TPutData data, string token = "", string header = "")
        {
            // Sends TPutData and reads the reply as TResult, always with server error messages and
            // session-expired handling turned on.
            BaseResponse baseResponse = null;
            try
            {
                using (var httpClient = CreateHttpClient(token))
                {
                    if (!string.IsNullOrEmpty(header))
                    {
                        AddHeaderParameter(httpClient, header);
                    }
                    string jsonRequest = JsonConvert.SerializeObject(data);
                    var content = new StringContent(JsonConvert.SerializeObject(data));
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await httpClient.PutAsync(uri, content);
                    await HandleResponse(response);
                    // displayError is fixed to true, so server error messages always reach the
                    // user here.
                    var (response1, SessionExpired) = await ParseResponse<TResult>(response, true, true, jsonRequest);
                    baseResponse = response1;
                }
            }
            catch (TimeoutException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Timeout", "Put Async", jsonRequest);
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult, TPutData>" }, { "Exception Type", "TimeoutException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (TaskCanceledException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("TaskCanceledException", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult, TPutData>" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (HttpRequestException httpEx)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("HttpRequestException", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult, TPutData>" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (JsonException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Json reader", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult, TPutData>" }, { "Exception Type", "JsonException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (WebException ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Web", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult, TPutData>" }, { "Exception Type", "WebException" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
            }
            catch (Exception ex)
            {
                string jsonRequest = JsonConvert.SerializeObject(data);
                ExceptionRequestLog("Exception", "Put Async", JsonConvert.SerializeObject(data));
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> PutAsync<TResult, TPutData>" }, { "URI", uri } }, ErrorAttachmentLog.AttachmentWithBinary(Encoding.UTF8.GetBytes(jsonRequest), ATTACHMENT_FILE_NAME, ATTACHMENT_FILE_TYPE));
                // There is no displayError option, so unmatched exceptions always show the generic
                // alert.
                await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
            return baseResponse;
        }

        /// <summary>
        /// Perform an HTTP DELETE request
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task DeleteAsync(string uri, string token = "")
        {
            // Only transport failures are handled; the response is neither parsed nor checked.
            try
            {
                using (var httpClient = CreateHttpClient(token))
                {
                    // The returned response is discarded, so a 404 or 500 reply completes normally
                    // with nothing logged or shown.
                    await httpClient.DeleteAsync(uri);
                }
            }
            catch (TimeoutException ex)
            {
                LoggerService.Info("Timeout Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> DeleteAsync" }, { "Exception Type", "TimeoutException" }, { "URI", uri } });

            }
            catch (TaskCanceledException ex)
            {
                LoggerService.Info("TaskCanceledException Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> DeleteAsync" }, { "Exception Type", "TaskCanceledException" }, { "URI", uri } });
            }
            catch (HttpRequestException httpEx)
            {
                LoggerService.Info("HttpRequestException Exception: " + httpEx.Message);
                LoggerService.ACTrackError(httpEx, new Dictionary<string, string> { { "Method", "RequestProvider >> DeleteAsync" }, { "Exception Type", "HttpRequestException" }, { "URI", uri } });
            }
            catch (JsonException ex)
            {
                LoggerService.Info("Json reader Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> DeleteAsync" }, { "Exception Type", "JsonException" }, { "URI", uri } });
            }
            catch (WebException ex)
            {
                LoggerService.Info("Web Exception: " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> DeleteAsync" }, { "Exception Type", "WebException" }, { "URI", uri } });
            }
            catch (Exception ex)
            {
                LoggerService.Info("Exception Get Async ******* " + uri + ": " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> DeleteAsync" }, { "URI", uri } });
                // Shown only for exceptions not matched by the typed handlers above.
                await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
        }

        /// <summary>
        /// Create HttpClient with token
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        private HttpClient CreateHttpClient(
            string token = "")
        {
            // Each call returns a new client that the caller must dispose; callers may raise the
            // 120-second timeout before the first request.
            var httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(120)
            };
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Advertises gzip support; any decompression is left to the response handling in
            // ParseResponse.
            httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            if (!string.IsNullOrEmpty(token))
            {
                // TryAddWithoutValidation sends the token verbatim, so callers must include any
                // scheme prefix themselves.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
            }
            return httpClient;
        }

        /// <summary>
        /// Adds one request header whose value is a new GUID, so every call gets a different value.
        /// </summary>
        private void AddHeaderParameter(HttpClient httpClient, string parameter)
        {
            if (httpClient == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(parameter))
            {
                return;
            }
            // The value is the 36-character hyphenated GUID text; an invalid header name makes Add
            // throw, which the calling method's catch handles.
            httpClient?.DefaultRequestHeaders?.Add(parameter, Convert.ToString(Guid.NewGuid()));
        }

        /// <summary>
        /// Private Method to Handle Http response
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private async Task HandleResponse(HttpResponseMessage response)
        {
            // Errors here are caught and shown but never rethrown, so parsing always continues
            // after this method.
            try
            {
                if (!response.IsSuccessStatusCode)
                {
                    // Reads and discards the error body; ParseResponse later reads it again for
                    // the message.
                    await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                Common.PrintMessage("Exception HandleResponse Async ******* " + ex.Message);
                LoggerService.ACTrackError(ex, new Dictionary<string, string> { { "Method", "RequestProvider >> HandleResponse" } });

                // Shows the generic alert regardless of the caller's displayError setting.
                await DialogService.ShowAlertAsync(AppResources.SomethingWentWrong, "", AppResources.OkButtonTitle);
            }
        }

        /// <summary>
        /// Unlike CreateHttpClient, this client sets no Accept, Authorization or timeout, so the
        /// HttpClient default timeout of 100 seconds applies.
        /// </summary>
        private HttpClient CreateHttpClientUsingGZip()
        {
            HttpClient httpClient = new HttpClient()
            {
                DefaultRequestHeaders = { AcceptEncoding = { new StringWithQualityHeaderValue("gzip") } }
            };
            return httpClient;
        }
        /// <summary>
        /// Sends a GET and, on 200, passes the response through the Decompress extension; the
        /// result stays local and nothing is returned.
        /// </summary>
        public async Task HttpRequestUsingGZip<TResult>(string uri, TResult data)
        {
            try
            {
                using (var httpClient = CreateHttpClientUsingGZip())
                {
                    HttpResponseMessage response = await httpClient.GetAsync(uri);


                    // Other statuses are ignored without logging.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var jsonResponse = response != null ? await response.Decompress() : null;
                    }
                }
            }
            catch (Exception)
            {

            }
        }



    }
}
