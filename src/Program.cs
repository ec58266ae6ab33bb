/*
 * Makes the configured data root the current directory, loads settings and registers a database
 * provider. It runs the bundled SQL scripts when the _US database is missing. Then it serves
 * uploaded files and maps sign-in plus one POST route that dispatches by reflection to public
 * methods of three dmglAction classes.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DBCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using OtherHelper;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
WebApplication app = builder.Build();

// 运行数据目录（数据库、上传文件、字典缓存、日志）
string dataRoot = Path.GetFullPath(app.Configuration["DataRoot"]);
Directory.CreateDirectory(dataRoot);
// From here on, relative paths such as those ImageHelper writes resolve under the data root.
Directory.SetCurrentDirectory(dataRoot);

ConfigSetting.Load(app.Configuration);
DbProviderFactories.RegisterFactory("SqlServerStandIn", SqlServerStandIn.SqlServerStandInFactory.Instance);
// DB_ID yields NULL for an unknown database, which GetSingle turns into null.
if (DbHelper.GetSingle("select DB_ID('" + ConfigSetting._US + "')") == null)
{
    using DbConnection conn = DbProviderFactories.GetFactory(ConfigSetting.Provider).CreateConnection();
    conn.ConnectionString = ConfigSetting.ConnectionString;
    conn.Open();
    // Scripts run in path order, so their file names set the order.
    foreach (string script in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Database"), "*.sql").OrderBy(f => f))
    {
        // GO lines separate batches and are not SQL, so the text is split on them and blank pieces
        // are dropped.
        foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
        {
            using DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = batch;
            cmd.ExecuteNonQuery();
        }
    }
}

// 上传文件（files目录）按代码拼出的地址访问
string filesRoot = Directory.CreateDirectory(Path.Combine(dataRoot, "files")).FullName;
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(filesRoot), RequestPath = "/files" });
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(filesRoot), RequestPath = "/htzk/app/dmglAPI/files" });

SignIn.SignInService.Map(app);

string[] actions = { "userAction", "ywAction", "dataInit" };
app.MapPost("/api/{cls}/{method}", async (HttpContext context, string cls, string method) =>
{
    Type type = actions.Contains(cls) ? typeof(dmglAction.dataInit).Assembly.GetType("dmglAction." + cls) : null;
    MethodInfo action = type?.GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly);
    // Only methods that return string or Task<string> and take nothing but HttpRequest or
    // IFormFile are callable; anything else gets 404.
    if (action == null || !(action.ReturnType == typeof(string) || action.ReturnType == typeof(Task<string>))
        || action.GetParameters().Any(p => p.ParameterType != typeof(HttpRequest) && p.ParameterType != typeof(IFormFile)))
    {
        return Results.NotFound();
    }
    HttpRequest request = context.Request;
    // 动作内同步读取请求内容
    request.EnableBuffering();
    if (request.HasFormContentType)
    {
        await request.ReadFormAsync();
    }
    // Draining the body fills the buffer, and rewinding lets the action read it again from the
    // start.
    await request.Body.CopyToAsync(Stream.Null);
    request.Body.Position = 0;

    object target = null;
    if (!action.IsStatic)
    {
        try
        {
            // Instance methods need a constructor that takes HttpRequest; an exception thrown
            // there arrives wrapped, and its message is returned as JSON.
            target = Activator.CreateInstance(type, request);
        }
        catch (TargetInvocationException ex)
        {
            return Results.Content(Tools.HttpBackObj(new defaultParame { msg = ex.InnerException.Message }), "application/json");
        }
    }
    // Each IFormFile parameter gets the first uploaded file, or null when the request is not a
    // form.
    object[] arguments = action.GetParameters().Select(p => p.ParameterType == typeof(HttpRequest) ? request : (object)(request.HasFormContentType ? request.Form.Files.FirstOrDefault() : null)).ToArray();
    object answer = action.Invoke(target, arguments);
    return Results.Content(answer is Task<string> task ? await task : (string)answer, "application/json");
});

app.Run();

public partial class Program { }
