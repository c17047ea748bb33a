using System.Text.Json;
using System.Text.Json.Nodes;
using ApiServer;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;

namespace Admin.Tests;

// Mỗi test: stand-in API chạy trong process (TestServer, dữ liệu seed mới), dịch vụ đăng ký như Program.cs,
// ApiService thật gọi vào stand-in; JS (Swal.fire, confirm, localStorage) do test trả lời.
public abstract class KiemThuTrang : BunitContext
{
    /// <summary>
    /// Resolved once per test process. Requires a Program.slnx in the test output directory or one
    /// of its parents.
    /// </summary>
    public static readonly string ThuMucAdmin = TimThuMucAdmin();

    protected readonly WebApplication ApiApp;
    protected readonly KhoApi Kho;
    protected readonly TestServer ApiServer;
    protected readonly IConfiguration Config;

    protected KiemThuTrang()
    {
        Config = new ConfigurationBuilder().AddJsonFile(Path.Combine(ThuMucAdmin, "appsettings.json")).Build();
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration["VnPay:HashSecret"] = Config["VnPay:HashSecret"]; // cổng giả ký bằng khoá của cửa hàng
        ApiApp = KhoApi.TaoUngDung(builder);
        // The constructor cannot await, so the app is started synchronously. It must be running
        // before handlers are created from ApiServer and before KhoApi is resolved.
        ApiApp.StartAsync().GetAwaiter().GetResult();
        ApiServer = ApiApp.GetTestServer();
        Kho = ApiApp.Services.GetRequiredService<KhoApi>();

        Services.AddSingleton(Config);
        Program.DangKyDichVu(Services, Config, ThuMucAdmin);
        Services.ConfigureAll<HttpClientFactoryOptions>(o =>
            o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = ApiServer.CreateHandler()));
        // In loose mode, JS calls with no setup (such as localStorage) return default values
        // instead of throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Matches the 10-second deadline used by Cho, so both kinds of wait give up at the same
        // point.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
    }

    private static readonly JsonSerializerOptions TiengViet = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    protected List<JsonObject> Rows(string res) => Kho.Doc(res);

    protected JsonObject Row(string res, string id) => Kho.Doc(res, id);

    // Nội dung (title + text) của mọi lần gọi Swal.fire / alert
    protected List<string> ThongBao(string ham = "Swal.fire") =>
        JSInterop.Invocations[ham].Select(i => JsonSerializer.Serialize(i.Arguments[0], TiengViet)).ToList();

    /// <summary>
    /// The matcher accepts any arguments, so every confirm call returns dongY.
    /// </summary>
    protected void TraLoiConfirm(bool dongY) => JSInterop.Setup<bool>("confirm", _ => true).SetResult(dongY);

    // Tìm và bấm trong cùng một lượt render (tránh nút đã bị render lại)
    protected static void Bam<T>(IRenderedComponent<T> cut, string css) where T : Microsoft.AspNetCore.Components.IComponent =>
        Lam(cut, () => cut.Find(css).Click());

    // Chạy thao tác trên luồng render của component
    protected static void Lam<T>(IRenderedComponent<T> cut, Action thaoTac) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.InvokeAsync(thaoTac).GetAwaiter().GetResult();

    // Chờ đến khi điều kiện (thường là dữ liệu trong stand-in) đúng, tối đa 10 giây
    protected static void Cho(Action kiemTra)
    {
        // Any exception counts as "not yet", including a missing element, which lets callers retry
        // clicks too. After the deadline the last exception propagates, so the real failure is
        // reported.
        var han = DateTime.Now.AddSeconds(10);
        while (true)
        {
            try { kiemTra(); return; }
            catch (Exception) when (DateTime.Now < han) { Thread.Sleep(50); }
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // The base context is disposed first, so rendered components are torn down before the
        // server they call stops.
        if (disposing) ApiApp.DisposeAsync().AsTask().Wait();
    }

    private static string TimThuMucAdmin()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Program.slnx"))) dir = dir.Parent;
        return Path.Combine(dir.FullName, "src", "Admin");
    }
}
