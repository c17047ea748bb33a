/*
 * Blazor admin page that lists dishes from IMonAnService and lets the user search them, filter
 * them by active or inactive status, and page through them six at a time. On initialization it
 * loads the full list once. FilterProducts then builds filteredProducts from allProducts, recounts
 * the statuses, resets to page 1 and calls UpdatePagination, which cuts out the visible page.
 * Search input, the statusFilter setter and OnFilterChanged all rerun that pipeline, while
 * ChangePage only re-slices the already filtered list.
 */
using API.Models.DTO;
using Admin.Components.Layout;
using Admin.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Admin.Components.Pages.QuanLySanPham
{
    [Route("/quanlysanpham")]
    [Layout(typeof(MainLayout))]
    public partial class QuanLySanPham : ComponentBase
    {
        private List<MonAnDTO> allProducts = new();
        private List<MonAnDTO> filteredProducts = new();
        private List<MonAnDTO> paginatedProducts = new();

        [Inject]
        private NavigationManager nav { get; set; }

        [Inject]
        private IMonAnService monAnService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        private string searchTerm = "";
        private string _statusFilter = "";

        /// <summary>
        /// Filtering reruns only when the value actually differs, so rebinding the same status
        /// doesn't jump back to page 1.
        /// </summary>
        private string statusFilter
        {
            get => _statusFilter;
            set
            {
                if (_statusFilter != value)
                {
                    _statusFilter = value;
                    FilterProducts();
                }
            }
        }

        private int currentPage = 1;
        private int itemsPerPage = 6;
        private int totalPages = 1;

        private int activeCount;
        private int inactiveCount;
        private int expiredCount;

        protected override async Task OnInitializedAsync()
        {
            await LoadProducts();
            FilterProducts();
        }

        private async Task LoadProducts()
        {
            var list = await monAnService.GetAll();

            // A null result from the service becomes an empty list, so filtering and counting
            // always have a list to work on.
            allProducts = list ?? new List<MonAnDTO>();
        }

        private void FilterProducts()
        {
            var filtered = allProducts.AsQueryable();

            if (!string.IsNullOrEmpty(searchTerm))
            {
                // Matches name, Id or description case-insensitively; only Mota is null-checked,
                // while Ten and Id are used directly.
                filtered = filtered.Where(p =>
                    p.Ten.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                    p.Id.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                    (p.Mota != null && p.Mota.Contains(searchTerm, StringComparison.OrdinalIgnoreCase)));
            }

            if (!string.IsNullOrEmpty(statusFilter))
            {
                filtered = filtered.Where(p => GetProductStatus(p) == statusFilter);
            }

            filteredProducts = filtered.ToList();

            // Counts come from allProducts, not the filtered list, so these totals stay the same
            // whatever search or filter is applied.
            activeCount = allProducts.Count(p => GetProductStatus(p) == "active");
            inactiveCount = allProducts.Count(p => GetProductStatus(p) == "inactive");

            // Returning to page 1 keeps currentPage in range when the filtered list shrinks.
            currentPage = 1;
            UpdatePagination();
            StateHasChanged();
        }

        private void UpdatePagination()
        {
            // Example: 13 filtered items at 6 per page gives ceiling(2.17) = 3 pages, the last
            // holding 1 item; page 3 starts at index 12. No items gives 0 pages.
            totalPages = (int)Math.Ceiling((double)filteredProducts.Count / itemsPerPage);
            var startIndex = (currentPage - 1) * itemsPerPage;
            paginatedProducts = filteredProducts
                .Skip(startIndex)
                .Take(itemsPerPage)
                .ToList();
        }

        private async Task OnSearchChanged(ChangeEventArgs e)
        {
            searchTerm = e.Value?.ToString() ?? "";
            FilterProducts();
            StateHasChanged();
        }

        private void OnFilterChanged()
        {
            FilterProducts();
            StateHasChanged();
        }

        private void ChangePage(int page)
        {
            // Out-of-range requests are ignored; when totalPages is 0, every page number is
            // rejected.
            if (page >= 1 && page <= totalPages)
            {
                currentPage = page;
                UpdatePagination();
                StateHasChanged();
            }
        }

        /// <summary>
        /// A false TrangThai maps to "inactive" and true to "active"; these are the keys that
        /// statusFilter and the counts compare against.
        /// </summary>
        private string GetProductStatus(MonAnDTO product)
        {
            // Kiểm tra nếu món ăn đang hoạt động thì coi là "active"
            if (!product.TrangThai)
            {
                return "inactive";
            }
            return "active";
        }

        private string GetStatusText(string status)
        {
            switch (status)
            {
                case "active":
                    return "Đang bán";
                case "inactive":
                    return "Ngừng bán";
                default:
                    return "Không xác định";
            }
        }

        private string FormatCurrency(float amount)
        {
            // "N0" uses the current culture's group separators and no decimals, e.g. 45000 shows
            // as "45,000đ" under an English culture.
            return amount.ToString("N0") + "đ";
        }

        private async Task AddProduct()
        {
            nav.NavigateTo("/them-mon-an");
        }

        private async Task ViewProduct(string id)
        {
            nav.NavigateTo($"/mon-an/{id}");
        }
    }
}
