/*
 * Wraps every HTTP call a view model makes to a JSON web API and turns the outcome into a result
 * object instead of an exception. Each public verb method follows the same order. It logs the
 * request under the caller's member name, checks network access, writes the Authorization header
 * onto a shared HttpClient, sends with a retry policy, logs the response, and maps the reply. A
 * success body is deserialized as an envelope and its Result or items are returned. A non-success
 * reply becomes a fresh object flagged with Timeout, Code and Message, or IsConnectionError. The
 * two HttpClient instances and the serializer are built once in the constructor and shared by all
 * calls. The subclass's Token is read again on every request.
 */
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LiveMeetings.Analytics;
using BribeRa.Mobile.Helpers.Collections;
using BribeRa.Mobile.Helpers.Models;
using BribeRa.Mobile.WebServices.Models;
using Com.BribeRa.LiveMeetings.Core.Constants;
using Xamarin.Essentials;

namespace BribeRa.Mobile.WebServices.ViewModels
{
    /// <summary>
    /// Subclasses supply ApplicationName, ApplicationVersion and Token. The first two are read
    /// once, in the constructor, to obtain the clients. Token is read on every request by
    /// appendAuthHeader, so a replaced token takes effect on the next call without rebuilding the
    /// clients.
    /// </summary>
    public abstract class BaseWebServiceViewModel : ObservableObject
    {
        public delegate void UploadProgressCallback(double progress);

        private bool isLoading;

