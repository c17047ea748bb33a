/*
 * Empty code-behind component whose only member is an injected IApiService.
 */
using Admin.Service.IService;
using API.Models.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Admin.Components.Pages.DonHang;

public class LichSuHoaDon : ComponentBase
{
    [Inject] private IApiService ApiService { get; set; }
}
