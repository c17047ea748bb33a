/*
 * Configures the Blazor Server admin app. It registers interactive components and the app's
 * services through DangKyDichVu, then adds static files, antiforgery, a root redirect and the
 * component endpoints before running.
 */
using Admin.Components;
using Admin.Service.IService;
using Admin.Service.Service;
using API.HeThong;
using API.HeThong.IHeThong;
using Blazored.LocalStorage;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
Program.DangKyDichVu(builder.Services, builder.Configuration, builder.Environment.ContentRootPath);

var app = builder.Build();

app.UseStaticFiles();
app.UseAntiforgery();

app.MapStaticAssets();
// A request for "/" is redirected to the "/banhang" page.
app.MapGet("/", () => Results.Redirect("/banhang"));
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();

app.Run();

public partial class Program
{
    // Mọi dịch vụ mà các trang [Inject]; test gọi lại đúng hàm này.
    public static void DangKyDichVu(IServiceCollection services, IConfiguration config, string thuMucGoc)
    {
        // The ApiUrl setting must be present and must be an absolute URI. It is read each time a
        // typed client is created, and every relative path that ApiService uses resolves against
        // it.
        services.AddHttpClient<IApiService, ApiService>(client => client.BaseAddress = new Uri(config["ApiUrl"]));
        // Scoped services live for one user circuit under the interactive server render mode.
        services.AddScoped<IKhachHangService, KhachHangService>();
        services.AddScoped<IMonAnService, MonAnService>();
        services.AddScoped<IChiTietMonAnService, ChiTietMonAnService>();
        services.AddScoped<IHoaDonService, HoaDonService>();
        services.AddScoped<IHoaDonChiTietService, HoaDonChiTietService>();
        // One UploadService instance serves the whole app and saves files under the content root's
        // wwwroot folder. XuLyDiaChi likewise resolves its paths against the content root.
        services.AddSingleton<IUploadService>(new UploadService(Path.Combine(thuMucGoc, "wwwroot")));
        services.AddScoped<IVnPayService, VnPayService>();
        services.AddSingleton<XulyId>();
        services.AddSingleton<IXuLyDiaChi>(new XuLyDiaChi(thuMucGoc));
        services.AddAutoMapper(cfg => cfg.AddProfile<AutoMapperProfile>());
        services.AddBlazoredLocalStorage();
    }
}
