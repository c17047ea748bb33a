/*
 * Declares the Blazor component's parent-supplied parameters: close and load callbacks, plus flags
 * for showing the modal and choosing edit mode.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Admin.Service.IService;

namespace Admin.Components.Pages.QuanLyNhanVien
{
    public partial class ThemSuaNhanVien : ComponentBase
    {
        private bool showChucVu = false;

        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback OnLoad { get; set; }
        /// <summary>
        /// The parent sets these values, and Blazor overwrites them each time the parent
        /// re-renders.
        /// </summary>
        [Parameter] public bool showModal { get; set; }
        [Parameter] public bool isEdit { get; set; }
    }
}
