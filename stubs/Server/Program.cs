// Stand-in for the REST back end that the proxies (BaseProxy<T>) call: a small in-memory web server
// on loopback, answering every record call for the record paths in Backend.RecordTypes.
using com.galnotia.sw.model;
using com.galnotia.sw.model.core.data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Concurrent;
using System.Data;
using System.Linq.Dynamic.Core;

Backend.Create(args).Run();

/// <summary>
/// Builds the stand-in: every URL is /{session}/{record path}/{action}.
/// </summary>
public static class Backend
{
    #region Fields
    /// <summary>
    /// Each record path (a proxy's AppUrl) and its model type.
    /// </summary>
    public static readonly Dictionary<String, Type> RecordTypes = new()
    {
        ["sw/local/morpheus/directory"] = typeof(com.galnotia.sw.model.local.morpheus.Directory)
    };

    /// <summary>
    /// The records kept per session and record path.
    /// </summary>
    private static readonly ConcurrentDictionary<String, List<BaseClass>> Stores = new();
    #endregion

    /// <summary>
    /// The app listening on --urls, or on http://127.0.0.1:5080 when none is given.
    /// </summary>
    public static WebApplication Create(String[] Args)
    {
        var Builder = WebApplication.CreateBuilder(Args);

        if (String.IsNullOrWhiteSpace(Builder.Configuration["urls"]))
            Builder.WebHost.UseUrls("http://127.0.0.1:5080");

        var App = Builder.Build();
        App.Map("/{Session:guid}/{**Rest}", HandleAsync);
        return App;
    }

    private static async Task<IResult> HandleAsync(HttpContext Context, Guid Session, String Rest)
    {
        var RecordPath = RecordTypes.Keys.FirstOrDefault(Key => Rest.StartsWith(Key + "/"));
        if (RecordPath == null)
            return Results.NotFound();

        var Action = Rest.Substring(RecordPath.Length + 1);
        if (Action == "upload")
            return await UploadAsync(Context.Request);

        var Body = await new StreamReader(Context.Request.Body).ReadToEndAsync();
        var Records = Stores.GetOrAdd($"{Session}/{RecordPath}", Key => new List<BaseClass>());

        lock (Records)
        {
            try
            {
                return Run(Context.Request.Method, Action, Body, RecordTypes[RecordPath], Records);
            }
            catch (Exception Exception) { return Results.BadRequest(Exception.Message); }
        }
    }

    private static IResult Run(String Method, String Action, String Body, Type Type, List<BaseClass> Records)
    {
        if (Method == HttpMethods.Get)
        {
            if (Action == "get/all")
                return Json(Records);

            var Found = Records.FirstOrDefault(Record => Action == $"get/{Record.Id}");
            return Found == null ? Results.NotFound() : Json(Found);
        }

        switch (Action)
        {
            case "get":
            case "get/query":
                return Json(Filter(Body, Type, Records));
            case "get/one":
                return Json(Filter(Body, Type, Records).FirstOrDefault());
            case "add":
                return Add(ReadRange($"[{Body}]", Type), Records);
            case "add/range":
                return Add(ReadRange(Body, Type), Records);
            case "update":
                return Update(ReadRange($"[{Body}]", Type), Records);
            case "update/range":
                return Update(ReadRange(Body, Type), Records);
            case "remove":
                var Matches = Filter(Body, Type, Records);
                Records.RemoveAll(Record => Matches.Contains(Record));
                return Results.Ok();
            case "remove/range":
                var Ids = ReadRange(Body, Type).Select(Entity => Entity.Id).ToHashSet();
                Records.RemoveAll(Record => Ids.Contains(Record.Id));
                return Results.Ok();
            case "remove/all":
                Records.Clear();
                return Results.Ok();
            default:
                var Removed = Records.RemoveAll(Record => Action == $"remove/{Record.Id}");
                return Removed > 0 ? Results.Ok() : Results.NotFound();
        }
    }

    /// <summary>
    /// The records matching a posted Expression: SQL as a DataTable.Select filter over the record
    /// type's properties, LINQ as Dynamic LINQ text "x => body"; then page Page of PageSize.
    /// </summary>
    private static List<BaseClass> Filter(String Body, Type Type, List<BaseClass> Records)
    {
        var Expression = JsonConvert.DeserializeObject<Expression>(Body);
        IEnumerable<BaseClass> Matches;

        if (Expression.Type == ExpressionType.LINQ)
        {
            var Parameter = System.Linq.Expressions.Expression.Parameter(Type, Expression.ExpressionString.Split("=>")[0].Trim());
            var Predicate = DynamicExpressionParser.ParseLambda(new[] { Parameter }, typeof(Boolean), Expression.ExpressionString).Compile();
            Matches = Records.Where(Record => (Boolean)Predicate.DynamicInvoke(Record));
        }
        else
        {
            var Table = new DataTable();
            var Properties = Type.GetProperties();
            foreach (var Property in Properties)
                Table.Columns.Add(Property.Name, Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType);
            foreach (var Record in Records)
                Table.Rows.Add(Properties.Select(Property => Property.GetValue(Record) ?? DBNull.Value).ToArray());
            Matches = Table.Select(Expression.ExpressionString).Select(Row => Records[Table.Rows.IndexOf(Row)]);
        }

        if (Expression.PageSize > 0)
            Matches = Matches.Skip(Expression.Page * Expression.PageSize).Take(Expression.PageSize);

        return Matches.ToList();
    }

    /// <summary>
    /// Stores the records, giving an empty Id a new one; 409 and nothing stored when an Id is taken.
    /// </summary>
    private static IResult Add(List<BaseClass> Entities, List<BaseClass> Records)
    {
        foreach (var Entity in Entities.Where(Entity => Entity.Id == Guid.Empty))
            Entity.Id = Guid.NewGuid();

        if (Entities.Any(Entity => Records.Any(Record => Record.Id == Entity.Id)))
            return Results.Conflict();

        Records.AddRange(Entities);
        return Results.Ok();
    }

    /// <summary>
    /// Replaces the stored records with the same Id; 404 and nothing changed when one is not stored.
    /// </summary>
    private static IResult Update(List<BaseClass> Entities, List<BaseClass> Records)
    {
        var Indexes = Entities.Select(Entity => Records.FindIndex(Record => Record.Id == Entity.Id)).ToList();
        if (Indexes.Contains(-1))
            return Results.NotFound();

        for (var Index = 0; Index < Entities.Count; Index++)
            Records[Indexes[Index]] = Entities[Index];

        return Results.Ok();
    }

    /// <summary>
    /// The multipart upload: the FileName part, the File part's length and each other part's JSON.
    /// </summary>
    private static async Task<IResult> UploadAsync(HttpRequest Request)
    {
        var Form = await Request.ReadFormAsync();
        var File = Form.Files["File"];
        if (File == null)
            return Results.BadRequest("No File part");

        using var Stream = new MemoryStream();
        await File.CopyToAsync(Stream);

        var Answer = new JObject { ["FileName"] = Form["FileName"].ToString(), ["Length"] = Stream.Length };
        foreach (var Part in Form.Where(Part => Part.Key != "FileName"))
            Answer[Part.Key] = JToken.Parse(Part.Value.ToString());

        return Json(Answer);
    }

    private static List<BaseClass> ReadRange(String Body, Type Type)
    {
        return ((IEnumerable)JsonConvert.DeserializeObject(Body, typeof(List<>).MakeGenericType(Type))).Cast<BaseClass>().ToList();
    }

    private static IResult Json(Object Value)
    {
        return Results.Content(JsonConvert.SerializeObject(Value), "application/json");
    }
}
