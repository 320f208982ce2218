/*
 * Gives an HTTP client for one model type T, mapping add, get, update and remove operations to
 * JSON requests against a server. Each public operation builds a URL of the form
 * BaseUrl/session/AppUrl/action, where BaseUrl comes from the connection string at construction
 * and AppUrl from the subclass, then hands it to one of the DoHttp helpers. The helpers open a new
 * HttpClient per call, send JSON or multipart content, and treat only status 200 as success.
 * Filters reach the server either as a caller-built SQL Expression or as a LINQ lambda serialized
 * through Converter and tagged with ExpressionType. Exceptions inside these methods are caught and
 * become null, default or false.
 */
using com.galnotia.sw.client.proxy.standard.data;
using com.galnotia.sw.client.proxy.standard.system;
using com.galnotia.sw.core.system.linq.expressions.expression;
using com.galnotia.sw.model;
using com.galnotia.sw.model.core.data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace com.galnotia.sw.client.proxy.standard
{
    /// <summary>
    /// T must derive from BaseClass and have a parameterless constructor; a subclass supplies only
    /// its constructor and AppUrl, and may override any of the virtual operations.
    /// </summary>
    public abstract class BaseProxy<T> : IBaseProxy<T> where T : BaseClass, new()
    {
        #region Fields
        /// <summary>
        /// Content type set on every JSON body; it replaces the text/plain default that
        /// StringContent assigns, so no charset parameter is sent, though the body itself stays
        /// UTF-8 encoded.
        /// </summary>
        public const String MEDIA_TYPE_HEADER_JSON = "application/json";
        /// <summary>
        /// Format "D" writes a Guid as 32 hex digits in hyphenated 8-4-4-4-12 groups without
        /// braces, the form used for the session and id path segments.
        /// </summary>
        public const String STRING_GUID_FORMAT = "D";

        /// <summary>
        /// Root of every request URL; it stays String.Empty if the constructor's parsing step
        /// throws.
        /// </summary>
        protected String BaseUrl = String.Empty;
        #endregion

        #region Constructors
        protected BaseProxy(String ConnectionString)
        {
            try
            {
                // Blocks until the global cache load finishes; the Boolean it returns is not
                // inspected, and InitAsync catches its own errors, so a failed load does not stop
                // construction.
                CacheGlobal.InitAsync().Wait();

                // Takes the value ConnectionStringParser gives for the key "server"; any exception
                // here is caught and ignored, leaving BaseUrl empty.
                BaseUrl = ConnectionStringParser.GetValue(ConnectionString, "server");
            }
            catch (Exception) { }
            finally { }
        }
        #endregion


        #region Properties

        /// <summary>
        /// Route segment placed between the session id and the action, for example
        /// "sw/local/morpheus/directory" in the Directory proxy.
        /// </summary>
        public abstract String AppUrl { get; }        
        #endregion


        /// <summary>
        /// Sends a GET and deserializes the body into TE. Only status 200 is read, so 201, 204 or
        /// any error status yields default, as does a network or JSON failure; default is null for
        /// reference types such as IList&lt;T&gt;.
        /// </summary>
        public async Task<TE> DoHttpGetAsync<TE>(String Url)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    var Result = await HttpClient.GetAsync(Url);
                    if (Result.StatusCode != HttpStatusCode.OK)
                        return default;

                    var stringResult = await Result.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<TE>(stringResult);
                }
            }
            catch (Exception) { return default; }
            finally { }
        }

        /// <summary>
        /// Posts Data and reports only whether the server answered 200; the response body is never
        /// read.
        /// </summary>
        public async Task<Boolean> DoHttpPostBooleanAsync(String Url, Object Data)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    // A null Data, as passed by RemoveByIdAsync and RemoveAllAsync or by a null
                    // entity, posts with no content at all rather than a JSON null.
                    if (Data == null)
                    {
                        var Result = await HttpClient.PostAsync(Url, null);

                        return Result.StatusCode == HttpStatusCode.OK;
                    }

                    // Data is serialized with Newtonsoft's default settings, so an IEnumerable<T>
                    // becomes a JSON array and a single entity a JSON object.
                    var StringEntity = JsonConvert.SerializeObject(Data);
                    using (var StringContent = new StringContent(StringEntity))
                    {
                        StringContent.Headers.ContentType = new MediaTypeHeaderValue(MEDIA_TYPE_HEADER_JSON);

                        var Result = await HttpClient.PostAsync(Url, StringContent);

                        return Result.StatusCode == HttpStatusCode.OK;
                    }
                }
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// Data is taken as JSON text already and sent verbatim without serialization; the response
        /// is handled as in the GET helper.
        /// </summary>
        public async Task<TE> DoHttpPostSimpleAsync<TE>(String Url, String Data)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    if (Data == null)
                    {
                        // As in the GET helper, any status other than 200 returns default before
                        // the body is read.
                        var Result = await HttpClient.PostAsync(Url, null);

                        if (Result.StatusCode != HttpStatusCode.OK)
                            return default;

                        var ResultContent = await Result.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }

                    // StringContent encodes the string as UTF-8 before its content type is
                    // overwritten below.
                    using (var StringContent = new StringContent(Data))
                    {
                        StringContent.Headers.ContentType = new MediaTypeHeaderValue(MEDIA_TYPE_HEADER_JSON);

                        var Result = await HttpClient.PostAsync(Url, StringContent);

                        if (Result.StatusCode != HttpStatusCode.OK)
                            return default;

                        var ResultContent = await Result.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }
                }
            }
            catch (Exception) { return default; }
            finally { }
        }

        /// <summary>
        /// Serializes Data to JSON, posts it and deserializes a 200 response into TE; every query
        /// overload in this class goes through this helper.
        /// </summary>
        public async Task<TE> DoHttpPostGenericAsync<TE>(String Url, Object Data)
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    if (Data == null)
                    {
                        var Result = await HttpClient.PostAsync(Url, null);

                        if (Result.StatusCode != HttpStatusCode.OK)
                            return default;

                        var ResultContent = await Result.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }

                    var StringEntity = JsonConvert.SerializeObject(Data);
                    using (var StringContent = new StringContent(StringEntity))
                    {
                        StringContent.Headers.ContentType = new MediaTypeHeaderValue(MEDIA_TYPE_HEADER_JSON);

                        var Result = await HttpClient.PostAsync(Url, StringContent);

                        if (Result.StatusCode != HttpStatusCode.OK)
                            return default;

                        var ResultContent = await Result.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }
                }
            }
            catch (Exception) { return default; }
            finally { }
        }

        /// <summary>
        /// Uploads one file as multipart/form-data and deserializes a 200 response into TE. A null
        /// or empty byte array or a blank file name returns default before any request is made.
        /// </summary>
        public async Task<TE> DoHttpPostFileAsync<TE>(String Url, Byte[] DataFile, String DataFileName, Object Data = null, String DataName = "")
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    if ((DataFile == null || DataFile.Length == 0) || String.IsNullOrWhiteSpace(DataFileName))
                        return default;

                    // Disposing the multipart content also disposes every part added to it, so the
                    // parts need no using blocks of their own.
                    using (var MultipartFormDataContent = new MultipartFormDataContent())
                    {
                        // The file name is sent twice: as its own text part named "FileName" and
                        // as the file name on the "File" part's Content-Disposition header.
                        MultipartFormDataContent.Add(new StringContent(DataFileName), "FileName");

                        MultipartFormDataContent.Add(new ByteArrayContent(DataFile), "File", DataFileName);

                        // The extra JSON part is added only when both Data and DataName are set;
                        // with the default DataName of "" a non-null Data is left out without
                        // notice.
                        if (Data != null && !String.IsNullOrWhiteSpace(DataName))
                        {
                            var StringEntity = JsonConvert.SerializeObject(Data);
                            MultipartFormDataContent.Add(new StringContent(StringEntity), DataName);
                        }

                        var Result = await HttpClient.PostAsync(Url, MultipartFormDataContent);

                        if (Result.StatusCode != HttpStatusCode.OK)
                            return default;

                        var ResultContent = await Result.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TE>(ResultContent);
                    }
                }
            }
            catch (Exception) { return default; }
            finally { }
        }

        /// <summary>
        /// Same multipart upload and input checks as DoHttpPostFileAsync, but it reports only
        /// whether the status was 200 and never reads the body.
        /// </summary>
        public async Task<Boolean> DoHttpPostFileBooleanAsync(String Url, Byte[] DataFile, String DataFileName, Object Data = null, String DataName = "")
        {
            try
            {
                using (var HttpClient = new HttpClient())
                {
                    if ((DataFile == null || DataFile.Length == 0) || String.IsNullOrWhiteSpace(DataFileName))
                        return false;

                    using (var MultipartFormDataContent = new MultipartFormDataContent())
                    {
                        MultipartFormDataContent.Add(new StringContent(DataFileName), "FileName");

                        MultipartFormDataContent.Add(new ByteArrayContent(DataFile), "File", DataFileName);

                        if (Data != null && !String.IsNullOrWhiteSpace(DataName))
                        {
                            var StringEntity = JsonConvert.SerializeObject(Data);
                            MultipartFormDataContent.Add(new StringContent(StringEntity), DataName);
                        }

                        var Result = await HttpClient.PostAsync(Url, MultipartFormDataContent);

                        return Result.StatusCode == HttpStatusCode.OK;
                    }
                }
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// GETs the full set for the session; with the Directory proxy the path ends in
        /// sw/local/morpheus/directory/get/all. Returns null when the request fails or the status
        /// is not 200.
        /// </summary>
        public virtual async Task<IList<T>> GetAllAsync(Guid SessionId)
        {
            try
            {
                // Building a Uri and reading AbsoluteUri escapes characters not allowed in a URI;
                // if the combined string does not parse as a URI, the constructor throws and the
                // catch returns null.
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/get/all").AbsoluteUri;

                return await DoHttpGetAsync<IList<T>>(Url);
            }
            catch (Exception) { return null; }
            finally { }
        }

        /// <summary>
        /// The id goes into the path in "D" format after get/, and the result is a single T or
        /// null.
        /// </summary>
        public virtual async Task<T> GetByIdAsync(Guid SessionId, Guid Id)
        {
            try
            {
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/get/{Id.ToString(STRING_GUID_FORMAT)}").AbsoluteUri;

                return await DoHttpGetAsync<T>(Url);
            }
            catch (Exception) { return null; }
            finally { }
        }

        /// <summary>
        /// SQL-text overload: the caller builds the Expression, and this method only checks it and
        /// tags it before posting to get.
        /// </summary>
        public virtual async Task<IList<T>> GetAsync(Guid SessionId, Expression Expression)
        {
            try
            {
                // A null expression or a blank ExpressionString returns null without contacting
                // the server.
                if (Expression == null)
                    return null;

                if (String.IsNullOrWhiteSpace(Expression.ExpressionString))
                    return null;

                // This overwrites Type on the caller's own object, so the same instance is left
                // tagged SQL whatever it held before.
                Expression.Type = ExpressionType.SQL;

                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/get").AbsoluteUri;

                // The Expression is posted as JSON with Page and PageSize as the caller set them.
                return await DoHttpPostGenericAsync<IList<T>>(Url, Expression);
            }
            catch (Exception) { return null; }
            finally { }
        }

        /// <summary>
        /// The fully qualified name separates the LINQ lambda from the model Expression type
        /// imported by the using directive.
        /// </summary>
        public virtual async Task<IList<T>> GetAsync(Guid SessionId, System.Linq.Expressions.Expression<Func<T, bool>> Expression, int Page = 0, int PageSize = 0)
        {
            try
            {
                if (Expression == null)
                    return null;

                // Converter.SerializeAsync turns the lambda into text; a blank result is treated
                // like a null filter and returns null.
                var ExpressionString = await Converter.SerializeAsync(Expression);

                if (String.IsNullOrWhiteSpace(ExpressionString))
                    return null;

                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/get").AbsoluteUri;

                // Only this LINQ overload forwards Page and PageSize; with both at their default
                // of 0 they are still sent, and what 0 means is left to the server.
                return await DoHttpPostGenericAsync<IList<T>>(Url, new Expression() { ExpressionString = ExpressionString, Type = ExpressionType.LINQ, Page = Page, PageSize = PageSize });
            }
            catch (Exception) { return null; }
            finally { }
        }

        /// <summary>
        /// Same checks and SQL tagging as GetAsync, but posts to get/one and deserializes a single
        /// T.
        /// </summary>
        public virtual async Task<T> GetOneAsync(Guid SessionId, Expression Expression)
        {
            try
            {
                if (Expression == null)
                    return default;

                if (String.IsNullOrWhiteSpace(Expression.ExpressionString))
                    return default;

                Expression.Type = ExpressionType.SQL;

                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/get/one").AbsoluteUri;

                return await DoHttpPostGenericAsync<T>(Url, Expression);
            }
            catch (Exception) { return default; }
            finally { }
        }

        /// <summary>
        /// Page and PageSize are not set on the new Expression here, unlike the paged GetAsync
        /// overload.
        /// </summary>
        public virtual async Task<T> GetOneAsync(Guid SessionId, System.Linq.Expressions.Expression<Func<T, bool>> Expression)
        {
            try
            {
                if (Expression == null)
                    return default;

                var ExpressionString = await Converter.SerializeAsync(Expression);

                if (String.IsNullOrWhiteSpace(ExpressionString))
                    return default;

                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/get/one").AbsoluteUri;

                return await DoHttpPostGenericAsync<T>(Url, new Expression() { ExpressionString = ExpressionString, Type = ExpressionType.LINQ });
            }
            catch (Exception) { return default; }
            finally { }
        }

        /// <summary>
        /// Posts to get/query and deserializes as Object, so Newtonsoft yields a JObject or JArray
        /// for structured JSON and callers must inspect the token themselves.
        /// </summary>
        public virtual async Task<Object> GetQueryAsync(Guid SessionId, Expression Expression)
        {
            try
            {
                if (Expression == null)
                    return null;

                if (String.IsNullOrWhiteSpace(Expression.ExpressionString))
                    return null;

                Expression.Type = ExpressionType.SQL;

                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/get/query").AbsoluteUri;

                return await DoHttpPostGenericAsync<Object>(Url, Expression);
            }
            catch (Exception) { return null; }
            finally { }
        }

        /// <summary>
        /// LINQ counterpart of the query above; the new Expression is tagged LINQ rather than SQL.
        /// </summary>
        public virtual async Task<Object> GetQueryAsync(Guid SessionId, System.Linq.Expressions.Expression<Func<T, bool>> Expression)
        {
            try
            {
                if (Expression == null)
                    return null;

                var ExpressionString = await Converter.SerializeAsync(Expression);

                if (String.IsNullOrWhiteSpace(ExpressionString))
                    return null;

                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/get/query").AbsoluteUri;

                return await DoHttpPostGenericAsync<Object>(Url, new Expression() { ExpressionString = ExpressionString, Type = ExpressionType.LINQ });
            }
            catch (Exception) { return null; }
            finally { }
        }

        /// <summary>
        /// Posts the entity as JSON to add; a null entity takes the empty-body branch of the
        /// Boolean helper.
        /// </summary>
        public virtual async Task<Boolean> AddAsync(Guid SessionId, T Entity)
        {
            try
            {
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/add").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, Entity);
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// The whole sequence goes in one request body as a JSON array, enumerated once during
        /// serialization.
        /// </summary>
        public virtual async Task<Boolean> AddRangeAsync(Guid SessionId, IEnumerable<T> Entitys)
        {
            try
            {
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/add/range").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, Entitys);
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// As with the queries, the caller's Expression is retagged SQL before posting to remove; a
        /// null or blank filter returns false without a request.
        /// </summary>
        public virtual async Task<Boolean> RemoveAsync(Guid SessionId, Expression Expression)
        {
            try
            {
                if (Expression == null)
                    return false;

                if (String.IsNullOrWhiteSpace(Expression.ExpressionString))
                    return false;

                Expression.Type = ExpressionType.SQL;

                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/remove").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, Expression);
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// The lambda is serialized into a new Expression tagged LINQ; a null lambda or blank
        /// serialized text returns false without a request.
        /// </summary>
        public virtual async Task<Boolean> RemoveAsync(Guid SessionId, System.Linq.Expressions.Expression<Func<T, bool>> Expression)
        {
            try
            {
                if (Expression == null)
                    return false;

                var ExpressionString = await Converter.SerializeAsync(Expression);

                if (String.IsNullOrWhiteSpace(ExpressionString))
                    return false;

                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/remove").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, new Expression() { ExpressionString = ExpressionString, Type = ExpressionType.LINQ });
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// The id travels only in the path, so the POST carries no body.
        /// </summary>
        public virtual async Task<Boolean> RemoveByIdAsync(Guid SessionId, Guid Id)
        {
            try
            {
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/remove/{Id.ToString(STRING_GUID_FORMAT)}").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, null);
            }
            catch (Exception) { return false; }
            finally { }
        }

        public virtual async Task<Boolean> RemoveRangeAsync(Guid SessionId, IEnumerable<T> Entitys)
        {
            try
            {
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/remove/range").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, Entitys);
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// Posts with no body; the remove/all path alone carries the request.
        /// </summary>
        public virtual async Task<Boolean> RemoveAllAsync(Guid SessionId)
        {
            try
            {
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/remove/all").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, null);
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// Posts the full entity to update; the result is true only for status 200.
        /// </summary>
        public virtual async Task<Boolean> UpdateAsync(Guid SessionId, T Entity)
        {
            try
            {
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/update").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, Entity);
            }
            catch (Exception) { return false; }
            finally { }
        }

        /// <summary>
        /// Sends the sequence as one JSON array, as AddRangeAsync does.
        /// </summary>
        public virtual async Task<Boolean> UpdateRangeAsync(Guid SessionId, IEnumerable<T> Entitys)
        {
            try
            {
                var Url = new Uri($"{BaseUrl}/{SessionId.ToString(STRING_GUID_FORMAT)}/{AppUrl}/update/range").AbsoluteUri;

                return await DoHttpPostBooleanAsync(Url, Entitys);
            }
            catch (Exception) { return false; }
            finally { }
        }
    }
}