        /// <summary>
        /// IsNotLoading has no backing field, so the setter raises change notifications for both
        /// names by hand. It raises them on every assignment, even when the value does not change.
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged("IsLoading");
                OnPropertyChanged("IsNotLoading");
            }
        }

        /// <summary>
        /// Bindings learn of changes to this value only through the IsLoading setter, which also
        /// announces this name.
        /// </summary>
        public bool IsNotLoading => !IsLoading;

        public abstract string ApplicationName { get; }
        public abstract int ApplicationVersion { get; }
        /// <summary>
        /// Read through Token?.Token in appendAuthHeader. A null Token still produces an
        /// Authorization header, with the null formatted as an empty string.
        /// </summary>
        public abstract AuthToken Token { get; }
        /// <summary>
        /// Requests from PostFile go through SharedFileClient. Every other verb method sends
        /// through SharedClient. appendAuthHeader rewrites their default headers before each send.
        /// </summary>
        private HttpClient SharedClient = null;
        private HttpClient SharedFileClient = null;
        /// <summary>
        /// One serializer instance is reused by all the deserialize helpers and by the inline error
        /// parsing in the list methods.
        /// </summary>
        private JsonSerializer SharedSerializer = null;

        /// <summary>
        /// Raised synchronously by whichever request method gets a 401 carrying the timeout marker
        /// header. The result is already flagged when it fires, and the request method has not yet
        /// returned. The sender is this view model, with empty event args.
        /// </summary>
        public event EventHandler SessionTimeout;

        /// <summary>
        /// The abstract getters are called from the base constructor. C# runs the derived overrides
        /// before the derived constructor body, so they must not depend on fields that body sets.
        /// </summary>
        public BaseWebServiceViewModel()
        {
            SharedSerializer = new JsonSerializer();
            // The name and version are passed once here. Changing them later has no effect on the
            // clients already held.
            SharedClient = HttpClientProvider.GetClient(ApplicationName, ApplicationVersion);
            SharedFileClient = HttpClientProvider.GetFileClient(ApplicationName, ApplicationVersion);
        }

        /// <summary>
        /// Runs the action only when the analytics logger reports itself available. When an async
        /// lambda is passed, Invoke returns at its first await. The rest of that lambda, reading
        /// the body and logging it, continues while the request method moves on without waiting for
        /// it.
        /// </summary>
        private void Log(Action action)
        {
            if (AnalyticsHelper.LoggerAvailable() == true)
            {
                action.Invoke();
            }
        }

        /// <summary>
        /// Reads the body as a stream and lets Newtonsoft parse it directly, without building an
        /// intermediate string. An empty body yields a new default wrapper rather than null. A body
        /// that is the JSON literal null deserializes to null, which the error path in GetInt
        /// replaces.
        /// </summary>
        private async Task<WebServiceIntResponse> DeserializeWebServiceIntResponse(HttpResponseMessage response)
        {
            WebServiceIntResponse responseWrapper = null;

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                // A zero-length body cannot be parsed by the serializer, so it is mapped to a
                // default-constructed wrapper here.
                if (stream.Length == 0)
                {
                    responseWrapper = new WebServiceIntResponse();
                }
                else
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        using (JsonTextReader reader = new JsonTextReader(streamReader))
                        {
                            responseWrapper = SharedSerializer.Deserialize<WebServiceIntResponse>(reader);
                        }
                    }
                }
            }

            return responseWrapper;
        }

        /// <summary>
        /// Parses the whole envelope, including Code, Message and Result. The T : WebServiceError
        /// constraint lets callers copy Code and Message onto a fresh T when the request failed.
        /// </summary>
        private async Task<WebServiceResponse<T>> DeserializeWebServiceResponse<T>(HttpResponseMessage response) where T : WebServiceError
        {
            WebServiceResponse<T> responseWrapper = null;

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                if (stream.Length == 0)
                {
                    responseWrapper = new WebServiceResponse<T>();
                }
                else
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        using (JsonTextReader reader = new JsonTextReader(streamReader))
                        {
                            responseWrapper = SharedSerializer.Deserialize<WebServiceResponse<T>>(reader);
                        }
                    }
                }
            }

            return responseWrapper;
        }

        /// <summary>
        /// The server sends the same envelope shape with a JSON array as Result. Only that array is
        /// kept, copied into an ObservableRangeCollection on Items. The envelope's Code and Message
        /// are not carried onto the ListResponse on this success path.
        /// </summary>
        private async Task<ListResponse<T>> DeserializeListResponse<T>(HttpResponseMessage response)
        {
            ListResponse<T> responseWrapper = new ListResponse<T>();

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                // On an empty body the returned ListResponse keeps whatever Items its constructor
                // gives.
                if (stream.Length == 0)
                {
                    responseWrapper = new ListResponse<T>();
                }
                else
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        using (JsonTextReader reader = new JsonTextReader(streamReader))
                        {
                            //Using JSON list to generate a List<T>
                            responseWrapper.Items = new ObservableRangeCollection<T>(SharedSerializer.Deserialize<WebServiceResponse<List<T>>>(reader).Result);
                        }
                    }
                }
            }

            return responseWrapper;
        }

        /// <summary>
        /// The caller parameter is filled by the compiler with the calling member's name. It
        /// becomes the log event name and the prefix for the Completed, Exception and
        /// ConnectionError events. The method returns the T itself, not the envelope, so all status
        /// is read from the returned object's WebServiceError members.
        /// </summary>
        public virtual async Task<T> Get<T>(string url, [CallerMemberName] string caller = null) where T : Models.WebServiceError, new()
        {
            var responseWrapper = new WebServiceResponse<T>();

            // Request logging goes through Log, so nothing is built or sent when the logger is
            // unavailable.
            Log(() =>
            {
                AnalyticsHelper.JustLog(caller, new Dictionary<string, string>
                {
                    { "URL", url }
                });
            });

            // Only NetworkAccess.Internet counts as online. Unknown, None, Local and
            // ConstrainedInternet all take the connection-error branch without any request being
            // attempted.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    // The header goes onto the client's default headers before sending, so the
                    // same value also covers every retry of this request.
                    appendAuthHeader(SharedClient);

                    // Only WebException triggers a retry. There are up to 5 retries after the
                    // first attempt, with waits of 2^n seconds: 2, 4, 8, 16 and 32, which is 62
                    // seconds of waiting over six attempts. Non-success status codes return
                    // normally and are never retried. Any other exception skips the retries and
                    // lands in the catch below.
                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    // The policy hands back the response from the first attempt that does not
                    // throw. If the sixth attempt also throws WebException, that exception reaches
                    // the catch.
                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        return await SharedClient.GetAsync(url);
                    });

                    // The response body is read as a string only for logging. The deserializer
                    // below reads it again as a stream.
                    Log(async () =>
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent }
                        });
                    });

                    // On success the server's envelope is returned as parsed, and its Result goes
                    // back to the caller as the body supplied it.
                    if (response.IsSuccessStatusCode == true)
                    {
                        responseWrapper = await DeserializeWebServiceResponse<T>(response);
                    }
                    else
                    {
                        // A session timeout gets a fresh T with only Timeout set. Code and Message
                        // stay at their defaults and the body is not read.
                        if (this.checkForTimeout(response))
                        {
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            // Other failures still parse the body, to recover the server's own
                            // Code and Message.
                            responseWrapper = await DeserializeWebServiceResponse<T>(response);

                            // Reached when the body was the JSON literal null.
                            if (responseWrapper == null)
                            {
                                responseWrapper = new WebServiceResponse<T>();
                            }

                            // The code comes from the body, not the HTTP status. A 404 with an
                            // empty body has a null Message, so it ends up as Code 500. A 400
                            // whose body carries Code 400 and a non-blank Message keeps 400. A
                            // body with a code but a blank message is also forced to 500.
                            if (string.IsNullOrWhiteSpace(responseWrapper.Message))
                            {
                                responseWrapper.Code = 500;
                            }

                            // Create object of type T and fill default properties
                            responseWrapper.Result = new T();
                            // The returned T is always a new object on this path, so any Result
                            // data in an error body is dropped and only Code and Message survive.
                            responseWrapper.Result.Code = responseWrapper.Code;
                            responseWrapper.Result.Message = responseWrapper.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    // Covers exceptions from sending, retries that are used up, and
                    // deserialization. The T carries Code 500 with no Message, which callers
                    // cannot tell apart from a server error whose body had no message.
                    AnalyticsHelper.Report(caller + "Exception", err);

                    responseWrapper.Result = new T();
                    responseWrapper.Result.Code = 500;
                }
            }
            else
            {
                // No request was made. The returned T has only IsConnectionError set, and Code
                // stays at its default.
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.Result = new T();
                responseWrapper.Result.IsConnectionError = true;
            }

            // In every failure branch this is a freshly built T. On success it is whatever the
            // envelope's Result held.
            return responseWrapper.Result;
        }

        /// <summary>
        /// Returns the whole wrapper, because an int cannot carry error flags. Result is 0 on every
        /// failure branch, so callers must check the members of Error to tell a real zero from a
        /// failure.
        /// </summary>
        public virtual async Task<WebServiceIntResponse> GetInt(string url, [CallerMemberName] string caller = null)
        {
            WebServiceIntResponse responseWrapper = new WebServiceIntResponse();

            Log(() =>
            {
                AnalyticsHelper.JustLog(caller, new Dictionary<string, string>
                {
                    { "URL", url }
                });
            });

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        return await SharedClient.GetAsync(url);
                    });
                    
                    Log(async () =>
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent }
                        });
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        // Unlike the generic methods, the parsed wrapper is returned whole, so the
                        // caller sees the server's Code and Message on the wrapper as well.
                        responseWrapper = await DeserializeWebServiceIntResponse(response);
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            // This branch writes into the Error object the wrapper already holds.
                            // Nothing on this path creates Error.
                            responseWrapper.Result = 0;
                            responseWrapper.Error.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            // An empty error body yields a new WebServiceIntResponse. Its blank
                            // Message forces Code to 500 below.
                            responseWrapper = await DeserializeWebServiceIntResponse(response);

                            if (responseWrapper == null)
                            {
                                responseWrapper = new WebServiceIntResponse();
                            }

                            if (string.IsNullOrWhiteSpace(responseWrapper.Message))
                            {
                                responseWrapper.Code = 500;
                            }

                            // Create object of type int and fill default properties
                            responseWrapper.Result = 0;
                            // The envelope-level Code and Message are mirrored onto Error, so
                            // callers can read them in the same place as the Timeout and
                            // IsConnectionError flags.
                            responseWrapper.Error.Code = responseWrapper.Code;
                            responseWrapper.Error.Message = responseWrapper.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    // Result is set back to 0 because the exception may have happened after a
                    // successful parse had filled it.
                    responseWrapper.Result = 0;
                    responseWrapper.Error.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.Result = 0;
                responseWrapper.Error.IsConnectionError = true;
            }

            return responseWrapper;
        }

        /// <summary>
        /// The list variant returns the ListResponse itself. Timeout, Code, Message and
        /// IsConnectionError sit on the wrapper, and the data is on Items.
        /// </summary>
        public virtual async Task<ListResponse<T>> GetList<T>(string url, [CallerMemberName] string caller = null)
        {
            ListResponse<T> responseWrapper = new ListResponse<T>();

            Log(() =>
            {
                AnalyticsHelper.JustLog(caller, new Dictionary<string, string>
                {
                    { "URL", url }
                });
            });

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        return await SharedClient.GetAsync(url);
                    });
                    
                    // Unlike the other methods, the body is read and logged inline and awaited,
                    // without the Log check. The log entry is written before parsing starts.
                    // GetAsync buffers the content by default, so the stream read afterwards still
                    // sees the full body.
                    var jsonContent = await response.Content.ReadAsStringAsync();
                    AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                    {
                        { "StatusCode", response.StatusCode.ToString() },
                        { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                        { "Response", jsonContent }
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        responseWrapper = await DeserializeListResponse<T>(response);

                        // Logs how many items came back, read from the collection
                        // DeserializeListResponse just built.
                        Log(() =>
                        {
                            AnalyticsHelper.JustLog(caller + "Count", new Dictionary<string, string>
                            {
                                { "Count", responseWrapper.Items.Count.ToString() ?? "" }
                            });
                        });
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            // The flag goes on the ListResponse itself, because there is no
                            // per-item object to carry it. Items keeps its constructor value.
                            responseWrapper.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            // The error body is parsed here rather than through
                            // DeserializeListResponse, because that helper keeps only the items
                            // and would lose Code and Message.
                            WebServiceResponse<List<T>> errorResult = null;
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                // On an empty body the wrapper is replaced and errorResult stays
                                // null. It becomes a new envelope below, and its blank Message
                                // forces Code 500. For example, a 500 reply with no body returns
                                // Code 500 with a null Message.
                                if (stream.Length == 0)
                                {
                                    responseWrapper = new ListResponse<T>();
                                }
                                else
                                {
                                    using (StreamReader streamReader = new StreamReader(stream))
                                    {
                                        using (JsonTextReader reader = new JsonTextReader(streamReader))
                                        {
                                            errorResult = SharedSerializer.Deserialize<WebServiceResponse<List<T>>>(reader);
                                        }
                                    }
                                }
                            }

                            if (errorResult == null)
                            {
                                errorResult = new WebServiceResponse<List<T>>();
                            }

                            if (string.IsNullOrWhiteSpace(errorResult.Message))
                            {
                                errorResult.Code = 500;
                            }

                            // Only the status fields are copied. Any Result array in an error body
                            // is discarded.
                            responseWrapper.Code = errorResult.Code;
                            responseWrapper.Message = errorResult.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    // Sets 500 on whichever wrapper is current. If the exception came after a
                    // successful parse, the parsed Items stay in place alongside the error code.
                    responseWrapper.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.IsConnectionError = true;
            }

            return responseWrapper;
        }

        /// <summary>
        /// Sends args as an application/x-www-form-urlencoded body. Status mapping matches Get.
        /// </summary>
        public virtual async Task<T> Post<T>(string url, KeyValuePair<string, string>[] args, [CallerMemberName] string caller = null) where T : Models.WebServiceError, new()
        {
            WebServiceResponse<T> responseWrapper = new WebServiceResponse<T>();

            Log(() =>
            {
                // The keys in args must be distinct and must not be "URL". Dictionary.Add throws
                // on a repeated key, and that exception reaches the caller, because this logging
                // runs before the try block.
                Dictionary<string, string> log = new Dictionary<string, string>();
                log.Add("URL", url);
                foreach (var arg in args)
                {
                    // string.Equals with two strings compares ordinally and is case-sensitive.
                    // Only a key spelled exactly "password" is left out of the log; "Password"
                    // would be logged.
                    if (string.Equals("password", arg.Key) == false)
                    {
                        log.Add(arg.Key, arg.Value);
                    }
                }
                AnalyticsHelper.JustLog(caller, log);
            });

            // Built before the try block, so an exception here, for example from null args,
            // reaches the caller instead of becoming a Code 500 result.
            FormUrlEncodedContent formArgs = new FormUrlEncodedContent(args);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        // Every retry posts the same content instance built above.
                        return await SharedClient.PostAsync(url, formArgs);
                    });

                    Log(async () =>
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent }
                        });
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        // A successful body whose Result is missing comes back to the caller as
                        // is. Put and Delete substitute a new T in that case, and this method does
                        // not.
                        responseWrapper = await DeserializeWebServiceResponse<T>(response);
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            responseWrapper = await DeserializeWebServiceResponse<T>(response);

                            if (responseWrapper == null)
                            {
                                responseWrapper = new WebServiceResponse<T>();
                            }

                            if (string.IsNullOrWhiteSpace(responseWrapper.Message))
                            {
                                responseWrapper.Code = 500;
                            }

                            // Create object of type T and fill default properties
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Code = responseWrapper.Code;
                            responseWrapper.Result.Message = responseWrapper.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    responseWrapper.Result = new T();
                    responseWrapper.Result.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.Result = new T();
                responseWrapper.Result.IsConnectionError = true;
            }

            return responseWrapper.Result;
        }

        /// <summary>
        /// Sends the file as a part named "file", together with any args as extra string parts,
        /// through the separate file client. Unlike Post, args may be null here. When present,
        /// every pair is logged without filtering, and the key rules of the Dictionary still apply.
        /// </summary>
        public virtual async Task<T> PostFile<T>(string url, string fileName, Stream fileStream, string fileContentType, KeyValuePair<string, string>[] args, [CallerMemberName] string caller = null) where T : Models.WebServiceError, new()
        {
            WebServiceResponse<T> responseWrapper = new WebServiceResponse<T>();

            Log(() =>
            {
                Dictionary<string, string> log = new Dictionary<string, string>();
                log.Add("URL", url);
                log.Add("fileName", fileName);
                log.Add("fileType", fileContentType);
                if (args != null)
                {
                    foreach (var arg in args)
                    {
                        log.Add(arg.Key, arg.Value);
                    }
                }
                AnalyticsHelper.JustLog(caller, log);
            });

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    // The auth header is written onto the file client, since this request does not
                    // go through SharedClient.
                    appendAuthHeader(SharedFileClient);

                    // A new GUID makes the boundary unique per request. The boundary is 24
                    // characters of prefix plus 36 of GUID, 60 in all, within the 70-character
                    // limit that MIME places on boundaries.
                    using (MultipartFormDataContent uploadContent = new MultipartFormDataContent("------MobileFormBoundary" + Guid.NewGuid().ToString()))
                    {
                        // Disposing the StreamContent at the end of this block also disposes
                        // fileStream, so the caller's stream is closed after the call returns.
                        using (StreamContent streamContent = new StreamContent(fileStream))
                        {
                            // Headers.Add validates the value, so a malformed content type throws
                            // here, inside the try, and the call returns Code 500.
                            streamContent.Headers.Add("Content-Type", fileContentType);
                            uploadContent.Add(streamContent, "file", fileName);
                            if (args != null)
                            {
                                foreach (var arg in args)
                                {
                                    // Each arg becomes its own form part named by its key.
                                    // StringContent defaults to text/plain in UTF-8.
                                    uploadContent.Add(new StringContent(arg.Value), arg.Key);
                                }
                            }

                            var retryPolicy = Policy.Handle<System.Net.WebException>()
                                .WaitAndRetryAsync(
                                   retryCount: 5,
                                   sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                            var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                            {
                                // Retries post the same multipart content and the same underlying
                                // file stream.
                                return await SharedFileClient.PostAsync(url, uploadContent);
                            });

                            Log(async () =>
                            {
                                var jsonContent = await response.Content.ReadAsStringAsync();
                                AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                                {
                                    { "StatusCode", response.StatusCode.ToString() },
                                    { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                                    { "Response", jsonContent }
                                });
                            });
                            // From here the status mapping matches Post. The response is mapped
                            // inside the using blocks, before the file content is disposed.
                            if (response.IsSuccessStatusCode == true)
                            {
                                responseWrapper = await DeserializeWebServiceResponse<T>(response);
                            }
                            else
                            {
                                if (this.checkForTimeout(response))
                                {
                                    responseWrapper.Result = new T();
                                    responseWrapper.Result.Timeout = true;
                                    SessionTimeout?.Invoke(this, new EventArgs());
                                }
                                else
                                {
                                    responseWrapper = await DeserializeWebServiceResponse<T>(response);

                                    if (responseWrapper == null)
                                    {
                                        responseWrapper = new WebServiceResponse<T>();
                                    }

                                    if (string.IsNullOrWhiteSpace(responseWrapper.Message))
                                    {
                                        responseWrapper.Code = 500;
                                    }

                                    // Create object of type T and fill default properties
                                    responseWrapper.Result = new T();
                                    responseWrapper.Result.Code = responseWrapper.Code;
                                    responseWrapper.Result.Message = responseWrapper.Message;
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    responseWrapper.Result = new T();
                    responseWrapper.Result.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.Result = new T();
                responseWrapper.Result.IsConnectionError = true;
            }

            return responseWrapper.Result;
        }

        /// <summary>
        /// Sends contentArg serialized as a JSON body. ToJsonContent is called twice, once for the
        /// log and once for the request, so it should return the same text both times.
        /// </summary>
        public virtual async Task<T> PostJson<T>(string url, IJsonWebServiceContent contentArg, [CallerMemberName] string caller = null) where T : Models.WebServiceError, new()
        {
            WebServiceResponse<T> responseWrapper = new WebServiceResponse<T>();

            Log(() =>
            {
                // Request logging here is unfiltered: the full JSON body goes to the log whenever
                // the logger is available.
                AnalyticsHelper.JustLog(caller, new Dictionary<string, string>
                {
                    { "URL", url },
                    { "Content", contentArg.ToJsonContent() }
                });
            });

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    // Built inside the try, so an exception from ToJsonContent at this point
                    // becomes a Code 500 result. The body is sent as application/json in UTF-8.
                    var jsonContent = new StringContent(contentArg.ToJsonContent(), System.Text.Encoding.UTF8, "application/json");
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        // Each retry re-sends the same StringContent instance.
                        return await SharedClient.PostAsync(url, jsonContent);
                    });

                    Log(async () =>
                    {
                        var jsonContent2 = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent2 }
                        });
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        // As in PostJson's siblings, a success body without a Result returns that
                        // missing Result unchanged.
                        responseWrapper = await DeserializeWebServiceResponse<T>(response);
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            responseWrapper = await DeserializeWebServiceResponse<T>(response);

                            if (responseWrapper == null)
                            {
                                responseWrapper = new WebServiceResponse<T>();
                            }

                            if (string.IsNullOrWhiteSpace(responseWrapper.Message))
                            {
                                responseWrapper.Code = 500;
                            }

                            // Create object of type T and fill default properties
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Code = responseWrapper.Code;
                            responseWrapper.Result.Message = responseWrapper.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    responseWrapper.Result = new T();
                    responseWrapper.Result.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.Result = new T();
                responseWrapper.Result.IsConnectionError = true;
            }

            return responseWrapper.Result;
        }

        /// <summary>
        /// The list counterpart of Post: form-encoded args in, ListResponse out. The password
        /// filtering and duplicate-key rule of Post apply to its logging. Unlike GetList, the
        /// response is logged through Log and the item count is not logged.
        /// </summary>
        public virtual async Task<ListResponse<T>> PostList<T>(string url, KeyValuePair<string, string>[] args, [CallerMemberName] string caller = null)
        {
            ListResponse<T> responseWrapper = new ListResponse<T>();

            Log(() =>
            {
                Dictionary<string, string> log = new Dictionary<string, string>();
                log.Add("URL", url);
                foreach (var arg in args)
                {
                    if (string.Equals("password", arg.Key) == false)
                    {
                        log.Add(arg.Key, arg.Value);
                    }
                }
                AnalyticsHelper.JustLog(caller, log);
            });

            // Built before the try, as in Post, so failures here surface to the caller.
            FormUrlEncodedContent formArgs = new FormUrlEncodedContent(args);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        return await SharedClient.PostAsync(url, formArgs);
                    });

                    Log(async () =>
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent }
                        });
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        // The success path keeps only the array items. The envelope's Code and
                        // Message are not copied.
                        responseWrapper = await DeserializeListResponse<T>(response);
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            responseWrapper.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            WebServiceResponse<List<T>> errorResult = null;
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                // An empty error body leaves errorResult null, so the request ends
                                // with Code 500 and no Message.
                                if (stream.Length == 0)
                                {
                                    responseWrapper = new ListResponse<T>();
                                }
                                else
                                {
                                    using (StreamReader streamReader = new StreamReader(stream))
                                    {
                                        using (JsonTextReader reader = new JsonTextReader(streamReader))
                                        {
                                            errorResult = SharedSerializer.Deserialize<WebServiceResponse<List<T>>>(reader);
                                        }
                                    }
                                }
                            }

                            if (errorResult == null)
                            {
                                errorResult = new WebServiceResponse<List<T>>();
                            }

                            if (string.IsNullOrWhiteSpace(errorResult.Message))
                            {
                                errorResult.Code = 500;
                            }

                            responseWrapper.Code = errorResult.Code;
                            responseWrapper.Message = errorResult.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    // Status code 500 marks the wrapper. Message stays whatever it held before the
                    // exception.
                    responseWrapper.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.IsConnectionError = true;
            }

            return responseWrapper;
        }

        /// <summary>
        /// Form-encoded PUT with the same logging rules as Post. Unlike Post, a successful body
        /// with no Result still yields a non-null T, so callers can read its flags without a null
        /// check.
        /// </summary>
        public virtual async Task<T> Put<T>(string url, KeyValuePair<string, string>[] args, [CallerMemberName] string caller = null) where T : Models.WebServiceError, new()
        {
            WebServiceResponse<T> responseWrapper = new WebServiceResponse<T>();

            Log(() =>
            {
                Dictionary<string, string> log = new Dictionary<string, string>();
                log.Add("URL", url);
                foreach (var arg in args)
                {
                    if (string.Equals("password", arg.Key) == false)
                    {
                        log.Add(arg.Key, arg.Value);
                    }
                }
                AnalyticsHelper.JustLog(caller, log);
            });

            FormUrlEncodedContent formArgs = new FormUrlEncodedContent(args);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        return await SharedClient.PutAsync(url, formArgs);
                    });

                    Log(async () =>
                    {
                        var jsonContent = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent }
                        });
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        responseWrapper = await DeserializeWebServiceResponse<T>(response);
                        // Also covers an empty success body, whose default envelope carries no
                        // Result.
                        if (responseWrapper.Result == null)
                        {
                            responseWrapper.Result = new T();
                        }
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            // The error mapping is unchanged from Get. The 500 default applies
                            // when the body has no Message.
                            responseWrapper = await DeserializeWebServiceResponse<T>(response);

                            if (responseWrapper == null)
                            {
                                responseWrapper = new WebServiceResponse<T>();
                            }

                            if (string.IsNullOrWhiteSpace(responseWrapper.Message))
                            {
                                responseWrapper.Code = 500;
                            }

                            // Create object of type T and fill default properties
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Code = responseWrapper.Code;
                            responseWrapper.Result.Message = responseWrapper.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    responseWrapper.Result = new T();
                    responseWrapper.Result.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.Result = new T();
                responseWrapper.Result.IsConnectionError = true;
            }

            return responseWrapper.Result;
        }

        /// <summary>
        /// JSON-bodied PUT. Unlike Put, a success body without a Result is returned as is, with no
        /// fresh T substituted.
        /// </summary>
        public virtual async Task<T> PutJson<T>(string url, IJsonWebServiceContent contentArg, [CallerMemberName] string caller = null) where T : Models.WebServiceError, new()
        {
            WebServiceResponse<T> responseWrapper = new WebServiceResponse<T>();

            Log(() =>
            {
                AnalyticsHelper.JustLog(caller, new Dictionary<string, string>
                {
                    { "URL", url },
                    { "Content", contentArg.ToJsonContent() }
                });
            });

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    // Built inside the try, as in PostJson, so serialization failures at this
                    // point become Code 500.
                    var jsonContent = new StringContent(contentArg.ToJsonContent(), System.Text.Encoding.UTF8, "application/json");
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        return await SharedClient.PutAsync(url, jsonContent);
                    });

                    Log(async () =>
                    {
                        var jsonContent2 = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent2 }
                        });
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        // Returns the envelope's Result directly. An empty 2xx body therefore
                        // gives whatever Result a default envelope holds.
                        responseWrapper = await DeserializeWebServiceResponse<T>(response);
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            responseWrapper = await DeserializeWebServiceResponse<T>(response);

                            if (responseWrapper == null)
                            {
                                responseWrapper = new WebServiceResponse<T>();
                            }

                            if (string.IsNullOrWhiteSpace(responseWrapper.Message))
                            {
                                responseWrapper.Code = 500;
                            }

                            // Create object of type T and fill default properties
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Code = responseWrapper.Code;
                            responseWrapper.Result.Message = responseWrapper.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    responseWrapper.Result = new T();
                    responseWrapper.Result.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.Result = new T();
                responseWrapper.Result.IsConnectionError = true;
            }

            return responseWrapper.Result;
        }

        /// <summary>
        /// JSON-bodied PUT that expects a list back. It maps errors onto the ListResponse exactly
        /// as GetList does.
        /// </summary>
        public virtual async Task<ListResponse<T>> PutJsonList<T>(string url, IJsonWebServiceContent contentArg, [CallerMemberName] string caller = null)
        {
            ListResponse<T> responseWrapper = new ListResponse<T>();

            Log(() =>
            {
                Dictionary<string, string> log = new Dictionary<string, string>();
                log.Add("URL", url);
                // The full JSON body goes into the log entry. ToJsonContent runs again below for
                // the request itself.
                log.Add("Content", contentArg.ToJsonContent());
                AnalyticsHelper.JustLog(caller, log);
            });

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    var jsonContent = new StringContent(contentArg.ToJsonContent(), System.Text.Encoding.UTF8, "application/json");
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        return await SharedClient.PutAsync(url, jsonContent);
                    });

                    Log(async () =>
                    {
                        var jsonContent2 = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent2 }
                        });
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        // Success keeps only the parsed items on Items.
                        responseWrapper = await DeserializeListResponse<T>(response);
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            responseWrapper.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            WebServiceResponse<List<T>> errorResult = null;
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                // Empty error body: errorResult stays null and the result ends up
                                // with Code 500.
                                if (stream.Length == 0)
                                {
                                    responseWrapper = new ListResponse<T>();
                                }
                                else
                                {
                                    using (StreamReader streamReader = new StreamReader(stream))
                                    {
                                        using (JsonTextReader reader = new JsonTextReader(streamReader))
                                        {
                                            errorResult = SharedSerializer.Deserialize<WebServiceResponse<List<T>>>(reader);
                                        }
                                    }
                                }
                            }

                            if (errorResult == null)
                            {
                                errorResult = new WebServiceResponse<List<T>>();
                            }

                            if (string.IsNullOrWhiteSpace(errorResult.Message))
                            {
                                errorResult.Code = 500;
                            }

                            responseWrapper.Code = errorResult.Code;
                            responseWrapper.Message = errorResult.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    // Code 500 on the current wrapper. IsConnectionError and Timeout stay false.
                    responseWrapper.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.IsConnectionError = true;
            }

            return responseWrapper;
        }

        /// <summary>
        /// Sends a DELETE with no body. Like Put, it guarantees a non-null T on success, so an
        /// empty 2xx reply still returns an object whose Code and flags are at their defaults.
        /// </summary>
        public virtual async Task<T> Delete<T>(string url, [CallerMemberName] string caller = null) where T : Models.WebServiceError, new()
        {
            WebServiceResponse<T> responseWrapper = new WebServiceResponse<T>();

            // This request log is written directly rather than through Log, so it skips the
            // LoggerAvailable check that the other methods apply.
            var requestArgs = new Dictionary<string, string>
            {
                { "URL", url }
            };
            AnalyticsHelper.JustLog(caller, requestArgs);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Make API call
                try
                {
                    appendAuthHeader(SharedClient);

                    var retryPolicy = Policy.Handle<System.Net.WebException>()
                        .WaitAndRetryAsync(
                           retryCount: 5,
                           sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));

                    var response = await retryPolicy.ExecuteAsync<HttpResponseMessage>(async () =>
                    {
                        return await SharedClient.DeleteAsync(url);
                    });

                    Log(async () =>
                    {
                        var jsonContent2 = await response.Content.ReadAsStringAsync();
                        AnalyticsHelper.JustLog(caller + "Completed", new Dictionary<string, string>
                        {
                            { "StatusCode", response.StatusCode.ToString() },
                            { "RequestMessage", response.RequestMessage == null ? null : $"{response.RequestMessage.Method} {response.RequestMessage.RequestUri}" },
                            { "Response", jsonContent2 }
                        });
                    });

                    if (response.IsSuccessStatusCode == true)
                    {
                        responseWrapper = await DeserializeWebServiceResponse<T>(response);
                        // DELETE replies often have an empty body. The default envelope then has
                        // no Result, and a new T stands in.
                        if (responseWrapper.Result == null)
                        {
                            responseWrapper.Result = new T();
                        }
                    }
                    else
                    {
                        if (this.checkForTimeout(response))
                        {
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Timeout = true;
                            SessionTimeout?.Invoke(this, new EventArgs());
                        }
                        else
                        {
                            // The error mapping is the same as in Get: the server's Code and
                            // Message are kept, and 500 is used when Message is blank.
                            responseWrapper = await DeserializeWebServiceResponse<T>(response);

                            if (responseWrapper == null)
                            {
                                responseWrapper = new WebServiceResponse<T>();
                            }

                            if (string.IsNullOrWhiteSpace(responseWrapper.Message))
                            {
                                responseWrapper.Code = 500;
                            }

                            // Create object of type T and fill default properties
                            responseWrapper.Result = new T();
                            responseWrapper.Result.Code = responseWrapper.Code;
                            responseWrapper.Result.Message = responseWrapper.Message;
                        }
                    }
                }
                catch (Exception err)
                {
                    AnalyticsHelper.Report(caller + "Exception", err);

                    responseWrapper.Result = new T();
                    responseWrapper.Result.Code = 500;
                }
            }
            else
            {
                AnalyticsHelper.JustLog(caller + "ConnectionError");

                responseWrapper.Result = new T();
                responseWrapper.Result.IsConnectionError = true;
            }

            return responseWrapper.Result;
        }

        /// <summary>
        /// Only a 401 that carries the marker header, with a first value exactly equal to the
        /// marker value, counts as a session timeout. A plain 401 returns false and goes through
        /// the ordinary error mapping, taking its Code from the body or 500.
        /// </summary>
        private bool checkForTimeout(HttpResponseMessage response)
        {
            if (System.Net.HttpStatusCode.Unauthorized.Equals(response.StatusCode))
            {
                if (response.Headers.Contains(HttpHeaders.TimeoutUnauthorizedKey))
                {
                    // The comparison is ordinal and case-sensitive, and it looks only at the
                    // header's first value.
                    if (string.Equals(response.Headers.GetValues(HttpHeaders.TimeoutUnauthorizedKey).First(), HttpHeaders.TimeoutUnauthorizedValue))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Called before every send on the client that will carry the request, so each call uses
        /// the current Token.
        /// </summary>
        private void appendAuthHeader(HttpClient client)
        {
            // HttpHeaders here is the imported constants class, not the framework type. The key is
            // removed first because Add appends to any values already present, which would
            // otherwise stack one header value per request.
            client.DefaultRequestHeaders.Remove(HttpHeaders.AuthorizationHeaderKey);
            // The token is substituted into the configured format string. A null Token or null
            // token string formats as empty, and the header is still sent.
            client.DefaultRequestHeaders.Add(HttpHeaders.AuthorizationHeaderKey, string.Format(HttpHeaders.AuthorizationHeaderValue, Token?.Token));
        }
    }
}
